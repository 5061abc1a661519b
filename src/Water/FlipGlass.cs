/*
 * Relays collisions with any HotItem as UnityEvents. onCollided fires once when a contact begins,
 * and onStick fires on every physics step that the contact lasts.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Water {
    public class FlipGlass : MonoBehaviour {

        public UnityEvent onCollided = new UnityEvent ();
        public UnityEvent onStick = new UnityEvent ();

        void OnCollisionEnter2D (Collision2D collision) {
            // The check looks for the HotItem component on the other collider, so the collision
            // layers and tags play no part in it.
            if (collision.collider != null && collision.collider.GetComponent<Items.HotItem> () != null) {
                onCollided.Invoke ();
            }
        }

        void OnCollisionStay2D (Collision2D collision) {
            // OnCollisionStay2D repeats each physics step, so onStick listeners may run many times
            // per contact.
            if (collision.collider != null && collision.collider.GetComponent<Items.HotItem> () != null) {
                onStick.Invoke ();
            }
        }

    }
}
