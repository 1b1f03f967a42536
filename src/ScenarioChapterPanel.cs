/*
 * A chapter tile that caches its sprite and color tween for ScenarioMenu, enlarges on hover unless
 * it is the current chapter, and passes clicks to SelectChapter.
 */
using UnityEngine;

public class ScenarioChapterPanel : MonoBehaviour
{
	public ScenarioMenu menu;
	public int chapterID;

	public UISprite sprite { get; private set; }
	public TweenColor tween { get; private set; }

	void Awake ()
	{
		sprite = GetComponent<UISprite> ();
		tween = GetComponent<TweenColor> ();
	}

	private void OnHover (bool isOver)
	{
		if (menu.currentChapterID != chapterID) {
			transform.localScale = isOver ? new Vector3 (1.03f, 1.05f, 1f) : Vector3.one;
		}
	}

	private void OnClick ()
	{
		// Resets the hover scale so the clicked tile is not left enlarged.
		transform.localScale = Vector3.one;
		menu.SelectChapter (chapterID);
	}
}
