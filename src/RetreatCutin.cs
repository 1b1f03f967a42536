/*
 * Plays the cut-in shown when an actor leaves the field: either a party retreating or being
 * eliminated, with both members' portraits, or an outpost orb being lost. ActionCoroutine picks
 * the banner and starts a helper coroutine on this component. It then closes the camera in on the
 * actor, fades the banner in and out and restores the camera. Positions cached in Awake keep their
 * y and z; only x is mirrored per team.
 */
using UnityEngine;
using System.Collections;

public class RetreatCutin : MonoBehaviour
{
	public UITexture[] member;
	public UITexture[] nameplate;
	public UISprite outpost;
	public UISprite retreat;
	public UISprite eliminate;
 	
	Vector3[] charPos;
	Vector3[] namePos;
	/// <summary>
	/// Base x for member 0 and member 1, flipped by the team sign: team 0 shows them at -60 and
	/// -340, and team 1 at 60 and 340.
	/// </summary>
	float[] pivot = new float[]{-60f, -340f};
	
	void Awake()
	{
		charPos = new Vector3[2]{ member[0].transform.localPosition, member[1].transform.localPosition };
		namePos = new Vector3[2]{ nameplate[0].transform.localPosition, nameplate[1].transform.localPosition };
	}
	
	public IEnumerator ActionCoroutine(BattleActor actor)
	{
		PartyBehaviour party = actor as PartyBehaviour;
		
		UISprite panel;
		
		if(party)
		{
			// 1 for team 0 and -1 for team 1, mirroring every x offset; the banner sits at x -200
			// for team 0 and 200 for team 1.
			int positionSign = 1 - 2*party.teamID;
			
			// メンバー一人目、二人目それぞれへ
			for(int i=0; i<2; i++)
			{
				BattleChar bc = party.GetCharByIndex(i);
				charPos[i].x = namePos[i].x = pivot[i] * positionSign;

				member[i].gameObject.SetActive(true);
				member[i].transform.localPosition = charPos[i];
				member[i].mainTexture = bc.paperdoll;
				member[i].SetDimensions(bc.paperdoll.width, bc.paperdoll.height);

				nameplate[i].gameObject.SetActive(true);
				nameplate[i].transform.localPosition = namePos[i];
				nameplate[i].mainTexture = bc.namePlate;
			}
			
			// The owner's party gets the retreat banner; any other party gets the eliminate
			// banner.
			if(BattleManager.instance.battleData.IsOwnerTeam(party.teamID))
				panel = retreat;
			else
				panel = eliminate;
			panel.transform.localPosition = Vector3.right * (-200f * positionSign);
			
			StartCoroutine(RetreatCoroutine(party, positionSign));
		}
		else
		{
			for(int i=0; i<2; i++)
			{
				member[i].gameObject.SetActive(false);
				nameplate[i].gameObject.SetActive(false);
			}
			
			panel = outpost;
			StartCoroutine(CrashOrbCoroutine(actor.teamID));
		}
		
		// All three banners are hidden here, and FadeInPanel shows only the chosen one after the
		// 0.4s camera move.
		retreat.gameObject.SetActive(false);
		eliminate.gameObject.SetActive(false);
		outpost.gameObject.SetActive(false);
		
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.BackupState();
		battleCamera.Birdview(false);
		battleCamera.SetDistance(20f);
		battleCamera.SetPos(actor.position);
		battleCamera.vignetting.intensity = 5f;
		
		yield return new WaitForSeconds(0.4f);
		actor.BeginDepop();
		
		FadeInPanel(panel);
		
		yield return new WaitForSeconds(1.6f);
		
		if(NetworkManager.isOnline)
		{
			NetworkManager.WaitForOtherPlayers( 10f );
			while(NetworkManager.isBusy) yield return null;
		}
		
		FadeOutPanel(panel);
		yield return new WaitForSeconds(0.6f);	// フェードアウトを待つ
		
		battleCamera.RestoreState();
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Lowers the team's maximum speca power 1.5s in, while the outpost banner is on screen.
	/// </summary>
	IEnumerator CrashOrbCoroutine(int teamID)
	{
		yield return new WaitForSeconds(1.5f);
		BattleManager.instance.DecreaseMaxSpecaPower(teamID);
	}
	
	/// <summary>
	/// Members slide in from 800 and 600 units further out. Nameplates appear at 0.4s as the
	/// portraits darken. At 2.0s, once the network is idle, both members slide off to x -900 times
	/// the sign.
	/// </summary>
	IEnumerator RetreatCoroutine(PartyBehaviour party, int positionSign)
	{
		iTween.MoveFrom(member[0].gameObject, iTween.Hash("islocal", true, "x", charPos[0].x-800*positionSign, "easetype", iTween.EaseType.easeOutExpo, "time", 0.6f));
		iTween.MoveFrom(member[1].gameObject, iTween.Hash("islocal", true, "x", charPos[1].x-600*positionSign, "easetype", iTween.EaseType.easeOutExpo, "time", 0.6f));
		nameplate[0].alpha = 0f;
		nameplate[1].alpha = 0f;
		
		yield return new WaitForSeconds(0.4f);
		
		iTween.ValueTo (gameObject, iTween.Hash("from", 1, "to", 0, "easetype", iTween.EaseType.easeOutQuart, "time", 0.6f, "onupdate", "MemberMaterialColorChange"));
		nameplate[0].alpha = 1f;
		nameplate[1].alpha = 1f;
		
		yield return new WaitForSeconds(1.2f);
		while(NetworkManager.isBusy) yield return null;
		
		iTween.MoveTo(member[0].gameObject, iTween.Hash("islocal", true, "x", -900*positionSign, "easetype", iTween.EaseType.easeInBack, "time", 0.6f));
		iTween.MoveTo(member[1].gameObject, iTween.Hash("islocal", true, "x", -900*positionSign, "easetype", iTween.EaseType.easeInBack, "time", 0.6f));
		TweenAlpha.Begin(nameplate[0].gameObject, 0.6f, 0f);
		TweenAlpha.Begin(nameplate[1].gameObject, 0.6f, 0f);
	}
	
	/// <summary>
	/// Called by name from the iTween value tween as value runs from 1 to 0, darkening both
	/// portrait materials together.
	/// </summary>
	void MemberMaterialColorChange(float value) {
		Color color = new Color(value, value, value);
		member[0].drawCall.dynamicMaterial.color = color;
		member[1].drawCall.dynamicMaterial.color = color;
	}
	
	void FadeInPanel(UISprite panel)
	{
		panel.gameObject.SetActive(true);
		panel.alpha = 0f;
		TweenAlpha.Begin(panel.gameObject, 0.4f, 1f);
		panel.transform.localScale = Vector3.one * 4;
		iTween.ScaleTo(panel.gameObject, iTween.Hash("scale", Vector3.one, "easetype", iTween.EaseType.easeOutBounce, "time", 0.6f));
	}
	
	/// <summary>
	/// Reverses FadeInPanel in 0.3s; ActionCoroutine waits 0.6s after calling it.
	/// </summary>
	void FadeOutPanel(UISprite panel)
	{
		TweenAlpha.Begin(panel.gameObject, 0.3f, 0f);
		iTween.ScaleTo(panel.gameObject, iTween.Hash("scale", Vector3.one * 4, "easetype", iTween.EaseType.easeInQuart, "time", 0.3f));
	}
}
