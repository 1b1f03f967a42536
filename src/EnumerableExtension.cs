/*
 * Linear membership test with the default comparer: true at the first match, false for an empty
 * sequence.
 */
using System.Collections.Generic;

/// <summary>
/// 列挙の小道具
/// </summary>
public static class EnumerableExtension
{
	public static bool Contains<T>(IEnumerable<T> source, T item)
	{
		foreach (var o in source)
			if (EqualityComparer<T>.Default.Equals(o, item))
				return true;
		return false;
	}
}
