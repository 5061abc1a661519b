/*
 * Resizable board item that also carries a custom string. Its JSON data holds a size, which Start
 * copies to both the sliced sprite and the box collider so the visuals and the physics stay the
 * same size. Reset, the editor data hook and Start all share that one resize path.
 */
using UnityEngine;

namespace Water {
    namespace Items {

        public class Board : Item, ICustomData {

            public SpriteRenderer spriteRenderer;
            public BoxCollider2D boxCollider;

            public Data data;

            /// <summary>
            /// Reset runs when the component is reset in the editor, so it finds the components and
            /// applies the stored size at once.
            /// </summary>
            void Reset () {
                spriteRenderer = GetComponent<SpriteRenderer> ();
                boxCollider = GetComponent<BoxCollider2D> ();

                Start ();
            }

            void Start () {
                // Either reference can still be unassigned, for example before Reset has run, so
                // the resize is skipped rather than throwing.
                if (spriteRenderer == null) {
                    return;
                }

                if (boxCollider == null) {
                    return;
                }

                // A single size drives both the sprite and the collider, e.g. a size of (3, 0.5)
                // gives a 3 by 0.5 board that collides exactly where it is drawn.
                spriteRenderer.size = data.size;
                boxCollider.size = data.size;
            }

            /// <summary>
            /// Re-applies the size after the data changes in the editor.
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

            public string GetCustomData () {
                return data.customData;
            }

            [System.Serializable]
            public struct Data {
                public Vector2 size;
                public string customData;
            }

        }

    }
}
