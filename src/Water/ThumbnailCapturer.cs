using System;
using Five;
using UnityEngine;

namespace Water
{
    /// <summary>
    /// Captures the level's preview: the square of the play area the line camera sees.
    /// </summary>
    public class ThumbnailCapturer : SceneSingleton<ThumbnailCapturer>
    {
        public void Capture(Action<Texture2D> callback)
        {
            var size = LineCamera.Instance.targetCamera.orthographicSize * 2;
            LineCamera.Instance.Crop(new Bounds(Vector3.zero, new Vector3(size, size)), callback);
        }
    }
}
