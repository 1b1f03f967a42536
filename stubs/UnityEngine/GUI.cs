// Stand-in for Unity's immediate-mode GUI: nothing is drawn; a button reports the click that the host asked for.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyleState
	{
		public Texture2D background;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		static string click;

		public static Color color { get; set; } = Color.white;

		/// <summary>The labels of the buttons shown in the last OnGUI pass.</summary>
		public static readonly List<string> shownButtons = new List<string>();

		/// <summary>The host clicks the OnGUI button of that label in the next pass.</summary>
		public static void Click(string label) { click = label; }

		/// <summary>The texts of the labels shown in the last OnGUI pass.</summary>
		public static readonly List<string> shownLabels = new List<string>();

		internal static void BeginFrame()
		{
			shownButtons.Clear();
			shownLabels.Clear();
		}

		internal static bool Button(string text)
		{
			shownButtons.Add(text);
			if (click != text)
				return false;
			click = null;
			return true;
		}
	}

	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(text); }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.shownLabels.Add(text); }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
	}

	public sealed class GUILayoutOption { }
}
