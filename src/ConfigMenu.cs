/*
 * Runs the settings screen. Start loads the saved values into both the widgets and private copies,
 * the callbacks update the copies, and volume changes also go live to SoundManager as a preview.
 * Decide checks the player name, writes every copy to SaveData and saves it. Back compares the
 * copies with SaveData, asks for confirmation if any differ, and on OK restores the saved volumes
 * before leaving.
 */
using UnityEngine;

public class ConfigMenu : MonoBehaviour {

	public UIInput playerName;
	public UISlider volumeMaster;
	public UISlider volumeBGM;
	public UISlider volumeSE;
	public UIToggle checkBirdview;
	public UIToggle checkMinimap;
	public UIToggle checkAutoPause;
	public UIToggle checkZoom;

	private bool isDirty = false;
	private string pname;
	private float volMas;
	private float volBGM;
	private float volSE;
	private bool birdview;
	private bool minimap;
	private bool zoom; 
	private bool autopause;

	public void SubmitPlayerName(string text) {
		// A rejected name puts the saved name back into the input and leaves pname unchanged.
		if(pname == text) { return; }
		if(!SaveData.ValidatePlayerName(text)) {
			playerName.value = SaveData.playerName;
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("不正なプレイヤー名", "プレイヤー名を空白にすることは\nできません。");
		} else {
			pname = text;
		}
	}

	public void ChangeVolumeMaster(float value) {
		// Unchanged values return early, so a widget that reports the value it was just given
		// plays no sound.
		if(volMas == value) { return; }
		SoundManager.masterVolume = volMas = value;
		SoundManager.SelectSE();
	}

	public void ChangeVolumeBGM(float value) {
		if(volBGM == value) { return; }
		// Unlike the master and SE volumes, a BGM change plays no select sound; the music itself
		// serves as the preview.
		SoundManager.volumeBGM = volBGM = value;
	}

	public void ChangeVolumeSE(float value) {
		if(volSE == value) { return; }
		SoundManager.volumeSE = volSE = value;
		SoundManager.SelectSE();
	}

	public void ChangeBirdview(bool enabled) {
		if(birdview == enabled) { return; }
		birdview = enabled;
	}

	public void ChangeMinimap(bool enabled) {
		if(minimap == enabled) { return; }
		minimap = enabled;
	}

	public void ChangeZoom(bool enabled) {
		if(zoom == enabled) { return; }
		zoom = enabled;
	}

	public void ChangeAutoPause(bool enabled) {
		if(autopause == enabled) { return; }
		autopause = enabled;
	}

	public void Decide() {
		// Reads the input directly, so text that was edited but never submitted is still checked
		// and saved.
		if(pname != playerName.value) { pname = playerName.value; }
		if(!SaveData.ValidatePlayerName(pname)) {
			playerName.value = SaveData.playerName;
			SoundManager.NoticeSE();
			SystemMenu.ShowDialog("不正なプレイヤー名", "プレイヤー名を空白にすることは\nできません。");
			return;
		}

		SoundManager.DecideSE();
		SaveData.playerName = pname;
		SaveData.masterVolume = volMas;
		SaveData.volumeBGM = volBGM;
		SaveData.volumeSE = volSE;
		SaveData.autoBirdview = birdview;
		SaveData.alwaysShowMiniMap = minimap;
		SaveData.autoPauseBackground = autopause;
		SaveData.noCameraZoom = zoom;
		// Save runs only after every field is written, so the file holds one consistent set of
		// settings.
		SaveData.Save();
		StageDB.GotoPreviousScene();
	}

	public void Back() {
		// Compares every copy with its saved value; a volume previewed and then moved back to its
		// saved value counts as unchanged.
		bool dirty =
			pname    != SaveData.playerName      ||
			volMas   != SaveData.masterVolume    ||
			volBGM   != SaveData.volumeBGM       ||
			volSE    != SaveData.volumeSE        ||
			birdview != SaveData.autoBirdview    ||
			minimap  != SaveData.alwaysShowMiniMap ||
			autopause != SaveData.autoPauseBackground ||
			zoom     != SaveData.noCameraZoom;

		if(dirty) {
			SoundManager.NoticeSE();
			SystemMenu.ShowYesNoDialog(
				"変更されています", "変更内容を保存せずに戻りますか？",
				"ＯＫ", () => {
					// The previewed volumes are put back to the saved ones.
					SoundManager.masterVolume = SaveData.masterVolume;
					SoundManager.volumeBGM = SaveData.volumeBGM;
					SoundManager.volumeSE = SaveData.volumeSE;
					SoundManager.CancelSE(); StageDB.GotoPreviousScene();
				},
				"戻らない", null
			);
		} else {
			SoundManager.CancelSE();
			StageDB.GotoPreviousScene();
		}
	}

//
// signal messages
//

	void Start() {
		SoundManager.StartDefaultBGM();
		FadeManager.Fade(Color.clear);
		playerName.value    = pname   = SaveData.playerName;
		// The field is set before the widget, so a callback the widget fires sees an equal value
		// and returns without sound.
		volumeMaster.value  = volMas  = SaveData.masterVolume;
		volumeBGM.value     = volBGM  = SaveData.volumeBGM;
		volumeSE.value      = volSE   = SaveData.volumeSE;
		checkBirdview.value = birdview = SaveData.autoBirdview;
		checkMinimap.value  = minimap  = SaveData.alwaysShowMiniMap;
		checkAutoPause.value  = autopause  = SaveData.autoPauseBackground;
		checkZoom.value = zoom = SaveData.noCameraZoom;
	}
}
