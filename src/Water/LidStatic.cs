using UnityEngine;

namespace Water {
    namespace Items {

        /// <summary>
        /// Marker type only; the lid's collider keeps the water in the flipping glass.
        /// </summary>
        public class LidStatic : Item {

        }

    }
}
