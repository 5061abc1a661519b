/*
 * Places this object once at start at the world point under the rect's screen position, plus
 * offset.
 */
using UnityEngine;

namespace Water
{
    public class FollowUI : MonoBehaviour
    {
        public RectTransform rectTransform;

        public Vector3 offset;

        void Start()
        {
            transform.position = Camera.main.ScreenToWorldPoint(rectTransform.position) + offset;
        }
    }
}
