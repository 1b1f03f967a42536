/*
 * Global dialog, pause and notification layer, reached through static methods that act on the
 * single instance set in Awake and cleared in OnDestroy. Calls made while no instance exists log
 * an error and return. Dialogs requested with DelayedDialog wait in a static queue, and Start
 * shows them one at a time before polling the Menu button for pause during a battle. Each
 * notification is spawned from a prefab, and older live ones are pushed up when a new one arrives.
 */
using UnityEngine;

/// メニュー
public class SystemMenu : MonoBehaviour
{
    public GameObject mask;
    public GameObject dialog;
    public UILabel dialogTitle;
    public UILabel dialogContent;
    public UILabel dialogButtonLabel;
    public UIButton dialogButton;
    public UILabel yesButtonLabel;
    public UIButton yesButton;
    public UILabel noButtonLabel;
    public UIButton noButton;
    public GameObject notificationRoot;
    public GameObject notificationPrefab;
    public GameObject pause;
    public AudioClip pauseSE;
    public AudioClip unpauseSE;

    /// <summary>
    /// Y position where new notifications appear. Awake sets -336, and Start moves it to -316 once
    /// a battle exists.
    /// </summary>
    float notificationBaseLine;

    /// <summary>
    /// Static, so dialogs requested while no SystemMenu exists are kept until the next instance's
    /// Start runs them.
    /// </summary>
    static System.Collections.Generic.Queue<System.Action> delayedDialogQueue = new System.Collections.Generic.Queue<System.Action>();

    /// <summary>
    /// Notifications in arrival order. Destroyed ones are dropped from the front in Notify.
    /// </summary>
    System.Collections.Generic.Queue<SystemNotification> noteQueue;

    static SystemMenu instance;

    void Awake()
    {
        instance = this;
        notificationBaseLine = -336;
        noteQueue = new System.Collections.Generic.Queue<SystemNotification>();
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    // 入力
    void OnApplicationFocus(bool focused)
    {
        // Auto-pause on focus loss applies only offline, and only when the setting is on.
        if (!focused && SaveData.autoPauseBackground && !NetworkManager.isOnline)
        {
            // フォーカスを失ったとき自動でポーズ
            Pause(true);
        }
    }

    void Pause(bool paused)
    {
        // Pausing and unpausing are both ignored while a dialog is open or no battle exists, so an
        // unpause cannot hide a dialog's mask.
        if (!BattleManager.exists || dialog.activeSelf) return;

        SoundManager.PlaySE(paused ? pauseSE : unpauseSE);
        BattleManager.instance.Pause(paused);

        mask.SetActive(paused);
        pause.SetActive(paused);
        // The mask is tweened to full alpha in 0.1 s in both directions.
        TweenAlpha.Begin(mask, 0.1f, 1f);
    }

    System.Collections.IEnumerator Start()
    {
        // Each queued dialog is shown, and the loop waits until it closes before taking the next,
        // so queued dialogs appear one after another.
        while (delayedDialogQueue.Count > 0)
        {
            delayedDialogQueue.Dequeue().Invoke();
            while (dialog.activeSelf)
                yield return null;
        }

        var batman = BattleManager.instance;
        // Outside a battle, Start ends after the queue. In a battle, it polls Menu each frame
        // until the BattleManager is destroyed.
        if (batman == null) yield break;

        SetNotificationBaseLine(-316);

        while (batman)
        {
            if (Input.GetButtonDown("Menu"))
                Pause(!batman.isPaused);

            yield return null;
        }
    }

    // ポーズ解除
    public void ResumeBattle()
    {
        if (!BattleManager.exists) return;
        Pause(false);
    }

    // 中断
    public void AbortBattle()
    {
        if (!BattleManager.exists) return;

        SoundManager.CancelSE();
        // The destination depends on the mode. A scenario battle reloads save data and returns to
        // Scenario, a single challenge goes to Challenge, an online battle cancels through
        // NetworkManager, and anything else returns to Title.
        if (EventManager.exists)
        {
            // シナリオ戦なら敗北
            SaveData.Load();
            SoundManager.FadeOut(0.5f);
            StageDB.GotoScene("Scenario");
        }
        else if (BattleManager.instance.battleData.gameMode == BattleData.GameMode.SingleChallenge)
        {
            SoundManager.FadeOut(0.5f);
            StageDB.GotoScene("Challenge");
        }
        else if (NetworkManager.isOnline)
        {
            NetworkManager.CancelBattle();
        }
        else
        {
            StageDB.GotoScene("Title");
        }
    }

    // ゲーム終了
    public void QuitGame()
    {
        Application.Quit();
    }

    // チュートリアルなどの特殊演出用
    public static void ShowMask(bool shown)
    {
        // Shows or hides only the mask, and hides any open dialog either way.
        if (instance == null) { Debug.LogError("SystemMenu.ShowMask was called but instance == null."); return; }
        instance.mask.SetActive(shown);
        instance.dialog.SetActive(false);
    }

    // ダイアログを閉じる
    void CloseDialog()
    {
        // Resets the mask alpha to 0 at once and hides all three buttons, so the next dialog shows
        // only its own buttons.
        TweenAlpha.Begin(mask, 0f, 0f);
        mask.SetActive(false);
        dialog.SetActive(false);
        dialogButton.gameObject.SetActive(false);
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
    }

    // ダイアログの遅延表示
    public static void DelayedDialog(string title, string content)
    {
        // The closure captures title and content, and plays the notice sound when Start dequeues
        // it.
        delayedDialogQueue.Enqueue(() =>
        {
            SoundManager.NoticeSE();
            ShowDialog(title, content);
        });
    }
    // ダイアログが表示中か
    public static bool isDialogBusy
    {
        // False when no instance exists.
        get { return instance && instance.dialog.activeSelf; }
    }

    // ダイアログを表示
    public static void ShowDialog(string title, string content)
    {
        ShowDialog(title, content, "ＯＫ", null);
    }
    public static void ShowDialog(string title, string content, string button)
    {
        ShowDialog(title, content, button, null);
    }
    public static void ShowDialog(string title, string content, string button, EventDelegate.Callback callback)
    {
        if (instance == null) { Debug.LogError("SystemMenu.ShowDialog was called but instance == null."); return; }
        instance.mask.SetActive(true);
        TweenAlpha.Begin(instance.mask, 0.1f, 1f);
        instance.dialog.SetActive(true);
        instance.dialogTitle.text = title;
        instance.dialogContent.text = content;

        // ダイアログ専用ボタンを使用
        instance.dialogButton.gameObject.SetActive(true);
        instance.dialogButtonLabel.text = button;
        // Set replaces handlers left from a previous dialog. CloseDialog goes first, so the dialog
        // closes before callback runs.
        EventDelegate.Set(instance.dialogButton.onClick, new EventDelegate(instance.CloseDialog));
        if (callback != null)
            EventDelegate.Add(instance.dialogButton.onClick, new EventDelegate(callback));
    }

    // 選択ダイアログを表示
    public static void ShowYesNoDialog(string title, string content, string yesButton, EventDelegate.Callback yesCallback,
                                       string noButton, EventDelegate.Callback noCallback = null)
    {
        if (instance == null) { Debug.LogError("SystemMenu.ShowDialog was called but instance == null."); return; }
        instance.mask.SetActive(true);
        TweenAlpha.Begin(instance.mask, 0.1f, 1f);
        instance.dialog.SetActive(true);
        instance.dialogTitle.text = title;
        instance.dialogContent.text = content;

        // ボタン
        instance.yesButton.gameObject.SetActive(true);
        instance.noButton.gameObject.SetActive(true);
        instance.yesButtonLabel.text = yesButton;
        EventDelegate.Set(instance.yesButton.onClick, new EventDelegate(instance.CloseDialog));
        if (yesCallback != null)
            EventDelegate.Add(instance.yesButton.onClick, new EventDelegate(yesCallback));

        instance.noButtonLabel.text = noButton;
        // Both buttons close the dialog before their callbacks. Without noCallback, No is a plain
        // close.
        EventDelegate.Set(instance.noButton.onClick, new EventDelegate(instance.CloseDialog));
        if (noCallback != null)
            EventDelegate.Add(instance.noButton.onClick, new EventDelegate(noCallback));
    }

    // 告知の基準ライン位置の設定
    public static void SetNotificationBaseLine(float y)
    {
        if (instance == null) { Debug.LogError("SystemMenu.SetNotificationBaseLine was called but instance == null."); return; }
        instance.notificationBaseLine = y;
    }

    // 告知を表示
    public static void Notify(string content)
    {
        if (instance == null) { Debug.LogError("SystemMenu.Notify was called but instance == null."); return; }
        var note = NGUITools.AddChild(instance.notificationRoot, instance.notificationPrefab).GetComponent<SystemNotification>();
        note.Setup(instance.notificationBaseLine, content);

        // Drops destroyed notifications from the front, then raises each remaining one before
        // enqueuing the new note.
        while (instance.noteQueue.Count > 0 && !instance.noteQueue.Peek())
            instance.noteQueue.Dequeue();

        foreach (var n in instance.noteQueue)
            n.MoveUp();

        instance.noteQueue.Enqueue(note);
    }

    public static void Notify(string content, Color color)
    {
        if (instance == null) { Debug.LogError("SystemMenu.Notify was called but instance == null."); return; }
        var note = NGUITools.AddChild(instance.notificationRoot, instance.notificationPrefab).GetComponent<SystemNotification>();
        // Same as the other overload, with a line colour passed to Setup.
        note.Setup(instance.notificationBaseLine, content, color);

        while (instance.noteQueue.Count > 0 && !instance.noteQueue.Peek())
            instance.noteQueue.Dequeue();

        foreach (var n in instance.noteQueue)
            n.MoveUp();

        instance.noteQueue.Enqueue(note);
    }
}
