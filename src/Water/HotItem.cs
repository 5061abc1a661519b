/*
 * Base class for hot items. Each collision raises onContact, and water drops that hit the item are
 * turned into steam: a steam object is spawned at the contact point and the drop goes back to the
 * spawner. A hiss sound plays at most every half second.
 */
using UnityEngine;
using UnityEngine.Events;
using Five;
using Albeza;

namespace Water
{
    namespace Items
    {

        public class HotItem : Item
        {

            [System.Serializable]
            public class OnContactEvent : UnityEvent<GameObject> { }

            /// <summary>
            /// The time of the last sound, used to throttle it.
            /// </summary>
            float lastAudioPlayTime = 0f;

            public AudioSource audioSource;

            public OnContactEvent onContact = new OnContactEvent();

            protected virtual void OnCollisionEnter2D(Collision2D coll)
            {
                // onContact fires for every collision, whether or not the other object is a drop.
                onContact.Invoke(coll.gameObject);

                if (coll.gameObject.CompareTag("Drop"))
                {
                    var go = SceneSingleton<Spawner>.Instance.Spawn("steam");
                    // The steam appears at the first contact point of the collision.
                    go.transform.position = coll.contacts[0].point;

                    SceneSingleton<Spawner>.Instance.UnSpawn(coll.gameObject);

                    // At most one sound per 0.5 seconds. The timestamp moves on even when sound
                    // effects are muted, so the throttle keeps running while muted.
                    if (Time.time - lastAudioPlayTime >= 0.5f)
                    {
                        if (!Singleton<AlbezaController>.Instance.IsSFXMuted)
                        {
                            // A random volume and pitch keep repeated hisses from sounding the
                            // same.
                            audioSource.volume = Random.Range(0.6f, 1f);
                            audioSource.pitch = Random.Range(0.8f, 1.2f);
                            audioSource.PlayOneShot(audioSource.clip);
                        }

                        lastAudioPlayTime = Time.time;
                    }
                }
            }

        }

    }
}
