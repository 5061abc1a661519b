using UnityEngine;

namespace Five
{
    public static class Extensions
    {
        public static Vector2 ToVector2(this Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static Vector3 ToVector3(this Vector2 v)
        {
            return new Vector3(v.x, v.y, 0f);
        }

        /// <summary>The component as a more derived type, or null when it is not one.</summary>
        public static T As<T>(this Component component) where T : Component
        {
            return component as T;
        }
    }
}
