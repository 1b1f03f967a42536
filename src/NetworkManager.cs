/*
 * Gives scenes a single static entry point to online play and forwards calls to whichever
 * connection component is current. BeginServer and ConnectTo add a server or client component to
 * the singleton's object and make it current, and Shutdown destroys it and disconnects. Most
 * static calls do nothing when no component is current or the game is offline, so offline play can
 * call them freely. Scene loads, the stage choice and yin-yang picks are shared by RPC through
 * this object's NetworkView, and timed messages and per-frame notices are drawn in OnGUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// オンライン対戦の窓口 (シーンをまたいで残るシングルトン)
/// 接続そのものは同じ GameObject に付く ServerBehaviour / ClientBehaviour が受け持つ。
/// 通知 (エラー、お知らせ、同期待ち) は OnGUI で出す。
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class NetworkManager : MonoBehaviour
{
    public BattleData battleData;

    /// <summary>
    /// Set by the first Awake; later copies destroy themselves.
    /// </summary>
    static NetworkManager instance;
    /// <summary>
    /// The active server or client component, or null while offline.
    /// </summary>
    static NetworkBehaviour current;
    /// <summary>
    /// Read only by StartMatching, and only on the server.
    /// </summary>
    static bool randomTeam;

    #region 状態
    public static bool isOnline
    {
        // Requires both a live component and an actual Unity connection; a component left over
        // after a disconnect does not count.
        get { return current && (Network.isServer || Network.isClient); }
    }

    /// <summary>
    /// 他のプレイヤーを待っている
    /// </summary>
    public static bool isBusy
    {
        get { return isOnline && current.isWaiting; }
    }

    /// <summary>
    /// 両チームに出陣者がいる
    /// </summary>
    public static bool isReady
    {
        get { return current && current.isReady; }
    }

    public static IEnumerable<NetworkPlayer> activePlayerIDs
    {
        get { return current ? current.activePlayerIDs : Enumerable.Empty<NetworkPlayer>(); }
    }

    /// <summary>
    /// 部屋の主の名前
    /// </summary>
    public static string serverName
    {
        get
        {
            if (!current) return SaveData.teamName;
            // A client's first connection is the server, so this names the host; on the server it
            // is this machine's own entry.
            return current.GetTeamName(Network.isClient ? Network.connections[0] : Network.player);
        }
    }

    public static CharDB charDB
    {
        get { return instance.battleData.charDB; }
    }
    #endregion

    /// <summary>
    /// "IP:ポート" を分ける。ポートが無ければ -1
    /// </summary>
    public static void ParseIPAddress(string address, out string ip, out int port)
    {
        // Splits at the last colon: "host:25000" gives ip host and port 25000, while "host" or
        // "host:abc" leaves the whole trimmed text as ip with port -1.
        address = (address ?? string.Empty).Trim();
        int colon = address.LastIndexOf(':');
        if (colon >= 0 && int.TryParse(address.Substring(colon + 1), out port))
        {
            ip = address.Substring(0, colon);
        }
        else
        {
            ip = address;
            port = -1;
        }
    }

    #region 接続
    public static bool BeginServer(int maxConnections, string password, bool useNAT,
        Action<NetworkConnectionError> onFailed, Action onConnect, Action<NetworkDisconnection> onDisconnect)
    {
        // Handlers and current are in place before Initialize runs, so an immediate result still
        // reaches the callbacks.
        var server = instance.gameObject.AddComponent<ServerBehaviour>();
        server.onFailed += onFailed;
        server.onConnect += onConnect;
        server.onDisconnect += onDisconnect;
        current = server;
        return server.Initialize(maxConnections, password, useNAT);
    }

    public static bool ConnectTo(HostData hostData, string password,
        Action<NetworkConnectionError> onFailed, Action onConnect, Action<NetworkDisconnection> onDisconnect)
    {
        var client = instance.gameObject.AddComponent<NetworkBehaviour.ClientBehaviour>();
        client.onFailed += onFailed;
        client.onConnect += onConnect;
        client.onDisconnect += onDisconnect;
        current = client;
        return client.Initialize(hostData, password);
    }

    public static void StartHostListObserver(string gameType, float interval, Action<HostData[]> callback)
    {
        // Each call adds one more observer component; StopHostListObserver removes them all.
        var observer = instance.gameObject.AddComponent<HostListObserver>();
        observer.gameTypeName = gameType;
        observer.interval = interval;
        observer.callback += callback;
    }

    public static void StopHostListObserver()
    {
        // A one-shot refresh may run beside the repeating one: both stop.
        foreach (var observer in instance.GetComponents<HostListObserver>()) Destroy(observer);
    }

    /// <summary>
    /// オンラインをやめる (ロビーから出る時)
    /// </summary>
    public static void Shutdown()
    {
        StopHostListObserver();
        if (current) Destroy(current);
        // Clearing current makes isOnline false at once, so later static calls turn into no-ops.
        current = null;
        Network.Disconnect();
    }

    public static void Disconnect()
    {
        if (current) current.Disconnect();
    }

    /// <summary>
    /// プレイヤーを部屋から追い出す (サーバーのみ)
    /// </summary>
    public static void CloseConnection(NetworkPlayer playerID)
    {
        // Independent of current; passing true sends the player a disconnect notification.
        Network.CloseConnection(playerID, true);
    }
    #endregion

    #region 対戦の進行
    public static void RequestBattle()
    {
        if (current) current.RequestBattle();
    }

    public static void DeclineBattle()
    {
        if (current) current.DeclineBattle();
    }

    public static void StartMatching()
    {
        if (!current) return;
        // チーム順ランダムなら半々で入れ替える
        if (randomTeam && Network.isServer && current.isReady && UnityEngine.Random.Range(0, 2) == 1)
            current.SwapTeams();
        current.StartMatching();
    }

    public static void StartBattle()
    {
        if (current) current.StartBattle();
    }

    public static void EndBattle()
    {
        if (current) current.EndBattle();
    }

    public static void CancelBattle()
    {
        if (current) current.CancelBattle();
    }

    /// <summary>
    /// 全員がここまで来るのを待つ。待っている間は isBusy。
    /// time 秒を過ぎるとキャンセルでき、その倍でタイムアウト。オフラインならすぐ終わる
    /// </summary>
    public static void WaitForOtherPlayers(float time)
    {
        // With time 5 the player can cancel after 5 seconds, and the wait times out at 10.
        if (isOnline) current.WaitForOtherPlayers(time, time * 2f);
    }

    /// <summary>
    /// 全員で同じシーンへ。読み込みが終わるまで受信を止める
    /// </summary>
    public static void LoadLevel(string sceneName, int levelPrefix)
    {
        // RPCMode.All includes this machine, so the caller loads through the same RPC as everyone
        // else; offline this does nothing.
        if (isOnline) instance.networkView.RPC("LoadLevelRP", RPCMode.All, sceneName, levelPrefix);
    }

    [RPC]
    void LoadLevelRP(string sceneName, int levelPrefix)
    {
        StartCoroutine(LoadLevelCoroutine(sceneName, levelPrefix));
    }

    IEnumerator LoadLevelCoroutine(string sceneName, int levelPrefix)
    {
        // Incoming messages pause during the load and the level prefix is set, so RPCs meant for
        // the new scene are not handled by objects of the old one.
        Network.isMessageQueueRunning = false;
        Network.SetLevelPrefix(levelPrefix);
        StageDB.GotoScene(sceneName);
        while (Application.loadedLevelName != sceneName) yield return null;
        // シーンの Start が済んでから受信を再開
        yield return null;
        Network.isMessageQueueRunning = true;
    }

    /// <summary>
    /// ステージの選択をクライアントへ (サーバーのみ)
    /// </summary>
    public static void SyncStageSelect()
    {
        // Calls from a client do nothing.
        if (isOnline && Network.isServer)
            instance.networkView.RPC("SyncStageSelectRP", RPCMode.Others, instance.battleData.sceneName);
    }

    [RPC]
    void SyncStageSelectRP(string sceneName)
    {
        battleData.sceneName = sceneName;
    }

    /// <summary>
    /// 自分のチームの陰陽玉を全員へ
    /// </summary>
    public static void SyncOnmyoDama()
    {
        if (!isOnline) return;
        var battleData = instance.battleData;
        // Sends only this machine's own team, and receivers write it into the same team slot.
        var teamID = battleData.controllerTeamID;
        instance.networkView.RPC("SyncOnmyoDamaRP", RPCMode.Others, teamID, battleData.onmyoDama[teamID].yin, battleData.onmyoDama[teamID].yan);
    }

    [RPC]
    void SyncOnmyoDamaRP(int teamID, int yin, int yan)
    {
        battleData.onmyoDama[teamID].yin = yin;
        battleData.onmyoDama[teamID].yan = yan;
    }

    /// <summary>
    /// チーム順をランダムにするか (サーバーが対戦開始時に使う)
    /// </summary>
    public static void RandomTeam(bool random)
    {
        randomTeam = random;
    }
    #endregion

    #region プレイヤー情報
    /// <summary>
    /// 0, 1 は出陣チーム、2 以上は待機
    /// </summary>
    public static int GetTeamID(NetworkPlayer playerID)
    {
        return current ? current.GetTeamID(playerID) : NetworkBehaviour.WaitingTeamID;
    }

    public static string GetTeamName(NetworkPlayer playerID)
    {
        return current ? current.GetTeamName(playerID) : string.Empty;
    }

    public static int GetLastPing(NetworkPlayer playerID)
    {
        return isOnline ? current.GetLastPing(playerID) : 0;
    }

    public static int GetLastPing(int teamID)
    {
        return isOnline ? current.GetLastPing(teamID) : 0;
    }

    /// <summary>
    /// 通信状態の段階: 0 不明, 1 悪い(赤), 2 普通(黄), 3 良い(緑)
    /// </summary>
    public static int GetNetStatLevel(int pingTime)
    {
        // For example -1 gives 0, 99 gives 3, 150 gives 2 and 200 gives 1.
        if (pingTime < 0) return 0;
        if (pingTime < 100) return 3;
        if (pingTime < 200) return 2;
        return 1;
    }
    #endregion

    #region 通知
    /// <summary>
    /// Timed message, measured in real time, so it expires even while game time is paused.
    /// </summary>
    string message;
    bool messageIsError;
    float messageEndTime;
    /// <summary>
    /// Per-frame notice; it lasts only while ShowNotice keeps being called every frame.
    /// </summary>
    string notice;
    Action noticeCancel;
    int noticeFrame;

    public void ShowError(int seconds, string text)
    {
        message = text;
        messageIsError = true;
        messageEndTime = Time.realtimeSinceStartup + seconds;
    }

    public void ShowNotice(int seconds, string text)
    {
        message = text;
        messageIsError = false;
        messageEndTime = Time.realtimeSinceStartup + seconds;
    }

    /// <summary>
    /// 毎フレーム呼ばれている間だけ出る。onCancel があればキャンセルボタンも出す
    /// </summary>
    public void ShowNotice(string text, Action onCancel = null)
    {
        notice = text;
        noticeCancel = onCancel;
        noticeFrame = Time.frameCount;
    }

    public void ClearNotice()
    {
        notice = null;
        noticeCancel = null;
    }
    #endregion

    void Awake()
    {
        // A duplicate manager, such as one from reloading the scene, destroys its whole object and
        // the first one is kept.
        if (instance && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnGUI()
    {
        if (message != null && Time.realtimeSinceStartup >= messageEndTime)
            message = null;
        // A notice not refreshed since the previous frame is dropped: shown in frame 10, it still
        // draws in frame 11 and clears in frame 12.
        if (notice != null && noticeFrame < Time.frameCount - 1)
            ClearNotice();

        // The caller's GUI colour is saved here and restored after drawing.
        var color = GUI.color;
        if (message != null)
        {
            GUI.color = messageIsError ? Color.red : Color.white;
            GUILayout.Label(message);
        }
        GUI.color = Color.white;
        if (notice != null)
            GUILayout.Label(notice);
        GUI.color = color;

        if (notice != null && noticeCancel != null && GUILayout.Button("キャンセル"))
        {
            // The notice is cleared before the callback runs, so the callback can post a new
            // notice without it being wiped.
            var cancel = noticeCancel;
            ClearNotice();
            cancel();
        }
    }
}
