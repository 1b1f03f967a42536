/*
 * Runs the pre-battle matchup screen as one coroutine chain. Start waits for battleData to load
 * its characters and then calls Setup, which fills the team names, the party frames and the
 * yin/yan orb (onmyoDama) picker. Start then plays the VS intro with timed sounds. Online, a
 * 30-second countdown runs until the player decides or time runs out, and Decide hands off to
 * Exit. Exit syncs the choices, reveals the other side's orb, slows taikyokuRotator and fades to
 * white before the battle starts. Start counts the timer field down, and Exit uses whatever is
 * left of it as its network wait.
 */
using UnityEngine;
using System.Collections;

public class MatchingMenu : MonoBehaviour {
	public BattleData battleData;
	public UICamera uiCamera;

	public UILabel[] teamName;
	public MatchingPartyFrame[] partyFrame1;
	public MatchingPartyFrame[] partyFrame2;
	public AudioClip tweenSE;
	public UISprite vsMark;
	public UITexture vsFx;  // VSマークのエフェクト
	public ParticleSystem vsParticle;   // 火花エフェクト
	public AudioClip vsSE;

	// 太極図
	public AutoRotator taikyokuRotator;
	public UITweener taikyokuTweener;

	// ？？？キャラ用の顔アイコン(仮)
	public Texture2D unknownFaceIcon;


	public GameObject onmyoSelectGuide;
	public OnmyoSelectButton[] onmyoSelectButton;
	public GameObject[] onmyoSelectPulldown;
	public UITweener[] onmyoSelectFlash;
	public GameObject onmyoSelectPanel;
	public OnmyoSelectButton[] savedOnmyoDama;
	public AudioClip[] selectSE;

	public GameObject decideButton;
	public AudioClip decideSE;
	public UILabel timerLabel;
	/// <summary>
	/// Seconds left on the online countdown. Start writes it and Exit reads it. Offline it keeps
	/// its default value, because no countdown runs.
	/// </summary>
	float timer;

	/// <summary>
	/// Must run only after battleData.isLoaded, because it reads character statuses, and Start
	/// guarantees this. It leaves the decide button, the orb list and the timer hidden so that
	/// Start can show them later.
	/// </summary>
	void Setup ()
	{
		// The width is read before any text is set, so both team labels are fitted to the first
		// label's original width.
		int nameWidth = teamName[0].width;
		teamName[0].text = battleData.teamName[0];
		teamName[1].text = battleData.teamName[1];

		JALDADOR.Utils.AdjustLabelWidth(teamName[0], nameWidth);
		JALDADOR.Utils.AdjustLabelWidth(teamName[1], nameWidth);

		// Each frame pairs a leader with a fellow. Slots 0–5 fill team one's three frames in pairs
		// and slots 6–11 fill team two's. A frame given a null status hides itself.
		partyFrame1[0].Setup(battleData.GetCharStatus(0), battleData.GetCharStatus(1));
		partyFrame1[1].Setup(battleData.GetCharStatus(2), battleData.GetCharStatus(3));
		partyFrame1[2].Setup(battleData.GetCharStatus(4), battleData.GetCharStatus(5));
		partyFrame2[0].Setup(battleData.GetCharStatus(6), battleData.GetCharStatus(7));
		partyFrame2[1].Setup(battleData.GetCharStatus(8), battleData.GetCharStatus(9));
		partyFrame2[2].Setup(battleData.GetCharStatus(10), battleData.GetCharStatus(11));

		if (EventManager.exists)
		{
			EventManager eventManager = EventManager.instance;
			// For scenario 6, chapters 1 to 3, the second member of team two's last frame gets the
			// placeholder face and name instead of the real ones.
			if (eventManager.scenarioID == 6 && 1 <= eventManager.chapterID && eventManager.chapterID <= 3)
			{
				// 迦陵を？？？に
				partyFrame2[2].facePanel[1].mainTexture = unknownFaceIcon;
				partyFrame2[2].charName[1].text = "？？？";
			}
		}


		// 陰陽玉の仕掛けのセットアップ
		if (battleData.controllerType < BattleData.ControllerType.Spectator)
		{
			// Controller types ordered before Spectator control a team. ownerTeam is 0 or 1 and
			// enemyTeam is the other one, so owner 1 gives enemy 0.
			int ownerTeam = battleData.controllerTeamID;
			int enemyTeam = 1 - ownerTeam;

			int lastSlot = SaveData.lastSelectedOnmyoSlot;
			// When no slot was chosen before (a negative index) or in the demo build, the owner's
			// picker is hidden and both halves of the owner's orb are set to -1.
			if (lastSlot < 0 || Version.isDemo)
			{
				// 使用できる陰陽玉がない（初回帰省後にゲームを始めた時）
				onmyoSelectButton[ownerTeam].gameObject.SetActive(false);
				onmyoSelectPulldown[ownerTeam].SetActive(false);
				battleData.onmyoDama[ownerTeam].yin = -1;	// None
				battleData.onmyoDama[ownerTeam].yan = -1;	// None
			}
			else
			{
				OnmyoDama onmyoDama = SaveData.GetOnmyoDama(lastSlot);
				battleData.onmyoDama[ownerTeam].yin = onmyoDama.yin;
				battleData.onmyoDama[ownerTeam].yan = onmyoDama.yan;
				// For team 1, the panel's position is negated through the origin and the guide is
				// mirrored on x, with its z forced to 0.
				if (ownerTeam > 0)
				{
					// 0チーム側が不利なので、位置を入れ替え
					onmyoSelectPanel.transform.position *= -1;
					onmyoSelectGuide.transform.position = new Vector3(
						-onmyoSelectGuide.transform.position.x,
						onmyoSelectGuide.transform.position.y, 0);
				}
				onmyoSelectGuide.SetActive(true);
				// Clicking the owner's button toggles the saved-orb panel, playing selectSE[0]
				// when it opens and selectSE[1] when it closes.
				onmyoSelectButton[ownerTeam].Setup(onmyoDama, lastSlot, delegate(OnmyoSelectButton caller) {
					if (onmyoSelectPanel.activeSelf)
					{
						onmyoSelectPanel.SetActive(false);
						SoundManager.PlaySE(selectSE[1]);
					}
					else
					{
						onmyoSelectPanel.SetActive(true);
						SoundManager.PlaySE(selectSE[0]);
					}
				});
				// With hoverSE cleared, OnHover's test fails and the owner's button makes no hover
				// sound.
				onmyoSelectButton[ownerTeam].hoverSE = null;

				// Non-empty save slots are packed into consecutive list entries. With slots 0 and
				// 2 filled, entries 0 and 1 show slots 0 and 2, and each entry keeps its real slot
				// in caller.index.
				int itemIndex = 0;
				for (int i = 0; i < SaveData.OnmyoDamaCount; i++)
				{
					onmyoDama = SaveData.GetOnmyoDama(i);
					if (onmyoDama == null)
					{
						continue;
					}
					// Picking an entry records its slot as the last selected and copies both
					// halves into battleData for ownerTeam. It then refreshes the owner's button,
					// whose toggle callback survives because the 2-argument Setup does not replace
					// it, and closes the panel with selectSE[2].
					savedOnmyoDama[itemIndex].Setup(onmyoDama, i, delegate(OnmyoSelectButton caller) {
						// 現在のセーブデータを更新
						SaveData.lastSelectedOnmyoSlot = caller.index;
						// バトルデータを更新
						battleData.onmyoDama[ownerTeam].yin = caller.onmyoDama.yin;
						battleData.onmyoDama[ownerTeam].yan = caller.onmyoDama.yan;
						// 表示を更新
						onmyoSelectButton[ownerTeam].Setup(caller.onmyoDama, caller.index);
						// リストを閉じる
						onmyoSelectPanel.SetActive(false);
						SoundManager.PlaySE(selectSE[2]);
					});
					itemIndex++;
				}

				// あまった保存枠を非表示に
				for (int i = itemIndex; i < SaveData.OnmyoDamaCount; i++)
				{
					// Entries from itemIndex onward are unused and hidden. With 2 of 3 slots
					// filled, only entry 2 is hidden.
					savedOnmyoDama[i].gameObject.SetActive(false);
				}
			}

			// The enemy button stays visible only when both enemy halves are non-negative. Either
			// way it is made inert, so only the owner's side can change.
			if (battleData.onmyoDama[enemyTeam].yin < 0 || battleData.onmyoDama[enemyTeam].yan < 0)
			{
				// OnmyoDamaが未登録のため非表示に
				onmyoSelectButton[enemyTeam].gameObject.SetActive(false);
			}
			onmyoSelectPulldown[enemyTeam].SetActive(false);
			onmyoSelectButton[enemyTeam].Disable();
		}
		else
		{
			// A spectator can change neither side.
			onmyoSelectButton[0].Disable();
			onmyoSelectButton[1].Disable();
			onmyoSelectPulldown[0].SetActive(false);
			onmyoSelectPulldown[1].SetActive(false);
		}
		decideButton.SetActive(false);
		onmyoSelectPanel.SetActive(false);
		timerLabel.gameObject.SetActive(false);
	}

	IEnumerator Start ()
	{
		SoundManager.StartDefaultBGM(0.1f);
		// If characters are not loaded yet, loading starts here and the coroutine polls once per
		// frame until it completes, so Setup always sees loaded data.
		if (!battleData.isLoaded)
		{
			// LoadCharはこのタイミングで動かすのがベスト
			battleData.LoadChar(this);
			while (!battleData.isLoaded)
			{
				yield return null;
			}
		}
		Setup();
		FadeManager.Fade(Color.clear);

		if (NetworkManager.isOnline)
		{
			// 余裕をもって10秒待つ
			NetworkManager.WaitForOtherPlayers(10);
			while (NetworkManager.isBusy) yield return null;
		}

		yield return null;
		foreach (UITweener tweener in vsMark.GetComponents<UITweener>())
		{
			tweener.PlayForward();
		}
		foreach (UITweener tweener in vsFx.GetComponents<UITweener>())
		{
			tweener.PlayForward();
		}
		foreach (MatchingPartyFrame pf in partyFrame1)
		{
			pf.tweener.PlayForward();
		}
		foreach (MatchingPartyFrame pf in partyFrame2)
		{
			pf.tweener.PlayForward();
		}
		// Sound timeline once the tweens start: at 1 s a tween sound plays if either first frame
		// is shown. At 1.1 s the VS sound and a tween sound play. At 1.2 s a tween sound plays if
		// either third frame is shown, and the sparks start at 1.4 s.
		yield return new WaitForSeconds(1);
		if (partyFrame1[0].gameObject.activeSelf || partyFrame2[0].gameObject.activeSelf)
		{
			SoundManager.PlaySE(tweenSE);
		}
		yield return new WaitForSeconds(0.1f);
		SoundManager.PlaySE(vsSE);
		SoundManager.PlaySE(tweenSE);
		yield return new WaitForSeconds(0.1f);
		if (partyFrame1[2].gameObject.activeSelf || partyFrame2[2].gameObject.activeSelf)
		{
			SoundManager.PlaySE(tweenSE);
		}
		yield return new WaitForSeconds(0.2f);

		// A render queue of 5000 draws the sparks after materials with lower queues, so they
		// appear on top.
		vsParticle.renderer.material.renderQueue = 5000;
		vsParticle.Play();

		// Online the countdown starts at 30 s. Spectators get no decide button and go straight to
		// Exit.
		if (NetworkManager.isOnline)
		{
			timer = 30;
			if (battleData.controllerType < BattleData.ControllerType.Spectator)
			{
				decideButton.SetActive(true);
			}
			else
			{
				// 対人陣の場合ボタン操作なしですぐ終えて良い
				StartCoroutine(Exit());
			}
			// The label shows whole seconds rounded up, so 29.3 s displays 30 and 0.2 s displays
			// 1.
			timerLabel.text = Mathf.CeilToInt(timer).ToString();
			timerLabel.gameObject.SetActive(true);
			// The loop also ends when Exit hides the timer label, which stops the countdown early
			// after a decision.
			while (timer > 0 && timerLabel.gameObject.activeSelf)
			{
				yield return null;
				timer -= Time.deltaTime;
				timerLabel.text = Mathf.CeilToInt(timer).ToString();
			}
			// If time ran out with the decide button still shown, the choice is confirmed
			// automatically. After a manual Decide the button is already hidden, so Decide does
			// not run twice.
			if (decideButton.activeSelf)
			{
				Decide();
			}
		}
		else
		{
			// またの名をチュートリアル用
			decideButton.SetActive(true);
		}
	}

	/// <summary>
	/// Hides and locks every orb control on both sides, so nothing can change after the decision,
	/// then starts Exit.
	/// </summary>
	public void Decide ()
	{
		decideButton.SetActive(false);
		onmyoSelectGuide.SetActive(false);
		onmyoSelectPanel.SetActive(false);
		onmyoSelectButton[0].Disable();
		onmyoSelectButton[1].Disable();
		onmyoSelectPulldown[0].SetActive(false);
		onmyoSelectPulldown[1].SetActive(false);
		StartCoroutine(Exit());
	}

	private IEnumerator Exit ()
	{
		// Online, players send their orb choice, then everyone waits for up to the remaining
		// countdown plus one second. Deciding with 12.4 s left allows 13.4 s for the peers.
		if (NetworkManager.isOnline)
		{
			if (battleData.controllerType < BattleData.ControllerType.Spectator)
			{
				NetworkManager.SyncOnmyoDama();
			}
			NetworkManager.WaitForOtherPlayers(timer + 1);
			while (NetworkManager.isBusy) yield return null;
		}
		// Hiding the label also ends Start's countdown loop.
		timerLabel.gameObject.SetActive(false);
		if (battleData.controllerType < BattleData.ControllerType.Spectator)
		{
			int enemyTeam = 1 - battleData.controllerTeamID;
			// The reveal Setup hides the button for a -1 choice and shows '？？？' for both halves on
			// null. Otherwise it shows only the yan name.
			onmyoSelectButton[enemyTeam].Setup(battleData.onmyoDama[enemyTeam]);
		}
		else
		{
			onmyoSelectButton[0].Setup(battleData.onmyoDama[0]);
			onmyoSelectButton[1].Setup(battleData.onmyoDama[1]);
		}
		// Only buttons that are still shown get the flash.
		for (int i = 0; i < 2; i++)
		{
			if (onmyoSelectButton[i].gameObject.activeSelf)
			{
				onmyoSelectFlash[i].PlayForward();
			}
		}
		SoundManager.PlaySE(decideSE);

		// The rotator slows by 100 per second for 1.5 s, about 150 in total. It then slows by 300
		// per second for 1 s, about 450 below its starting speed overall.
		float endTime = Time.time + 1.5f;
		while (Time.time < endTime)
		{
			taikyokuRotator.speed -= Time.deltaTime * 100;
			yield return null;
		}

		taikyokuTweener.PlayForward();
		foreach (UITweener tweener in vsMark.GetComponents<UITweener>())
		{
			tweener.PlayReverse();
		}
		foreach (UITweener tweener in uiCamera.GetComponents<UITweener>())
		{
			tweener.PlayForward();
		}

		endTime = Time.time + 1;
		while (Time.time < endTime)
		{
			taikyokuRotator.speed -= Time.deltaTime * 300;
			yield return null;
		}

		// Online the battle starts without waiting for the white fade. Offline the scene loads
		// only once the fade has finished.
		FadeManager.Fade(Color.white);

		if (NetworkManager.isOnline)
		{
			NetworkManager.StartBattle();
		}
		else
		{
			while (FadeManager.isFading)
			{
				yield return null;
			}
			StageDB.GotoScene(battleData.sceneName);
		}
	}
}
