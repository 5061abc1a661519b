/*
 * Reads the primary button or touch each frame. A press starts a kinematic Line from the Spawner,
 * dragging adds collider boxes and renderer points at least segmentLength apart, and release makes
 * the line dynamic and asks LevelController to simulate. Ink is metered through inkUsed against
 * the level metadata's ink value. Finished lines stay in lines until ClearLines returns them to
 * the pool, which also runs when this object is destroyed.
 */
using System.Collections.Generic;
using Five;
using UnityEngine;
using UnityEngine.Events;
using Water.Items;

namespace Water
{
    /// <summary>
    /// Turns touches into lines: each stroke is a pooled Line whose pooled segments carry box
    /// colliders. Ink used is the drawn length; the first finished stroke starts the simulation.
    /// </summary>
    public class DrawController : SceneSingleton<DrawController>
    {
        public enum DrawMode
        {
            Enabled,
            Disabled,
            /// <summary>
            /// Only Enabled allows drawing; Disabled and InvalidOnly both end a stroke in progress
            /// and ignore input.
            /// </summary>
            InvalidOnly
        }

        public Hint hintPrefab;
        public GameObject tutorial;
        /// <summary>
        /// The least distance, in world units, the pointer must move from the last point before a
        /// segment is added.
        /// </summary>
        public float segmentLength = 0.15f;
        public float lineWidth = 0.1f;

        public UnityEvent onDrawEnded = new UnityEvent();

        private DrawMode drawMode = DrawMode.Enabled;
        private List<Line> lines = new List<Line>();
        private Line currentLine;
        private Vector2 lastPoint;
        private float inkUsed;
        private bool isTutorial;
        private Hint hint;

        public float InkUsed
        {
            get { return inkUsed; }
        }

        public bool IsTutorial
        {
            get { return isTutorial; }
        }

        public bool IsHintShown
        {
            get { return hint != null; }
        }

        public void SetDrawMode(DrawMode mode)
        {
            drawMode = mode;
        }

        public void ShowTutorial()
        {
            isTutorial = true;
            tutorial.SetActive(true);
        }

        private void Update()
        {
            // Ends a stroke whenever drawing is switched off or the button is released, before any
            // new input is read.
            if (currentLine != null && (drawMode != DrawMode.Enabled || !Input.GetMouseButton(0)))
            {
                EndStroke();
                return;
            }

            if (drawMode != DrawMode.Enabled)
            {
                return;
            }

            Vector2 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (Input.GetMouseButtonDown(0))
            {
                BeginStroke(point);
            }
            else if (currentLine != null)
            {
                Extend(point);
            }
        }

        private float InkLeft
        {
            get
            {
                var metadata = LevelController.Instance.Metadata;
                // Without level metadata, ink is unlimited.
                return metadata == null ? float.MaxValue : metadata.data.ink - inkUsed;
            }
        }

        private bool IsRefused(Vector2 point)
        {
            // Searches the scene for every DisabledZone1 on each call, and refuses a point that
            // lies inside any of their box colliders.
            foreach (var zone in FindObjectsOfType<DisabledZone1>())
            {
                if (zone.boxCollider.OverlapPoint(point))
                {
                    return true;
                }
            }
            return false;
        }

        private void BeginStroke(Vector2 point)
        {
            // A press with no ink left, or inside a refused zone, starts no stroke, and the moves
            // that follow are ignored until the next press.
            if (InkLeft <= 0 || IsRefused(point))
            {
                return;
            }

            tutorial.SetActive(false);

            currentLine = Spawner.Instance.Spawn("line").GetComponent<Line>();
            currentLine.Init();
            // Held where the finger puts it until the stroke ends.
            currentLine.rb.bodyType = RigidbodyType2D.Kinematic;
            var color = Cosmetics.GetUsedPencil().inkColor;
            currentLine.lineRenderer.startColor = color;
            currentLine.lineRenderer.endColor = color;
            // The renderer starts with just the press point; Extend appends one point per segment.
            currentLine.lineRenderer.positionCount = 1;
            currentLine.lineRenderer.SetPosition(0, point);
            lastPoint = point;
        }

        private void Extend(Vector2 point)
        {
            var delta = point - lastPoint;
            // The length is clamped to the ink left. With lastPoint (0,0), the pointer at
            // (0.3,0.4) and 0.2 ink left, the segment runs 0.2 toward the pointer and ends at
            // (0.12,0.16). Any ink remainder shorter than segmentLength can no longer be drawn.
            var length = Mathf.Min(delta.magnitude, InkLeft);
            if (length < segmentLength || IsRefused(point))
            {
                return;
            }

            point = lastPoint + delta.normalized * length;
            var segment = Spawner.Instance.Spawn("segment").GetComponent<BoxCollider2D>();
            segment.transform.SetParent(currentLine.transform, false);
            // Each box is centred between the two points, (0.06,0.08) in the example above, and
            // turned to face the pointer's direction, about 53 degrees there.
            segment.transform.position = (lastPoint + point) * 0.5f;
            segment.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
            // Lengthened by one line width, half past each end, so neighbouring boxes overlap at
            // the joints.
            segment.size = new Vector2(length + lineWidth, lineWidth);
            currentLine.colliders.Add(segment);

            var renderer = currentLine.lineRenderer;
            renderer.positionCount++;
            renderer.SetPosition(renderer.positionCount - 1, point);

            inkUsed += length;
            lastPoint = point;
        }

        private void EndStroke()
        {
            var line = currentLine;
            currentLine = null;
            // A tap that never added a segment is returned to the pool and not kept.
            if (line.colliders.Count == 0)
            {
                Spawner.Instance.UnSpawn(line.gameObject);
                return;
            }

            // Made dynamic so that physics moves the finished line. StartSimulation is called
            // after every finished stroke, not only the first.
            line.rb.bodyType = RigidbodyType2D.Dynamic;
            lines.Add(line);
            onDrawEnded.Invoke();
            LevelController.Instance.StartSimulation();
        }

        /// <summary>
        /// Shows the level's hint path; false when the level has none or it is already shown.
        /// </summary>
        public bool Hint()
        {
            var metadata = LevelController.Instance.Metadata;
            // A hint needs at least two points.
            if (hint != null || metadata == null || metadata.data.hint == null || metadata.data.hint.Length < 2)
            {
                return false;
            }

            hint = Instantiate(hintPrefab, transform);
            hint.gameObject.SetActive(true);
            hint.SetData(metadata.data.hint);
            return true;
        }

        public void ClearHints()
        {
            if (hint != null)
            {
                Destroy(hint.gameObject);
                hint = null;
            }
        }

        /// <summary>
        /// Finishes a stroke still in progress, so a completed level keeps what was drawn.
        /// </summary>
        public void UpdateDrawings()
        {
            if (currentLine != null)
            {
                EndStroke();
            }
        }

        public void ClearLines()
        {
            if (currentLine != null)
            {
                // A stroke still in progress joins the kept lines, so it is cleared along with
                // them.
                lines.Add(currentLine);
                currentLine = null;
            }

            // Spawner.Instance is null when no Spawner exists in the loaded scenes; in that case
            // the lines are left as they are.
            if (Spawner.Instance == null)
            {
                return;
            }

            foreach (var line in lines)
            {
                line.ClearColliders();
                Spawner.Instance.UnSpawn(line.gameObject);
            }
            lines.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearLines();
        }
    }
}
