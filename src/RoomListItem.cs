/*
 * Shows one player row in a network room: Setup stores the player and starts the row in the
 * waiting state. SetBattlePlayerState switches between a check box for the local player who is not
 * ready and a team-colored check mark, and Update recolors three signal bars every frame from the
 * player's last ping.
 */
using UnityEngine;

public class RoomListItem : MonoBehaviour 
{
	public UIButton playerCheckButton;
	public GameObject playerCheckBox;
	public GameObject playerCheckMark;
	
	public UISprite[] netStat;
	public GameObject netStatUnknown;
	static readonly Color DisabledNetStatColor = UTG.Utils.ColorRGB(16, 16, 16);
	
	public UILabel teamName;
	public UIButton kickButton;
	public AudioClip kickSE;
		
	/// <summary>
	/// Indexed directly by team ID in SetBattlePlayerState, so it holds colors for team IDs 0 and
	/// 1.
	/// </summary>
	static readonly Color[] teamColor = new Color[] {
			UTG.Utils.ColorRGB( 0*16+ 0, 2*16 + 0, 8*16 + 0),
			UTG.Utils.ColorRGB( 9*16+ 6, 1*16 + 0, 0*16 + 0)
		};

	public UITexture colorOverlay;
	
	NetworkPlayer playerID;
	
	/// <summary>
	/// A player still waiting, with a team ID at or above WaitingTeamID, requests a battle only if
	/// their last selected party validates; a player already on a team declines instead.
	/// </summary>
	public 	void RequestBattle()
	{
		if (NetworkManager.GetTeamID(playerID) >= NetworkBehaviour.WaitingTeamID) {
			if (SaveData.lastSelectedParty.Validate(NetworkManager.charDB) != DeckError.NoError) {
				SoundManager.NoticeSE();
				SystemMenu.ShowDialog("不正なパーティ", "選択中のパーティではバトルに参加できません。\nパーティ編成画面でパーティを組み直して下さい。");
			}
			else {
				NetworkManager.RequestBattle();
			}
		}
		else {
			NetworkManager.DeclineBattle();
		}
	}
	
	public void KickPlayer()
	{
		SoundManager.PlaySE(kickSE);
		NetworkManager.CloseConnection(playerID);
	}
	
	public void Setup(NetworkPlayer id, string name)
	{
		playerID = id;
		teamName.text = name;
		SetBattlePlayerState(NetworkBehaviour.WaitingTeamID);
		// The kick button appears only on the server, and never on the server's own row.
		kickButton.gameObject.SetActive(Network.isServer && playerID != Network.player);
	}
	
	public void SetBattlePlayerState(int teamID)
	{
		if (teamID >= NetworkBehaviour.WaitingTeamID) {
			// The activeSelf checks make repeated calls with the same state do nothing, so the
			// overlay color is set only when the mark first appears.
			if (playerCheckMark.activeSelf) {
				playerCheckMark.SetActive(false);
				colorOverlay.gameObject.SetActive(false);
			}
			if (playerID == Network.player && !NetworkManager.isReady) {
				playerCheckButton.isEnabled = true;
				playerCheckBox.SetActive(true);
			}
			else {
				playerCheckButton.isEnabled = false;
				playerCheckBox.SetActive(false);
			}
		}
		else {
			if (!playerCheckMark.activeSelf) {
				playerCheckMark.SetActive(true);
				colorOverlay.color = teamColor[teamID];
				colorOverlay.gameObject.SetActive(true);
			}
		}
	}
	
	void Update()
	{
		int netStatLevel = NetworkManager.GetNetStatLevel(NetworkManager.GetLastPing(playerID));
		Color color;
		switch (netStatLevel) {
		case 1:
			color = Color.red;
			break;
		case 2:
			color = Color.yellow;
			break;
		default:
			color = Color.green;
			break;
		}
		
		// Level n lights the first n bars, e.g. level 2 colors bars 0 and 1 yellow and dims bar 2;
		// level 0 dims all three and shows the unknown marker, and levels above 2 use green.
		for (int i=0; i<3; i++) {
			if (i < netStatLevel) {
				netStat[i].color = color;
			}
			else {
				netStat[i].color = DisabledNetStatColor;
			}
		}
		
		netStatUnknown.SetActive(netStatLevel == 0);
	}
}
