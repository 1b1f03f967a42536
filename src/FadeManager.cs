/*
 * Draws a full-screen colored overlay that fades between colors, through a singleton that is
 * created on first use and kept across scene loads. Fade records the previous target color as the
 * start, the new color as the end, and the real-time start and duration. OnGUI blends between them
 * and draws a white 1x1 texture tinted by GUI.color whenever alpha is above zero.
 */
using UnityEngine;

public sealed class FadeManager : MonoBehaviour {

	public Texture2D texture = null;

	public const float defaultFadeTime = 0.5f;
	private float startTime; 
	private float endTime;
	private GUIStyle guiStyle = new GUIStyle();
	private Color startColor = Color.clear;
	private Color endColor = Color.clear;
	
	// Awake() is executed even if script is disabled.
	void Awake() {
		if(instance_ == null) {
			instance_ = this;
		} else if(instance_ != this) {
			// A duplicate from a newly loaded scene hands over its texture before it is destroyed.
			if(texture != null) { instance_.texture = texture; }
			DestroyImmediate(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
	}
	
	void OnGUI() {
		float t = Time.realtimeSinceStartup - startTime;
		// endTime holds the duration, not an absolute time: 0.25 s into a 0.5 s fade draws the
		// halfway blend, and a duration of 0 shows endColor at once.
		GUI.color = (t >= endTime) ? endColor : Color.Lerp(startColor, endColor, t / endTime);
		if(GUI.color.a > 0) {
			if (texture == null) {
				texture = new Texture2D(1, 1);
				texture.SetPixel(0, 0, Color.white);
				texture.Apply(false, true);
			}
			guiStyle.normal.background = texture;
			GUILayout.BeginArea(new Rect(0, 0, (float)Screen.width, (float)Screen.height), guiStyle);
			GUILayout.EndArea();
		}
	}

//
// static member and static methods  
//

	private static FadeManager instance {
		get {
			if(instance_ == null) {
				instance_ = new GameObject("Fade Manager").AddComponent<FadeManager>();
				instance_.gameObject.layer = LayerMask.NameToLayer("Manager");
				instance_.gameObject.isStatic = true;
			}
			return instance_;
		}
	}
	private static FadeManager instance_ = null;

	public static void Fade(Color color) {
		Fade(color, defaultFadeTime);
	}

	public static void Fade(Color color, float time) {
		// The fade starts from the last target color, not from the blend on screen, so a fade cut
		// off midway jumps to it.
		instance.startColor = instance.endColor;
		instance.endColor = color;
		instance.startTime = Time.realtimeSinceStartup;
		instance.endTime = time;
	}

	public static void SetTexture(Texture2D texture) {
		instance.texture = texture;
	}

	public static bool isFading {
		get { return Time.realtimeSinceStartup - instance.startTime <= instance.endTime; }
	}

	public static bool isFaded {
		get { return instance.endColor.a > 0; }
	}
}
