// Stand-in for the value types of Unity's legacy networking: the enums, NetworkPlayer, NetworkViewID,
// NetworkMessageInfo, HostData and Ping.
using System;

namespace UnityEngine
{
	public enum RPCMode
	{
		Server = 0,
		Others = 1,
		All = 2,
	}

	public enum NetworkPeerType
	{
		Disconnected = 0,
		Server = 1,
		Client = 2,
		Connecting = 3,
	}

	public enum NetworkConnectionError
	{
		NoError = 0,
		ConnectionFailed = 15,
		AlreadyConnectedToServer = 16,
		TooManyConnectedPlayers = 18,
		ConnectionBanned = 22,
		InvalidPassword = 23,
		AlreadyConnectedToAnotherServer = -1,
		CreateSocketOrThreadFailure = -2,
		IncorrectParameters = -3,
		EmptyConnectTarget = -4,
	}

	public enum NetworkDisconnection
	{
		Disconnected = 19,
		LostConnection = 20,
	}

	public enum MasterServerEvent
	{
		RegistrationFailedGameName = 0,
		RegistrationFailedGameType = 1,
		RegistrationFailedNoServer = 2,
		RegistrationSucceeded = 3,
		HostListReceived = 4,
	}

	public enum NetworkStateSynchronization
	{
		Off = 0,
		ReliableDeltaCompressed = 1,
	}

	/// <summary>A peer of the session: the server is 0, clients count up from 1.</summary>
	public struct NetworkPlayer : IEquatable<NetworkPlayer>
	{
		internal int index;

		internal NetworkPlayer(int index) { this.index = index; }

		/// <summary>The peer's unique id, as every peer of the session knows it.</summary>
		public string guid { get { return Network.GuidOf(index); } }
		public int port { get { return Network.PortOf(index); } }

		public bool Equals(NetworkPlayer other) { return index == other.index; }
		public override bool Equals(object obj) { return obj is NetworkPlayer && Equals((NetworkPlayer)obj); }
		public override int GetHashCode() { return index; }
		public override string ToString() { return index.ToString(); }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
	}

	/// <summary>
	/// Names a NetworkView on every peer: an allocated id (owner and number, from Network.AllocateViewID)
	/// or a scene id (the level prefix the view was made under and a number from its place in the scene).
	/// </summary>
	public struct NetworkViewID : IEquatable<NetworkViewID>
	{
		internal int id;
		internal int ownerIndex;
		internal int prefix;
		internal bool scene;

		internal NetworkViewID(int id, int ownerIndex, int prefix, bool scene)
		{
			this.id = id;
			this.ownerIndex = ownerIndex;
			this.prefix = prefix;
			this.scene = scene;
		}

		/// <summary>Scene views belong to the server.</summary>
		public NetworkPlayer owner { get { return new NetworkPlayer(scene ? 0 : ownerIndex); } }
		public bool isMine { get { return owner == Network.player; } }

		public bool Equals(NetworkViewID other)
		{
			return id == other.id && ownerIndex == other.ownerIndex && prefix == other.prefix && scene == other.scene;
		}
		public override bool Equals(object obj) { return obj is NetworkViewID && Equals((NetworkViewID)obj); }
		public override int GetHashCode() { return id ^ ownerIndex << 24 ^ prefix << 16 ^ (scene ? 1 << 30 : 0); }
		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.Equals(b); }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !a.Equals(b); }

		public override string ToString()
		{
			if (id == 0)
				return "Unassigned";
			return scene ? "SceneID: " + id + " Level Prefix: " + prefix : "AllocatedID: " + id;
		}
	}

	public struct NetworkMessageInfo
	{
		internal NetworkPlayer senderValue;
		internal double timestampValue;

		public NetworkPlayer sender { get { return senderValue; } }
		public double timestamp { get { return timestampValue; } }
	}

	/// <summary>A room as the master server lists it.</summary>
	public sealed class HostData
	{
		public bool useNat { get; set; }
		public string gameType { get; set; }
		public string gameName { get; set; }
		public int connectedPlayers { get; set; }
		public int playerLimit { get; set; }
		public string[] ip { get; set; }
		public int port { get; set; }
		public bool passwordProtected { get; set; }
		public string comment { get; set; }
		public string guid { get; set; }
	}

	/// <summary>
	/// A ping to an address. Only this machine is reached: a loopback address answers at once with
	/// 0 ms; any other address is never dialled and the ping never completes.
	/// </summary>
	public sealed class Ping
	{
		public Ping(string address)
		{
			ip = address;
			if (Network.IsLoopback(address)) {
				isDone = true;
				time = 0;
			} else {
				time = -1;
			}
		}

		public bool isDone { get; private set; }
		public int time { get; private set; }
		public string ip { get; private set; }
	}
}
