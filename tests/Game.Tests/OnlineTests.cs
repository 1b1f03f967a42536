using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// Online play between two copies of the game: this test process is one peer, the player program (fed lines on its
/// standard input, on its own save) is the other. Each test takes free ports, so parallel runs don't meet.
/// </summary>
public class OnlineTests : GameTest, IDisposable
{
	readonly string master = "127.0.0.1:" + FreePort();
	readonly List<Copy> copies = new List<Copy>();

	/// <summary>The other copy of the game: the player program on a save of its own.</summary>
	sealed class Copy
	{
		public Process process;
		readonly List<string> output = new List<string>();
		int read;

		public Copy(string scene, string saveDir, string master, int port)
		{
			var root = Path.GetDirectoryName(Resources.assetsRoot);
			var info = new ProcessStartInfo("dotnet") {
				WorkingDirectory = root,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			foreach (var a in new[] { typeof(Program).Assembly.Location, scene, "--master", master, "--port", port.ToString() })
				info.ArgumentList.Add(a);
			info.Environment["XDG_CONFIG_HOME"] = saveDir;
			process = Process.Start(info);
			process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		public void Send(params string[] lines)
		{
			foreach (var line in lines)
				process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		/// <summary>Keeps the other copy running its frames alongside this one: a quarter second a line, never more than
		/// half a second ahead of the wall clock, so that the lines sent next are carried out soon.</summary>
		public void Feed()
		{
			if (fed - clock.Elapsed.TotalSeconds < 0.5) {
				Send("wait 0.25");
				if (watch != null)
					Send(watch);
				fed = Math.Max(fed, clock.Elapsed.TotalSeconds) + 0.25;
			}
		}
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		double fed;
		/// <summary>A line sent with each quarter second, to see what the other copy shows as it goes.</summary>
		public string watch;

		/// <summary>Whether the other copy has printed the text since what was seen before.</summary>
		public bool HasPrinted(string text)
		{
			lock (output) {
				int i = output.FindIndex(read, l => l.Contains(text));
				if (i < 0)
					return false;
				read = i + 1;
				return true;
			}
		}

		/// <summary>The last line printed that holds the text.</summary>
		public string Last(string text) { lock (output) return output.Last(l => l.Contains(text)); }
	}

	/// <summary>Runs frames, this copy's and the other's, until the condition holds or the seconds run out on the wall
	/// clock: frames keep pace with it even while this copy has no session open, as the other copy's do.</summary>
	bool Until(Func<bool> condition, float seconds)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition()) {
			if (clock.Elapsed.TotalSeconds > seconds)
				return false;
			foreach (var copy in copies)
				if (!copy.process.HasExited)
					copy.Feed();
			bool paced = Network.isServer || Network.isClient;
			Engine.Step();
			if (!paced)
				System.Threading.Thread.Sleep(16);
		}
		return true;
	}

	/// <summary>Runs frames until the other copy has printed the text.</summary>
	bool Printed(Copy copy, string text, float seconds)
	{
		return Until(() => copy.HasPrinted(text), seconds);
	}

	static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	/// <summary>The other copy's save, named and set through SaveData's own calls; then this copy's save again.</summary>
	static string OtherSave(string name, Action more = null)
	{
		var dir = Path.Combine(saveRoot, "other-" + name);
		Directory.CreateDirectory(dir);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
		try {
			SaveData.Load();
			SaveData.playerName = name;
			if (more != null)
				more();
			SaveData.Save();
		} finally {
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saveRoot);
			SaveData.Load();
		}
		return dir;
	}

	/// <summary>This copy's save: named, on this run's master server and port.</summary>
	void OwnSave(string name)
	{
		SaveData.playerName = name;
		SaveData.masterServerIP = master;
		SaveData.natFacilitatorIP = master;
		SaveData.listenPort = FreePort();
	}

	Copy Start(string scene, string saveDir)
	{
		var copy = new Copy(scene, saveDir, master, FreePort());
		copies.Add(copy);
		return copy;
	}

	public void Dispose()
	{
		Network.Disconnect();
		foreach (var copy in copies)
			try {
				copy.process.Kill();
				copy.process.WaitForExit(5000);
			} catch (InvalidOperationException) {
			}
		NetworkManager.Shutdown();
		MasterServer.UnregisterHost();
		NetworkManager.ParseIPAddress(master, out var ip, out var port);
		File.Delete(Path.Combine(Path.GetTempPath(), "unity-masterserver", ip + "_" + port + ".json"));
	}

	static bool ShowsOnGUI(string text) { return GUI.shownLabels.Contains(text); }

	static LobbyListItem Row(string roomName)
	{
		return UnityEngine.Object.FindObjectsOfType<LobbyListItem>().FirstOrDefault(i => i.roomName.text == roomName);
	}

	/// <summary>A deck of six through SaveData's own calls: the characters unlocked, then chosen.</summary>
	static void TakeDeck(params CharType[] members)
	{
		var deck = SaveData.lastSelectedParty;
		for (int i = 0; i < members.Length; i++) {
			var id = new CharID(members[i], 0);
			SaveData.UnlockChar(id, true);
			deck.member[i].Apply(id);
		}
		SaveData.lastSelectedParty = deck;
	}

	/// <summary>This copy hosts a room from the lobby.</summary>
	void Host()
	{
		Load("Lobby");
		Run(0.1f);
		Do("send LobbyMenu.CreateServer");
		Do("send LobbyMenu.BeginServer");
		Assert.True(Until(() => Application.loadedLevelName == "Room", 5f));
	}

	[Fact]
	public void AHostedRoomIsListedRefusesAWrongPasswordAndAnotherVersionAndTakesTheRightPassword()
	{
		var host = Start("Lobby", OtherSave("Alice"));
		OwnSave("Bob");
		host.Send("send LobbyMenu.CreateServer", "type LobbyMenu.serverPasswordInput secret", "send LobbyMenu.BeginServer");
		Assert.True(Printed(host, "scene: Room", 20f));

		Load("Lobby");
		Assert.True(Until(() => Row("Alice軍*") != null, 5f));
		var row = Row("Alice軍*");
		Assert.Equal("1/2", row.roomConn.text);
		Assert.True(row.locked.activeSelf);

		// An older copy of the game: the host hears another version, says so and closes the connection.
		Assert.Equal(NetworkConnectionError.NoError, Network.Connect(row.roomData.hostData, "secret"));
		Assert.True(Until(() => Network.isClient, 10f));
		var netman = UnityEngine.Object.FindObjectOfType<NetworkManager>();
		netman.gameObject.AddComponent<NetworkBehaviour.ClientBehaviour>();
		netman.networkView.RPC("VerifyVersion", RPCMode.Server, "3.9.9", SaveData.playerGUID, SaveData.playerName, 1);
		Assert.True(Until(() => ShowsOnGUI("サーバーとバージョンが違います。"), 10f));
		Assert.True(Until(() => !Network.isServer && !Network.isClient, 10f));
		Assert.True(host.HasPrinted("VerifyVersion from"));
		Assert.Equal("Lobby", Application.loadedLevelName);

		Do("press ConnectButton");
		Do("type LobbyMenu.passwordInput wrong");
		Do("key Return");
		Assert.True(Until(() => ShowsOnGUI("パスワードが正しくありません。"), 10f));
		Assert.Equal("Lobby", Application.loadedLevelName);

		// A refresh of the list keeps what the row knew: the room's ping (0 here), and the last password typed for it,
		// which the password box offers again.
		var lobby = UnityEngine.Object.FindObjectOfType<LobbyMenu>();
		Do("press refreshButton");
		Assert.False(lobby.refreshButton.isEnabled);
		Assert.True(Until(() => lobby.refreshButton.isEnabled, 5f));
		Assert.Same(row, Row("Alice軍*"));
		Assert.Equal(0, row.roomData.pingTime);
		Assert.False(row.netStatUnknown.activeSelf);
		Do("press ConnectButton");
		Assert.Equal("wrong", lobby.passwordInput.value);
		Do("type LobbyMenu.passwordInput secret");
		Do("key Return");
		Assert.True(Until(() => Application.loadedLevelName == "Room" && NetworkManager.activePlayerIDs.Count() == 2, 10f));
		Run(0.1f);
		Assert.True(Shows("Alice軍*の部屋"));
		Assert.True(Shows("Bob軍*"));
		Assert.True(ShowsOnGUI("サーバーに接続しました"));
		// The lobby's list stops with the lobby: the refresh pressed beside the auto-refresh left nothing polling.
		Assert.Empty(netman.GetComponents<HostListObserver>());
	}

	[Fact]
	public void BothTakeATeamMatchFightInStepAndReturnToTheRoom()
	{
		var save = OtherSave("Alice", () => TakeDeck(CharType.Meirin, CharType.Cirno, CharType.Sakuya, CharType.Koakuma, CharType.Patchouli, CharType.Daiyousei));
		OwnSave("Bob");
		TakeDeck(CharType.Reimu, CharType.Marisa, CharType.Rumia, CharType.Daiyousei, CharType.Cirno, CharType.Meirin);
		Host();
		var other = Start("Lobby", save);
		other.Send("wait 0.5", "press ConnectButton");
		Assert.True(Until(() => NetworkManager.activePlayerIDs.Count() == 2, 15f));

		// The host picks the stage and takes a team; the other copy takes the other one.
		var battleData = UnityEngine.Object.FindObjectOfType<RoomMenu>().battleData;
		Do("send StageSelectButton.StartSelectStage");
		Do("press Stage Hakurei");
		Do("press CheckButton");
		Assert.True(Until(() => NetworkManager.GetTeamID(Network.player) == 0, 5f));
		other.Send("press CheckButton");
		Assert.True(Until(() => NetworkManager.isReady && battleData.teamName[1] == "Alice軍*", 10f));
		var charDB = battleData.charDB;
		Assert.Equal(CharType.Meirin, charDB.db[battleData.member[6]].charID.type);
		Assert.Equal(CharType.Reimu, charDB.db[battleData.member[0]].charID.type);

		// Matching: both meet at the barrier, then each decides its charm and they meet again. The trial edition has none
		// to pick, so the host's is set as the pick sets it; it goes to the other copy with the decision.
		Do("send RoomMenu.StartBattle");
		Assert.True(Until(() => Application.loadedLevelName == "Matching", 10f));
		Assert.True(Printed(other, "scene: Matching", 10f));
		var matching = UnityEngine.Object.FindObjectOfType<MatchingMenu>();
		Assert.True(Until(() => matching.decideButton.activeSelf, 20f));
		battleData.onmyoDama[0].yin = 1;
		battleData.onmyoDama[0].yan = 2;
		Do("press Decide");
		other.Send("press Decide");

		// The battle loads on both; each copy makes its own team's parties, and the other copy's come here.
		Assert.True(Until(() => Application.loadedLevelName == "Hakurei", 20f));
		Assert.True(Printed(other, "scene: Hakurei", 15f));
		var batman = BattleManager.instance;
		Assert.True(Until(() => batman.hud.shown && BattleTime.time > 0f, 20f));
		Assert.Equal(CharType.Meirin, batman.parties[1, 0].leaderChar.status.charID.type);
		Assert.Equal(CharType.Patchouli, batman.parties[1, 2].leaderChar.status.charID.type);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<PlayerController>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<AIManager>());

		// An order on the other copy: its first party leaves its base for where the top of that screen points, here too.
		// This copy's first party leaves its base meanwhile, to cast a spell card outside it.
		var theirs = batman.parties[1, 0];
		var ours = batman.parties[0, 0];
		other.Send("press Party 1", "mouse 640 700", "press Move");
		ours.MoveTo(new Vector3(-12f, 0f, 8f));
		Assert.True(Until(() => theirs.moveState, 10f));

		// The clock: the other copy shows the time this one shows.
		other.Send("labels");
		Assert.True(Printed(other, "[Time] ", 5f));
		var shown = int.Parse(other.Last("[Time] ").Substring("[Time] ".Length));
		Assert.InRange(int.Parse(batman.hud.time.text) - shown, -1, 1);

		Assert.True(Until(() => !theirs.isInBase, 10f));
		var start = theirs.position;
		Assert.True(Until(() => (theirs.position - start).magnitude > 1f, 5f));
		// Where it is comes from its owner: put elsewhere here, it is back on its way at once.
		var there = theirs.position;
		theirs.leaderCharRoot.transform.position += new Vector3(0f, 0f, 8f);
		Assert.True(Until(() => (theirs.position - there).magnitude < 2f, 0.5f));

		// A spell card and the charm cast here play on the other copy too.
		Assert.True(Until(() => !ours.isInBase, 5f));
		batman.AddSpecaPower(0, 12f);
		Do("press Party 1");
		Engine.Step();
		Do("press SpellCard");
		Engine.Step();
		Assert.True(Until(() => batman.hud.specaCutin.gameObject.activeSelf, 2f));
		other.watch = "labels";
		Assert.True(Printed(other, ours.leaderChar.speca.specaName, 10f));
		Assert.True(Until(() => !batman.hud.specaCutin.gameObject.activeSelf && !BattleTime.isPaused, 10f));
		Do("press OnmyoDama");
		Assert.True(Until(() => batman.hud.onmyoCutin.gameObject.activeSelf, 2f));
		Assert.True(Printed(other, battleData.onmyoDB.dbYan[2].name, 10f));
		other.watch = null;

		// The end: this copy's home base falls; both see it and go back to the room, where nobody is on a team.
		batman.outposts[0, 1].Damage(theirs, batman.outposts[0, 1].currentHP, false);
		Assert.True(Until(() => Application.loadedLevelName == "Room", 30f));
		Assert.True(Printed(other, "scene: Room", 10f));
		Assert.All(NetworkManager.activePlayerIDs, id => Assert.Equal(2, NetworkManager.GetTeamID(id)));
		Assert.Equal(2, NetworkManager.activePlayerIDs.Count());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AClientThatLeavesIsRemovedAndALostHostSendsTheClientBackToTheLobby()
	{
		var save = OtherSave("Alice");
		OwnSave("Bob");
		Host();
		var other = Start("Lobby", save);
		other.Send("wait 0.5", "press ConnectButton");
		Assert.True(Until(() => NetworkManager.activePlayerIDs.Count() == 2, 15f));
		Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<RoomListItem>().Length == 2, 1f));
		other.Send("labels");
		Assert.True(Printed(other, "[TeamName] Bob軍*", 5f));
		// A new save's party (two of six) may not take a team.
		Do("press CheckButton");
		Assert.True(Shows("不正なパーティ"));
		Run(0.5f);
		Assert.Equal(2, NetworkManager.GetTeamID(Network.player));
		Do("press ＯＫ");

		other.Send("send RoomMenu.Back");
		Assert.True(Until(() => NetworkManager.activePlayerIDs.Count() == 1, 10f));
		Run(0.1f);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<RoomListItem>());
		Assert.Equal("Bob軍*", UnityEngine.Object.FindObjectOfType<RoomListItem>().teamName.text);
		Assert.True(Printed(other, "scene: Lobby", 10f));

		// The host closes its room; the other copy hosts one, this copy joins it, and the other copy is gone.
		Do("send RoomMenu.Back");
		Assert.True(Until(() => Application.loadedLevelName == "Lobby", 5f));
		other.Send("send LobbyMenu.CreateServer", "send LobbyMenu.BeginServer");
		Assert.True(Printed(other, "scene: Room", 20f));
		Load("Lobby");
		Assert.True(Until(() => Row("Alice軍*") != null, 5f));
		Do("press ConnectButton");
		Assert.True(Until(() => Application.loadedLevelName == "Room" && NetworkManager.activePlayerIDs.Count() == 2, 10f));

		other.process.Kill();
		Assert.True(Until(() => Shows("接続エラー"), 10f));
		Assert.True(Until(() => Application.loadedLevelName == "Lobby", 5f));
		Assert.True(ShowsOnGUI("回線が切断されました。"));
		Assert.False(NetworkManager.isOnline);
	}

	[Fact]
	public void APlayerOnNoTeamWatchesTheBattleFromTheSpectatorsSeat()
	{
		// Two copies play: one hosts a room for three, the other joins; this copy joins too and takes no team. What
		// one client sends goes to the others through the host.
		var host = Start("Lobby", OtherSave("Alice", () => TakeDeck(CharType.Reimu, CharType.Marisa, CharType.Rumia, CharType.Daiyousei, CharType.Cirno, CharType.Meirin)));
		var save = OtherSave("Carol", () => TakeDeck(CharType.Meirin, CharType.Cirno, CharType.Sakuya, CharType.Koakuma, CharType.Patchouli, CharType.Daiyousei));
		OwnSave("Bob");
		host.Send("send LobbyMenu.CreateServer", "type LobbyMenu.maxConnectionInput 3", "send LobbyMenu.BeginServer");
		Assert.True(Printed(host, "scene: Room", 20f));
		var other = Start("Lobby", save);
		other.Send("wait 0.5", "press ConnectButton");
		Assert.True(Printed(other, "scene: Room", 20f));
		Load("Lobby");
		Assert.True(Until(() => Row("Alice軍*") != null, 5f));
		Do("press ConnectButton");
		Assert.True(Until(() => Application.loadedLevelName == "Room" && NetworkManager.activePlayerIDs.Count() == 3, 10f));
		host.Send("send StageSelectButton.StartSelectStage", "press Stage Hakurei", "press CheckButton");
		Assert.True(Until(() => NetworkManager.activePlayerIDs.Any(id => NetworkManager.GetTeamID(id) == 0), 10f));
		other.Send("press CheckButton");
		Assert.True(Until(() => NetworkManager.isReady, 10f));
		host.Send("send RoomMenu.StartBattle");
		Assert.True(Until(() => Application.loadedLevelName == "Matching", 20f));
		// Both players decide as soon as their screens let them.
		host.watch = other.watch = "press Decide";
		var batman = BattleManager.instance;
		Assert.True(Until(() => Application.loadedLevelName == "Hakurei" && BattleManager.exists && (batman = BattleManager.instance).hud.shown && BattleTime.time > 0f, 40f));
		host.watch = other.watch = null;
		Assert.Equal(BattleData.ControllerType.Spectator, batman.battleData.controllerType);
		var spectator = UnityEngine.Object.FindObjectOfType<SpectatorController>();
		Assert.NotNull(spectator);
		Assert.Null(UnityEngine.Object.FindObjectOfType<PlayerController>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<AIManager>());
		Assert.Same(batman.transform, spectator.transform.parent);
		Assert.False(batman.hud.btmTween.gameObject.activeSelf);

		// The seat only moves the camera: to where the cursor points, into the bird's view and out.
		Run(1f);
		var at = new Vector3(5f, 0f, -4f);
		var p = Camera.main.WorldToScreenPoint(at);
		Do("mouse " + p.x + " " + p.y);
		Do("press Move");
		Engine.Step();
		Assert.Equal(at.x, batman.battleCamera.GetPos().x, 1);
		Assert.Equal(at.z, batman.battleCamera.GetPos().z, 1);
		var birdview = batman.battleCamera.isBirdviewMode;
		Do("press Birdview");
		Engine.Step();
		Assert.NotEqual(birdview, batman.battleCamera.isBirdviewMode);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheNetworkTestScreensExitButtonGoesBackWhereItCameFrom()
	{
		Load("Title");
		Run(0.1f);
		StageDB.GotoScene("NetworkTest");
		Assert.True(RunUntil(() => Application.loadedLevelName == "NetworkTest", 5f));
		Run(0.1f);
		Assert.Contains("Exit", GUI.shownButtons);
		Do("press Exit");
		Run(0.1f);
		Assert.DoesNotContain("Exit", GUI.shownButtons);
		Assert.True(RunUntil(() => Application.loadedLevelName == "Title", 5f));
	}
}
