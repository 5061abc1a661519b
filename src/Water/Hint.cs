/*
 * Shows a hint path as a line through the given points and fits a box collider around it, padded
 * and never thinner than 0.1 units in either direction.
 */
using Five;
using UnityEngine;

namespace Water {
    public class Hint : MonoBehaviour {

        public LineRenderer lineRenderer;
        public BoxCollider2D boxCollider;

        public void SetData (Vector2[] points) {
            var bounds = new Bounds ();

            var positions = new Vector3 [points.Length];
            for (int i = 0; i < positions.Length; i++) {
                // Each point becomes a Vector3 position for the LineRenderer and grows the bounds
                // used for the collider.
                positions [i] = points [i].ToVector3 ();
                bounds.Encapsulate (positions [i]);
            }

            lineRenderer.positionCount = positions.Length;
            lineRenderer.SetPositions (positions);

            boxCollider.offset = bounds.center;
            boxCollider.size = new Vector2 (
                Mathf.Max (0.1f, bounds.size.x + 0.1f),
                Mathf.Max (0.1f, bounds.size.y + 0.1f)
            );
        }

    }
}
