// Stand-in for Unity's Input: buttons, keys, axes and the mouse as the host sets them for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<string> buttonsNext = new HashSet<string>(), buttons = new HashSet<string>(), buttonsBefore = new HashSet<string>();
		static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }

		/// <summary>The host presses a button (by its input name) for the next frame.</summary>
		public static void PressButton(string name) { buttonsNext.Add(name); }

		/// <summary>The host presses a key for the next frame.</summary>
		public static void PressKey(KeyCode key) { keysNext.Add(key); }

		/// <summary>The host sets an axis; it stays until set again.</summary>
		public static void SetAxis(string name, float value) { axes[name] = value; }

		/// <summary>A button or key pressed on frames in a row is held: down on the first of them, up on the frame after.</summary>
		internal static void BeginFrame()
		{
			buttonsBefore.Clear();
			buttonsBefore.UnionWith(buttons);
			keysBefore.Clear();
			keysBefore.UnionWith(keys);
			buttons.Clear();
			buttons.UnionWith(buttonsNext);
			buttonsNext.Clear();
			keys.Clear();
			keys.UnionWith(keysNext);
			keysNext.Clear();
		}

		internal static void EndFrame() { }

		internal static void Clear()
		{
			buttons.Clear();
			buttonsNext.Clear();
			buttonsBefore.Clear();
			keys.Clear();
			keysNext.Clear();
			keysBefore.Clear();
			axes.Clear();
		}

		public static bool GetButtonDown(string name) { return buttons.Contains(name) && !buttonsBefore.Contains(name); }
		public static bool GetButton(string name) { return buttons.Contains(name); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !keysBefore.Contains(key); }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }

		public static float GetAxis(string name)
		{
			float value;
			return axes.TryGetValue(name, out value) ? value : 0f;
		}
	}
}
