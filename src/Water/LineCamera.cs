/*
 * A singleton holding a second camera that renders into a texture and follows the main camera's
 * zoom; Crop copies one world-space rectangle of that texture into a new Texture2D and hands it to
 * a callback.
 */
using Five;
using Albeza;
using System;
using System.Collections;
using UnityEngine;

namespace Water
{
    public class LineCamera : SceneSingleton<LineCamera>
    {
        public Camera targetCamera;

        private void Update()
        {
            targetCamera.orthographicSize = CameraEx.Instance.Camera.orthographicSize;
        }

        public void Crop(Bounds bounds, Action<Texture2D> callback)
        {
            StartCoroutine(CropCoroutine(bounds, callback));
        }

        private IEnumerator CropCoroutine(Bounds bounds, Action<Texture2D> callback)
        {
            //wait for camera to finish on frame end rendering
            yield return Wait.ForEndOfFrame;

            // Full view height in world units: with orthographicSize 5 this is 10, so bounds 2
            // units wide on a 1024-pixel texture give a 204-pixel crop.
            float orthoSize = targetCamera.orthographicSize * 2;
            var cropped = new Texture2D((int)(bounds.size.x / orthoSize * targetCamera.targetTexture.width),
                (int)(bounds.size.y / orthoSize * targetCamera.targetTexture.height),
                TextureFormat.ARGB32, false);
            cropped.filterMode = FilterMode.Point;

            // Shifts world coordinates by half the view so that world -5..5 maps to 0..10 and then
            // to pixels; a bounds.min.x of -1 gives targetX 4 and pixel x 409.6 at width 1024.
            float targetX = bounds.min.x + (orthoSize * 0.5f);
            float targetY = bounds.min.y + (orthoSize * 0.5f);

            Rect rect = new Rect(
            (targetX / orthoSize) * targetCamera.targetTexture.width,
            (targetY / orthoSize) * targetCamera.targetTexture.height,
            cropped.width, cropped.height);

            // ReadPixels reads from the active render texture, so the camera's target is made
            // active first, and Apply then uploads the pixels.
            RenderTexture.active = targetCamera.targetTexture;
            cropped.ReadPixels(rect, 0, 0);
            cropped.Apply();

            callback(cropped);
        }
    }
}
