// Stand-in for NGUI's UIGrid (lays its children out in cells, in order) and UIScrollView (nothing scrolls here).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	// The children in the order they are laid out: transform order, then Sort.
	public List<Transform> GetChildList()
	{
		var list = new List<Transform>();
		foreach (Transform t in transform)
			if (!hideInactive || t.gameObject.activeSelf)
				list.Add(t);
		Sort(list);
		return list;
	}

	protected virtual void Sort(List<Transform> list)
	{
		if (sorting == Sorting.Alphabetic)
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
	}

	public virtual void Reposition() { ResetPosition(GetChildList()); }

	// Lays out the other children as if this one were gone; it stays a child.
	public bool RemoveChild(Transform t)
	{
		var list = GetChildList();
		if (!list.Remove(t))
			return false;
		ResetPosition(list);
		return true;
	}

	protected void ResetPosition(List<Transform> list)
	{
		int x = 0, y = 0;
		foreach (var t in list) {
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public void UpdateScrollbars(bool recalculateBounds) { }
}
