/*
 * Exposes the Camera component of the scene's camera singleton, fetching it on first use and
 * reusing it afterwards.
 */
using UnityEngine;

namespace Five
{
    /// <summary>The scene's main camera object.</summary>
    public class CameraEx : SceneSingleton<CameraEx>
    {
        private Camera cachedCamera;

        public Camera Camera
        {
            get
            {
                // Unity's null check is also true for a destroyed component, so the camera is
                // fetched again in that case.
                if (cachedCamera == null)
                {
                    cachedCamera = GetComponent<Camera>();
                }
                return cachedCamera;
            }
        }
    }
}
