// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenColor, TweenScale, TweenPosition): they move a value from `from` to `to` over `duration` in Update and run onFinished at the end.
using System.Collections.Generic;
using AnimationOrTween;
using UnityEngine;

// Not abstract, so that a blank placeholder can stand for a tween of unknown kind.
public class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor;
	int mDirection = 1;
	bool mStarted;
	float mStartTime;

	float now { get { return ignoreTimeScale ? Time.unscaledTime : Time.time; } }

	void Update() { Advance(ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime); }

	void Advance(float delta)
	{
		if (!mStarted) {
			mStarted = true;
			mStartTime = now + delay;
		}
		if (now < mStartTime)
			return;
		if (duration > 0f)
			mFactor += mDirection * delta / duration;
		else
			mFactor = mDirection > 0 ? 1f : 0f;
		if (style == Style.Loop) {
			if (mFactor > 1f || mFactor < 0f)
				mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong) {
			if (mFactor > 1f) {
				mFactor = Mathf.Max(0f, 2f - mFactor);
				mDirection = -1;
			} else if (mFactor < 0f) {
				mFactor = Mathf.Min(1f, -mFactor);
				mDirection = 1;
			}
		}
		if (style != Style.Once || (mDirection > 0 ? mFactor < 1f : mFactor > 0f)) {
			Sample(mFactor, false);
			return;
		}
		mFactor = Mathf.Clamp01(mFactor);
		Sample(mFactor, true);
		var before = current;
		current = this;
		try {
			EventDelegate.Execute(onFinished);
		} finally {
			current = before;
		}
		// Stays on if onFinished set it going again.
		if (mDirection > 0 ? mFactor == 1f : mFactor == 0f)
			enabled = false;
	}

	public void Sample(float factor, bool isFinished)
	{
		float t = Mathf.Clamp01(factor);
		switch (method) {
			case Method.EaseIn: t = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - t)); break;
			case Method.EaseOut: t = Mathf.Sin(0.5f * Mathf.PI * t); break;
			case Method.EaseInOut: t = t - Mathf.Sin(2f * Mathf.PI * t) / (2f * Mathf.PI); break;
			case Method.BounceIn: t = 1f - Bounce(1f - t); break;
			case Method.BounceOut: t = Bounce(t); break;
		}
		OnUpdate(t, isFinished);
	}

	static float Bounce(float t)
	{
		if (t < 1f / 2.75f)
			return 7.5625f * t * t;
		if (t < 2f / 2.75f)
			return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
		if (t < 2.5f / 2.75f)
			return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
		return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
	}

	protected virtual void OnUpdate(float factor, bool isFinished) { }

	public void Play(bool forward)
	{
		mDirection = forward ? 1 : -1;
		enabled = true;
		Advance(0f);
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0 ? 1f : 0f;
		Sample(mFactor, false);
	}

	// Takes the tween of that kind on the object, or adds one, and starts it afresh, forward and once.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		var comp = go.GetComponent<T>() ?? go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1;
		comp.duration = duration;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}

	// What every Begin does last: a zero duration lands on the end value at once.
	protected void Ready()
	{
		if (duration > 0f)
			return;
		Sample(1f, true);
		enabled = false;
	}
}

// Fades the UIWidget or UIPanel on its object; without one it keeps the value itself.
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	[SerializeField] float mAlpha = 1f;

	public float value {
		get { var rect = GetComponent<UIRect>(); return rect != null ? rect.alpha : mAlpha; }
		set { var rect = GetComponent<UIRect>(); if (rect != null) rect.alpha = value; else mAlpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		var comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.Ready();
		return comp;
	}
}

// Tints the UIWidget on its object; without one it keeps the value itself.
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;
	[SerializeField] Color mColor = Color.white;

	public Color value {
		get { var w = GetComponent<UIWidget>(); return w != null ? w.color : mColor; }
		set { var w = GetComponent<UIWidget>(); if (w != null) w.color = value; else mColor = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		var comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.Ready();
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace;

	public Vector3 value {
		get { return worldSpace ? transform.position : transform.localPosition; }
		set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }
}
