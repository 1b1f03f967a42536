// Stand-in for NGUI's NGUITools: adding children under a UI object and destroying UI objects.
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent)
	{
		var go = new GameObject();
		if (parent != null)
			Attach(go, parent);
		return go;
	}

	// The copy of the prefab sits at the parent's origin, in the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = Object.Instantiate(prefab);
		if (go != null && parent != null)
			Attach(go, parent);
		return go;
	}

	public static T AddChild<T>(GameObject parent) where T : Component
	{
		var go = AddChild(parent);
		go.name = typeof(T).Name;
		return go.AddComponent<T>();
	}

	static void Attach(GameObject go, GameObject parent)
	{
		var t = go.transform;
		t.SetParent(parent.transform, false);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	// Taken out of its parent at once, so that grids and lists stop counting it this frame.
	public static void Destroy(Object obj)
	{
		if (!obj)
			return;
		var go = obj as GameObject;
		if (go != null)
			go.transform.parent = null;
		Object.Destroy(obj);
	}

	// NGUI finds the widgets' new panel here; nothing to do without drawing.
	public static void MarkParentAsChanged(GameObject go) { }
}
