// Stand-in for Path-o-logical Games' PoolManager: a pool spawns by instantiating under itself and despawns by destroying.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict
	{
		readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		// A pool that the scene did not set up is made on first use.
		public SpawnPool this[string poolName] {
			get {
				SpawnPool pool;
				if (!pools.TryGetValue(poolName, out pool) || !pool) {
					pool = new GameObject(poolName + "Pool").AddComponent<SpawnPool>();
					pool.poolName = poolName;
					pools[poolName] = pool;
				}
				return pool;
			}
		}

		internal void Add(SpawnPool pool) { pools[pool.poolName] = pool; }
	}

	public class SpawnPool : MonoBehaviour
	{
		public string poolName = "";

		public Transform group { get { return transform; } }

		void Awake()
		{
			if (!string.IsNullOrEmpty(poolName))
				PoolManager.Pools.Add(this);
		}

		public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
		{
			var instance = Instantiate(prefab, pos, rot);
			instance.SetParent(group, true);
			return instance;
		}

		public Transform Spawn(GameObject prefab, Vector3 pos, Quaternion rot) { return Spawn(prefab.transform, pos, rot); }
	}
}
