/*
 * Small shared helpers for colours, logging, waiting dots, NGUI label sizing and typed
 * instantiation.
 */
using UnityEngine;

namespace JALDADOR
{
	/// <summary>
	/// 共通の小道具
	/// </summary>
	public class Utils
	{
		/// <summary>
		/// The protected constructor blocks direct instances but still allows subclasses.
		/// </summary>
		protected Utils() { }

		public static readonly Color clearWhite = new Color(1f, 1f, 1f, 0f);

		public static void Log(object message)
		{
			Debug.Log(message);
		}

		public static Color ColorRGB(int r, int g, int b)
		{
			return new Color(r / 255f, g / 255f, b / 255f);
		}

		/// <summary>
		/// 待ち表示の点々 (時間で 0 ～ count 個)
		/// </summary>
		public static string Dots(int count)
		{
			// Steps twice per second through 0..count dots: with count 3 at 2.6 seconds, (int)5.2
			// = 5 and 5 % 4 = 1 dot.
			return new string('.', (int)(Time.realtimeSinceStartup * 2f) % (count + 1));
		}

		/// <summary>
		/// ラベルの幅を文字列に合わせ、maxWidth を超えるなら横に縮める
		/// </summary>
		public static void AdjustLabelWidth(UILabel label, float maxWidth)
		{
			float width = 0f;
			foreach (char c in label.text ?? string.Empty)
				width += c < 0x100 ? label.fontSize * 0.5f : label.fontSize;
			label.width = Mathf.CeilToInt(Mathf.Min(width, maxWidth));
			var scale = label.transform.localScale;
			// Text that is too wide is squeezed: width 40 with maxWidth 30 gives a label width of
			// 30 and an x scale of 0.75, while narrower text keeps a scale of 1.
			scale.x = width > maxWidth ? maxWidth / width : 1f;
			label.transform.localScale = scale;
		}

		public static void DestroyNguiObject(GameObject go)
		{
			NGUITools.Destroy(go);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Object.Instantiate(original);
		}

		public static T Instantiate<T>(GameObject prefab) where T : Component
		{
			return ((GameObject)Object.Instantiate(prefab)).GetComponent<T>();
		}

		public static T Instantiate<T>(GameObject prefab, Vector3 position, Quaternion rotation) where T : Component
		{
			return ((GameObject)Object.Instantiate(prefab, position, rotation)).GetComponent<T>();
		}
	}
}
