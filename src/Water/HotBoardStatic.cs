/*
 * Static hot board whose JSON data holds only a size. Start copies that size to both the sliced
 * sprite and the box collider, and Reset and the editor data hook reuse that same path. Collision
 * handling comes from HotItem.
 */
using UnityEngine;

namespace Water {
    namespace Items {

        public class HotBoardStatic : HotItem {

            public SpriteRenderer spriteRenderer;
            public BoxCollider2D boxCollider;

            public Data data;

            /// <summary>
            /// Runs on an editor reset: it grabs the sibling components and applies the stored size
            /// immediately.
            /// </summary>
            void Reset () {
                spriteRenderer = GetComponent<SpriteRenderer> ();
                boxCollider = GetComponent<BoxCollider2D> ();

                Start ();
            }

            void Start () {
                // Skips the resize while either component is missing.
                if (spriteRenderer == null) {
                    return;
                }

                if (boxCollider == null) {
                    return;
                }

                // The renderer and the collider get the same size, so the drawn area matches the
                // physical one.
                spriteRenderer.size = data.size;
                boxCollider.size = data.size;
            }

            /// <summary>
            /// Applies edited data right away by rerunning the resize.
            /// </summary>
            public override void OnDataUpdatedInEditor () {
                Start ();
            }

            public override void Deserialize (string data) {
                this.data = JsonUtility.FromJson<Data> (data);
            }

            public override string Serialize () {
                return JsonUtility.ToJson (data);
            }

            [System.Serializable]
            public struct Data {
                public Vector2 size;
            }

        }

    }
}
