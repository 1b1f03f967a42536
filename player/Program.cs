// The start: does Unity's part and no more. Loads a scene, steps frames and turns typed lines into input.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		var scene = "Logo";
		// Online play stays on this machine: the save's master server and NAT facilitator are these, never the
		// addresses the game names; --port sets the port a hosted room listens on.
		string master = "127.0.0.1:25263", nat = "127.0.0.1:25264";
		int port = -1;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--version-url")
				SceneTable.versionTextURL = args[++i];
			else if (args[i] == "--master")
				master = args[++i];
			else if (args[i] == "--nat")
				nat = args[++i];
			else if (args[i] == "--port")
				port = int.Parse(args[++i]);
			else
				scene = args[i];
		}
		SaveData.masterServerIP = master;
		SaveData.natFacilitatorIP = nat;
		if (port >= 0)
			SaveData.listenPort = port;
		if (IsLocked(scene)) {
			Console.WriteLine("locked: " + scene + " is not open on this save");
			return 1;
		}
		SceneTable.Register();
		Engine.LoadScene(scene);
		Console.WriteLine("scene: " + scene);
		var shown = scene;
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
			try {
				Command(line.Trim());
			} catch (Exception e) {
				Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
			}
			if (Engine.loadedScene != shown)
				Console.WriteLine("scene: " + (shown = Engine.loadedScene));
			if (Application.isQuitting)
				break;
		}
		return 0;
	}

	/// <summary>Whether the game's own checks keep this save out of the scene: a stage, challenge mode, the onmyo editor.</summary>
	static bool IsLocked(string scene)
	{
		if (scene == "Challenge")
			return !SaveData.IsChallengeModeUnlocked();
		if (scene == "Onmyo")
			return !SaveData.IsOnmyoBuildUnlocked();
		return Array.IndexOf(SaveData.BattleSceneNameList, scene) >= 0 && !SaveData.IsStageSelectable(scene);
	}

	/// <summary>Carries out one input line.</summary>
	public static void Command(string line)
	{
		var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;
		var rest = line.Substring(words[0].Length).Trim();
		switch (words[0]) {
		case "wait":
			Engine.Run(float.Parse(words[1]));
			break;
		case "send": {
			var target = Split(words[1]);
			var holder = Holder(target[0]);
			var arg = words.Length > 2 ? words[2] : null;
			var method = holder.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(m => m.Name == target[1] && m.GetParameters().Length == (arg == null ? 0 : 1)).First();
			var result = method.Invoke(holder, arg == null ? null : new[] { Convert(arg, method.GetParameters()[0].ParameterType) });
			if (result is System.Collections.IEnumerator)
				holder.StartCoroutine((System.Collections.IEnumerator)result);
			break;
		}
		case "type": {
			var target = Split(words[1]);
			var holder = Holder(target[0]);
			var input = (UIInput)holder.GetType().GetField(target[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(holder);
			input.value = words.Length > 2 ? words[2] : "";
			break;
		}
		case "press":
			Input.PressButton(rest);
			GUI.Click(rest);
			// Of the buttons showing that label (or of that name), one that takes clicks.
			var button = UnityEngine.Object.FindObjectsOfType<UIButton>().Where(b => b.GetComponentsInChildren<UILabel>().Any(l => l.text == rest) || b.name == rest)
				.OrderBy(b => b.isEnabled ? 0 : 1).FirstOrDefault();
			if (button != null)
				button.SendMessage("OnClick");
			break;
		case "click": {
			// click Name [right|double]: an NGUI click, left unless said, on what shows that name
			var right = rest.EndsWith(" right");
			var twice = rest.EndsWith(" double");
			var name = right || twice ? rest.Substring(0, rest.LastIndexOf(' ')) : rest;
			UICamera.currentTouchID = right ? -2 : -1;
			try {
				Shown(name, twice ? "OnDoubleClick" : "OnClick").SendMessage(twice ? "OnDoubleClick" : "OnClick");
			} finally {
				UICamera.currentTouchID = -1;
			}
			break;
		}
		case "drag": {
			// drag Name > Target: NGUI's drag and drop, the messages in the order it sends them on release
			var names = rest.Split(new[] { " > " }, 2, StringSplitOptions.None);
			var dragged = Shown(names[0].Trim(), "OnDragStart");
			var surface = Shown(names[1].Trim(), "OnDrop");
			dragged.SendMessage("OnDragStart");
			UICamera.hoveredObject = surface;
			try {
				dragged.SendMessage("OnDragEnd");
				surface.SendMessage("OnDrop", dragged);
			} finally {
				UICamera.hoveredObject = null;
			}
			break;
		}
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
			break;
		case "axis": {
			// axis Name Value: the name may hold spaces ("Camera Zoom")
			var cut = rest.LastIndexOf(' ');
			Input.SetAxis(rest.Substring(0, cut), float.Parse(rest.Substring(cut + 1)));
			break;
		}
		case "mouse":
			Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f);
			break;
		case "labels":
			foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>())
				if (label.enabled && !string.IsNullOrEmpty(label.text))
					Console.WriteLine("[" + label.name + "] " + label.text.Replace("\n", " "));
			foreach (var text in GUI.shownLabels.Concat(GUI.shownButtons))
				Console.WriteLine("[GUI] " + text);
			break;
		default:
			Console.WriteLine("unknown command: " + words[0]);
			break;
		}
	}

	/// <summary>The active object of that name, or the one showing that text that takes the message.</summary>
	static GameObject Shown(string name, string message)
	{
		var all = UnityEngine.Object.FindObjectsOfType<GameObject>();
		var found = all.FirstOrDefault(g => g.name == name && Takes(g, message));
		if (found != null)
			return found;
		foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.text == name))
			for (var t = label.transform; t != null; t = t.parent)
				if (Takes(t.gameObject, message))
					return t.gameObject;
		throw new ArgumentException("Nothing shows " + name + ".");
	}

	static bool Takes(GameObject go, string message)
	{
		return go.GetComponents<MonoBehaviour>().Any(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name == message));
	}

	static string[] Split(string typeAndMember)
	{
		int dot = typeAndMember.LastIndexOf('.');
		return new[] { typeAndMember.Substring(0, dot), typeAndMember.Substring(dot + 1) };
	}

	/// <summary>The scene's object that holds the component of that type name.</summary>
	public static MonoBehaviour Holder(string typeName)
	{
		var type = Resources.FindType(typeName);
		var found = UnityEngine.Object.FindObjectOfType(type) as MonoBehaviour;
		if (found == null)
			throw new ArgumentException("No " + typeName + " in the scene.");
		return found;
	}

	static object Convert(string text, Type type)
	{
		if (type == typeof(string))
			return text;
		if (type == typeof(float))
			return float.Parse(text);
		if (type == typeof(int))
			return int.Parse(text);
		if (type == typeof(bool))
			return bool.Parse(text);
		if (type.IsEnum)
			return Enum.Parse(type, text);
		if (type == typeof(GameObject))
			return UnityEngine.Object.FindObjectsOfType<GameObject>().First(g => g.name == text);
		if (typeof(Component).IsAssignableFrom(type))
			return UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().First(c => c.name == text);
		throw new ArgumentException("Can't pass " + text + " as " + type.Name);
	}
}
