using UnityEngine;

/// <summary>
/// スペルカードで使う拡張メソッド
/// </summary>
public static class SpecaExtensions
{
	public static Vector3 GetPosition(this Transform transform)
	{
		return transform.position;
	}

	public static void SetPosition(this Transform transform, Vector3 position)
	{
		transform.position = position;
	}

	/// <summary>
	/// Puts the object and everything under it on the layer.
	/// </summary>
	public static void SetLayerRecursive(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform)
			child.gameObject.SetLayerRecursive(layer);
	}
}
