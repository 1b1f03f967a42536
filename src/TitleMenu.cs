/*
 * Title screen. Each public method is a button handler that either plays the decide sound and
 * loads a scene, or, when the mode is locked by save progress or the demo build, plays the notice
 * sound and shows a dialog explaining the requirement. Start resets battleData, shows the version
 * and greys out buttons for locked modes.
 */
using UnityEngine;
using System.Collections;

public class TitleMenu : MonoBehaviour
{
    public BattleData battleData;
    public UILabel version;
    public UIButton partyButton;
    public UIButton networkButton;
    public UIButton challengeButton;
    public UIButton onmyoButton;

    // シナリオモード
    public void GotoScenario()
    {
        SoundManager.DecideSE();
        StageDB.GotoScene("Scenario");
    }

    // チャレンジモード
    public void GotoChallengeMode()
    {
        if (!SaveData.IsChallengeModeUnlocked())
        {
            SoundManager.NoticeSE();
            SystemMenu.ShowDialog("選択不可能", "チャレンジモードは、シナリオ「地霊の章」の\nチャプター４をクリアするまで選択できません。");
        }
        else
        {
            SoundManager.DecideSE();
            StageDB.GotoScene("Challenge");
        }
    }

    // パーティ編成
    public void OpenParty()
    {
        if (!SaveData.IsPartyBuildUnlocked())
        {
            SoundManager.NoticeSE();
            SystemMenu.ShowDialog("選択不可能", "シナリオ「紅魔の章」のチャプター４をクリアして、\nパーティ編成画面が解放されるまで選択できません。");
        }
        else
        {
            SoundManager.DecideSE();
            StageDB.GotoScene("Party");
        }
    }

    // ネットワーク
    public void GotoNetwork()
    {
        // Network play uses the party-build unlock, the same as OpenParty.
        if (!SaveData.IsPartyBuildUnlocked())
        {
            SoundManager.NoticeSE();
            SystemMenu.ShowDialog("選択不可能", "通信対戦は、シナリオ「紅魔の章」のチャプター４を\nクリアして、パーティ編成画面が解放されるまで選択\nできません。");
        }
        else
        {
            SoundManager.DecideSE();
            StageDB.GotoScene("Lobby");
        }
    }

    // 陰陽玉
    public void OpenOnmyo()
    {
        // The demo check runs first, so a demo build shows the demo message even when the unlock
        // is met.
        if (Version.isDemo)
        {
            SoundManager.NoticeSE();
            SystemMenu.ShowDialog("使用不可能", "体験版では使用できません");
        }
        else if (!SaveData.IsOnmyoBuildUnlocked())
        {
            SoundManager.NoticeSE();
            SystemMenu.ShowDialog("選択不可能", "シナリオ「永花の章」のチャプター１をクリアして、\n陰陽玉を手に入れてからでなければ選択できません。");
        }
        else
        {
            SoundManager.DecideSE();
            StageDB.GotoScene("Onmyo");
        }
    }

    public void OpenConfig()
    {
        SoundManager.DecideSE();
        StageDB.GotoScene("Config");
    }

    IEnumerator Start()
    {
        SoundManager.StartDefaultBGM();

        FadeManager.Fade(Color.clear);

        // Resets the shared battleData to local single-test play with Player1 controls.
        battleData.gameMode = BattleData.GameMode.SingleTest;
        battleData.controllerType = BattleData.ControllerType.Player1;

        // Beta versions show the raw version string, and others get a leading v.
        if (Version.isBeta)
        {
            version.text = Version.version;
        }
        else
        {
            version.text = "v" + Version.version;
        }

        // ボタン色
        if (!SaveData.IsPartyBuildUnlocked())
            networkButton.defaultColor = networkButton.pressed = networkButton.hover =
            partyButton.defaultColor = partyButton.pressed = partyButton.hover = Color.grey;

        if (!SaveData.IsOnmyoBuildUnlocked())
            onmyoButton.defaultColor = onmyoButton.pressed = onmyoButton.hover = Color.grey;

        if (!SaveData.IsChallengeModeUnlocked())
            challengeButton.defaultColor = challengeButton.pressed = challengeButton.hover = Color.grey;

        // Start ends at once unless the previous scene was Logo, in which case it waits 5 seconds
        // before ending.
        if (StageDB.previousSceneName != "Logo")
            yield break;

        yield return new WaitForSeconds(5);
    }
}
