/*
 * An asset of stage entries, queried by scene name or by battle and unlock status, plus static
 * scene navigation. GotoScene records the current scene as the previous one, lays a full-screen
 * trigger collider panel over the UIRoot, then runs a coroutine on that UIRoot which fades to
 * black, loads the new scene asynchronously and resets the time scale. GotoPreviousScene goes back
 * to the recorded scene, which starts as "Logo".
 */
using UnityEngine;
using System.Collections;

using System.Linq;

public class StageDB : ScriptableObject
{
    public StageData[] db;

    public StageData this[string sceneName]
    {
        // Returns null when no entry matches; on duplicate names the first entry wins.
        get { return db.FirstOrDefault(s => s.sceneName == sceneName); }
    }

    public StageData[] GetBattleStageList()
    {
        return db.Where(s => s.isBattleStage).ToArray();
    }

    public StageData[] GetUnlockedStageList()
    {
        return db.Where(s => s.isBattleStage && SaveData.IsStageSelectable(s.sceneName)).ToArray();
    }

    public StageData GetRandomStageData()
    {
        var list =
            GetBattleStageList().Intersect(GetUnlockedStageList()).ToArray();
        // With an empty list, Random.Range(0, 0) returns 0 and the index throws.
        return list[Random.Range(0, list.Length)];
    }

    static public string previousSceneName { get; private set; }

    static StageDB()
    {
        previousSceneName = "Logo";
    }

    static public void GotoPreviousScene()
    {
        GotoScene(previousSceneName);
    }

    static public void GotoScene(string sceneName)
    {
        // Recorded before loading, so GotoPreviousScene called from the new scene returns here;
        // two calls swap between the same two scenes.
        previousSceneName = Application.loadedLevelName;

        var uiroot = FindObjectOfType<UIRoot>();
        var panel = NGUITools.AddChild<UIPanel>(uiroot.gameObject);
        // Depth 1000 puts the 1024x768 trigger collider above lower-depth panels during the
        // transition.
        panel.depth = 1000;
        var widget = NGUITools.AddChild<UIWidget>(panel.gameObject);
        widget.width = 1024;
        widget.height = 768;
        var col = widget.gameObject.AddComponent<BoxCollider2D>();
        col.size = new Vector2(1024, 768);
        col.isTrigger = true;

        uiroot.StartCoroutine(SceneTransition(sceneName));
    }

    static IEnumerator SceneTransition(string sceneName)
    {
        if (!FadeManager.isFaded)
        {
            FadeManager.Fade(Color.black);
        }
        while (FadeManager.isFading)
        {
            yield return null;
        }

        var sync = Application.LoadLevelAsync(sceneName);
        while (!sync.isDone)
        {
            yield return null;
        }

        // Time scale is set to 1 once the new scene has loaded, whatever the old scene had set.
        Time.timeScale = 1;
    }
}
