// Stand-in for PathologicalGames' PoolManager: pools made on first use. Spawn reuses a despawned
// (inactive) instance of that prefab, else makes one from the prefab the scene registered, else a
// blank object named after it. Reused instances keep their state.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames {
	public static class PoolManager {
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();

		static PoolManager() {
			Engine.onReset += Pools.Clear;
		}
	}

	public class SpawnPoolsDict : Dictionary<string, SpawnPool> {
		public new SpawnPool this[string poolName] {
			get {
				SpawnPool pool;
				if (!TryGetValue(poolName, out pool))
					Add(poolName, pool = new SpawnPool());
				return pool;
			}
		}
	}

	public class SpawnPool {
		public readonly Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();
		readonly List<KeyValuePair<string, Transform>> instances = new List<KeyValuePair<string, Transform>>();

		public Transform Spawn(string prefabName) {
			Transform instance = null;
			foreach (KeyValuePair<string, Transform> pair in instances) {
				if (pair.Key == prefabName && !pair.Value.gameObject.activeSelf) {
					instance = pair.Value;
					break;
				}
			}
			if (instance == null) {
				Transform prefab;
				instance = prefabs.TryGetValue(prefabName, out prefab) ? Object.Instantiate(prefab) : new GameObject(prefabName).transform;
				instances.Add(new KeyValuePair<string, Transform>(prefabName, instance));
			}
			instance.gameObject.SetActive(true);
			return instance;
		}

		public void DespawnAll() {
			foreach (KeyValuePair<string, Transform> pair in instances)
				pair.Value.gameObject.SetActive(false);
		}
	}
}
