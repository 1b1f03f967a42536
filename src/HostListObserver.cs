/*
 * Fetches the host list for gameTypeName from the master server whose address comes from SaveData,
 * and passes each result to callback, with null on failure. Start points MasterServer at that
 * address and sends the request. OnMasterServerEvent delivers the list and sets received, which
 * the polling loop waits on. With interval at or below zero, one list is delivered and the
 * component then destroys itself.
 */
using System;

using UnityEngine;
using System.Collections;
using JALDADOR;

public class HostListObserver : MonoBehaviour
{
    const float MinimumUpdateInterval = 15f;

    public string gameTypeName;
    public float interval;

    public event Action<HostData[]> callback;

    bool received;

    IEnumerator Start()
    {
        string ip;
        int port;
        NetworkManager.ParseIPAddress(SaveData.masterServerIP, out ip, out port); //IP解析
        MasterServer.ipAddress = ip;
        MasterServer.port = port;

        if (interval > 0)
        {
            for (;;)
            {
                received = false;
                MasterServer.RequestHostList(gameTypeName);
                while (!received)
                    yield return null;
                // The interval is floored at 15 seconds: an interval of 5 waits 15, and an
                // interval of 20 waits 20.
                yield return new WaitForSeconds(Mathf.Max(MinimumUpdateInterval, interval));
            }
        }
        else MasterServer.RequestHostList(gameTypeName);
    }

    void OnFailedToConnectToMasterServer(NetworkConnectionError error)
    {
        Debug.LogError("OnFailedToConnectToMasterServer: " + error);
        callback(null);
        Destroy(this);
    }

    void OnMasterServerEvent(MasterServerEvent mse)
    {
        switch (mse)
        {
            case MasterServerEvent.HostListReceived:
                Utils.Log(mse);
                callback(MasterServer.PollHostList());
                if (interval <= 0) Destroy(this);
                received = true;
                break;
            case MasterServerEvent.RegistrationFailedGameType:
                Debug.LogError("OnMasterServerEvent: " + mse);
                callback(null);
                Destroy(this);
                break;
        }
    }
}
