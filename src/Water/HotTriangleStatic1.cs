/*
 * Hot item subtype that adds nothing to HotItem.
 */
using UnityEngine;

namespace Water {
    namespace Items {

        public class HotTriangleStatic1 : HotItem {

        }

    }
}
