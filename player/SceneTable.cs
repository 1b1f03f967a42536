// The player's scene table: for each scene name the game loads, the root components the scene holds and the
// assets and values they need. Every other object reference of a root component is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static partial class SceneTable
{
	/// <summary>Where the Logo screen reads the newest version's text; a command-line option points it elsewhere.</summary>
	public static string versionTextURL;

	static readonly List<GameObject> roots = new List<GameObject>();

	public static void Register()
	{
		Scene("Logo", () => Add<LogoMenu>(m => {
			m.waitTime = 2f;
			m.versionTextURL = versionTextURL ?? new Uri(Path.Combine(Resources.assetsRoot, "version.txt")).AbsoluteUri;
			m.downloadPageURL = "about:blank";
			m.dialog.SetActive(false);
			Child(m.dialog, m.playerNameInput);
		}));
		Scene("Title", () => Add<TitleMenu>(m => m.battleData = Asset<BattleData>("BattleData")));
		Scene("Config", () => Add<ConfigMenu>());
		foreach (var name in new[] { "Scenario", "Party", "Challenge", "Onmyo" })
			Scene(name, () => { });
		RegisterBattle();
		RegisterMenus();
		RegisterScenario();
		RegisterNetwork();
	}

	static partial void RegisterBattle();
	static partial void RegisterMenus();
	static partial void RegisterScenario();
	static partial void RegisterNetwork();

	/// <summary>A scene: its own roots, then the objects every scene holds; all wake together, as a loaded scene does.</summary>
	static void Scene(string name, Action build)
	{
		Engine.RegisterScene(name, () => {
			roots.Clear();
			Add<UIRoot>();
			SharedObjects();
			build();
			foreach (var root in roots)
				root.SetActive(true);
		});
	}

	static void SharedObjects()
	{
		Add<SystemMenu>(m => {
			m.mask.SetActive(false);
			m.pause.SetActive(false);
			m.dialog.SetActive(false);
			Child(m.dialog, m.dialogTitle, m.dialogContent, m.dialogButton, m.yesButton, m.noButton);
			Child(m.dialogButton.gameObject, m.dialogButtonLabel);
			Child(m.yesButton.gameObject, m.yesButtonLabel);
			Child(m.noButton.gameObject, m.noButtonLabel);
			foreach (var button in new[] { m.dialogButton, m.yesButton, m.noButton })
				button.gameObject.SetActive(false);
			m.notificationPrefab = Asset<GameObject>("UI/SystemNotification");
		});
		Add<SoundManager>();
		Add<FadeManager>();
		Add<NetworkManager>(m => m.battleData = Asset<BattleData>("BattleData"));
	}

	/// <summary>A root object holding T, its placeholders made, then set up; it wakes when the scene is built.</summary>
	public static T Add<T>(Action<T> setup = null) where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		var c = go.AddComponent<T>();
		Resources.Fill(c);
		if (setup != null)
			setup(c);
		roots.Add(go);
		return c;
	}

	/// <summary>Moves the objects under a parent, as the scene's hierarchy has them.</summary>
	public static void Child(GameObject parent, params Component[] children)
	{
		foreach (var c in children)
			c.transform.SetParent(parent.transform, false);
	}

	public static T Asset<T>(string path) where T : UnityEngine.Object
	{
		return (T)Resources.LoadAsset(path, typeof(T));
	}
}
