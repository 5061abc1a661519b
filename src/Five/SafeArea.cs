using UnityEngine;

namespace Five
{
    /// <summary>
    /// Padding taken off the screen's safe area, e.g. (0, banner, 0, -banner) while a banner shows.
    /// </summary>
    public class SafeArea : MonoBehaviour
    {
        public static Rect globalSafeAreaPadding;
    }
}
