using UnityEngine;

namespace Five
{
    /// <summary>
    /// One instance that lives across scene loads. Instance prefers an object already in the loaded
    /// scenes (with its inspector values) and creates one only when there is none. A later copy, e.g.
    /// in a reloaded scene, disables and destroys itself in Awake.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        var go = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null)
            {
                instance = this as T;
            }

            if (instance != this)
            {
                // A duplicate: keep it from running until it is gone at the end of the frame.
                enabled = false;
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);
        }
    }
}
