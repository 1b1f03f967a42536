/*
 * Runs the single-player scenario wheel in two modes: currentChapterID 0 means scenario selection,
 * and any other value means the chapters of currentScenarioID are open. WheelUp, WheelDown,
 * SelectScenario and SelectChapter change the IDs, then the RotateWheel methods turn the wheel 30
 * degrees per step and recolor the panels. SetupChapterInfo refreshes the title, stage, typed-out
 * description, tutorial sprite and achievement flags. Awake seeds both IDs from the EventManager
 * singleton, creating it if needed, and Decide hands them back to it to begin the event. IDs are
 * 1-based and index arrays as ID - 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JALDADOR;

public class ScenarioMenu : MonoBehaviour
{
	public BattleData battleData;
	public EventDB eventDB;
	public StageDB stageDB;
	public GameObject eventManagerPrefab;
	public AudioClip wheelSE;
	public GameObject wheelRoot;
	public UIButton wheelUp;
	public UIButton wheelDown;
	public UIButton wheelClose;
	public ScenarioPanel[] scenarioPanel;
	public int currentScenarioID { get; private set; }
	public int currentChapterID { get; private set; }
	public int currentTriggerIndex { get; private set; }
	public AudioClip newChapterSE;
	public GameObject newSignPrefab;
	public UITweener chapterInfoTween;
	public UISprite scenarioTitle;
	public string[] scenarioTitleSpriteName;
	public UISprite stageNamePanel;
	public float textPlotDelay;
	public UILabel chapterDesc;
	public UISprite tutorialDisp;
	public UILabel eventProgress;
	public GameObject eventFlagSelector;
	public UIButton[] eventFlags;
	public string[] eventFlagSpriteName;
	public GameObject eventFaceTitle;
	public UITexture[] eventFaceIcons;
	/// <summary>
	/// Holds the running description coroutine so SetupChapterInfo can stop it before starting
	/// another. Without this, two plotters would append to the same label.
	/// </summary>
	private IEnumerator textPlotter;

	private bool isScenarioSelectMode {
		// Chapter ID 0 is the "no chapter open" value, and CloseChapterPanel sets it.
		get { return currentChapterID == 0; }
	}

	private ScenarioPanel currentScenarioPanel {
		// Scenario ID 1 maps to index 0; an ID of 0 here would throw.
		get { return scenarioPanel [currentScenarioID - 1]; }
	}

	private void RotateWheelToCurrentScenario(bool tween)
	{
		// Up stays enabled until the last scenario and down until the first, matching the clamps
		// in WheelUp and WheelDown.
		wheelUp.isEnabled   = currentScenarioID < scenarioPanel.Length;
		wheelDown.isEnabled = currentScenarioID > 1;

		foreach (var panel in scenarioPanel) {
			// When tweening, the current panel's color tween plays forward and every other panel's
			// plays in reverse; without tweening, colors are set directly.
			if (tween) {
				if (panel.scenarioID == currentScenarioID) {
					panel.tween.PlayForward ();
				} else {
					panel.tween.PlayReverse ();
				}
			} else {
				panel.sprite.color = panel.scenarioID == currentScenarioID ? Color.white : Color.gray;
			}
		}

		// Each scenario is -30 degrees from the previous one, so scenario 4 gives -90. When
		// tweening, targets below -180 wrap by 360, so scenario 8 goes from -210 to 150.
		float toAngle = -30 * (float)(currentScenarioID - 1);
		if (tween) {
			if (toAngle < -180f)
				toAngle += 360f;
			SoundManager.PlaySE (wheelSE);
			// Stopping first keeps an earlier rotation tween from competing with the new one when
			// the wheel is stepped quickly.
			iTween.Stop (wheelRoot);
			iTween.RotateTo (wheelRoot, iTween.Hash (
				"z", toAngle,
				"islocal", true,
				"easetype", iTween.EaseType.easeOutQuart,
				"time", 0.2f
			));
		} else {
			wheelRoot.transform.localRotation = Quaternion.Euler (0f, 0f, toAngle);
		}
	}

	private void RotateWheelToCurrentChapter(bool tween)
	{
		// Chapter navigation is bounded by numAvairable, the unlocked chapter count read by
		// ScenarioPanel.
		wheelUp.isEnabled   = currentChapterID < currentScenarioPanel.numAvairable;
		wheelDown.isEnabled = currentChapterID > 1;

		foreach (var panel in currentScenarioPanel.chapters) {
			// Chapters beyond numAvairable are inactive and skipped.
			if (!panel.gameObject.activeSelf)
				continue;

			if (tween) {
				if (panel.chapterID == currentChapterID) {
					panel.tween.PlayForward ();
				} else {
					panel.tween.PlayReverse ();
				}
			} else {
				panel.sprite.color = panel.chapterID == currentChapterID ? Color.white : Color.gray;
			}
		}

		// The chapter ring continues from the scenario's angle: scenario 2, chapter 3 gives -30 ×
		// 3 = -90, and scenario 1, chapter 1 gives 0.
		float toAngle = -30 * (float)(currentScenarioID + currentChapterID - 2);
		if (tween) {
			if (toAngle < -180f)
				toAngle += 360f;
			SoundManager.PlaySE (wheelSE);
			iTween.Stop (wheelRoot);
			iTween.RotateTo (wheelRoot, iTween.Hash (
				"z", toAngle,
				"islocal", true,
				"easetype", iTween.EaseType.easeOutQuart,
				"time", 0.2f
			));
		} else {
			wheelRoot.transform.localRotation = Quaternion.Euler (0f, 0f, toAngle);
		}
	}

	private void OpenChapterPanel(bool tween)
	{
		wheelUp.isEnabled   = currentChapterID < currentScenarioPanel.numAvairable;
		wheelDown.isEnabled = currentChapterID > 1;
		wheelClose.gameObject.SetActive (true);
		SetupChapterInfo (tween);

		// Only the first numAvairable chapters are activated, and chapter slot i ends at 30 × i
		// degrees.
		int i = 0;
		foreach (var panel in currentScenarioPanel.chapters) {
			if (i < currentScenarioPanel.numAvairable) {
				panel.gameObject.SetActive (true);
				// When animated, each non-current chapter starts at the current chapter's angle,
				// 30 × (chapter - 1), and rotates by the difference. With current chapter 3, index
				// 0 starts at 60 and adds -60. These panels draw at depth 1, below the current one
				// at depth 2.
				if (tween && panel.chapterID != currentChapterID) {
					int fromAngle = 30 * (currentChapterID - 1);
					panel.sprite.depth = 1;
					panel.transform.parent.localRotation = Quaternion.Euler (0f, 0f, (float)fromAngle);
					iTween.Stop (panel.transform.parent.gameObject);
					iTween.RotateAdd (panel.transform.parent.gameObject, iTween.Hash (
						"z", 30 * i - fromAngle,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutQuart,
						"time", 0.5f
					));
				} else {
					panel.sprite.depth = 2;
					panel.transform.parent.localRotation = Quaternion.Euler (0f, 0f, 30 * (float)i);
				}
			}
			i++;
		}

		// Scenario panels are hidden only after the chapters are placed.
		foreach (var panel in scenarioPanel) {
			panel.gameObject.SetActive (false);
		}
	}

	private void CloseChapterPanel()
	{
		SoundManager.CancelSE ();
		// Saving the chapter lets SelectScenario reopen it later; setting the ID to 0 returns to
		// scenario mode.
		currentScenarioPanel.lastSelectedChapterID = currentChapterID;
		currentChapterID = 0;
		wheelUp.isEnabled   = currentScenarioID < scenarioPanel.Length;
		wheelDown.isEnabled = currentScenarioID > 1;
		wheelClose.gameObject.SetActive (false);

		chapterInfoTween.PlayReverse ();
		// Resetting the pivots lets the next OpenChapterPanel start from identity.
		foreach (var panel in currentScenarioPanel.chapters) {
			panel.gameObject.SetActive (false);
			panel.transform.parent.localRotation = Quaternion.identity;
		}
		foreach (var panel in scenarioPanel) {
			panel.gameObject.SetActive (true);
			// Other scenarios rotate from the current scenario's angle to their own slot at 30 ×
			// (ID - 1). Depth drops by 2 per step of distance, so at distance 1 the sprite is 15
			// and the lock is 16; the current panel gets 19 and 20. The lock always draws one
			// above its sprite.
			if (panel.scenarioID != currentScenarioID) {
				var diff = Mathf.Abs (panel.scenarioID - currentScenarioID);
				var fromAngle = 30 * (currentScenarioID - 1);
				panel.sprite.depth = 17 - diff * 2;
				panel.locked.depth = 18 - diff * 2;
				panel.transform.parent.localRotation = Quaternion.Euler (0f, 0f, 30 * (float)(panel.scenarioID - 1));
				iTween.Stop(panel.transform.parent.gameObject);
				iTween.RotateFrom (panel.transform.parent.gameObject, iTween.Hash (
					"z", fromAngle,
					"islocal", true,
					"easetype", iTween.EaseType.easeOutQuart,
					"time", 0.5f
				));
			} else {
				panel.sprite.depth = 19;
				panel.locked.depth = 20;
			}
		}
		// Snaps the wheel and colors directly, with no rotation tween or wheel sound.
		RotateWheelToCurrentScenario (false);
	}

	public void WheelUp()
	{
		if (isScenarioSelectMode) {
			currentScenarioID++;
			// An increment past the last ID is pulled back to scenarioPanel.Length; in chapter
			// mode the ID is clamped to numAvairable instead.
			if (currentScenarioID >= scenarioPanel.Length) {
				currentScenarioID = scenarioPanel.Length;
			}
			RotateWheelToCurrentScenario (true);
		} else {
			currentChapterID++;
			if (currentChapterID >= currentScenarioPanel.numAvairable) {
				currentChapterID = currentScenarioPanel.numAvairable;
			}
			// Refreshes the info without replaying chapterInfoTween, which is already showing.
			SetupChapterInfo (false);
			RotateWheelToCurrentChapter (true);
		}
	}

	public void WheelDown()
	{
		if (isScenarioSelectMode) {
			currentScenarioID--;
			if (currentScenarioID <= 1) {
				currentScenarioID = 1;
			}
			RotateWheelToCurrentScenario (true);
		} else {
			currentChapterID--;
			if (currentChapterID <= 1) {
				currentChapterID = 1;
			}
			SetupChapterInfo (false);
			RotateWheelToCurrentChapter (true);
		}
	}

	public void WheelClose()
	{
		CloseChapterPanel ();
	}

	public void SelectScenario(int scenarioID)
	{
		// In chapter mode, any scenario click closes the chapters. A different scenario only
		// rotates into place. The current scenario, if enabled, opens at its saved chapter or at
		// chapter 1. A locked current scenario shakes and plays the notice sound.
		if (isScenarioSelectMode == false) {
			CloseChapterPanel ();
		} else if (currentScenarioID != scenarioID) {
			currentScenarioID = scenarioID;
			RotateWheelToCurrentScenario (true);
		} else if (currentScenarioPanel.isEnable) {
			SoundManager.DecideSE ();
			if (currentScenarioPanel.lastSelectedChapterID > 0) {
				currentChapterID = currentScenarioPanel.lastSelectedChapterID;
			} else {
				currentChapterID = 1;
			}
			OpenChapterPanel (true);
			RotateWheelToCurrentChapter (false);
		} else{
			SoundManager.NoticeSE ();
			iTween.ShakePosition (currentScenarioPanel.transform.parent.gameObject, iTween.Hash (
				"x", 5,
				"y", 5,
				"islocal", true,
				"time", 0.2f
			));
		}
	}

	public void SelectChapter(int chapterID)
	{
		if (currentChapterID != chapterID) {
			currentChapterID = chapterID;
			SetupChapterInfo (false);
			RotateWheelToCurrentChapter (true);
		}
	}

	public void SelectEventFlag(GameObject go)
	{
		// The selector shows only if the chapter has achievements. The flag's GameObject name is
		// parsed as its 1-based number, so flag "3" gives trigger index 2, and a non-numeric name
		// makes int.Parse throw.
		eventFlagSelector.SetActive (eventDB.GetAchivementCount (currentScenarioID, currentChapterID) != 0);
		eventFlagSelector.transform.position = go.transform.position;
		currentTriggerIndex = int.Parse (go.name) - 1;

		// A chapter without flags has no event characters to ask for.
		var charIDArray = eventFlagSelector.activeSelf ? eventDB.GetEventChar (currentScenarioID, currentChapterID, currentTriggerIndex) : new CharID[]{};
		eventFaceTitle.SetActive (charIDArray.Length > 0);
		// Fills at most four face slots. Characters past the fourth are ignored, and unused slots
		// or characters with no status hide the icon's parent.
		for (var i = 0; i < 4; i++) {
			if (i < charIDArray.Length) {
				var charID = charIDArray [i];
				if (charID.rank < 0)
					charID.rank = 0;
				var status = battleData.charDB.GetCharStatus (charIDArray [i]);
				if (status != null) {
					eventFaceIcons [i].transform.parent.gameObject.SetActive (true);
					eventFaceIcons [i].mainTexture = status.faceIcon;
				} else {
					eventFaceIcons [i].transform.parent.gameObject.SetActive (false);
				}
			} else {
				eventFaceIcons [i].transform.parent.gameObject.SetActive (false);
			}
		}
	}

	public void Decide()
	{
		// In scenario mode this acts like clicking the current scenario; in chapter mode it passes
		// both IDs to EventManager and begins the event.
		if (isScenarioSelectMode) {
			SelectScenario (currentScenarioID);
		} else {
			SoundManager.DecideSE ();
			EventManager.instance.scenarioID = currentScenarioID;
			EventManager.instance.chapterID  = currentChapterID;
			EventManager.instance.Begin ();
		}
	}

	public void Back()
	{
		// Steps back one level: chapter mode goes through SelectScenario, which closes the panel,
		// and scenario mode shuts down EventManager and loads Title.
		if (isScenarioSelectMode) {
			SoundManager.CancelSE ();
			EventManager.Shutdown ();
			StageDB.GotoScene ("Title");
		} else {
			SelectScenario (currentScenarioID);
		}
	}

	/// <summary>
	/// Types the text one character at a time. Ordinary characters wait delay, while 、 … and ・ wait
	/// 5 × delay and 。 waits 10 × delay.
	/// </summary>
	private IEnumerator PlotText(UILabel label, string text, float delay)
	{
		label.text = string.Empty;
		for (var i = 0; i < text.Length; i++) {
			var c = text[i];
			var nextChar = i < (text.Length - 1) ? text[i + 1] : '\0';
			label.text += c;
			switch (c) {
			case '、':
			case '…':
			case '・':
				yield return new WaitForSeconds (delay * 5f);
				break;
			case '。':
				yield return new WaitForSeconds (delay * 10f);
				break;
			// A ！ or ？ followed by the other mark gets no wait, so "！？" pauses only after the ？. A
			// closing ） next gets a normal delay, and anything else, including the end of the text
			// ('\0'), gets 10 × delay.
			case '！':
				if (nextChar == '？')
					break;
				if (nextChar == '）')
					yield return new WaitForSeconds (delay);
				else
					yield return new WaitForSeconds (delay * 10f);
				break;
			case '？':
				if (nextChar == '！')
					break;
				if (nextChar == '）')
					yield return new WaitForSeconds (delay);
				else
					yield return new WaitForSeconds (delay * 10f);
				break;
			default:
				yield return new WaitForSeconds (delay);
				break;
			}
		}
	}

	private void SetupChapterInfo(bool tween)
	{
		// Called on every chapter change; the tween flag matters only when the panel opens.
		if (tween)
			chapterInfoTween.PlayForward ();

		scenarioTitle.spriteName = scenarioTitleSpriteName [currentScenarioID - 1];
		var chapterData = eventDB.GetChapterData (currentScenarioID, currentChapterID);
		// The chapter's scene name selects the stage whose name sprite is shown.
		var stageData = stageDB [chapterData.sceneName];
		stageNamePanel.spriteName = stageData.stageSpriteName;
		if (textPlotter != null)
			StopCoroutine (textPlotter);
		textPlotter = PlotText (chapterDesc, chapterData.chapterDesc, textPlotDelay);
		StartCoroutine (textPlotter);
		if (chapterData.tutorial > 0) {
			tutorialDisp.spriteName = "tutorial " + chapterData.tutorial;
			tutorialDisp.gameObject.SetActive (true);
		} else {
			tutorialDisp.gameObject.SetActive (false);
		}
		// Progress is a fraction floored to a whole percent, so 0.875 shows 87.
		eventProgress.text = Mathf.FloorToInt (eventDB.GetAchivementProgress (currentScenarioID, currentChapterID) * 100).ToString ();
		// Selecting the first flag refreshes the selector and face icons for the new chapter.
		SelectEventFlag (eventFlags [0].gameObject);
		var achivements = eventDB.GetAchivementCount (currentScenarioID, currentChapterID);
		// Of the ten flag buttons, the first achievement-count ones are shown. Sprites 0 and 1 are
		// used when the achievement is not open and 2 and 3 when it is; achievement numbers are
		// 1-based, hence i + 1.
		for (var i = 0; i < 10; i++) {
			if (i < achivements) {
				if (!SaveData.IsAchivementOpen (currentScenarioID, currentChapterID, i + 1)) {
					eventFlags [i].normalSprite = eventFlagSpriteName [0];
					eventFlags [i].hoverSprite  = eventFlagSpriteName [1];
				} else {
					eventFlags [i].normalSprite = eventFlagSpriteName [2];
					eventFlags [i].hoverSprite  = eventFlagSpriteName [3];
				}
				eventFlags [i].gameObject.SetActive (true);
			} else {
				eventFlags [i].gameObject.SetActive (false);
			}
		}
	}

	void Awake ()
	{
		battleData.gameMode = BattleData.GameMode.SingleScenario;

		// An existing EventManager has any loaded event unloaded first; otherwise a new one is
		// instantiated from the prefab. Either way, its IDs set the menu's starting mode.
		if (EventManager.exists) {
			if (EventManager.instance.isLoaded) {
				EventManager.instance.UnloadEvent ();
			}
			Resources.UnloadUnusedAssets ();
		} else {
			Instantiate (eventManagerPrefab);
		}
		currentScenarioID = EventManager.instance.scenarioID;
		currentChapterID  = EventManager.instance.chapterID;
	}

	void Start ()
	{
		SoundManager.StartDefaultBGM ();
		FadeManager.Fade (Color.clear);

		if (isScenarioSelectMode) {
			var last = eventDB.GetScenarioCount ();
			// The last scenario gets a new sign only when its first chapter is unlocked and its
			// second is not.
			if (SaveData.IsChapterUnlocked (last, 1) && !SaveData.IsChapterUnlocked (last, 2)) {
				NGUITools.AddChild(scenarioPanel [last - 1].gameObject, newSignPrefab);
			}
			wheelDown.isEnabled = false;
			wheelClose.gameObject.SetActive (false);
			chapterInfoTween.ResetToBeginning ();
			RotateWheelToCurrentScenario (false);
		} else {
			GameObject go = null;
			// If the next chapter is unlocked but WasChapterUnlocked is false, it is marked
			// through ObsoleteChapter, gets a new sign, and becomes current.
			// chapters[currentChapterID] is that next chapter because the array is 0-based.
			if (currentChapterID < eventDB.GetChapterCount (currentScenarioID) &&
				SaveData.IsChapterUnlocked (currentScenarioID, currentChapterID + 1) &&
				!SaveData.WasChapterUnlocked (currentScenarioID, currentChapterID + 1)) {
				SaveData.ObsoleteChapter (currentScenarioID, currentChapterID + 1);
				go = NGUITools.AddChild(scenarioPanel [currentScenarioID - 1].chapters [currentChapterID].gameObject, newSignPrefab);
				currentChapterID++;
				SoundManager.PlaySE (newChapterSE);
			}
			OpenChapterPanel (false);
			RotateWheelToCurrentChapter (false);
			// The particles play only after OpenChapterPanel has activated the chapter tiles.
			if (go != null) { // 新チャプターの場合，パーティクル演出を追加
				go.GetComponentInChildren<ParticleSystem>().Play ();
			}
		}
	}
}
