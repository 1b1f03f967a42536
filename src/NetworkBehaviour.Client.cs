/*
 * Client side of the online lobby and battle handshake, built on Unity's legacy Network API.
 * Initialize drops any current connection, sets the address and NAT facilitator, and hands the
 * connect call to Connect, which routes a failure to OnFailedToConnect. Once connected, the client
 * becomes a spectator and sends its version and identity to the server. The server's
 * PlayerConnected RPC for this player then raises onConnect. Failures and disconnects show a
 * message, raise their event and destroy the component.
 */
using System;

using System.Collections.Generic;

using UnityEngine;
using System.Collections;
using JALDADOR;

using ConnectionError = NetworkBehaviour.ConnectionError;

partial class NetworkBehaviour
{
    public sealed class ClientBehaviour : NetworkBehaviour
    {
        public event Action<NetworkConnectionError> onFailed;
        public event Action onConnect;
        public event Action<NetworkDisconnection> onDisconnect;

        /// <summary>
        /// Stores addr as lastUsedIP before any parsing, so it is saved even if the connection then
        /// fails. Returns false only after the failure handling has run.
        /// </summary>
        public bool Initialize(string addr, string password, bool useNAT)
        {
            string ip;
            int port;

            Network.Disconnect(); //途中キャンセル

            SaveData.lastUsedIP = addr;
            SaveData.Save();

            NetworkManager.ParseIPAddress(addr, out ip, out port); //IP解析
            if (port < 0) //ポート番号が入ってない時
                port = SaveData.listenPort; //ポート番号追加

            if (useNAT)
            {
                string natIP;
                int natPort;

                NetworkManager.ParseIPAddress(SaveData.natFacilitatorIP, out natIP, out natPort); //IP解析
                Network.natFacilitatorIP = natIP;
                Network.natFacilitatorPort = natPort;
            }
            else Network.natFacilitatorIP = string.Empty;

            return Connect(() => Network.Connect(ip, port, password));
        }

        /// <summary>
        /// Connects to a host entry from the master server list. NAT use follows hostData.useNat,
        /// and a null or empty password picks the Connect overload that sends none.
        /// </summary>
        public bool Initialize(HostData hostData, string password)
        {
            Network.Disconnect(); //途中キャンセル

            if (hostData.useNat)
            {
                string ip;
                int port;

                NetworkManager.ParseIPAddress(SaveData.natFacilitatorIP, out ip, out port);
                Network.natFacilitatorIP = ip;
                Network.natFacilitatorPort = port;
            }
            else Network.natFacilitatorIP = string.Empty;

            return Connect(() => string.IsNullOrEmpty(password) ? Network.Connect(hostData) : Network.Connect(hostData, password));
        }

        /// <summary>
        /// Any result other than NoError goes to OnFailedToConnect, which reports it, raises
        /// onFailed and destroys this component.
        /// </summary>
        bool Connect(Func<NetworkConnectionError> method)
        {
            var ret = method();
            if (ret != NetworkConnectionError.NoError)
            {
                OnFailedToConnect(ret);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unregisters this client only if it is still active, then closes the connection at index
        /// 0 of Network.connections.
        /// </summary>
        public override void Disconnect()
        {
            if (isActivePlayer(Network.player))
                UnregisterPlayer(Network.player);

            Network.CloseConnection(Network.connections[0], true);
        }

        /// <summary>
        /// EmptyConnectTarget and IncorrectParameters share one message, and any error not listed
        /// gets the generic message.
        /// </summary>
        void OnFailedToConnect(NetworkConnectionError error)
        {
            switch (error)
            {
                case NetworkConnectionError.AlreadyConnectedToAnotherServer: netman.ShowError(5, "既に他のサーバーに接続しています。"); break;
                case NetworkConnectionError.AlreadyConnectedToServer: netman.ShowError(5, "既に指定されたサーバーに接続しています。"); break;
                case NetworkConnectionError.ConnectionBanned: netman.ShowError(5, "サーバーから接続を拒否されました。"); break;
                case NetworkConnectionError.ConnectionFailed: netman.ShowError(5, "指定されたIPにサーバーが見つかりません。"); break;
                case NetworkConnectionError.InvalidPassword: netman.ShowError(5, "パスワードが正しくありません。"); break;
                case NetworkConnectionError.TooManyConnectedPlayers: netman.ShowError(5, "サーバーの最大接続数を超えています。"); break;
                case NetworkConnectionError.EmptyConnectTarget:
                case NetworkConnectionError.IncorrectParameters: netman.ShowError(5, "接続先の情報が正しくありません。"); break;
                default: netman.ShowError(5, "接続できませんでした。"); break;
            }
            Debug.LogError(error);
            if (onFailed != null) onFailed(error);
            Destroy(this);
        }

        void OnConnectedToServer()
        {
            Utils.Log("OnConnectedToServer");
            //観客として登録
            netman.battleData.controllerType = BattleData.ControllerType.Spectator;
            // The demo flag travels as an int: 1 for a demo build and 0 otherwise.
            networkView.RPC("VerifyVersion", RPCMode.Server, Version.version, SaveData.playerGUID, SaveData.playerName, Version.isDemo ? 1 : 0);
        }

        void OnDisconnectedFromServer(NetworkDisconnection info)
        {
            Utils.Log("OnDisconnectedFromServer");

            netman.battleData.controllerType = BattleData.ControllerType.Player1;

            // A message is shown for a lost connection or for any disconnect while this client is
            // still active. Once Disconnect has unregistered it, a normal disconnect stays silent.
            if (info == NetworkDisconnection.LostConnection || isActivePlayer(Network.player))
            {
                Debug.LogError("Connection Lost: " + info);
                netman.ShowError(5, "回線が切断されました。");
            }
            if (onDisconnect != null) onDisconnect(info);
            Destroy(this);
        }

        [RPC]
        protected override void PlayerConnected(NetworkPlayer playerID, string guid, string name, int isDemo)
        {
            Utils.Log("PlayerConnected");
            RegisterPlayer(playerID, new PlayerData(guid, name), isDemo == 1);

            // Every join is recorded, but the notice and onConnect happen only for this client's
            // own join, which ends the handshake begun in OnConnectedToServer.
            if (playerID == Network.player)
            {
                netman.ShowNotice(5, "サーバーに接続しました");
                if (onConnect != null) onConnect();
            }
        }

        [RPC]
        protected override void PlayerDisconnected(NetworkPlayer playerID)
        {
            Utils.Log("PlayerDisconnected");
            UnregisterPlayer(playerID);
        }

        [RPC]
        protected override void NotifyConnectionError(int connectionError)
        {
            var error = (ConnectionError)connectionError;
            Debug.LogError("Connection Error: " + error.ToString());
            // Values other than the three handled ones are logged but show no message.
            switch (error)
            {
                case ConnectionError.VersionMismatch: netman.ShowError(5, "サーバーとバージョンが違います。"); break;
                case ConnectionError.AlreadyInBattle: netman.ShowError(5, "バトル中のサーバーには接続できません。"); break;
                case ConnectionError.WaitingTimeOut: netman.ShowError(5, "同期待ち中にタイムアウトしました。"); break;
            }
        }

        public override void RequestBattle()
        {
            networkView.RPC("RequestBattleRP", RPCMode.Server);
        }

        public override void DeclineBattle()
        {
            networkView.RPC("DeclineBattleRP", RPCMode.Server);
        }

        public override void StartMatching()
        {
        }

        public override void StartBattle()
        {
        }

        public override void CancelBattle()
        {
            networkView.RPC("CancelBattleRP", RPCMode.Server);
        }

        public override void EndBattle()
        {
        }

        public override void WaitForOtherPlayers(float cancelTime, float timeOut)
        {
            isWaiting = true;
            networkView.RPC("ImReady", RPCMode.Server);
            // The server's ImReady RPC clears isWaiting, which ends WaitCoroutine.
            StartCoroutine(WaitCoroutine(cancelTime, timeOut));
        }

        [RPC]
        protected override void ImReady(NetworkMessageInfo info)
        {
            Utils.Log("Server is ready");
            isWaiting = false;
        }

        /// <summary>
        /// Checks once per frame against Network.time. Past timeOut it disconnects. Past 2 seconds
        /// it shows a waiting notice, which gets Disconnect as a cancel action only beyond
        /// cancelTime. With cancelTime 10 and timeOut 30: nothing for 2 s, a plain notice until 10
        /// s, a cancellable notice until 30 s, then disconnect.
        /// </summary>
        IEnumerator WaitCoroutine(float cancelTime, float timeOut)
        {
            Utils.Log("WaitForOthers Begin");
            var waitStart = Network.time;
            do
            {
                yield return null;

                var time = Network.time - waitStart;

                if (time > timeOut)
                {
                    Disconnect();
                    break;
                }
                else if (time > 2.0) //2秒待つ
                {
                    if (time > cancelTime)
                        netman.ShowNotice("他のプレイヤーを待っています" + Utils.Dots(4), Disconnect);
                    else
                        netman.ShowNotice("他のプレイヤーを待っています" + Utils.Dots(4), null);
                }
            }
            while (isWaiting);

            // Runs on both exits, whether isWaiting was cleared or the time-out fired.
            netman.ClearNotice();
            Utils.Log("WaitForOthers End");
        }
    }
}
