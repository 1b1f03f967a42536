using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 補間の小道具
/// </summary>
public static class Lerp
{
	/// <summary>
	/// Hands action the point time has reached between from and to as a 0-to-1 ratio (kept inside
	/// 0..1 when clamp is set), then gives something a coroutine can yield without waiting.
	/// </summary>
	public static IEnumerator Normal(float time, float from, float to, bool clamp, Action<float> action)
	{
		float t = (time - from) / (to - from);
		if (clamp)
			t = Mathf.Clamp01(t);
		action(t);
		return Done();
	}

	static IEnumerator Done()
	{
		yield break;
	}
}
