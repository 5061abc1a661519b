/*
 * Marker subtype of Item that adds no data or behaviour.
 */
using UnityEngine;

namespace Water {
    namespace Items {

        public class BallStatic1 : Item {

        }

    }
}
