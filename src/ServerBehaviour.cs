/*
 * Runs the hosting side of a match session over Unity's Network API. Initialize sets up security,
 * the password, the NAT facilitator and the master server, then starts a server, and Unity's
 * network callbacks drive the rest. Joining clients are checked in VerifyVersion and then
 * registered. A coroutine broadcasts every active player's ping each second, and RPC handlers
 * assign or resign battle players. StartMatching and StartBattle set isInBattle and load levels,
 * while EndBattle and CancelBattle clear battle state, reopen the listing and return to the Room
 * level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;

public sealed class ServerBehaviour : NetworkBehaviour
{
	public event System.Action<NetworkConnectionError> onFailed;
	public event System.Action onConnect;
	public event System.Action<NetworkDisconnection> onDisconnect;
	/// <summary>
	/// Set by StartMatching and StartBattle and cleared at the end of EndBattle. While it is true,
	/// new connections are refused, and an active player's disconnect can cancel the battle.
	/// </summary>
	private bool isInBattle;
	/// <summary>
	/// The integer values (Room 0, Matching 1, Battle 2) are passed as the level prefix to
	/// NetworkManager.LoadLevel.
	/// </summary>
	private enum LevelPrefix
	{
		Room,
		Matching,
		Battle
	}
	/// <summary>
	/// Players that have reported readiness in the current wait, the host included. ImReady rejects
	/// duplicates, and the list is cleared when a wait or a battle ends.
	/// </summary>
	private List<NetworkPlayer> waitingPlayers = new List<NetworkPlayer>();
	/// <summary>
	/// Kept so UpdateMasterServer can restore Network.maxConnections after it was set to -1 to hide
	/// the game.
	/// </summary>
	private int maxConnection;

	public bool Initialize(int maxConnection, string password, bool useNAT)
	{
		this.maxConnection = maxConnection;

		// Drops any previous session before the settings below are applied and a new server is
		// started.
		Network.Disconnect();

		Network.InitializeSecurity();
		Network.incomingPassword = password;

		string masterServerAddress;
		int masterServerPort;
		if (useNAT) {
			// ParseIPAddress splits the saved setting into host and port, and the same two locals
			// are reused below for the master server.
			NetworkManager.ParseIPAddress(SaveData.natFacilitatorIP, out masterServerAddress, out masterServerPort);
			Network.natFacilitatorIP = masterServerAddress;
			Network.natFacilitatorPort = masterServerPort;
		}
		else {
			Network.natFacilitatorIP = string.Empty;
		}

		NetworkManager.ParseIPAddress(SaveData.masterServerIP, out masterServerAddress, out masterServerPort);
		MasterServer.ipAddress = masterServerAddress;
		MasterServer.port = masterServerPort;
		MasterServer.dedicatedServer = false;
		MasterServer.updateRate = 10;

		NetworkConnectionError error = Network.InitializeServer(maxConnection, SaveData.listenPort, useNAT);
		switch(error)
		{
		case NetworkConnectionError.NoError:
							
			// 成功
			return true;
				
			
		// On any error, listeners are notified and the component destroys itself, so callers must
		// check the returned bool.
		default:
			// 失敗
			Debug.LogError(error);
			netman.ShowError(5, error.ToString());
			
			if (onFailed != null){
				onFailed.Invoke(error);
			}
			Destroy(this);
			return false;
		}
	}

	public override void Disconnect()
	{
		// Only lobby and random-match modes register with the master server, so only they
		// unregister here.
		Network.Disconnect(5);
		switch(netman.battleData.gameMode)
		{
		case BattleData.GameMode.MultiLobbyMatch:
		case BattleData.GameMode.MultiRandomMatch:
			MasterServer.UnregisterHost();
			break;
		}
	}

	void OnServerInitialized()
	{
		Utils.Log("OnServerInitialized");
		netman.battleData.controllerType = BattleData.ControllerType.Spectator;		// 初期化されたタイミングでは、オブザーバー
		// The host registers itself with its own saved GUID and name before the open listing is
		// published.
		RegisterPlayer(Network.player, new PlayerData(SaveData.playerGUID, SaveData.playerName), Version.isDemo);
		if (onConnect != null){
			onConnect.Invoke();
		}
		UpdateMasterServer(true);
		StartCoroutine(Pinger());
	}

	IEnumerator Pinger()
	{
		while(true){
			foreach(NetworkPlayer id in activePlayerIDs){
				// The host's own entry is fixed at 0, and only remote players are queried.
				int pingTime = id == Network.player ? 0 : Network.GetLastPing(id);
				UpdatePing(id, pingTime);
				// Each value is applied locally and then broadcast, so every peer receives the
				// same ping figures once a second until the coroutine stops.
				BroadcastRPC("UpdatePing", id, pingTime);
			}
			yield return new WaitForSeconds(1);
		}
	}

	private void UpdateMasterServer(bool isOpen)
	{
		if (isOpen == true){
			Network.maxConnections = maxConnection;
		}else{
			Network.maxConnections = -1;	// 対戦開始後は、マスターサーバーから隠すためにMaxConectionを-1に変更する。
		}

		switch(netman.battleData.gameMode)
		{
		case BattleData.GameMode.MultiLobbyMatch:
			// Re-registering with "close" in the comment field marks the game as closed. In other
			// game modes nothing is registered.
			MasterServer.RegisterHost("GSTL4.0.0", SaveData.teamName, isOpen ? string.Empty : "close");
			break;
		case BattleData.GameMode.MultiRandomMatch:
			MasterServer.RegisterHost("GSTR4.0.0", SaveData.teamName, isOpen ? string.Empty : "close");
			break;
		}
	}

	void OnFailedToConnectToMasterServer(NetworkConnectionError error)
	{
		Debug.LogError("Failed to connect to the Master Server: " + error);
		Disconnect();
	}

	void OnMasterServerEvent(MasterServerEvent mse)
	{
		switch(mse)
		{
		case MasterServerEvent.RegistrationFailedGameName:
		case MasterServerEvent.RegistrationFailedGameType:
		case MasterServerEvent.RegistrationFailedNoServer:
			Debug.LogError(mse);
			Disconnect();
			break;
			
		case MasterServerEvent.RegistrationSucceeded:
			Utils.Log(mse);
			break;
		}
	}
	
	void OnDisconnectedFromServer(NetworkDisconnection info) {
		Utils.Log("OnDisconnectedFromServer");
		netman.battleData.controllerType = BattleData.ControllerType.Player1;
		
		if (info == NetworkDisconnection.LostConnection){
			// サーバーが終了したか、Wifiが無いとき
			Debug.LogError("Connection Lost");
			netman.ShowError(5, "回線が切断されました。");
		}else{
			netman.ShowNotice(5, "サーバーを終了しました");
		}

		switch(netman.battleData.gameMode)
		{
		case BattleData.GameMode.MultiLobbyMatch:
		case BattleData.GameMode.MultiRandomMatch:
			MasterServer.UnregisterHost();
			break;
		}

		if (onDisconnect != null){
			onDisconnect.Invoke(info);
		}
		// As on the failed-initialize path, the component removes itself after listeners have been
		// told.
		Destroy(this);
	}

	void OnPlayerConnected(NetworkPlayer playerID)
	{
		Utils.Log("OnPlayerConnected " + playerID.guid);
		if (isInBattle){		// 対戦中に接続してきたら拒否する。
			networkView.RPC("NotifyConnectionError", playerID, (int)ConnectionError.AlreadyInBattle);
			Network.CloseConnection(playerID, true);
		}
	}

	void OnPlayerDisconnected(NetworkPlayer playerID)
	{
		Utils.Log("OnPlayerDisconnected" + playerID.guid);
		// Only registered players are cleaned up, so a connection closed before VerifyVersion
		// succeeded leaves no state to remove.
		if (isActivePlayer(playerID)){
			waitingPlayers.Remove(playerID);
			UnregisterPlayer(playerID);
			ResignBattlePlayer(playerID);
			BroadcastRPC("PlayerDisconnected", playerID);
			// A disconnect during a battle returns everyone to the room when isReady reports false
			// after the player is resigned.
			if (isInBattle && !isReady){
				CancelBattle();
			}
		}
	}

	[RPC]
	protected override void VerifyVersion(string version, string guid, string name, int isDemo, NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;
		Utils.Log("VerifyVersion from " + player.guid+" ("+name+":v"+version+")");

		// This is an exact string comparison, and any difference closes the connection before the
		// player is registered.
		if (string.Compare(version , Version.version)!=0)
		{
			// バージョンが違ったら、
			networkView.RPC("NotifyConnectionError", player, (int)ConnectionError.VersionMismatch);
			Network.CloseConnection(player, true);
        }
		else
		{
			// The newcomer is announced to the others and then registered locally, after which it
			// is sent the current player list and the stage selection.
			BroadcastRPC("PlayerConnected", player, guid, name, isDemo);
			// isDemo arrives as an int through the RPC, and only 1 counts as demo.
			RegisterPlayer(player, new PlayerData(guid, name), isDemo == 1);
			
			SyncPlayerList(player);
			NetworkManager.SyncStageSelect();
		}
	}

	public override void RequestBattle()
	{
		Utils.Log("RequestBattle by myself");
		AssignBattlePlayer(Network.player);
	}

	[RPC]
	protected override void RequestBattleRP(NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;
		Utils.Log("RequestBattle from " + player.guid);
		// Requests from unregistered senders are ignored.
		if (!isActivePlayer(player)){
			return;
		}
		AssignBattlePlayer(player);
	}

	public override void DeclineBattle()
	{
		Utils.Log("DeclineBattle by myself");
		ResignBattlePlayer(Network.player);
	}

	[RPC]
	protected override void DeclineBattleRP(NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;
		Utils.Log("DeclineBattle from " + player.guid);
		ResignBattlePlayer(player);
	}


	public override void StartMatching()
	{
		if (!isReady){
			return;
		}
		isInBattle = true;
		// Setting max connections to -1 hides the game from the listing. StartBattle does not
		// reopen it, and only EndBattle does.
		UpdateMasterServer(false);
		NetworkManager.LoadLevel("Matching", (int)LevelPrefix.Matching);
	}

	public override void StartBattle()
	{
		if (!isReady){
			return;
		}
		isInBattle = true;
		NetworkManager.LoadLevel(netman.battleData.sceneName, (int)LevelPrefix.Battle);
	}

	[RPC]
	protected override void CancelBattleRP(NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;
		Utils.Log("CancelBattleRP from"  + player.guid);
		CancelBattle();
	}

	public override void CancelBattle()
	{
		BroadcastRPC("ImReady");
		EndBattle();
	}

	public override void EndBattle()
	{
		ClearBattlePlayer();
		waitingPlayers.Clear();

		UpdateMasterServer(true);
		NetworkManager.LoadLevel("Room", (int)LevelPrefix.Room);
		// isInBattle is cleared last, after the listing is reopened and the Room level load is
		// requested.
		isInBattle = false;
	}

	public override void WaitForOtherPlayers(float cancelTime, float timeOut)
	{
		// The host counts itself ready at once, and remote players are added when their ImReady
		// arrives.
		waitingPlayers.Add(Network.player);
		StartCoroutine(WaitCoroutine(cancelTime, timeOut));
	}

	[RPC]
	protected override void ImReady(NetworkMessageInfo info)
	{
		NetworkPlayer player = info.sender;
		Utils.Log("ImReady from " + player.guid);
		if (waitingPlayers.Contains(player)){
			Debug.LogError("NetworkPlayer "+player+" has been already ready.");
			return;
		}
		waitingPlayers.Add(player);
	}

	void CancelWaiting()
	{
		// Each active player that has not yet reported ready is sent WaitingTimeOut and dropped.
		// This method is handed to the notice as its cancel action.
		foreach(NetworkPlayer player in activePlayerIDs.Except(waitingPlayers)){
			networkView.RPC("NotifyConnectionError", player, (int)ConnectionError.WaitingTimeOut);
			Network.CloseConnection(player, true);
		}
	}

	IEnumerator WaitCoroutine(float cancelTime, float timeOut)
	{
		Utils.Log("WaitForOthers Begin");
		isWaiting = true;

		// Elapsed time is measured on Network.time.
		double waitStart = Network.time;
		do{
			yield return null;
			double time = Network.time - waitStart;
			// With cancelTime 10 and timeOut 30, the notice appears after 2 s and gains the cancel
			// action after 10 s. Stragglers are dropped once more than 30 s have passed.
			if (time > timeOut){
				foreach(NetworkPlayer player in activePlayerIDs.Except(waitingPlayers)){
					networkView.RPC("NotifyConnectionError", player, (int)ConnectionError.WaitingTimeOut);
					Network.CloseConnection(player, true);
				}
			}else{
				if (time > 2){
					if (time > cancelTime){
						netman.ShowNotice("他のプレイヤーを待っています" + Utils.Dots(4), CancelWaiting);
					}else{
						netman.ShowNotice("他のプレイヤーを待っています" + Utils.Dots(4));
					}
				}
			}
		}while(waitingPlayers.Count > 0 && activePlayerIDs.Except(waitingPlayers).Count() > 0);

		netman.ClearNotice();
		waitingPlayers.Clear();

		// If a disconnect during the wait left the session not ready, the whole battle is
		// cancelled and everyone returns to the room, unless OnPlayerDisconnected cancelled it.
		if (!isReady){
			if (isInBattle) CancelBattle();
		}else{
			// Once the wait ends with the session ready, a broadcast ImReady tells every peer to
			// proceed.
			BroadcastRPC("ImReady");
		}
		isWaiting = false;
		Utils.Log("WaitForOthers End");
	}
}
