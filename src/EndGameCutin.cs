/*
 * Plays the end-of-battle cut-ins: the opening flourish before play starts, and the victory,
 * defeat and draw sequences when play ends. Each coroutine drives the shared BattleManager camera,
 * the HUD and SoundManager through a fixed timeline of waits and tweens. The victory, lose and
 * draw coroutines all end the same way. Online battles call NetworkManager.EndBattle. Battles with
 * an EventManager may first play its win or lose sequence and then go to the Scenario scene.
 * Single challenges return to the Challenge scene. Otherwise the coroutine simply ends.
 */
using System.Collections;
using UnityEngine;


public class EndGameCutin : MonoBehaviour
{
	public BattleHUD hud;
	public UISprite openBattleSprite;
	public UISprite victorySprite;
	public UISprite loseSprite;
	public UISprite drawGameSprite;
	public UITexture[] paperdolls;
	public UILabel[] teamName;
	public GameObject cinemask;
	public UILabel caption;
	public ParticleSystem victoryParticle;
	public Camera overlayCamera;
	
	public AudioClip bgmOpenBattle;
	public AudioClip bgmVictory;
	public AudioClip bgmLose;
	
	/// <summary>
	/// Eases the battle camera into the bird's-eye view while the opening jingle plays, then hands
	/// control back, shows the HUD and deactivates this cut-in.
	/// </summary>
	public IEnumerator OpenBattleCoroutine()
	{
		BattleManager batman = BattleManager.instance;
		// The tweens span the first 1s wait plus the jingle, so the camera settles just as the
		// opening sprite is removed.
		float waitTime = bgmOpenBattle.length + 1f;
		
		// Child 0 is pulled back locally to birdviewDistance while the camera root moves to
		// birdviewCenter and tilts to birdviewAngle.
		iTween.MoveTo(batman.battleCamera.transform.GetChild(0).gameObject, iTween.Hash("position", new Vector3(0f, 0f, -batman.battleCamera.birdviewDistance), "easetype", iTween.EaseType.easeOutQuart, "islocal", true, "time", waitTime));
		iTween.MoveTo(batman.battleCamera.gameObject, iTween.Hash("position", batman.battleCamera.birdviewCenter, "easetype", iTween.EaseType.easeOutQuart, "time", waitTime));
		iTween.RotateTo(batman.battleCamera.gameObject, iTween.Hash("x", batman.battleCamera.birdviewAngle, "easetype", iTween.EaseType.easeOutQuart, "time", waitTime));
		
		SoundManager.FadeOut(0.5f);
		yield return new WaitForSeconds(1f);
		
		openBattleSprite.alpha = 0f;
		openBattleSprite.gameObject.SetActive(true);
		TweenAlpha.Begin(openBattleSprite.gameObject, 1f, 1f);
		SoundManager.PlaySE(bgmOpenBattle);
		SoundManager.StartDefaultBGM(bgmOpenBattle.length);
		
		yield return new WaitForSeconds(bgmOpenBattle.length);
		
		// Leaves the camera in whichever mode the saved auto-birdview setting picks.
		batman.battleCamera.Birdview(SaveData.autoBirdview);
		batman.battleCamera.enabled = true;
		openBattleSprite.gameObject.SetActive(false);
		batman.hud.Show(true);
		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// The banner and the team name start invisible at five times size, shrink back between 1s and
	/// 1.5s, and fade in from 1.2s to 1.5s once the waits below add up.
	/// </summary>
	public IEnumerator VictoryCoroutine(int teamID)
	{
		BattleManager batman = BattleManager.instance;
		
		victorySprite.gameObject.SetActive(true);
		victorySprite.alpha = 0f;
		iTween.ScaleFrom(victorySprite.gameObject, iTween.Hash("scale", Vector3.one * 5f, "easetype", iTween.EaseType.easeInExpo, "delay", 1f, "time", 0.5f));
		
		teamName[teamID].gameObject.SetActive(true);
		teamName[teamID].text = batman.battleData.teamName[teamID];
		teamName[teamID].alpha = 0f;
		iTween.ScaleFrom(teamName[teamID].gameObject, iTween.Hash("scale", Vector3.one * 5f, "easetype", iTween.EaseType.easeInExpo, "delay", 1f, "time", 0.5f));
		
		// Portraits start from the party that attacked last, so it lands in slots 2 and 3: i=0
		// fills slots 2 and 3, i=1 fills 4 and 5, and i=2 wraps to 0 and 1.
		int lastAttackParty = batman.GetLastAttackParty(teamID);
		for(int i=0; i<BattleManager.PartySize; i++)
		{
			var party = batman.parties[teamID, (lastAttackParty+i)%BattleManager.PartySize];
			// 存在チーム分
			if(!party) continue;
			
			UITexture leaderPD = paperdolls[(2 + i*2)%6];
			Texture2D leaderTex = party.leaderChar.paperdoll;
			leaderPD.gameObject.SetActive(true);
			leaderPD.mainTexture = leaderTex;
			leaderPD.SetDimensions(leaderTex.width, leaderTex.height);
			
			UITexture fellowPD = paperdolls[(2 + (i*2+1))%6];
			Texture2D fellowTex = party.fellowChar.paperdoll;
			fellowPD.gameObject.SetActive(true);
			fellowPD.mainTexture = fellowTex;
			fellowPD.SetDimensions(fellowTex.width, fellowTex.height);
		}
		// Team 0 slides in from the left and the other team from the right, staggered by 0.1s from
		// the outer edge. For team 0, slot 5 starts at 1.0s and slot 0 at 1.5s, while slot 2, the
		// last attacker's leader, always comes last at 1.6s.
		if(teamID == 0)
		{
			for(int i=5; i>=0; i--)
				iTween.MoveFrom(paperdolls[i].gameObject, iTween.Hash("islocal", true, "x", -900, "easetype", iTween.EaseType.easeOutExpo, "delay", i == 2 ? 1.6f : 1f + 0.1f*(5-i), "time", 0.5f));
		}
		else
		{
			for(int i=0; i<6; i++)
				iTween.MoveFrom(paperdolls[i].gameObject, iTween.Hash("islocal", true, "x", 900, "easetype", iTween.EaseType.easeOutExpo, "delay", i == 2 ? 1.6f : 1f + 0.1f*i, "time", 0.5f));
		}
		
		BattleCamera battleCamera = batman.battleCamera;
		// Row 1-teamID is the losing side, row 1 for team 0 and row 0 for team 1; the camera
		// closes in on that outpost as it depops.
		OutpostBehaviour outpost = batman.outposts[1-teamID, 1];
		battleCamera.BackupState();
		battleCamera.Birdview(false);
		battleCamera.SetDistance(30f);
		battleCamera.SetPos(outpost.position);
		battleCamera.vignetting.intensity = 5f;
		outpost.BeginDepop();
		
		victoryParticle.gameObject.SetActive(true);
		
		SoundManager.PlayBGM(bgmVictory);
		// endTime covers the victory music plus 0.5s. The waits below total 2.5s, and the loop
		// after the caption waits out the remainder.
		float endTime = Time.time + bgmVictory.length + 0.5f;
		
		yield return new WaitForSeconds(0.5f);
		
		hud.Show(false);
		
		yield return new WaitForSeconds(0.5f);
		
		caption.text = string.Empty;
		cinemask.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(0.2f);
		
		TweenAlpha.Begin(victorySprite.gameObject, 0.3f, 1f);
		TweenAlpha.Begin(teamName[teamID].gameObject, 0.3f, 1f);
		
		yield return new WaitForSeconds(0.3f);
		
		yield return new WaitForSeconds(1f);
		
		caption.transform.parent.gameObject.SetActive(true);
		// Quotes the leader of the last attacking party, the one shown in slots 2 and 3.
		caption.text = batman.parties[teamID, lastAttackParty].leaderChar.victoryText;
		
		while(Time.time < endTime) yield return null;
		
		if(NetworkManager.isOnline) NetworkManager.EndBattle();
		else if(EventManager.exists)
		{
			var seq = EventManager.instance.GetWinBattleSequence();
			if(seq != null)
			{
				victoryParticle.Stop();
				
				victorySprite.gameObject.SetActive(false);
				teamName[teamID].gameObject.SetActive(false);
				caption.transform.parent.gameObject.SetActive(false);
				
				// The portraits leave the way they came in over 0.75s, matched by the wait below.
				if(teamID == 0)
				{
					for(int i=5; i>=0; i--)
						iTween.MoveTo(paperdolls[i].gameObject, iTween.Hash("islocal", true, "x", -900, "easetype", iTween.EaseType.easeInBack, "time", 0.75f));
				}
				else
				{
					for(int i=0; i<6; i++)
						iTween.MoveTo(paperdolls[i].gameObject, iTween.Hash("islocal", true, "x", 900, "easetype", iTween.EaseType.easeInBack, "time", 0.75f));
				}
				yield return new WaitForSeconds(0.75f);
				
				// Steps the event sequence inside this coroutine and forwards each yielded value,
				// so its waits still apply and the scene change only follows once it ends.
				IEnumerator action = seq.Action();
				while(action.MoveNext()) yield return action.Current;
			}
			
			StageDB.GotoScene("Scenario");
			
			SaveData.Save();
		}
		else if(batman.battleData.gameMode == BattleData.GameMode.SingleChallenge)
		{
			StageDB.GotoScene("Challenge");
		}
	}
	
	/// <summary>
	/// Drops the lose banner from 512 units above with a bounce, closes in on the team's own
	/// outpost while it depops and grays the view, then waits 0.4s plus the lose music.
	/// </summary>
	public IEnumerator LoseCoroutine(int teamID)
	{
		loseSprite.gameObject.SetActive(true);
		iTween.MoveFrom(loseSprite.gameObject, iTween.Hash("islocal", true, "position", loseSprite.transform.localPosition + Vector3.up*512f, "easetype", iTween.EaseType.easeOutBounce, "time", 1.5f));
		
		SoundManager.PlayBGM(bgmLose);
		BattleManager batman = BattleManager.instance;
		BattleCamera battleCamera = batman.battleCamera;
		OutpostBehaviour outpost = batman.outposts[teamID, 1];
		battleCamera.BackupState();
		battleCamera.Birdview(false);
		battleCamera.SetDistance(30f);
		battleCamera.SetPos(outpost.position);
		outpost.BeginDepop();
		battleCamera.GrayOut(3f);
		
		yield return new WaitForSeconds(0.4f);
		
		yield return new WaitForSeconds(bgmLose.length);
		
		if(NetworkManager.isOnline) NetworkManager.EndBattle();
		else if(EventManager.exists)
		{
			var seq = EventManager.instance.GetLoseBattleSequence();
			if(seq != null)
			{
				hud.Show(false);
				
				cinemask.gameObject.SetActive(true);
				loseSprite.gameObject.SetActive(false);
				
				yield return new WaitForSeconds(0.2f);
				
				IEnumerator action = seq.Action();
				while(action.MoveNext()) yield return action.Current;
			}
			
			StageDB.GotoScene("Scenario");
			SaveData.Load();
		}
		else if(batman.battleData.gameMode == BattleData.GameMode.SingleChallenge)
		{
			StageDB.GotoScene("Challenge");
		}
	}
	
	/// <summary>
	/// A draw keeps the bird's-eye view, reuses the lose music and the lose event sequence, and,
	/// like a loss, reloads saved data where a win saves it.
	/// </summary>
	public IEnumerator DrawGameCoroutine()
	{
		drawGameSprite.gameObject.SetActive(true);
		drawGameSprite.alpha = 0f;
		TweenAlpha.Begin(drawGameSprite.gameObject, 1f, 1f);
		
		SoundManager.PlayBGM(bgmLose);
		
		BattleManager batman = BattleManager.instance;
		BattleCamera battleCamera = batman.battleCamera;
		battleCamera.BackupState();
		battleCamera.Birdview(true);
		battleCamera.vignetting.intensity = 5f;
		
		yield return new WaitForSeconds(0.4f);
		
		yield return new WaitForSeconds(bgmLose.length);
		
		if(NetworkManager.isOnline) NetworkManager.EndBattle();
		else if(EventManager.exists)
		{
			var seq = EventManager.instance.GetLoseBattleSequence();
			if(seq != null)
			{
				hud.Show(false);
				
				cinemask.gameObject.SetActive(true);
				drawGameSprite.gameObject.SetActive(false);
				
				yield return new WaitForSeconds(0.2f);
				
				IEnumerator action = seq.Action();
				while(action.MoveNext()) yield return action.Current;
			}
			
			StageDB.GotoScene("Scenario");
			SaveData.Load();
		}
		else if(batman.battleData.gameMode == BattleData.GameMode.SingleChallenge)
		{
			StageDB.GotoScene("Challenge");
		}
	}
}
