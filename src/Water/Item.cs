using UnityEngine;

namespace Water
{
    namespace Items
    {
        /// <summary>
        /// Anything a level places: LevelController spawns it from its Items/ prefab and hands it the
        /// data string saved for it in the level file.
        /// </summary>
        public class Item : MonoBehaviour
        {
            public virtual void Deserialize(string data)
            {
            }

            public virtual string Serialize()
            {
                return string.Empty;
            }

            public virtual void OnDataUpdatedInEditor()
            {
            }
        }

        /// <summary>
        /// Items that carry an opaque string for the flow that uses them.
        /// </summary>
        public interface ICustomData
        {
            string GetCustomData();
        }
    }
}
