using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh engine and an empty save folder, loads scenes through the player's scene table
/// and steps frames, as the program does.
/// </summary>
public abstract class GameTest
{
	protected static readonly string saveRoot = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

	static GameTest()
	{
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saveRoot);
		Resources.assetsRoot = Path.Combine(typeof(GameTest).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
			.Cast<System.Reflection.AssemblyMetadataAttribute>().First(a => a.Key == "RepoRoot").Value, "Assets");
		SceneTable.Register();
	}

	protected GameTest()
	{
		Engine.Reset();
		if (Directory.Exists(saveRoot))
			Directory.Delete(saveRoot, true);
		Directory.CreateDirectory(saveRoot);
		SaveData.Load();
		SaveData.isOverrided = false;
	}

	protected static void Load(string scene) { Engine.LoadScene(scene); }
	protected static void Run(float seconds) { Engine.Run(seconds); }
	/// <summary>Runs frames until the condition holds or the simulated seconds run out; returns whether it held.</summary>
	protected static bool RunUntil(Func<bool> condition, float seconds)
	{
		for (int i = 0; i < seconds / Time.step; i++) {
			if (condition())
				return true;
			Engine.Step();
		}
		return condition();
	}
	protected static void Do(string line) { Program.Command(line); }

	/// <summary>The texts of the active labels: what the screen shows.</summary>
	protected static string[] Labels()
	{
		return UnityEngine.Object.FindObjectsOfType<UILabel>().Select(l => l.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
	}

	protected static bool Shows(string text) { return Labels().Any(t => t.Contains(text)); }
}
