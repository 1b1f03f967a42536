/*
 * Drives a network lobby screen. Each frame, Update keeps one RoomListItem per player in
 * NetworkManager.activePlayerIDs, stacks the items vertically, and sets the party-build and start
 * buttons from the shared ready flag and this player's team ID. On clients, Start disables the
 * team-order toggles and hides the start button, so only the server can start a battle. A team ID
 * below NetworkBehaviour.WaitingTeamID blocks both party editing and leaving the room.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;

public class RoomMenu : MonoBehaviour
{
	public BattleData battleData;
	public StageDB stageDB;

	public UIButton partyBuildButton;
	public UILabel roomName;
	public UIToggle[] teamOrderSelector;
	public GameObject listItemContainer;
	public GameObject listItemPrefab;
	public UIButton startButton;
	public UISprite startButtonLabel;

	public AudioClip startBattleSE;

	/// <summary>
	/// Keyed by network player so Update can compare it with the active IDs. It is created in
	/// Start, which Unity runs before the first Update.
	/// </summary>
	private Dictionary<NetworkPlayer, RoomListItem> listItems;

	public void PartyBuild ()
	{
		// Does nothing when the room is ready or when this player's team ID is below the waiting
		// ID. This is the same test Update uses to disable partyBuildButton.
		if (NetworkManager.isReady || NetworkManager.GetTeamID (Network.player) < NetworkBehaviour.WaitingTeamID) return;

		SoundManager.DecideSE ();
		StageDB.GotoScene ("Party");
	}

	public void CheckRandomTeam (UIToggle sender)
	{
		NetworkManager.RandomTeam (sender.value);
	}

	public void StartBattle ()
	{
		// Acts only when NetworkManager reports ready, which is also the only state in which
		// Update enables the server's start button.
		if (NetworkManager.isReady) {
			SystemMenu.ShowMask (true);
			SoundManager.PlaySE (startBattleSE);
			// if battleData.sceneName = StageData.Random より，ランダムステージが選ばれているならばここでステージを確定
			if (battleData.sceneName == StageData.Random.sceneName) {
				// Resolving the random choice before StartMatching means matching begins with a
				// concrete scene name.
				battleData.sceneName = stageDB.GetRandomStageData().sceneName;
			}
			NetworkManager.StartMatching ();
		}
	}

	public void Back ()
	{
		// Three cases, in priority order: a player below the waiting team ID is refused with a
		// notice dialog; an online player only disconnects, with no scene change here; otherwise
		// networking is shut down and Title loads.
		if (NetworkManager.GetTeamID (Network.player) < NetworkBehaviour.WaitingTeamID) {
			SoundManager.NoticeSE ();
			SystemMenu.ShowDialog ("出陣要請中","バトルへの参加を表明した状態で、\nこの画面を抜けることはできません。");
		} else if (NetworkManager.isOnline) {
			NetworkManager.Disconnect ();
		} else {
			SoundManager.CancelSE ();
			NetworkManager.Shutdown ();
			StageDB.GotoScene ("Title");
		}
	}

	void Awake ()
	{
		// Releases character data still loaded in battleData before the call below, so
		// UnloadUnusedAssets can reclaim it.
		if (battleData.isLoaded) {
			battleData.UnloadChar ();
		}
		Resources.UnloadUnusedAssets ();
	}

	void Start ()
	{
		SoundManager.StartDefaultBGM ();
		FadeManager.Fade (Color.clear);
		SystemMenu.SetNotificationBaseLine (-360f);

		// Captures the width before the text changes, so AdjustLabelWidth can fit the new name
		// against the original size.
		var oldWidth = roomName.width;
		roomName.text = NetworkManager.serverName + "の部屋";
		JALDADOR.Utils.AdjustLabelWidth (roomName, oldWidth);

		listItems = new Dictionary<NetworkPlayer, RoomListItem> ();

		// サーバーでなければ，ルームリーダー以外のプレイヤーなのでチーム順入れ替えボタンと開始ボタンを無効化
		if (!Network.isServer) {
			foreach (var toggle in teamOrderSelector) toggle.enabled = false;
			startButton.gameObject.SetActive (false);
		}
	}

	void Update ()
	{
		if (NetworkManager.isOnline == false)
			return;

		// ToArray collects the stale keys first, because removing entries while enumerating the
		// dictionary's Keys would throw.
		foreach (var pid in listItems.Keys.Where (id => !NetworkManager.activePlayerIDs.Contains (id)).ToArray()) {
			JALDADOR.Utils.DestroyNguiObject (listItems [pid].gameObject);	// 消えた Player に対応する ListItem は消す
			listItems.Remove (pid);
		}
		// Adds items for newly listed players. The team name is given once at setup, while the
		// battle state is refreshed every frame in the loop below.
		foreach (var pid in NetworkManager.activePlayerIDs.Where (id => !listItems.ContainsKey (id))) {
			var item = NGUITools.AddChild (listItemContainer, listItemPrefab).GetComponent<RoomListItem> ();	// Player に対応する ListItem を作成
			item.Setup (pid, NetworkManager.GetTeamName (pid));
			listItems.Add (pid, item);
		}
		// Starts enabled whenever the room is not ready; the loop may then disable it for this
		// player.
		partyBuildButton.isEnabled = !NetworkManager.isReady;
		int i = 0;
		foreach (var set in listItems) {
			var teamID = NetworkManager.GetTeamID (set.Key);
			var item = set.Value;
			item.SetBattlePlayerState (teamID);
			// Rows are 42 units apart going down, so the third item sits at y = -84.
			item.transform.localPosition = new Vector3 (0f, -42 * i++, 0f);
			if (set.Key == Network.player) {
				if (teamID < NetworkBehaviour.WaitingTeamID) partyBuildButton.isEnabled = false;
			}
		}

		// Only the server touches the start button, since Start deactivates it on clients.
		if (Network.isServer) {
			if (NetworkManager.isReady) {
				startButton.isEnabled = true;
				startButtonLabel.color = Color.white;
			} else {
				startButton.isEnabled = false;
				startButtonLabel.color = Color.gray;
			}
		}
	}
}
