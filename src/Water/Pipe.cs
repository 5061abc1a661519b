using System;
using System.Linq;
using Five;
using UnityEngine;

namespace Water
{
    namespace Items
    {
        /// <summary>
        /// Pours its waterCount as drops from the "drop" pool once opened, one every interval, out of
        /// its mouth along its down direction. All drops live under WaterContainer.
        /// </summary>
        public class Pipe : Item
        {
            private static Transform waterContainer;

            public int waterCount;
            public Transform mouth;
            public float interval = 0.04f;
            public float speed = 2f;

            public Data data;

            private bool isOpen;
            private float timer;

            public static Transform WaterContainer
            {
                get
                {
                    if (waterContainer == null)
                    {
                        waterContainer = new GameObject("Waters").transform;
                    }
                    return waterContainer;
                }
            }

            /// <summary>
            /// Returns every drop to its pool.
            /// </summary>
            public static void ClearWaters()
            {
                if (waterContainer == null)
                {
                    return;
                }

                // A copy: each UnSpawn takes a drop out of the container.
                foreach (Transform drop in waterContainer.Cast<Transform>().ToArray())
                {
                    SceneSingleton<Spawner>.Instance.UnSpawn(drop.gameObject);
                }
            }

            public void Open()
            {
                isOpen = true;
            }

            private void Update()
            {
                if (!isOpen)
                {
                    return;
                }

                timer -= Time.deltaTime;
                while (timer <= 0 && waterCount > 0)
                {
                    timer += interval;
                    waterCount--;

                    var drop = SceneSingleton<Spawner>.Instance.Spawn("drop");
                    drop.transform.SetParent(WaterContainer);
                    // A little spread keeps drops from landing exactly on top of each other.
                    drop.transform.position = mouth.position + transform.right * UnityEngine.Random.Range(-0.03f, 0.03f);
                    drop.GetComponent<Rigidbody2D>().velocity = -transform.up * speed;
                }
            }

            public override void Deserialize(string data)
            {
                if (!string.IsNullOrEmpty(data))
                {
                    this.data = JsonUtility.FromJson<Data>(data);
                    waterCount = this.data.waterCount;
                }
            }

            [Serializable]
            public struct Data
            {
                public int waterCount;
            }
        }
    }
}
