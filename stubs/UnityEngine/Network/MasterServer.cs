// Stand-in for Unity's MasterServer: the list of hosted rooms, kept on this machine. The list for a
// master-server address is a small file in the temporary folder, named after that address, which every
// process of this machine reads and writes; a room goes when its server ends or its process is gone.
// Only a loopback address is served; any other master server is out of reach
// (OnFailedToConnectToMasterServer), and nothing is dialled.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
	public static class MasterServer
	{
		public static string ipAddress { get; set; } = "127.0.0.1";
		public static int port { get; set; } = 23466;
		public static bool dedicatedServer { get; set; }
		public static int updateRate { get; set; } = 60;

		sealed class Entry
		{
			public string guid { get; set; }
			public string gameType { get; set; }
			public string gameName { get; set; }
			public string comment { get; set; }
			public int connectedPlayers { get; set; }
			public int playerLimit { get; set; }
			public bool passwordProtected { get; set; }
			public bool useNat { get; set; }
			public string ip { get; set; }
			public int port { get; set; }
			public int pid { get; set; }
		}

		static HostData[] hostList = new HostData[0];
		/// <summary>This process's room: the file it is in and what was registered.</summary>
		static string registeredFile;
		static string registeredType, registeredName, registeredComment;

		/// <summary>The file that holds the rooms of the master server at this address.</summary>
		static string FileFor(string ip, int port)
		{
			var dir = Path.Combine(Path.GetTempPath(), "unity-masterserver");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, (ip == "localhost" ? "127.0.0.1" : ip) + "_" + port + ".json");
		}

		static bool Reachable()
		{
			if (Network.IsLoopback(ipAddress))
				return true;
			Network.Post(() => Engine.SendToAll("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed));
			return false;
		}

		public static void RegisterHost(string gameTypeName, string gameName, string comment)
		{
			if (!Reachable())
				return;
			MasterServerEvent result;
			if (!Network.isServer)
				result = MasterServerEvent.RegistrationFailedNoServer;
			else if (string.IsNullOrEmpty(gameTypeName))
				result = MasterServerEvent.RegistrationFailedGameType;
			else if (string.IsNullOrEmpty(gameName))
				result = MasterServerEvent.RegistrationFailedGameName;
			else {
				var file = FileFor(ipAddress, port);
				if (registeredFile != null && registeredFile != file)
					Remove();
				registeredFile = file;
				registeredType = gameTypeName;
				registeredName = gameName;
				registeredComment = comment ?? string.Empty;
				Write();
				result = MasterServerEvent.RegistrationSucceeded;
			}
			Network.Post(() => Engine.SendToAll("OnMasterServerEvent", result));
		}

		public static void UnregisterHost()
		{
			Remove();
		}

		public static void RequestHostList(string gameTypeName)
		{
			if (!Reachable())
				return;
			var file = FileFor(ipAddress, port);
			var list = Edit(file, entries => { }).Where(e => e.gameType == gameTypeName).Select(e => new HostData {
				useNat = e.useNat,
				gameType = e.gameType,
				gameName = e.gameName,
				connectedPlayers = e.connectedPlayers,
				playerLimit = e.playerLimit,
				ip = new[] { e.ip },
				port = e.port,
				passwordProtected = e.passwordProtected,
				comment = e.comment,
				guid = e.guid,
			}).ToArray();
			Network.Post(() => {
				hostList = list;
				Engine.SendToAll("OnMasterServerEvent", MasterServerEvent.HostListReceived);
			});
		}

		public static HostData[] PollHostList() { return hostList; }

		public static void ClearHostList() { hostList = new HostData[0]; }

		/// <summary>The number of players changed: the room's entry follows at once.</summary>
		internal static void PlayersChanged()
		{
			if (registeredFile != null)
				Write();
		}

		/// <summary>The server ended, and its room leaves the list with it.</summary>
		internal static void ServerEnded() { Remove(); }

		static void Write()
		{
			int connections = Network.connections.Length;
			var entry = new Entry {
				guid = Network.player.guid,
				gameType = registeredType,
				gameName = registeredName,
				comment = registeredComment,
				connectedPlayers = connections + (dedicatedServer ? 0 : 1),
				playerLimit = (Network.maxConnections < 0 ? connections : Network.maxConnections) + (dedicatedServer ? 0 : 1),
				passwordProtected = !string.IsNullOrEmpty(Network.incomingPassword),
				useNat = Network.useNat,
				ip = "127.0.0.1",
				port = Network.player.port,
				pid = Environment.ProcessId,
			};
			Edit(registeredFile, entries => {
				entries.RemoveAll(e => e.pid == entry.pid);
				entries.Add(entry);
			});
		}

		static void Remove()
		{
			if (registeredFile == null)
				return;
			var file = registeredFile;
			registeredFile = null;
			int pid = Environment.ProcessId;
			Edit(file, entries => entries.RemoveAll(e => e.pid == pid));
		}

		/// <summary>Reads the list under an exclusive lock, drops rooms whose process is gone, applies the change and writes it back.</summary>
		static List<Entry> Edit(string file, Action<List<Entry>> change)
		{
			for (int attempt = 0; ; attempt++) {
				try {
					using (var fs = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)) {
						var text = new StreamReader(fs).ReadToEnd();
						var entries = string.IsNullOrWhiteSpace(text) ? new List<Entry>() : JsonSerializer.Deserialize<List<Entry>>(text) ?? new List<Entry>();
						entries.RemoveAll(e => !Alive(e.pid));
						change(entries);
						fs.SetLength(0);
						var bytes = JsonSerializer.SerializeToUtf8Bytes(entries);
						fs.Write(bytes, 0, bytes.Length);
						return entries;
					}
				} catch (IOException) when (attempt < 200) {
					Thread.Sleep(5);
				} catch (JsonException) {
					File.WriteAllText(file, string.Empty);
				}
			}
		}

		static bool Alive(int pid)
		{
			if (pid == Environment.ProcessId)
				return true;
			try {
				using (var p = Process.GetProcessById(pid))
					return !p.HasExited;
			} catch (ArgumentException) {
				return false;
			} catch (InvalidOperationException) {
				return false;
			}
		}
	}
}
