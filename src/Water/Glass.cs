/*
 * A goal glass whose face shows how full of water it is. Each frame, Update tests every child
 * trigger circle for overlap with the water layer. Any hit makes the face excited, and when every
 * trigger is covered, ForceSmile switches to the happy face, plays particles, sound and haptics,
 * and stops the checks. Level data can turn off the automatic smile. UpdateTheme reloads the
 * cosmetic sprites and keeps the current face state.
 */
using UnityEngine;
using System.Collections.Generic;
using Five;
using Albeza;

namespace Water {
    namespace Items {

        public class Glass : Item {

            /// <summary>
            /// The keys are the triggers found overlapping water in the current Update pass. Only
            /// the key count is used, and the values are always true.
            /// </summary>
            Dictionary<CircleCollider2D, bool> statusDict;
            /// <summary>
            /// A shared buffer for the overlap queries. Only the returned count matters, so the
            /// buffer's size caps the results without changing whether the count is above zero.
            /// </summary>
            Collider2D[] colliders;

            bool isSmiling = false;

            public Rigidbody2D rb;
            public CircleCollider2D[] triggers;
            public LayerMask waterLayerMask;
            public GameObject particle;

            public SpriteRenderer glass;

            [Header ("Faces")]
            public SpriteRenderer face;
            public Sprite faceSad;
            public Sprite faceExcited;
            public Sprite faceHappy;

            [Header ("Sounds")]
            public AudioClip soundSmile;

            public Data data;

            public bool IsSmiling {
                get {
                    return isSmiling;
                }
            }

            public bool IsExcited {
                get {
                    return face.sprite == faceExcited;
                }
            }

            public float Volume {
                get {
                    // The fraction of triggers overlapping water, capped at 1. For example, 3 of 4
                    // triggers gives 0.75. The count comes from the last Update pass and stays
                    // fixed once the glass smiles.
                    return Mathf.Min (1, statusDict.Count / (float) triggers.Length);
                }
            }

            void Reset () {
                // In the editor, Reset fills triggers with every CircleCollider2D in the children.
                triggers = GetComponentsInChildren<CircleCollider2D> ();
            }

            void Start () {
                statusDict = new Dictionary<CircleCollider2D, bool> (triggers.Length);
                colliders = new Collider2D[10];

                UpdateTheme ();
                // UpdateTheme runs first and loads the face sprites, which ResetState then uses to
                // show the sad face.
                ResetState ();
            }

            void Update () {
                // Once smiling, or when the level uses a manual smile, the glass stops checking
                // and keeps its face.
                if (isSmiling) {
                    return;
                }

                if (data.manualSmile) {
                    return;
                }

                // The set is cleared each frame, so only triggers that overlap water in this frame
                // count.
                statusDict.Clear ();

                for (int i = 0; i < triggers.Length; i++) {
                    var count = triggers [i].OverlapCollider (new ContactFilter2D () {
                            layerMask = waterLayerMask,
                                useLayerMask = true
                        }, colliders);
                    if (count > 0) {
                        statusDict [triggers [i]] = true;
                        // There is no step back from the excited face here; it stays until
                        // ResetState or ForceSmile runs.
                        face.sprite = faceExcited;
                    }
                }

                // A smile needs every trigger covered at the same time. For example, with 4
                // triggers, a count of 4 smiles and a count of 3 does not.
                if (statusDict.Count >= triggers.Length) {
                    ForceSmile ();
                }
            }

            public void ResetState () {
                face.sprite = faceSad;
                particle.gameObject.SetActive (false);
                isSmiling = false;
            }

            public void ForceExcited () {
                face.sprite = faceExcited;
                particle.gameObject.SetActive (false);
            }

            public void ForceSmile () {
                face.sprite = faceHappy;
                SpawnParticles ();
                isSmiling = true;

                Singleton<AudioManager>.Instance.Play (soundSmile);
                // After the happy face and particles, the smile sound plays and a haptic pulse
                // fires with an argument of 2.
                Singleton<AlbezaController>.Instance.TriggerTaptic (2);
            }

            /// <summary>
            /// One drop is spawned at each trigger's position and placed under the shared water
            /// container, so a full glass can be set up directly.
            /// </summary>
            public void FillWithWater () {
                for (int i = 0; i < triggers.Length; i++) {
                    var go = SceneSingleton<Spawner>.Instance.Spawn ("drop");
                    go.transform.parent = Pipe.WaterContainer;
                    go.transform.position = triggers [i].transform.position;
                }
            }

            public void SpawnParticles () {
                // Turning the particle object off and then on restarts its effect, even if it was
                // already active.
                particle.gameObject.SetActive (false);
                particle.gameObject.SetActive (true);
            }

            public void UpdateTheme () {
                // The face state is read before the face sprites are replaced, because after the
                // swap the current sprite would no longer match the new ones.
                var status = 0;
                if (face.sprite == faceExcited) {
                    status = 1;
                }

                if (face.sprite == faceHappy) {
                    status = 2;
                }

                var usedGlass = Cosmetics.GetUsedGlass ();
                glass.sprite = usedGlass.LoadGlassSprite ();
                glass.color = usedGlass.color;

                faceSad = usedGlass.LoadFaceSadSprite ();
                faceExcited = usedGlass.LoadFaceExcitedSprite ();
                faceHappy = usedGlass.LoadFaceHappySprite ();

                // The saved state is applied again with the new theme's sprites.
                switch (status) {
                    case 0:
                        face.sprite = faceSad;
                        break;
                    case 1:
                        face.sprite = faceExcited;
                        break;
                    case 2:
                        face.sprite = faceHappy;
                        break;
                }
            }

            public override void Deserialize (string data) {
                // A null or empty string keeps the current data.
                if (!string.IsNullOrEmpty (data)) {
                    this.data = JsonUtility.FromJson<Data> (data);
                }
            }

            public override string Serialize () {
                return JsonUtility.ToJson (data);
            }

            [System.Serializable]
            public struct Data {
                public bool manualSmile;
            }

        }

    }
}
