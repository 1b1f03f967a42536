/*
 * Lets the player pick a battle stage. StartSelectStage swaps the selected-stage button for the
 * list, SelectStage stores the chosen scene and swaps back, and Update keeps the button sprite as
 * "Stage " plus the scene name. Stage sprite names carry that six-character prefix, so Remove(0,
 * 6) recovers the scene name.
 */
using UnityEngine;
using System.Collections.Generic;
using JALDADOR;

public class StageSelectButton : MonoBehaviour
{
	public BattleData battleData;
	public UIButton selectedStage;
	public GameObject stageList;
	public UIButton[] stageButton;

	public AudioClip stageSelectSE;

	public void StartSelectStage()
	{
		SoundManager.DecideSE ();
		selectedStage.gameObject.SetActive (false);
		stageList.SetActive (true);
	}

	public void SelectStage(UISprite sender)
	{
		selectedStage.gameObject.SetActive(true);
		stageList.SetActive(false);
		// A null sender closes the list without changing the stage.
		if (sender == null) {
			SoundManager.CancelSE ();
			return;
		}

		SoundManager.PlaySE (stageSelectSE);
		battleData.sceneName = sender.spriteName.Remove (0, 6);
		// In MultiFree and later modes the choice is synced; clients cannot open the list because
		// Start disables their button.
		if (battleData.gameMode >= BattleData.GameMode.MultiFree) {
			NetworkManager.SyncStageSelect ();
		}
	}

	void Awake()
	{
		// Keeps the earlier choice when arriving from Party; otherwise resets to the random stage.
		if (StageDB.previousSceneName != "Party") {
			battleData.sceneName = StageData.Random.sceneName;
		}
	}

	void Start ()
	{
		if (battleData.gameMode >= BattleData.GameMode.MultiFree && Network.isServer == false) {
			selectedStage.isEnabled = false;
		}

		foreach (var button in stageButton) {
			button.isEnabled = SaveData.IsStageSelectable(button.normalSprite.Remove (0, 6));
		}
	}

	void Update ()
	{
		// The sprite is not updated while a fade is running.
		if (FadeManager.isFading)
			return;

		var spriteName = "Stage " + battleData.sceneName;
		if (selectedStage.normalSprite != spriteName) {
			selectedStage.normalSprite = spriteName;
		}
	}
}
