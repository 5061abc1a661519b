/*
 * A drawn line that is reused through Spawner. Init resets its transform and physics, and its
 * BoxCollider2D pieces are tracked in colliders so that ClearColliders can return them to the
 * pool. Once the body falls below y = -20, Update returns both the colliders and the line to the
 * pool.
 */
using Five;
using System.Collections.Generic;
using UnityEngine;

namespace Water
{
    public class Line : MonoBehaviour
    {
        public Rigidbody2D rb;
        public LineRenderer lineRenderer;
        public List<BoxCollider2D> colliders = new List<BoxCollider2D>(50);

        private void Start()
        {
            lineRenderer.sortingLayerName = "Line";
        }

        public void Init()
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = 0;
        }

        public void ClearColliders()
        {
            if (Spawner.Instance != null)
            {
                for (int c = 0; c < this.colliders.Count; c++)
                {
                    Spawner.Instance.UnSpawn(this.colliders[c].gameObject);
                }
                this.colliders.Clear();
            }
        }

        private void OnDisable()
        {
            // Disabling a line that still has colliders or children attached is logged as an
            // error, and the renderer is emptied either way so a reused line starts with no
            // points.
            if (colliders.Count > 0 || transform.childCount > 0)
            {
                Debug.LogError("ClearColliders must be called before destroying lines");
            }
            lineRenderer.positionCount = 0;
        }

        private void Update()
        {
            if (rb.position.y < -20)
            {
                // Colliders go back first so the list is empty by the time the line itself is
                // disabled.
                ClearColliders();
                Spawner.Instance.UnSpawn(gameObject);
            }
        }
    }
}
