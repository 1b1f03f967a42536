/*
 * Shows the full-screen cut-in for a team's onmyo, then runs the effect passed in as action. It
 * clears damage numbers, hides party HP bars, tints the clouds and overlay with the team colour,
 * and holds the bird's-eye view for about 5.75 seconds. Without a BattleManager it skips those
 * battle steps. Online, it waits for the other players before restoring the camera and
 * deactivating itself.
 */
using System.Collections;
using UnityEngine;

public class OnmyoCutin : MonoBehaviour
{
	public AudioClip seOnmyoCutin;
	public GameObject cutin;
	
	public GameObject panel;
	public UILabel panelName;
	public UILabel panelDesc;
	
	public UITexture overlay;
	public UITexture flash;
	public ParticleSystem cloudTop;
	public ParticleSystem cloudBtm;
	
	public MeshRenderer baseRenderer;
	public MeshRenderer shadowRenderer;
	
	public Camera overlayCamera;
	
	public IEnumerator ActionCoroutine(int teamID, IEnumerator action)
	{
		// ダメージ表示を除去
		foreach(var dd in FindObjectsOfType<DamageDisplay>()) Destroy(dd.gameObject);
		
		SoundManager.FadeBGM(0.5f, 0.5f);
		SoundManager.PlaySE(seOnmyoCutin);
		Color teamColor = BattleManager.GetTeamColor(teamID, 0.5f);
		cloudTop.startColor = teamColor;
		cloudBtm.startColor = teamColor;
		overlay.color = teamColor * 0.25f;
		flash.color = Color.white;
		TweenColor.Begin(flash.gameObject, 0.2f, Color.black);
		
		baseRenderer.enabled = true;
		shadowRenderer.enabled = true;
		// The overlay camera stays off for the whole cut-in and comes back on just before the
		// action runs.
		overlayCamera.enabled = false;
		
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = null;
		PartyHP[] phps = null;
		if(batman)
		{
			var onmyoData = batman.battleData.GetOnmyoData(teamID);
			if(onmyoData != null)
			{
				panelName.text = onmyoData.name;
				panelDesc.text = onmyoData.descriptionText;
			}

			// カメラ俯瞰に切り替え
			batcam = batman.battleCamera;
			batcam.BackupState();
			batcam.Birdview(true);
			batcam.vignetting.intensity = 5f;

			// HPゲージ非表示
			phps = (PartyHP[])FindObjectsOfType(typeof(PartyHP));
			foreach(var php in phps) php.gameObject.SetActive(false);
		}
		
		
		
		cutin.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		panel.SetActive(true);
		
		// カットインの間
		yield return new WaitForSeconds(3.5f);
		
		SoundManager.FadeBGM(1f, 1f);
		
		// Flashes to white over the last second. The cut-in and renderers are then hidden behind
		// the flash before both the flash and the overlay fade back to black.
		TweenColor.Begin(flash.gameObject, 1f, Color.white);
		yield return new WaitForSeconds(1f);
		
		if(batcam)
		{
			batcam.vignetting.intensity = 3f;
		}
		
		baseRenderer.enabled = false;
		shadowRenderer.enabled = false;
		
		cutin.SetActive(false);
		
		if(phps != null) foreach(var php in phps) php.gameObject.SetActive(true);
		
		TweenColor.Begin(overlay.gameObject, 1f, Color.black);
		TweenColor.Begin(flash.gameObject, 1f, Color.black);
		yield return new WaitForSeconds(0.75f);
		
		if(batman)
		{
			// Only the owning team's onmyo orb is removed from the HUD, but buffs under the team
			// root are dismissed for either team.
			if(batman.battleData.IsOwnerTeam(teamID))
				batman.hud.DeleteOnmyoDama();	// ダマを消す。
			
			foreach(var b in batman.teamRoot[teamID].GetComponentsInChildren<OnmyoBuff>())
				b.Dismiss();
		}
		
		panel.SetActive(false);
		overlayCamera.enabled = true;
		
		// With no action, a 1s pause keeps the pacing.
		if(action != null)
		{
			while(action.MoveNext()) yield return action.Current;
		}
		else
		{
			yield return new WaitForSeconds(1f);
		}
		
		if(NetworkManager.isOnline)
		{
			NetworkManager.WaitForOtherPlayers( 10f );
			while(NetworkManager.isBusy) yield return null;
		}
		
		if(batcam)
		{
			batcam.RestoreState();
		}
		
		// お終い
		gameObject.SetActive(false);
	}
}
