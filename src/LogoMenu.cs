/*
 * Shows the logo, checks for a newer version, and settles save-data state before moving to Title.
 * Start waits waitTime seconds of real time, or until Clicked is called, while a version text
 * download runs if the internet is reachable. It then waits for that download, and if
 * Version.IsDeprecated returns true it offers to open the download page and quit. Next, exactly
 * one of three branches may run: grants for an overridden save, the player-name dialog, or a
 * chapter unlock.
 */
using UnityEngine;
using System.Collections;
using System;

public class LogoMenu : MonoBehaviour {
  public GameObject backdropCamera;
  public AudioClip logoSE;
  public float waitTime;
  public GameObject dialog;
  public UIInput playerNameInput;

  public string versionTextURL;
  public string downloadPageURL;

  /// <summary>
  /// Set by Clicked. It cuts short only the logo wait; the version download is still awaited
  /// afterwards.
  /// </summary>
  private bool clicked;

  public void Clicked() {
    clicked = true;
  }

  /// <summary>
  /// A name that fails ValidatePlayerName gives a notice dialog and leaves the name dialog open.
  /// Otherwise the name is saved and the dialog hidden, which ends Start's wait loop.
  /// </summary>
  public void SubmitPlayerName() {
    string input = playerNameInput.value;
    if (!SaveData.ValidatePlayerName(input)) {
      SoundManager.NoticeSE();
      SystemMenu.ShowDialog("不正なプレイヤー名", "プレイヤー名を空白にすることは\nできません。");
      return;
    }
    SoundManager.DecideSE();
    SaveData.playerName = input;
    SaveData.Save();
    dialog.SetActive(false);
  }

  private IEnumerator Start() {
    // Keeps the backdrop camera alive across scene loads.
    DontDestroyOnLoad(backdropCamera);
    FadeManager.Fade(Color.clear, 0.0f);
    SoundManager.FadeOut(0.01f);
    SoundManager.PlaySE(logoSE);

    // Uses real time since startup. With a waitTime of 3, the logo ends three seconds after this
    // point unless clicked sooner.
    float endTime = Time.realtimeSinceStartup + waitTime;
    WWW connection = null;
    if (Application.internetReachability > NetworkReachability.NotReachable) {
      JALDADOR.Utils.Log("checking for update...");
      connection = new WWW(versionTextURL);
    }
    while (Time.realtimeSinceStartup < endTime && !clicked) {
      yield return null;
    }
    if (connection != null) {
      // Exits as soon as the download either finishes or reports an error; an error is only
      // logged.
      while (!connection.isDone && string.IsNullOrEmpty(connection.error)) {
        yield return null;
      }
      if (!string.IsNullOrEmpty(connection.error)) {
        Debug.LogWarning(connection.error);
      } else if (connection.isDone && Version.IsDeprecated(connection.text)) {
        SoundManager.SelectSE();
        bool wantUpdate = false;
        // Only the first button sets wantUpdate. The coroutine waits for the dialog to close
        // before reading it.
        SystemMenu.ShowYesNoDialog("バージョンアップ！", "新しいバージョンが公開されています。ゲームを\n終了して、ダウンロードページを開きますか？",
          "今すぐに", () => { wantUpdate = true; }, "また後で", null);
        while (SystemMenu.isDialogBusy) {
          yield return null;
        }
        if (wantUpdate) {
          Application.OpenURL(downloadPageURL);
          Application.Quit();
          yield break;
        }
      }
    }
    // The flag is cleared first, and everything granted in this branch is saved together at the
    // end.
    if (SaveData.isOverrided) {
      SaveData.isOverrided = false;

      // Each grant follows the same pattern: unlock, show a dialog, wait until it closes, then
      // pause 0.2 seconds before the next one.
      if (SaveData.IsAchivementOpen(3, 2, 1)) {
        SaveData.UnlockChar(new CharID(CharType.Reimu, 2), true);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "博麗霊夢★★が使用可能になりました。");
        while (SystemMenu.isDialogBusy) {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
        SaveData.UnlockChar(new CharID(CharType.Marisa, 2), true);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "霧雨魔理沙★★が使用可能になりました。");
        while (SystemMenu.isDialogBusy) {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }

      if (SaveData.IsAchivementOpen(4, 11, 8)) {
        SaveData.UnlockChar(new CharID(CharType.Udonge, 2), true);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "鈴仙・優曇華院・イナバ★★が使用可能に\nなりました。");
        while (SystemMenu.isDialogBusy) {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }

      if (SaveData.IsAchivementOpen(4, 11, 10)) {
        SaveData.UnlockChapter(5, 1, true);
        SoundManager.SelectSE();
        SystemMenu.ShowDialog("セーブデータ引き継ぎ", "シナリオ「緋風の章」がアンロックされました。");
        while (SystemMenu.isDialogBusy) {
          yield return null;
        }
        yield return new WaitForSeconds(0.2f);
      }

      // Recover stage content from old save
      if (SaveData.IsAchivementOpen(1, 2, 1)) {
        // These stage unlocks show no dialog and no pause, unlike the grants above.
        SaveData.UnlockStage("FoggyLake", true);
      }
      if (SaveData.IsAchivementOpen(1, 3, 1)) {
        SaveData.UnlockStage("Koumakan", true);
      }
      if (SaveData.IsAchivementOpen(1, 5, 1)) {
        SaveData.UnlockStage("Koumakan Hall", true);
      }
      if (SaveData.IsAchivementOpen(2, 2, 1)) {
        SaveData.UnlockStage("Alice House", true);
      }
      if (SaveData.IsAchivementOpen(2, 3, 1)) {
        SaveData.UnlockStage("Hakugyoku Stair", true);
      }
      if (SaveData.IsAchivementOpen(2, 6, 1)) {
        SaveData.UnlockStage("Hakugyoku Ro", true);
      }
      if (SaveData.IsAchivementOpen(4, 3, 1)) {
        SaveData.UnlockStage("Bamboo", true);
      }
      if (SaveData.IsAchivementOpen(4, 6, 1)) {
        SaveData.UnlockStage("Sunflower", true);
      }
      if (SaveData.IsAchivementOpen(4, 7, 1)) {
        SaveData.UnlockStage("Eientei", true);
      }
      if (SaveData.IsAchivementOpen(4, 11, 1)) {
        SaveData.UnlockStage("Moon", true);
      }
      SaveData.Save();
    } else if (!SaveData.ValidatePlayerName(SaveData.playerName)) {
      SoundManager.SelectSE();
      dialog.SetActive(true);
      while (dialog.activeSelf) {
        yield return null;
      }
    } else if (SaveData.IsAchivementOpen(5, 5, 10) && !SaveData.IsChapterUnlocked(6, 1)) {
      SaveData.UnlockChapter(6, 1, true);
      SoundManager.SelectSE();
      SystemMenu.ShowDialog("セーブデータ引き継ぎ", "シナリオ「地霊の章」がアンロックされました。");
      while (SystemMenu.isDialogBusy) {
        yield return null;
      }
      yield return new WaitForSeconds(0.2f);
    }

    StageDB.GotoScene("Title");
  }
}
