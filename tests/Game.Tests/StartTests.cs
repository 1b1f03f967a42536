/*
 * Drives the start screens through GameTest's Load, Do, Run and Shows helpers: the Logo's name
 * dialog and its save, the update prompt checked against a version file on disk, the Title buttons
 * that a new save keeps locked, and Program.Main refusing scenes the save has not opened.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The start: the Logo screen with its name dialog and update check, then the Title screen.</summary>
public class StartTests : GameTest
{
	[Fact]
	public void LogoAsksForANameRefusesAnEmptyOneSavesAGoodOneAndGoesToTitle()
	{
		Load("Logo");
		var logo = Object.FindObjectOfType<LogoMenu>();
		// The name dialog opens on its own some time after Logo loads, so the test waits for it
		// instead of a fixed time.
		Assert.True(RunUntil(() => logo.dialog.activeSelf, 5f));

		Do("type LogoMenu.playerNameInput");
		Do("send LogoMenu.SubmitPlayerName");
		// An empty name is refused and nothing is written to playerName.
		Assert.True(Shows("不正なプレイヤー名"));
		Assert.Equal("", SaveData.playerName);
		Do("press ＯＫ");
		Run(0.5f);
		// After OK the dialog system must be free again before the second attempt.
		Assert.False(SystemMenu.isDialogBusy);

		Do("type LogoMenu.playerNameInput Alice");
		Do("send LogoMenu.SubmitPlayerName");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Title", 5f));
		Assert.True(File.Exists(SaveData.filePath));
		SaveData.Load();
		Assert.Equal("Alice", SaveData.playerName);
	}

	[Fact]
	public void ANewerVersionAsksThePlayerAndNowOpensTheDownloadPageAndQuits()
	{
		SaveData.playerName = "Alice";
		var file = Path.Combine(saveRoot, "version.txt");
		// Version 4.0.1 is newer than the v4.0.0 the Title shows, and that difference is what
		// brings up the prompt.
		File.WriteAllText(file, "4.0.1\n");
		// A file URI lets the check read the version without a network.
		SceneTable.versionTextURL = new System.Uri(file).AbsoluteUri;
		try {
			Load("Logo");
			Assert.True(RunUntil(() => Shows("バージョンアップ！"), 5f));
			Do("press 今すぐに");
			Run(0.5f);
			// The page opened is about:blank, and the game quits while it is still on Logo.
			Assert.Equal("about:blank", Application.lastOpenedURL);
			Assert.True(Application.isQuitting);
			Assert.Equal("Logo", Application.loadedLevelName);
		} finally {
			// The URL is reset so that later tests do not read this file.
			SceneTable.versionTextURL = null;
		}
	}

	[Fact]
	public void TitleShowsTheLockDialogsOnANewSaveAndOpensScenarioAndConfig()
	{
		Load("Title");
		Run(0.1f);
		Assert.True(Shows("v4.0.0"));
		foreach (var pair in new[] {
			new[] { "OpenParty", "パーティ編成画面が解放されるまで" },
			new[] { "GotoNetwork", "通信対戦は" },
			new[] { "GotoChallengeMode", "チャレンジモードは" },
			new[] { "OpenOnmyo", "体験版では使用できません" } }) {
			Do("send TitleMenu." + pair[0]);
			// The button name is passed as the message, so a failure names the button.
			Assert.True(Shows(pair[1]), pair[0]);
			Do("press ＯＫ");
			Run(0.1f);
			Assert.Equal("Title", Application.loadedLevelName);
		}
		Do("send TitleMenu.GotoScenario");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Scenario", 3f));
		Load("Title");
		Do("send TitleMenu.OpenConfig");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Config", 3f));
	}

	[Fact]
	public void TheStartRefusesAStageChallengeModeAndTheOnmyoEditorThatTheSaveHasNotOpened()
	{
		foreach (var scene in new[] { "FoggyLake", "Challenge", "Onmyo" })
			Assert.Equal(1, Program.Main(new[] { scene }));
		Assert.Equal("", Application.loadedLevelName);
	}
}
