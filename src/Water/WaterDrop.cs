using Five;
using UnityEngine;

namespace Water
{
    /// <summary>
    /// One pooled drop of water. Count is the number of live drops; drops that fall below the
    /// screen go back to the pool.
    /// </summary>
    public class WaterDrop : MonoBehaviour
    {
        private static int count;

        public static int Count
        {
            get { return count; }
        }

        private void OnEnable()
        {
            count++;
        }

        private void OnDisable()
        {
            count--;
        }

        private void Update()
        {
            if (transform.position.y < -10f)
            {
                SceneSingleton<Spawner>.Instance.UnSpawn(gameObject);
            }
        }
    }
}
