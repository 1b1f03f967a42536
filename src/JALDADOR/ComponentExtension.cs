using UnityEngine;

namespace JALDADOR
{
	/// <summary>
	/// プレハブの部品から複製を作る
	/// </summary>
	public static class ComponentExtension
	{
		/// <summary>
		/// Clones the prefab's GameObject and returns the clone's T.
		/// </summary>
		public static T Instantiate<T>(this Component prefab) where T : Component
		{
			return ((GameObject)Object.Instantiate(prefab.gameObject)).GetComponent<T>();
		}
	}
}
