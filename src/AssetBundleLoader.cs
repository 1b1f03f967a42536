using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads the character prefabs, one asset per character named by CharStatus.assetName
/// (Assets/Characters/&lt;assetName&gt;.json).
/// </summary>
public static class AssetBundleLoader
{
	const string Folder = "Characters/";

	static readonly List<GameObject> loaded = new List<GameObject>();

	/// <summary>
	/// The shared part of every character (materials, shaders) needs no loading: each character
	/// asset carries what it uses.
	/// </summary>
	public static void LoadCommon()
	{
	}

	/// <summary>
	/// Hands the prefab to onLoaded a frame later, as an asynchronous load would.
	/// </summary>
	public static IEnumerator Load(string assetName, Action<GameObject> onLoaded)
	{
		var prefab = Resources.LoadAsset(Folder + assetName, typeof(GameObject)) as GameObject;
		yield return null;
		if (prefab == null)
		{
			Debug.LogError("AssetBundleLoader: no asset " + assetName);
			yield break;
		}
		loaded.Add(prefab);
		onLoaded(prefab);
	}

	/// <summary>
	/// Unloads every loaded prefab (destroys those still alive); the next Load reads them again.
	/// </summary>
	public static void UnloadAll()
	{
		foreach (var prefab in loaded)
		{
			if (prefab)
				UnityEngine.Object.DestroyImmediate(prefab);
		}
		loaded.Clear();
	}
}
