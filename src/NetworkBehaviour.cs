/*
 * Keeps the room's player list and team assignment for both the server and client connection
 * components. Players sit in a list ordered by registration, each entry holding name data, a demo
 * flag, the last ping and a team, where teams 0 and 1 fight and 2 waits. Every team change goes
 * through SetTeam, which broadcasts SetBattlePlayer to the others and applies it locally; the
 * machine whose own player was assigned then picks its controller type and sends its saved party
 * to everyone through SetBattleMember. Lineups travel as comma-separated character indices and are
 * stored consecutively in battleData.member, TeamMemberSize slots per team.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// オンライン対戦の接続 (サーバー・クライアント共通部分)
/// NetworkManager と同じ GameObject に付き、その NetworkView で RPC をやり取りする。
/// 部屋にいるプレイヤー (VerifyVersion を通った者) と、その出陣チーム (0, 1 が対戦、2 は待機) を持つ。
/// </summary>
[RequireComponent(typeof(NetworkView))]
public abstract partial class NetworkBehaviour : MonoBehaviour
{
    /// <summary>
    /// Values are explicit because the error travels as an int through NotifyConnectionError, so
    /// both sides must agree on the numbers.
    /// </summary>
    public enum ConnectionError
    {
        VersionMismatch = 0,
        AlreadyInBattle = 1,
        WaitingTimeOut = 2,
    }

    /// <summary>
    /// 待機中のチームID
    /// </summary>
    public const int WaitingTeamID = 2;

    /// <summary>
    /// Per-player state; a new entry starts waiting with ping -1, which GetNetStatLevel reports as
    /// unknown.
    /// </summary>
    sealed class PlayerEntry
    {
        public PlayerData data;
        public bool isDemo;
        public int ping = -1;
        public int teamID = WaitingTeamID;
    }

    // 登録順に並ぶ
    readonly List<KeyValuePair<NetworkPlayer, PlayerEntry>> players = new List<KeyValuePair<NetworkPlayer, PlayerEntry>>();

    protected NetworkManager netman
    {
        // Fetched on every access rather than cached, so it reflects whatever NetworkManager
        // currently sits on this object.
        get { return GetComponent<NetworkManager>(); }
    }

    protected internal bool isWaiting { get; protected set; }

    /// <summary>
    /// 両チームに出陣者がいる
    /// </summary>
    protected internal bool isReady
    {
        // Both fighting slots must be filled; a room holding only waiting players is never ready.
        get { return players.Any(p => p.Value.teamID == 0) && players.Any(p => p.Value.teamID == 1); }
    }

    protected internal IEnumerable<NetworkPlayer> activePlayerIDs
    {
        // Returns a snapshot array, so callers can keep iterating while players join or leave.
        get { return players.Select(p => p.Key).ToArray(); }
    }

    protected bool isActivePlayer(NetworkPlayer playerID)
    {
        return Find(playerID) != null;
    }

    /// <summary>
    /// Linear search by id; null for players never registered or already removed.
    /// </summary>
    PlayerEntry Find(NetworkPlayer playerID)
    {
        foreach (var p in players)
            if (p.Key == playerID) return p.Value;
        return null;
    }

    #region NetworkManager から
    public int GetTeamID(NetworkPlayer playerID)
    {
        var entry = Find(playerID);
        // Unknown players count as waiting.
        return entry != null ? entry.teamID : WaitingTeamID;
    }

    public string GetTeamName(NetworkPlayer playerID)
    {
        var entry = Find(playerID);
        // Unknown players get an empty name.
        if (entry == null) return string.Empty;
        // 体験版のプレイヤーには * が付く
        return entry.data.teamName + (entry.isDemo ? "*" : string.Empty);
    }

    public int GetLastPing(NetworkPlayer playerID)
    {
        var entry = Find(playerID);
        return entry != null ? entry.ping : -1;
    }

    public int GetLastPing(int teamID)
    {
        // Returns the ping of the first player on that team in registration order, or -1 when the
        // team is empty.
        foreach (var p in players)
            if (p.Value.teamID == teamID) return p.Value.ping;
        return -1;
    }

    /// <summary>
    /// チーム順ランダム: 両チームを入れ替えて全員に送る (サーバーのみ)
    /// </summary>
    public void SwapTeams()
    {
        // Clients return at once; only the server swaps its lineup and pushes it out.
        if (!Network.isServer) return;
        var battleData = netman.battleData;
        var name0 = battleData.teamName[0];
        battleData.teamName[0] = battleData.teamName[1];
        battleData.teamName[1] = name0;
        // Slots are laid out team 0 first, then team 1, so slot i swaps with slot TeamMemberSize +
        // i.
        for (int i = 0; i < BattleData.TeamMemberSize; i++)
        {
            var m = battleData.member[i];
            battleData.member[i] = battleData.member[BattleData.TeamMemberSize + i];
            battleData.member[BattleData.TeamMemberSize + i] = m;
        }
        // Both lineups are re-sent before the team ids flip, so clients already hold the swapped
        // members when SetBattlePlayer arrives.
        for (int t = 0; t < 2; t++)
            BroadcastRPC("SetBattleMember", t, battleData.teamName[t], MembersOf(t));
        foreach (var p in players.ToArray())
        {
            // Fighters flip between 0 and 1 through 1 - teamID; waiting players are left alone.
            if (p.Value.teamID < WaitingTeamID)
                SetTeam(p.Key, 1 - p.Value.teamID);
        }
    }
    #endregion

    protected void RegisterPlayer(NetworkPlayer playerID, PlayerData data, bool isDemo)
    {
        // Registering a known id updates its data in place, keeping its list position, team and
        // ping.
        var entry = Find(playerID);
        if (entry == null)
        {
            entry = new PlayerEntry();
            players.Add(new KeyValuePair<NetworkPlayer, PlayerEntry>(playerID, entry));
        }
        entry.data = data;
        entry.isDemo = isDemo;
        // 自分の通信状態は常に 0
        if (playerID == Network.player) entry.ping = 0;
    }

    protected void UnregisterPlayer(NetworkPlayer playerID)
    {
        // Removes every entry with this id; an unknown id changes nothing.
        players.RemoveAll(p => p.Key == playerID);
    }

    [RPC]
    protected void UpdatePing(NetworkPlayer playerID, int pingTime)
    {
        var entry = Find(playerID);
        // Pings for players not in the list are dropped.
        if (entry != null) entry.ping = pingTime;
    }

    /// <summary>
    /// クライアント全員へ
    /// </summary>
    protected void BroadcastRPC(string name, params object[] args)
    {
        // RPCMode.Others does not reach this machine, so callers apply the change locally
        // themselves, as SetTeam does.
        networkView.RPC(name, RPCMode.Others, args);
    }

    /// <summary>
    /// 新しく来たプレイヤーへ、部屋の全員と出陣チームの編成を送る
    /// </summary>
    protected void SyncPlayerList(NetworkPlayer playerID)
    {
        var battleData = netman.battleData;
        foreach (var p in players.ToArray())
        {
            // The newcomer first receives each player's identity and team, and then, for fighters,
            // that team's current lineup.
            networkView.RPC("SyncPlayer", playerID, p.Key, p.Value.data.guid, p.Value.data.name, p.Value.isDemo ? 1 : 0, p.Value.teamID);
            if (p.Value.teamID < WaitingTeamID)
                networkView.RPC("SetBattleMember", playerID, p.Value.teamID, battleData.teamName[p.Value.teamID], MembersOf(p.Value.teamID));
        }
    }

    [RPC]
    void SyncPlayer(NetworkPlayer playerID, string guid, string name, int isDemo, int teamID)
    {
        // Registers or updates the player and then overwrites the team; the ping stays as it was,
        // which is -1 for a new entry unless the id is this machine's own.
        RegisterPlayer(playerID, new PlayerData(guid, name), isDemo == 1);
        Find(playerID).teamID = teamID;
    }

    /// <summary>
    /// 空いているチームに出陣させる (サーバーのみ)
    /// </summary>
    protected void AssignBattlePlayer(NetworkPlayer playerID)
    {
        var entry = Find(playerID);
        // Does nothing for unknown or already fighting players; otherwise it takes team 0 if that
        // is empty, then team 1, and leaves the player waiting when both are taken.
        if (entry == null || entry.teamID < WaitingTeamID) return;
        for (int teamID = 0; teamID < 2; teamID++)
        {
            if (!players.Any(p => p.Value.teamID == teamID))
            {
                SetTeam(playerID, teamID);
                return;
            }
        }
    }

    protected void ResignBattlePlayer(NetworkPlayer playerID)
    {
        var entry = Find(playerID);
        // Only fighting players are sent back to waiting.
        if (entry == null || entry.teamID >= WaitingTeamID) return;
        SetTeam(playerID, WaitingTeamID);
    }

    protected void ClearBattlePlayer()
    {
        foreach (var p in players.ToArray())
        {
            // Returns every fighter to waiting, one SetTeam broadcast each.
            if (p.Value.teamID < WaitingTeamID)
                SetTeam(p.Key, WaitingTeamID);
        }
    }

    void SetTeam(NetworkPlayer playerID, int teamID)
    {
        // Sent to the others first and then applied here, so every peer, this one included, ends
        // up with the same assignment.
        BroadcastRPC("SetBattlePlayer", playerID, teamID);
        SetBattlePlayer(playerID, teamID);
    }

    /// <summary>
    /// 出陣チームの決定。本人は操作を決め、自分の編成を全員に送る
    /// </summary>
    [RPC]
    void SetBattlePlayer(NetworkPlayer playerID, int teamID)
    {
        var entry = Find(playerID);
        if (entry != null) entry.teamID = teamID;
        // Every peer updates the entry, but only the assigned player's own machine goes on to set
        // up control.
        if (playerID != Network.player) return;

        var battleData = netman.battleData;
        if (teamID < WaitingTeamID)
        {
            // Team 0 or 1 maps onto ControllerType by numeric value; team 2 or higher makes this
            // machine a spectator.
            battleData.controllerType = (BattleData.ControllerType)teamID;
            var deck = SaveData.lastSelectedParty;
            // Sends the saved party as character indices in the form "3,7,12" to all peers, this
            // one included.
            var members = string.Join(",", deck.member.Select(id => battleData.charDB.GetCharIndex(id).ToString()).ToArray());
            networkView.RPC("SetBattleMember", RPCMode.All, teamID, GetTeamName(playerID), members);
        }
        else
        {
            battleData.controllerType = BattleData.ControllerType.Spectator;
        }
    }

    [RPC]
    void SetBattleMember(int teamID, string teamName, string members)
    {
        var battleData = netman.battleData;
        battleData.teamName[teamID] = teamName;
        // Needs at least TeamMemberSize fields; team 1 fills slots TeamMemberSize through 2 ×
        // TeamMemberSize - 1.
        var list = members.Split(',');
        for (int i = 0; i < BattleData.TeamMemberSize; i++)
            battleData.member[BattleData.TeamMemberSize * teamID + i] = int.Parse(list[i]);
    }

    string MembersOf(int teamID)
    {
        var battleData = netman.battleData;
        // Reads the team's slice of member in slot order, the same comma format SetBattleMember
        // parses.
        return string.Join(",", Enumerable.Range(BattleData.TeamMemberSize * teamID, BattleData.TeamMemberSize).Select(i => battleData.member[i].ToString()).ToArray());
    }

    public abstract void Disconnect();
    public abstract void RequestBattle();
    public abstract void DeclineBattle();
    public abstract void StartMatching();
    public abstract void StartBattle();
    public abstract void CancelBattle();
    public abstract void EndBattle();
    public abstract void WaitForOtherPlayers(float cancelTime, float timeOut);

    [RPC]
    protected abstract void ImReady(NetworkMessageInfo info);

    #region クライアント側
    /// <summary>
    /// Client-side hooks are empty here, so a subclass overrides only the ones it handles.
    /// </summary>
    [RPC]
    protected virtual void PlayerConnected(NetworkPlayer playerID, string guid, string name, int isDemo) { }
    [RPC]
    protected virtual void PlayerDisconnected(NetworkPlayer playerID) { }
    [RPC]
    protected virtual void NotifyConnectionError(int connectionError) { }
    #endregion

    #region サーバー側
    /// <summary>
    /// Server-side RPC hooks, empty unless the server component overrides them.
    /// </summary>
    [RPC]
    protected virtual void VerifyVersion(string version, string guid, string name, int isDemo, NetworkMessageInfo info) { }
    [RPC]
    protected virtual void RequestBattleRP(NetworkMessageInfo info) { }
    [RPC]
    protected virtual void DeclineBattleRP(NetworkMessageInfo info) { }
    [RPC]
    protected virtual void CancelBattleRP(NetworkMessageInfo info) { }
    #endregion
}
