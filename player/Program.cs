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
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--version-url")
				SceneTable.versionTextURL = args[++i];
			else
				scene = args[i];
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
			var button = UnityEngine.Object.FindObjectsOfType<UIButton>().FirstOrDefault(b => b.GetComponentsInChildren<UILabel>().Any(l => l.text == rest) || b.name == rest);
			if (button != null)
				button.SendMessage("OnClick");
			break;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
			break;
		case "axis":
			Input.SetAxis(words[1], float.Parse(words[2]));
			break;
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
