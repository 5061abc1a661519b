using UnityEngine;

namespace Five
{
    /// <summary>
    /// Fits its RectTransform's anchors to the screen's safe area minus globalSafeAreaPadding
    /// (x, y move the area; width, height grow or shrink it, e.g. (0, banner, 0, -banner)).
    /// </summary>
    public class SafeArea : MonoBehaviour
    {
        public static Rect globalSafeAreaPadding;

        private void Update()
        {
            var rectTransform = transform as RectTransform;
            if (rectTransform == null)
            {
                return;
            }

            Rect safe = Screen.safeArea;
            Rect p = globalSafeAreaPadding;
            var area = new Rect(safe.x + p.x, safe.y + p.y, safe.width + p.width, safe.height + p.height);
            rectTransform.anchorMin = new Vector2(area.xMin / Screen.width, area.yMin / Screen.height);
            rectTransform.anchorMax = new Vector2(area.xMax / Screen.width, area.yMax / Screen.height);
        }
    }
}
