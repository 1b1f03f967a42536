// Stand-in for Unity's Network class (legacy networking): one peer a process, as in Unity, over TCP on
// this machine. The server listens on 127.0.0.1; clients connect to it and everything between clients
// goes through the server, as in Unity. Sockets are read on background threads into a queue that the
// frame loop drains once a frame (Engine.onFrame), so messages arrive between frames: RPCs are called
// by name on the components of the GameObject whose NetworkView has the view ID, observed components
// get OnSerializeNetworkView, and the network messages go to every active script. While a session is
// open the frames keep pace with the wall clock (1/60 s a frame), so the peers' clocks agree.
// Only loopback addresses are dialled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Network
	{
		internal const int ToPlayer = -1;

		// Message kinds on the wire.
		const byte Hello = 1, Welcome = 2, Refuse = 3, Rpc = 4, State = 5, Bye = 6, Players = 7, PingMsg = 8, PongMsg = 9, Spawn = 10;

		/// <summary>
		/// A TCP connection to another peer, with a thread that reads it and one that writes what is queued.
		/// Closing sends what is queued, then the end of the stream; the socket goes when both threads are done.
		/// </summary>
		sealed class Link
		{
			public TcpClient tcp;
			public NetworkStream stream;
			readonly BlockingCollection<byte[]> outbox = new BlockingCollection<byte[]>();
			int threads = 2;
			public int index = -1;
			public string guid = string.Empty;
			public int port;
			public bool welcomed;
			public volatile bool closed;
			public volatile int lastPing = -1;
			public long pingSent;

			/// <summary>Starts the threads once the socket is connected.</summary>
			public void Start()
			{
				stream = tcp.GetStream();
				new Thread(WriteLoop) { IsBackground = true, Name = "Network write" }.Start();
				new Thread(() => ReadLoop(this)) { IsBackground = true, Name = "Network read" }.Start();
			}

			public void Send(byte[] frame)
			{
				if (closed)
					return;
				try {
					outbox.Add(frame);
				} catch (InvalidOperationException) {
				}
			}

			public void Close()
			{
				if (closed)
					return;
				closed = true;
				outbox.CompleteAdding();
				if (stream == null)
					try { tcp.Close(); } catch (Exception) { }
			}

			void WriteLoop()
			{
				try {
					foreach (var frame in outbox.GetConsumingEnumerable())
						stream.Write(frame, 0, frame.Length);
					tcp.Client.Shutdown(SocketShutdown.Send);
				} catch (Exception) {
					// A failed write is seen by the reader as a lost connection.
				}
				Done();
			}

			public void Done()
			{
				if (Interlocked.Decrement(ref threads) == 0)
					try { tcp.Close(); } catch (Exception) { }
			}
		}

		/// <summary>Something for the frame loop: a message from a link (or the link's end), or a local event.</summary>
		sealed class Item
		{
			public Link link;
			public byte[] data;      // a message; null when the link ended
			public bool ended;
			public Action local;     // a local event
		}

		static readonly ConcurrentQueue<Item> incoming = new ConcurrentQueue<Item>();
		static readonly LinkedList<Item> inbox = new LinkedList<Item>();
		static readonly List<Link> links = new List<Link>();
		static readonly Dictionary<int, string> guids = new Dictionary<int, string>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static TcpListener listener;
		static Link server;
		static NetworkPeerType state;
		static int myIndex = -1;
		static int nextIndex;
		static int nextViewID;
		static string myGuid;
		static int listenPort;
		static double timeOffset;
		static bool hooked;
		static float nextPing, nextSend;
		static long paceStart;
		static int paceFrames;

		// Settings

		public static string incomingPassword { get; set; } = string.Empty;
		public static int maxConnections { get; set; }
		public static string natFacilitatorIP { get; set; } = string.Empty;
		public static int natFacilitatorPort { get; set; }
		public static float sendRate { get; set; } = 15f;
		public static bool useNat { get; set; }
		public static bool isMessageQueueRunning { get; set; } = true;

		// State

		public static bool isServer { get { return state == NetworkPeerType.Server; } }
		public static bool isClient { get { return state == NetworkPeerType.Client; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(myIndex); } }
		internal static int levelPrefix { get; private set; }

		/// <summary>On a client, the server; on the server, every client.</summary>
		public static NetworkPlayer[] connections {
			get {
				if (state == NetworkPeerType.Client)
					return new[] { new NetworkPlayer(0) };
				if (state == NetworkPeerType.Server)
					return links.Where(l => l.welcomed && !l.closed).Select(l => new NetworkPlayer(l.index)).ToArray();
				return new NetworkPlayer[0];
			}
		}

		/// <summary>The session's clock in seconds, the server's on every peer.</summary>
		public static double time { get { return Time.realtimeSinceStartup + timeOffset; } }

		public static void SetLevelPrefix(int prefix) { levelPrefix = prefix; }

		/// <summary>
		/// No security layer is set up here and NoError always comes back, whereas in Unity this
		/// turns on encryption for the connections that follow.
		/// </summary>
		public static NetworkConnectionError InitializeSecurity() { return NetworkConnectionError.NoError; }

		/// <summary>Whether this machine has a public address. The sessions here run on 127.0.0.1, which is not one.</summary>
		public static bool HavePublicAddress() { return false; }

		public static int GetLastPing(NetworkPlayer player)
		{
			if (player.index == myIndex && state != NetworkPeerType.Disconnected)
				return 0;
			var link = state == NetworkPeerType.Client ? (player.index == 0 ? server : null) : Find(player.index);
			return link != null ? link.lastPing : -1;
		}

		internal static string GuidOf(int index)
		{
			string guid;
			if (index == myIndex && index >= 0)
				return myGuid;
			return guids.TryGetValue(index, out guid) ? guid : string.Empty;
		}

		internal static int PortOf(int index)
		{
			if (index == myIndex)
				return listenPort;
			var link = Find(index);
			return link != null ? link.port : 0;
		}

		internal static bool IsLoopback(string address)
		{
			if (string.IsNullOrEmpty(address))
				return false;
			if (address == "localhost")
				return true;
			IPAddress ip;
			return IPAddress.TryParse(address, out ip) && IPAddress.IsLoopback(ip);
		}

		static Link Find(int index) { return links.FirstOrDefault(l => l.index == index && !l.closed); }

		// Starting and ending a session

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			if (state != NetworkPeerType.Disconnected)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			if (listenPort < 0 || listenPort > 65535)
				return NetworkConnectionError.IncorrectParameters;
			try {
				listener = new TcpListener(IPAddress.Loopback, listenPort);
				listener.Start();
			} catch (SocketException) {
				listener = null;
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			Hook();
			BeginSession(0);
			Network.listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			maxConnections = connections;
			// The flag is only stored and no NAT facilitator is contacted, unlike Unity, which
			// goes through the facilitator when useNat is true.
			Network.useNat = useNat;
			state = NetworkPeerType.Server;
			nextIndex = 1;
			timeOffset = -Time.realtimeSinceStartup;
			var l = listener;
			var thread = new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "Network accept" };
			thread.Start();
			Post(() => Engine.SendToAll("OnServerInitialized", player));
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string IP, int remotePort, string password)
		{
			if (state == NetworkPeerType.Client || state == NetworkPeerType.Connecting)
				return NetworkConnectionError.AlreadyConnectedToServer;
			if (state == NetworkPeerType.Server)
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			if (string.IsNullOrEmpty(IP))
				return NetworkConnectionError.EmptyConnectTarget;
			if (remotePort <= 0 || remotePort > 65535)
				return NetworkConnectionError.IncorrectParameters;
			Hook();
			BeginSession(-1);
			state = NetworkPeerType.Connecting;
			var link = new Link { tcp = new TcpClient(), port = remotePort };
			server = link;
			link.Send(Frame(Hello, w => {
				w.Write(myGuid);
				w.Write(password ?? string.Empty);
			}));
			var thread = new Thread(() => {
				try {
					if (!IsLoopback(IP))
						throw new SocketException((int)SocketError.HostUnreachable);
					link.tcp.NoDelay = true;
					link.tcp.Connect(IP == "localhost" ? IPAddress.Loopback : IPAddress.Parse(IP), remotePort);
					link.Start();
				} catch (Exception) {
					incoming.Enqueue(new Item { link = link, ended = true });
				}
			}) { IsBackground = true, Name = "Network connect" };
			thread.Start();
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect(string[] IPs, int remotePort, string password)
		{
			return Connect(IPs != null && IPs.Length > 0 ? IPs[0] : null, remotePort, password);
		}

		public static NetworkConnectionError Connect(HostData hostData) { return Connect(hostData, string.Empty); }

		public static NetworkConnectionError Connect(HostData hostData, string password)
		{
			if (hostData == null)
				return NetworkConnectionError.EmptyConnectTarget;
			return Connect(hostData.ip, hostData.port, password);
		}

		public static void Disconnect() { Disconnect(200); }

		/// <summary>
		/// The timeout is not read: the goodbye is queued and the links close at once, whereas
		/// Unity waits up to that many milliseconds for the disconnection notice to go out.
		/// </summary>
		public static void Disconnect(int timeout)
		{
			if (state == NetworkPeerType.Disconnected)
				return;
			var bye = Frame(Bye, w => { });
			foreach (var link in links.ToArray()) {
				link.Send(bye);
				link.Close();
			}
			if (server != null && state == NetworkPeerType.Client)
				server.Send(bye);
			bool connected = state != NetworkPeerType.Connecting;
			EndSession();
			if (connected)
				Post(() => Engine.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected));
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			if (state == NetworkPeerType.Client && target.index == 0) {
				if (!sendDisconnectionNotification)
					server.Close();
				Disconnect();
				return;
			}
			if (state != NetworkPeerType.Server)
				return;
			var link = Find(target.index);
			if (link == null)
				return;
			if (sendDisconnectionNotification)
				link.Send(Frame(Bye, w => { }));
			Drop(link);
		}

		/// <summary>A fresh start for the next run (Engine.Reset): the session ends without messages and the queues empty.</summary>
		internal static void Reset()
		{
			if (state != NetworkPeerType.Disconnected)
				EndSession();
			Item item;
			while (incoming.TryDequeue(out item)) { }
			inbox.Clear();
			incomingPassword = string.Empty;
			MasterServer.ClearHostList();
		}

		static void BeginSession(int index)
		{
			myIndex = index;
			myGuid = ((ulong)new System.Random().Next() << 31 | (uint)new System.Random().Next()).ToString();
			guids.Clear();
			if (index >= 0)
				guids[index] = myGuid;
			levelPrefix = 0;
			isMessageQueueRunning = true;
			paceStart = clock.ElapsedTicks;
			paceFrames = 0;
			nextPing = nextSend = Time.realtimeSinceStartup;
		}

		static void EndSession()
		{
			if (listener != null) {
				try { listener.Stop(); } catch (Exception) { }
				listener = null;
			}
			foreach (var link in links)
				link.Close();
			links.Clear();
			if (server != null)
				server.Close();
			server = null;
			if (state == NetworkPeerType.Server)
				MasterServer.ServerEnded();
			state = NetworkPeerType.Disconnected;
			myIndex = -1;
			timeOffset = 0;
			levelPrefix = 0;
			isMessageQueueRunning = true;
			// What the old session still had in the queue is dropped; local events stay.
			for (var node = inbox.First; node != null;) {
				var next = node.Next;
				if (node.Value.link != null)
					inbox.Remove(node);
				node = next;
			}
		}

		/// <summary>The server ends a client's connection: OnPlayerDisconnected follows.</summary>
		static void Drop(Link link)
		{
			bool known = link.welcomed;
			link.Close();
			links.Remove(link);
			if (known) {
				MasterServer.PlayersChanged();
				var p = new NetworkPlayer(link.index);
				Post(() => {
					Engine.SendToAll("OnPlayerDisconnected", p);
					guids.Remove(p.index);
					SendPlayers();
				});
			}
		}

		// Views, RPCs, instantiation

		public static NetworkViewID AllocateViewID()
		{
			return new NetworkViewID(++nextViewID, Math.Max(myIndex, 0), 0, false);
		}

		/// <summary>Makes the prefab here and on every other peer, its views named alike and owned by this peer.</summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			var source = prefab is Component ? ((Component)prefab).gameObject : (GameObject)prefab;
			var ids = source.GetComponentsInChildren<NetworkView>(true).Select(v => AllocateViewID()).ToArray();
			// The others hear of it first, so an RPC the copy sends as it wakes finds it there.
			if (state == NetworkPeerType.Server || state == NetworkPeerType.Client) {
				var name = prefab is Component ? ((Component)prefab).gameObject.name : prefab.name;
				var frame = Frame(Spawn, w => {
					w.Write(myIndex);
					w.Write(name);
					WriteArg(w, position);
					WriteArg(w, rotation);
					w.Write(group);
					w.Write(ids.Length);
					foreach (var id in ids)
						WriteArg(w, id);
				});
				Forward(frame, (int)RPCMode.Others, -1, myIndex);
			}
			return Spawned(prefab, position, rotation, group, ids);
		}

		internal static void SendRPC(NetworkView view, string name, int mode, int target, object[] args)
		{
			if (state != NetworkPeerType.Server && state != NetworkPeerType.Client) {
				Debug.LogError("Can't send RPC function since no connection was started.");
				return;
			}
			args = args ?? new object[0];
			var viewID = view.viewID;
			var now = time;
			var frame = Frame(Rpc, w => {
				w.Write(myIndex);
				w.Write(mode);
				w.Write(target);
				w.Write(now);
				WriteArg(w, viewID);
				w.Write(name);
				w.Write(args.Length);
				foreach (var a in args)
					WriteArg(w, a);
			});
			bool here = mode == (int)RPCMode.All || mode == ToPlayer && target == myIndex || mode == (int)RPCMode.Server && state == NetworkPeerType.Server;
			Forward(frame, mode, target, myIndex);
			if (here)
				Invoke(view.gameObject, name, args, new NetworkMessageInfo { senderValue = player, timestampValue = now });
		}

		/// <summary>Sends a message on its way: a client gives everything to the server; the server hands it to the clients it is for.</summary>
		static void Forward(byte[] frame, int mode, int target, int sender)
		{
			if (state == NetworkPeerType.Client) {
				if (!(mode == ToPlayer && target == myIndex))
					server.Send(frame);
				return;
			}
			if (state != NetworkPeerType.Server)
				return;
			foreach (var link in links.ToArray()) {
				if (!link.welcomed || link.closed)
					continue;
				bool send = mode == ToPlayer ? link.index == target : mode != (int)RPCMode.Server && link.index != sender;
				if (send)
					link.Send(frame);
			}
		}

		static NetworkView FindView(NetworkViewID id)
		{
			foreach (var go in Engine.objects.ToArray()) {
				if (go.destroyed || go.isAsset)
					continue;
				foreach (var c in go.components.ToArray()) {
					var view = c as NetworkView;
					if (view != null && !view.destroyed && view.viewID == id)
						return view;
				}
			}
			return null;
		}

		/// <summary>Calls the [RPC] method on every script of the GameObject that has it, with the message info when it takes one.</summary>
		static void Invoke(GameObject go, string name, object[] args, NetworkMessageInfo info)
		{
			bool found = false;
			foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) {
				if (mb.destroyed)
					continue;
				var method = FindRPC(mb.GetType(), name, args, true);
				if (method == null)
					continue;
				found = true;
				var ps = method.GetParameters();
				var call = ps.Length == args.Length ? args : args.Concat(new object[] { info }).ToArray();
				try {
					method.Invoke(mb, call);
				} catch (TargetInvocationException e) {
					Engine.LogException(e.InnerException);
				}
			}
			if (!found)
				Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + go.name + "'");
		}

		static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> rpcMethods = new Dictionary<Tuple<Type, string, int>, MethodInfo>();

		static MethodInfo FindRPC(Type type, string name, object[] args, bool marked)
		{
			var key = Tuple.Create(type, name, args.Length);
			MethodInfo method;
			if (rpcMethods.TryGetValue(key, out method))
				return method;
			for (var t = type; t != null && method == null; t = t.BaseType)
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && (!marked || m.IsDefined(typeof(RPC), true)) && Fits(m.GetParameters(), args));
			rpcMethods[key] = method;
			return method;
		}

		static bool Fits(ParameterInfo[] ps, object[] args)
		{
			int n = ps.Length;
			if (n == args.Length + 1 && ps[n - 1].ParameterType == typeof(NetworkMessageInfo))
				n--;
			else if (n != args.Length)
				return false;
			for (int i = 0; i < n; i++)
				if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i]))
					return false;
			return true;
		}

		// The frame loop

		static void Hook()
		{
			if (hooked)
				return;
			hooked = true;
			Engine.onFrame += Pump;
		}

		/// <summary>Runs a local event from the frame loop, after what is already queued.</summary>
		internal static void Post(Action action)
		{
			Hook();
			incoming.Enqueue(new Item { local = action });
		}

		static void Pump()
		{
			Item item;
			while (incoming.TryDequeue(out item))
				inbox.AddLast(item);
			while (inbox.Count > 0 && isMessageQueueRunning) {
				item = inbox.First.Value;
				inbox.RemoveFirst();
				try {
					Handle(item);
				} catch (Exception e) {
					Engine.LogException(e);
				}
			}
			if (state == NetworkPeerType.Server || state == NetworkPeerType.Client) {
				if (Time.realtimeSinceStartup >= nextSend) {
					nextSend = Time.realtimeSinceStartup + 1f / sendRate;
					SendStates();
				}
				if (state == NetworkPeerType.Server && Time.realtimeSinceStartup >= nextPing) {
					nextPing = Time.realtimeSinceStartup + 1f;
					var stamp = clock.ElapsedTicks;
					var ping = Frame(PingMsg, w => w.Write(time));
					foreach (var link in links.ToArray())
						if (link.welcomed) {
							Interlocked.Exchange(ref link.pingSent, stamp);
							link.Send(ping);
						}
				}
			}
			Pace();
		}

		/// <summary>While a session is open, each frame takes at least its 1/60 s of wall-clock time.</summary>
		static void Pace()
		{
			if (state == NetworkPeerType.Disconnected) {
				paceFrames = 0;
				paceStart = clock.ElapsedTicks;
				return;
			}
			paceFrames++;
			var due = paceStart + (long)(paceFrames * (double)Time.step * Stopwatch.Frequency);
			var wait = due - clock.ElapsedTicks;
			if (wait > 0)
				Thread.Sleep(TimeSpan.FromTicks(wait * TimeSpan.TicksPerSecond / Stopwatch.Frequency));
			else if (-wait > Stopwatch.Frequency / 4) {
				// Far behind (a slow frame): start counting again rather than rushing to catch up.
				paceStart = clock.ElapsedTicks;
				paceFrames = 0;
			}
		}

		static void Handle(Item item)
		{
			if (item.local != null) {
				item.local();
				return;
			}
			var link = item.link;
			if (link.closed)
				return;
			if (item.ended) {
				Ended(link, false);
				return;
			}
			var r = new BinaryReader(new MemoryStream(item.data));
			switch (r.ReadByte()) {
			case Hello:
				Greet(link, r.ReadString(), r.ReadString());
				break;
			case Welcome:
				myIndex = r.ReadInt32();
				var serverGuid = r.ReadString();
				timeOffset = r.ReadDouble() - Time.realtimeSinceStartup;
				guids[0] = serverGuid;
				guids[myIndex] = myGuid;
				link.index = 0;
				link.guid = serverGuid;
				link.welcomed = true;
				state = NetworkPeerType.Client;
				Engine.SendToAll("OnConnectedToServer", null);
				break;
			case Refuse:
				var error = (NetworkConnectionError)r.ReadInt32();
				link.Close();
				server = null;
				state = NetworkPeerType.Disconnected;
				myIndex = -1;
				Engine.SendToAll("OnFailedToConnect", error);
				break;
			case Bye:
				Ended(link, true);
				break;
			case Players:
				int count = r.ReadInt32();
				for (int i = 0; i < count; i++)
					guids[r.ReadInt32()] = r.ReadString();
				break;
			case PingMsg:
				var serverTime = r.ReadDouble();
				if (Math.Abs(serverTime - time) > 0.1)
					timeOffset = serverTime - Time.realtimeSinceStartup;
				break;
			case Rpc:
				ReceiveRPC(link, item.data, r);
				break;
			case State:
				ReceiveState(link, item.data, r);
				break;
			case Spawn:
				ReceiveSpawn(link, item.data, r);
				break;
			}
		}

		/// <summary>The server answers a client's hello: refused (password, room full) or welcomed as a new player.</summary>
		static void Greet(Link link, string guid, string password)
		{
			if (state != NetworkPeerType.Server)
				return;
			if ((password ?? string.Empty) != (incomingPassword ?? string.Empty)) {
				Refused(link, NetworkConnectionError.InvalidPassword);
				return;
			}
			int count = links.Count(l => l.welcomed && !l.closed);
			if (maxConnections < 0 || count >= maxConnections) {
				Refused(link, NetworkConnectionError.TooManyConnectedPlayers);
				return;
			}
			link.index = nextIndex++;
			link.guid = guid;
			link.welcomed = true;
			guids[link.index] = guid;
			link.Send(Frame(Welcome, w => {
				w.Write(link.index);
				w.Write(myGuid);
				w.Write(time);
			}));
			SendPlayers();
			MasterServer.PlayersChanged();
			Engine.SendToAll("OnPlayerConnected", new NetworkPlayer(link.index));
		}

		static void Refused(Link link, NetworkConnectionError error)
		{
			link.Send(Frame(Refuse, w => w.Write((int)error)));
			link.Close();
			links.Remove(link);
		}

		static void SendPlayers()
		{
			var frame = Frame(Players, w => {
				w.Write(guids.Count);
				foreach (var pair in guids) {
					w.Write(pair.Key);
					w.Write(pair.Value);
				}
			});
			foreach (var link in links.ToArray())
				if (link.welcomed)
					link.Send(frame);
		}

		/// <summary>A link ended: by the other side's goodbye, or lost.</summary>
		static void Ended(Link link, bool bye)
		{
			if (link == server) {
				bool wasConnected = state == NetworkPeerType.Client;
				link.Close();
				server = null;
				state = NetworkPeerType.Disconnected;
				timeOffset = 0;
				// Network.player still names this peer while the scripts hear of the end.
				if (wasConnected)
					Engine.SendToAll("OnDisconnectedFromServer", bye ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection);
				else if (!bye)
					Engine.SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
				myIndex = -1;
				return;
			}
			if (state == NetworkPeerType.Server && links.Contains(link)) {
				links.Remove(link);
				bool known = link.welcomed;
				link.Close();
				if (known) {
					MasterServer.PlayersChanged();
					Engine.SendToAll("OnPlayerDisconnected", new NetworkPlayer(link.index));
					guids.Remove(link.index);
					SendPlayers();
				}
			}
		}

		static void ReceiveRPC(Link link, byte[] data, BinaryReader r)
		{
			int sender = r.ReadInt32();
			int mode = r.ReadInt32();
			int target = r.ReadInt32();
			double stamp = r.ReadDouble();
			var viewID = (NetworkViewID)ReadArg(r);
			var name = r.ReadString();
			var args = new object[r.ReadInt32()];
			for (int i = 0; i < args.Length; i++)
				args[i] = ReadArg(r);
			if (state == NetworkPeerType.Server) {
				sender = link.index;
				Forward(Framed(data), mode, target, sender);
				if (mode == ToPlayer && target != myIndex)
					return;
			}
			var view = FindView(viewID);
			if (view == null) {
				Debug.LogWarning("Could't invoke RPC function '" + name + "' because the networkView '" + viewID + "' doesn't exist");
				return;
			}
			Invoke(view.gameObject, name, args, new NetworkMessageInfo { senderValue = new NetworkPlayer(sender), timestampValue = stamp });
		}

		static void SendStates()
		{
			foreach (var go in Engine.objects.ToArray()) {
				if (go.destroyed || go.isAsset || !go.activeInHierarchy)
					continue;
				foreach (var view in go.components.OfType<NetworkView>().ToArray()) {
					// Every setting but Off sends the whole serialized state on each sendRate
					// tick, so ReliableDeltaCompressed acts like Unreliable here, unlike Unity,
					// which sends delta-compressed state only when it changed.
					if (!view.enabled || view.observed == null || !view.observed || view.stateSynchronization == NetworkStateSynchronization.Off || !view.isMine)
						continue;
					var stream = new BitStream();
					var info = new NetworkMessageInfo { senderValue = player, timestampValue = time };
					Serialize(view, stream, info);
					var bytes = stream.ToArray();
					if (bytes.Length == 0)
						continue;
					var id = view.viewID;
					var frame = Frame(State, w => {
						w.Write(myIndex);
						w.Write(info.timestampValue);
						WriteArg(w, id);
						w.Write(bytes.Length);
						w.Write(bytes);
					});
					Forward(frame, (int)RPCMode.Others, -1, myIndex);
				}
			}
		}

		static void Serialize(NetworkView view, BitStream stream, NetworkMessageInfo info)
		{
			var t = view.observed as Transform;
			if (t != null) {
				var p = t.localPosition;
				var q = t.localRotation;
				stream.Serialize(ref p);
				stream.Serialize(ref q);
				if (stream.isReading) {
					t.localPosition = p;
					t.localRotation = q;
				}
				return;
			}
			var method = FindRPC(view.observed.GetType(), "OnSerializeNetworkView", new object[] { stream }, false);
			if (method == null)
				return;
			var ps = method.GetParameters();
			try {
				method.Invoke(view.observed, ps.Length == 1 ? new object[] { stream } : new object[] { stream, info });
			} catch (TargetInvocationException e) {
				Engine.LogException(e.InnerException);
			}
		}

		static void ReceiveState(Link link, byte[] data, BinaryReader r)
		{
			int sender = r.ReadInt32();
			double stamp = r.ReadDouble();
			var viewID = (NetworkViewID)ReadArg(r);
			var bytes = r.ReadBytes(r.ReadInt32());
			if (state == NetworkPeerType.Server) {
				sender = link.index;
				Forward(Framed(data), (int)RPCMode.Others, -1, sender);
			}
			var view = FindView(viewID);
			if (view == null || view.observed == null || !view.observed)
				return;
			Serialize(view, new BitStream(bytes), new NetworkMessageInfo { senderValue = new NetworkPlayer(sender), timestampValue = stamp });
		}

		static void ReceiveSpawn(Link link, byte[] data, BinaryReader r)
		{
			r.ReadInt32();
			var name = r.ReadString();
			var position = (Vector3)ReadArg(r);
			var rotation = (Quaternion)ReadArg(r);
			int group = r.ReadInt32();
			var ids = new NetworkViewID[r.ReadInt32()];
			for (int i = 0; i < ids.Length; i++)
				ids[i] = (NetworkViewID)ReadArg(r);
			if (state == NetworkPeerType.Server)
				Forward(Framed(data), (int)RPCMode.Others, -1, link.index);
			var prefab = Resources.Loaded().OfType<GameObject>().FirstOrDefault(g => g.name == name)
				?? Engine.objects.FirstOrDefault(g => g.isAsset && !g.destroyed && g.transform.parent == null && g.name == name);
			if (prefab == null) {
				Debug.LogError("Network.Instantiate: the prefab '" + name + "' is not loaded here.");
				return;
			}
			Spawned(prefab, position, rotation, group, ids);
		}

		static readonly Queue<NetworkViewID> handout = new Queue<NetworkViewID>();

		/// <summary>Makes the copy with its views named before they wake, as Unity does.</summary>
		static Object Spawned(Object prefab, Vector3 position, Quaternion rotation, int group, NetworkViewID[] ids)
		{
			handout.Clear();
			foreach (var id in ids)
				handout.Enqueue(id);
			Object clone;
			try {
				clone = Object.Instantiate(prefab, position, rotation);
			} finally {
				handout.Clear();
			}
			var go = clone is Component ? ((Component)clone).gameObject : (GameObject)clone;
			foreach (var view in go.GetComponentsInChildren<NetworkView>(true))
				view.group = group;
			return clone;
		}

		/// <summary>The view ID for a NetworkView being made by Network.Instantiate, if it is one.</summary>
		internal static bool TakeViewID(out NetworkViewID id)
		{
			id = default(NetworkViewID);
			if (handout.Count == 0)
				return false;
			id = handout.Dequeue();
			return true;
		}

		// Sockets

		static void AcceptLoop(TcpListener l)
		{
			for (;;) {
				TcpClient tcp;
				try {
					tcp = l.AcceptTcpClient();
				} catch (Exception) {
					return;
				}
				tcp.NoDelay = true;
				var link = new Link { tcp = tcp, port = ((IPEndPoint)tcp.Client.RemoteEndPoint).Port };
				incoming.Enqueue(new Item { local = () => {
					if (listener == l)
						links.Add(link);
					else
						link.Close();
				} });
				link.Start();
			}
		}

		static void ReadLoop(Link link)
		{
			var reader = new BinaryReader(link.stream);
			try {
				for (;;) {
					int length = reader.ReadInt32();
					var data = reader.ReadBytes(length);
					if (data.Length < length)
						break;
					// Pings are answered here, at once, as the network layer does.
					if (data[0] == PingMsg) {
						link.Send(Frame(PongMsg, w => { }));
					} else if (data[0] == PongMsg) {
						var sent = Interlocked.Read(ref link.pingSent);
						link.lastPing = (int)((clock.ElapsedTicks - sent) * 1000 / Stopwatch.Frequency);
						continue;
					}
					incoming.Enqueue(new Item { link = link, data = data });
				}
			} catch (Exception) {
			}
			incoming.Enqueue(new Item { link = link, ended = true });
			link.Done();
		}

		/// <summary>A message read off a link, with its length before it again, to be handed on to the other clients.</summary>
		static byte[] Framed(byte[] data)
		{
			var bytes = new byte[data.Length + 4];
			BitConverter.GetBytes(data.Length).CopyTo(bytes, 0);
			data.CopyTo(bytes, 4);
			return bytes;
		}

		static byte[] Frame(byte kind, Action<BinaryWriter> write)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(0);
			w.Write(kind);
			write(w);
			w.Flush();
			var bytes = ms.ToArray();
			BitConverter.GetBytes(bytes.Length - 4).CopyTo(bytes, 0);
			return bytes;
		}

		// RPC arguments: int, float, string, bool, Vector3, Quaternion, NetworkPlayer, NetworkViewID.

		static void WriteArg(BinaryWriter w, object a)
		{
			if (a is int) { w.Write((byte)1); w.Write((int)a); }
			else if (a is float) { w.Write((byte)2); w.Write((float)a); }
			else if (a is string) { w.Write((byte)3); w.Write((string)a); }
			else if (a is bool) { w.Write((byte)4); w.Write((bool)a); }
			else if (a is Vector3) { var v = (Vector3)a; w.Write((byte)5); w.Write(v.x); w.Write(v.y); w.Write(v.z); }
			else if (a is Quaternion) { var q = (Quaternion)a; w.Write((byte)6); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
			else if (a is NetworkPlayer) { w.Write((byte)7); w.Write(((NetworkPlayer)a).index); }
			else if (a is NetworkViewID) { var id = (NetworkViewID)a; w.Write((byte)8); w.Write(id.id); w.Write(id.ownerIndex); w.Write(id.prefix); w.Write(id.scene); }
			else if (a == null) { w.Write((byte)0); }
			else throw new ArgumentException("Unable to send an RPC argument of type " + a.GetType().Name);
		}

		static object ReadArg(BinaryReader r)
		{
			switch (r.ReadByte()) {
			case 1: return r.ReadInt32();
			case 2: return r.ReadSingle();
			case 3: return r.ReadString();
			case 4: return r.ReadBoolean();
			case 5: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 6: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 7: return new NetworkPlayer(r.ReadInt32());
			case 8: return new NetworkViewID(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadBoolean());
			default: return null;
			}
		}
	}
}
