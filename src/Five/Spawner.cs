using System;
using System.Collections.Generic;
using UnityEngine;

namespace Five
{
    /// <summary>
    /// Named pools of prefabs set in the inspector. Spawn reuses an idle object of the pool or
    /// instantiates the prefab under the spawner; UnSpawn deactivates an object and puts it back
    /// under the spawner, idle in its pool.
    /// </summary>
    public class Spawner : SceneSingleton<Spawner>
    {
        [Serializable]
        public class Pool
        {
            public string name;
            public GameObject prefab;
        }

        public Pool[] pools;

        [NonSerialized] private Dictionary<string, List<GameObject>> idle;
        [NonSerialized] private Dictionary<GameObject, string> owners;

        private void Prepare()
        {
            if (idle != null) return;
            idle = new Dictionary<string, List<GameObject>>();
            owners = new Dictionary<GameObject, string>();
            foreach (Pool pool in pools)
            {
                idle[pool.name] = new List<GameObject>();
            }
        }

        public GameObject Spawn(string name)
        {
            Prepare();
            List<GameObject> free;
            if (!idle.TryGetValue(name, out free))
            {
                Debug.LogError("Spawner: no pool named " + name);
                return null;
            }

            free.RemoveAll(go => go == null);
            GameObject obj;
            if (free.Count > 0)
            {
                obj = free[free.Count - 1];
                free.RemoveAt(free.Count - 1);
            }
            else
            {
                obj = Instantiate(Array.Find(pools, p => p.name == name).prefab, transform);
                owners[obj] = name;
            }

            obj.SetActive(true);
            return obj;
        }

        /// <summary>Objects that did not come from a pool are destroyed.</summary>
        public void UnSpawn(GameObject obj)
        {
            Prepare();
            string name;
            if (obj == null || !owners.TryGetValue(obj, out name))
            {
                if (obj != null) Destroy(obj);
                return;
            }

            obj.SetActive(false);
            obj.transform.SetParent(transform, false);
            if (!idle[name].Contains(obj))
            {
                idle[name].Add(obj);
            }
        }
    }
}
