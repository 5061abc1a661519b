// Stand-in for Unity's 2D physics (UnityEngine: Physics2D, Rigidbody2D, Collider2D, CircleCollider2D,
// BoxCollider2D, Collision2D, ContactPoint2D, ContactFilter2D, RaycastHit2D). A plain rigid-body solver run
// on the engine's fixed step: circles and boxes, a dynamic body turning about its centre of mass (from its solid colliders),
// bodies pushed out along the shallowest normal, approaching velocity removed (no bounce), crude friction, spin damped on contact, no joints.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityStubs;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    /// <summary>
    /// Only Impulse is offered, and AddForce and AddTorque never read the mode. Unity's ForceMode2D
    /// also has Force = 0, the default there, which spreads the force over the physics step.
    /// </summary>
    public enum ForceMode2D { Impulse = 1 }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);

        /// <summary>Caps the linear speed of every body (units per second).</summary>
        public static float maxTranslationSpeed { get; set; } = 100f;

        /// <summary>Tests the point only (the direction is not read): the top collider containing it.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => PhysicsWorld2D.Raycast(origin);
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    public struct ContactPoint2D
    {
        internal ContactPoint2D(Vector2 point) { this.point = point; }
        public Vector2 point { get; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Collider2D collider { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] internal RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] internal bool m_Simulated = true;
        [SerializeField] internal float m_Mass = 1f;
        [SerializeField] internal float m_AngularDrag = 0.05f;

        // Runtime state (not cloned); angular velocity in degrees per second as Unity reports it.
        internal Vector2 m_Velocity;
        internal float m_AngularVelocity;
        internal bool m_HasMovePosition, m_HasMoveRotation;
        internal Vector2 m_MovePosition;
        internal float m_MoveRotation;

        // Solver state for the current step; angles in radians.
        internal bool live, dynamic, touching;
        internal float px, py, angle, cos = 1, sin, vx, vy, w, invMass, invInertia, dx, dy;
        internal float startX, startY, startAngle, restTime, area, second, extent, mx, my, lcx, lcy;
        internal int lastStep = -2;

        public RigidbodyType2D bodyType { get => m_BodyType; set => m_BodyType = value; }
        public bool simulated { get => m_Simulated; set => m_Simulated = value; }
        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 0.0001f); }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }
        public float angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }

        // The transform is the truth between steps: scripts that move it teleport the body.
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => PhysicsWorld2D.Angle(transform.rotation) * Mathf.Rad2Deg;
            set => transform.rotation = Quaternion.Euler(0, 0, value);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType == RigidbodyType2D.Dynamic) m_Velocity += force / m_Mass;
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            float inertia = PhysicsWorld2D.Inertia(this);
            if (inertia > 0) m_AngularVelocity += torque / inertia * Mathf.Rad2Deg;
        }

        /// <summary>The body is moved there at the start of the next physics step.</summary>
        public void MovePosition(Vector2 position)
        {
            m_HasMovePosition = true;
            m_MovePosition = position;
        }

        public void MoveRotation(float angle)
        {
            m_HasMoveRotation = true;
            m_MoveRotation = angle;
        }

        internal override void OnAttached()
        {
            if (!gameObject.isAsset) PhysicsWorld2D.Add(this);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        public bool OverlapPoint(Vector2 point)
        {
            PhysicsWorld2D.WorldShape(this, out var s);
            return PhysicsWorld2D.Contains(ref s, point.x, point.y);
        }

        /// <summary>Fills results with the live colliders overlapping this one; returns how many.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) => PhysicsWorld2D.Overlap(this, contactFilter, results);

        internal override void OnAttached()
        {
            if (!gameObject.isAsset) PhysicsWorld2D.Add(this);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = Mathf.Max(value, 0.0001f); }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
    }

    /// <summary>A collider's shape in the world: a circle (radius in hx) or a box with half sizes and x axis u.</summary>
    internal struct Shape2D
    {
        public Collider2D col;
        public Rigidbody2D body;         // the ground body for colliders without a simulated one
        public bool circle;
        public float hx, hy;
        public float lx, ly, lux, luy;   // centre and x axis relative to the body
        public float ox, oy, ux, uy;     // centre offset from the body and x axis, in the world
        public float cx, cy;             // centre in the world
        public float minX, minY, maxX, maxY;
        public int listens;              // 0 unknown, 1 no collision scripts, 2 some
    }

    internal struct Manifold2D
    {
        public float nx, ny, depth;      // normal from b to a: the way to push a out
        public int count;
        public float p1x, p1y, p2x, p2y;
    }

    internal struct Contact2D
    {
        public int pair;
        public Rigidbody2D A, B;
        public Manifold2D m;
        public float r1ax, r1ay, r1bx, r1by, k1n, k1t, acc1n, acc1t;
        public float r2ax, r2ay, r2bx, r2by, k2n, k2t, acc2n, acc2t;
    }

    internal struct Warm2D
    {
        public float n1, t1, n2, t2;
    }

    internal struct Touch2D
    {
        public Collider2D a, b;
        public Rigidbody2D ra, rb;
        public Vector2 point;
    }

    internal static class PhysicsWorld2D
    {
        /// <summary>
        /// Unity's Physics2D defaults are 8 velocity iterations and 3 position iterations per step.
        /// </summary>
        const int SubSteps = 4, VelocityIterations = 3, PositionIterations = 3;
        const float Margin = 0.01f;          // contacts count within this gap (also the speculative distance)
        const float Slop = 0.002f;           // allowed penetration, keeps resting contacts alive
        /// <summary>
        /// This friction is fixed for every pair. Unity takes friction from the colliders'
        /// PhysicsMaterial2D, 0.4 when none is set, and can add bounciness, which this solver never
        /// applies.
        /// </summary>
        const float Friction = 0.15f;        // Coulomb-like bound on the tangential impulse
        const float ContactSpinDamping = 4f; // per second, while touching
        const float RestSpeed = 0.1f, RestTime = 0.1f;

        static readonly List<Rigidbody2D> allBodies = new List<Rigidbody2D>();
        static readonly List<Collider2D> allColliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static readonly Rigidbody2D ground = new Rigidbody2D();
        static Shape2D[] shapes = new Shape2D[256];
        static int shapeCount;
        static Contact2D[] contacts = new Contact2D[512];
        static int contactCount;
        static int[] order = new int[256], pairs = new int[1024];
        static int pairCount;
        // Impulses kept from the last sub-step to start the next one (warm start), per pair.
        static Warm2D[] pairWarm = new Warm2D[512];
        static long[] pairKeys = new long[512];
        static readonly Dictionary<long, Warm2D> warm = new Dictionary<long, Warm2D>();
        static float[] keys = new float[256];
        static Dictionary<long, Touch2D> touches = new Dictionary<long, Touch2D>(), lastTouches = new Dictionary<long, Touch2D>();
        static readonly Dictionary<(Type, string), bool> receivers = new Dictionary<(Type, string), bool>();
        static int stepCount;

        static PhysicsWorld2D()
        {
            Engine.PhysicsStep += Step;
        }

        internal static void Add(Rigidbody2D rb) => allBodies.Add(rb);
        internal static void Add(Collider2D col) => allColliders.Add(col);

        // ---------------- helpers ----------------

        /// <summary>The z rotation in radians (from the rotated x axis).</summary>
        internal static float Angle(Quaternion q) => (float)Math.Atan2(2 * (q.x * q.y + q.w * q.z), 1 - 2 * (q.y * q.y + q.z * q.z));

        internal static Rigidbody2D BodyOf(Collider2D col)
        {
            for (var t = col.transform; t != null; t = t.m_parent)
                foreach (var c in t.gameObject.components)
                    if (c is Rigidbody2D rb && !rb.m_destroyed) return rb;
            return null;
        }

        /// <summary>Takes part in the simulation and in queries: alive, enabled, active, simulated.</summary>
        static bool Live(Collider2D col, out Rigidbody2D body)
        {
            body = null;
            if (col.m_destroyed || !col.enabled || col.gameObject.isAsset || !col.gameObject.activeInHierarchy) return false;
            body = BodyOf(col);
            return body == null || body.m_Simulated;
        }

        /// <summary>The collider's shape in the world from its transform (offset, rotation, lossy scale).</summary>
        internal static void WorldShape(Collider2D col, out Shape2D s)
        {
            s = default;
            s.col = col;
            Pose(col.transform, out var px, out var py, out var ux, out var uy, out var sx, out var sy);
            float ox = col.offset.x * sx, oy = col.offset.y * sy;
            s.ux = ux;
            s.uy = uy;
            s.cx = px + ux * ox - uy * oy;
            s.cy = py + uy * ox + ux * oy;
            if (col is CircleCollider2D circle)
            {
                s.circle = true;
                s.hx = s.hy = circle.radius * Math.Max(Math.Abs(sx), Math.Abs(sy));
            }
            else
            {
                var size = ((BoxCollider2D)col).size;
                s.hx = Math.Abs(size.x * sx) * 0.5f;
                s.hy = Math.Abs(size.y * sy) * 0.5f;
            }
            Bound(ref s, 0);
        }

        /// <summary>A transform's world position, x axis (c, s) and scale in the plane, in one walk up.</summary>
        static void Pose(Transform t, out float px, out float py, out float c, out float s, out float sx, out float sy)
        {
            var q = t.m_LocalRotation;
            var lp = t.m_LocalPosition;
            var ls = t.m_LocalScale;
            float lc = 1 - 2 * (q.y * q.y + q.z * q.z), lsn = 2 * (q.x * q.y + q.w * q.z);
            float len = (float)Math.Sqrt(lc * lc + lsn * lsn);
            if (len > 1e-6f) { lc /= len; lsn /= len; }
            else { lc = 1; lsn = 0; }
            if (t.m_parent == null)
            {
                px = lp.x; py = lp.y; c = lc; s = lsn; sx = ls.x; sy = ls.y;
                return;
            }
            Pose(t.m_parent, out var ppx, out var ppy, out var pc, out var ps, out var psx, out var psy);
            float lx = lp.x * psx, ly = lp.y * psy;
            px = ppx + pc * lx - ps * ly;
            py = ppy + ps * lx + pc * ly;
            c = pc * lc - ps * lsn;
            s = ps * lc + pc * lsn;
            sx = psx * ls.x;
            sy = psy * ls.y;
        }

        static void Bound(ref Shape2D s, float margin)
        {
            float ex = s.circle ? s.hx : s.hx * Math.Abs(s.ux) + s.hy * Math.Abs(s.uy);
            float ey = s.circle ? s.hx : s.hx * Math.Abs(s.uy) + s.hy * Math.Abs(s.ux);
            s.minX = s.cx - ex - margin;
            s.maxX = s.cx + ex + margin;
            s.minY = s.cy - ey - margin;
            s.maxY = s.cy + ey + margin;
        }

        internal static bool Contains(ref Shape2D s, float x, float y)
        {
            float dx = x - s.cx, dy = y - s.cy;
            if (s.circle) return dx * dx + dy * dy <= s.hx * s.hx;
            float lx = dx * s.ux + dy * s.uy, ly = -dx * s.uy + dy * s.ux;
            return Math.Abs(lx) <= s.hx && Math.Abs(ly) <= s.hy;
        }

        /// <summary>Inertia about the body's centre of mass from its solid colliders (area shares of the mass).</summary>
        internal static float Inertia(Rigidbody2D rb)
        {
            var p = rb.transform.position;
            float area = 0, second = 0, mx = 0, my = 0;
            foreach (var col in rb.GetComponentsInChildren<Collider2D>())
            {
                if (col.isTrigger || !col.enabled || BodyOf(col) != rb) continue;
                WorldShape(col, out var s);
                AddMass(ref s, s.cx - p.x, s.cy - p.y, ref area, ref second, ref mx, ref my);
            }
            return area > 0 ? rb.m_Mass * (second - (mx * mx + my * my) / area) / area : 0;
        }

        static void AddMass(ref Shape2D s, float dx, float dy, ref float area, ref float second, ref float mx, ref float my)
        {
            float a = s.circle ? Mathf.PI * s.hx * s.hx : 4 * s.hx * s.hy;
            float own = s.circle ? s.hx * s.hx * 0.5f : (s.hx * s.hx + s.hy * s.hy) / 3f;
            area += a;
            second += a * (own + dx * dx + dy * dy);
            mx += a * dx;
            my += a * dy;
        }

        // ---------------- queries ----------------

        internal static int Overlap(Collider2D self, ContactFilter2D filter, Collider2D[] results)
        {
            if (!Live(self, out _)) return 0;
            WorldShape(self, out var a);
            int count = 0;
            for (int i = 0; i < allColliders.Count && count < results.Length; i++)
            {
                var col = allColliders[i];
                if (col == self || !Live(col, out _)) continue;
                if (filter.useLayerMask && (filter.layerMask.value & (1 << col.gameObject.layer)) == 0) continue;
                WorldShape(col, out var b);
                if (b.minX > a.maxX || b.maxX < a.minX || b.minY > a.maxY || b.maxY < a.minY) continue;
                if (Collide(ref a, a.cx, a.cy, ref b, b.cx, b.cy, 0, out var m) && m.depth > 0) results[count++] = col;
            }
            return count;
        }

        internal static RaycastHit2D Raycast(Vector2 origin)
        {
            var hit = new RaycastHit2D();
            float bestZ = float.PositiveInfinity;
            for (int i = 0; i < allColliders.Count; i++)
            {
                var col = allColliders[i];
                // Layer 2 is Ignore Raycast.
                if (!Live(col, out _) || col.gameObject.layer == 2) continue;
                WorldShape(col, out var s);
                if (!Contains(ref s, origin.x, origin.y)) continue;
                float z = col.transform.position.z;
                if (z < bestZ)
                {
                    bestZ = z;
                    hit.collider = col;
                }
            }
            return hit;
        }

        // ---------------- narrow phase ----------------

        /// <summary>Contact of a (centre ax, ay) with b (centre bx, by) when closer than margin.</summary>
        static bool Collide(ref Shape2D a, float ax, float ay, ref Shape2D b, float bx, float by, float margin, out Manifold2D m)
        {
            if (a.circle && b.circle) return Circles(ax, ay, a.hx, bx, by, b.hx, margin, out m);
            if (a.circle) return CircleBox(ax, ay, a.hx, ref b, bx, by, margin, out m);
            if (b.circle)
            {
                bool hit = CircleBox(bx, by, b.hx, ref a, ax, ay, margin, out m);
                m.nx = -m.nx;
                m.ny = -m.ny;
                return hit;
            }
            return Boxes(ref a, ax, ay, ref b, bx, by, margin, out m);
        }

        static bool Circles(float ax, float ay, float ra, float bx, float by, float rb, float margin, out Manifold2D m)
        {
            m = default;
            float dx = ax - bx, dy = ay - by, d2 = dx * dx + dy * dy, rs = ra + rb + margin;
            if (d2 > rs * rs) return false;
            float d = (float)Math.Sqrt(d2);
            if (d > 1e-6f) { m.nx = dx / d; m.ny = dy / d; }
            else m.ny = 1;
            m.depth = ra + rb - d;
            m.count = 1;
            m.p1x = bx + m.nx * (rb - m.depth * 0.5f);
            m.p1y = by + m.ny * (rb - m.depth * 0.5f);
            return true;
        }

        static bool CircleBox(float cx, float cy, float r, ref Shape2D b, float bx, float by, float margin, out Manifold2D m)
        {
            m = default;
            float dx = cx - bx, dy = cy - by, ux = b.ux, uy = b.uy;
            float lx = dx * ux + dy * uy, ly = -dx * uy + dy * ux;
            float qx, qy, nlx, nly;
            if (Math.Abs(lx) <= b.hx && Math.Abs(ly) <= b.hy)
            {
                // Centre inside: out through the nearest face.
                float ex = b.hx - Math.Abs(lx), ey = b.hy - Math.Abs(ly);
                if (ex < ey) { nlx = lx < 0 ? -1 : 1; nly = 0; qx = nlx * b.hx; qy = ly; m.depth = r + ex; }
                else { nlx = 0; nly = ly < 0 ? -1 : 1; qx = lx; qy = nly * b.hy; m.depth = r + ey; }
            }
            else
            {
                qx = Mathf.Clamp(lx, -b.hx, b.hx);
                qy = Mathf.Clamp(ly, -b.hy, b.hy);
                float ddx = lx - qx, ddy = ly - qy, d2 = ddx * ddx + ddy * ddy;
                if (d2 > (r + margin) * (r + margin)) return false;
                float d = (float)Math.Sqrt(d2);
                nlx = ddx / d;
                nly = ddy / d;
                m.depth = r - d;
            }
            m.nx = nlx * ux - nly * uy;
            m.ny = nlx * uy + nly * ux;
            m.count = 1;
            m.p1x = bx + qx * ux - qy * uy;
            m.p1y = by + qx * uy + qy * ux;
            return true;
        }

        static bool Boxes(ref Shape2D a, float ax, float ay, ref Shape2D b, float bx, float by, float margin, out Manifold2D m)
        {
            m = default;
            float dx = ax - bx, dy = ay - by;
            float best = float.PositiveInfinity;
            for (int i = 0; i < 4; i++)
            {
                float nx, ny;
                switch (i)
                {
                    case 0: nx = a.ux; ny = a.uy; break;
                    case 1: nx = -a.uy; ny = a.ux; break;
                    case 2: nx = b.ux; ny = b.uy; break;
                    default: nx = -b.uy; ny = b.ux; break;
                }
                float ra = a.hx * Math.Abs(a.ux * nx + a.uy * ny) + a.hy * Math.Abs(-a.uy * nx + a.ux * ny);
                float rb = b.hx * Math.Abs(b.ux * nx + b.uy * ny) + b.hy * Math.Abs(-b.uy * nx + b.ux * ny);
                float dist = dx * nx + dy * ny;
                float overlap = ra + rb - Math.Abs(dist);
                if (overlap < -margin) return false;
                // Prefer the first axis on near ties so resting contacts keep a steady normal.
                if (overlap < best - 1e-5f)
                {
                    best = overlap;
                    m.nx = dist < 0 ? -nx : nx;
                    m.ny = dist < 0 ? -ny : ny;
                }
            }
            m.depth = best;
            // Contact points: corners of either box inside the other (the two extreme ones along the face).
            float tx = -m.ny, ty = m.nx, tMin = float.PositiveInfinity, tMax = float.NegativeInfinity;
            int found = 0;
            Corners(ref a, ax, ay, ref b, bx, by, margin, tx, ty, ref found, ref tMin, ref tMax, ref m);
            Corners(ref b, bx, by, ref a, ax, ay, margin, tx, ty, ref found, ref tMin, ref tMax, ref m);
            if (found == 0)
            {
                m.count = 1;
                m.p1x = (ax + bx) * 0.5f;
                m.p1y = (ay + by) * 0.5f;
            }
            else m.count = found == 1 ? 1 : 2;
            return true;
        }

        static void Corners(ref Shape2D s, float sx, float sy, ref Shape2D o, float ox, float oy, float margin,
            float tx, float ty, ref int found, ref float tMin, ref float tMax, ref Manifold2D m)
        {
            for (int i = 0; i < 4; i++)
            {
                float fx = (i & 1) == 0 ? s.hx : -s.hx, fy = (i & 2) == 0 ? s.hy : -s.hy;
                float px = sx + fx * s.ux - fy * s.uy, py = sy + fx * s.uy + fy * s.ux;
                float dx = px - ox, dy = py - oy;
                float lx = dx * o.ux + dy * o.uy, ly = -dx * o.uy + dy * o.ux;
                if (Math.Abs(lx) > o.hx + margin || Math.Abs(ly) > o.hy + margin) continue;
                float t = px * tx + py * ty;
                if (found == 0) { m.p1x = m.p2x = px; m.p1y = m.p2y = py; tMin = tMax = t; }
                else if (t < tMin) { tMin = t; m.p1x = px; m.p1y = py; }
                else if (t > tMax) { tMax = t; m.p2x = px; m.p2y = py; }
                found++;
            }
        }

        // ---------------- the step ----------------

        static void Step(float dt)
        {
            stepCount++;
            Gather();
            UpdateShapes(true, dt);
            FindPairs();
            float h = dt / SubSteps;
            for (int sub = 0; sub < SubSteps; sub++)
            {
                Integrate(h);
                UpdateShapes(false, 0);
                FindContacts();
                SolveVelocities(h);
                for (int b = 0; b < bodies.Count; b++)
                {
                    var rb = bodies[b];
                    // This contact spin damping has no counterpart in Unity, where a touching body
                    // loses spin only through friction and its angularDrag.
                    if (rb.dynamic && rb.touching) rb.w *= Math.Max(0, 1 - ContactSpinDamping * h);
                }
                for (int i = 0; i < PositionIterations; i++) SolvePositions();
                for (int b = 0; b < bodies.Count; b++)
                {
                    var rb = bodies[b];
                    rb.px += rb.dx;
                    rb.py += rb.dy;
                    rb.dx = rb.dy = 0;
                }
            }
            Finish(dt);
            SendMessages();
        }

        /// <summary>Reads bodies and colliders from their transforms, with teleports and Move* requests.</summary>
        static void Gather()
        {
            bodies.Clear();
            int n = 0;
            for (int i = 0; i < allBodies.Count; i++)
            {
                var rb = allBodies[i];
                if (rb.m_destroyed) continue;
                allBodies[n++] = rb;
                rb.live = rb.m_Simulated && rb.gameObject.activeInHierarchy;
                if (!rb.live) continue;
                if (rb.lastStep != stepCount - 1) rb.restTime = 0;
                rb.lastStep = stepCount;
                Pose(rb.transform, out rb.px, out rb.py, out rb.cos, out rb.sin, out _, out _);
                rb.startX = rb.px;
                rb.startY = rb.py;
                rb.angle = rb.startAngle = (float)Math.Atan2(rb.sin, rb.cos);
                rb.dynamic = rb.m_BodyType == RigidbodyType2D.Dynamic;
                bool moving = rb.m_BodyType != RigidbodyType2D.Static;
                rb.vx = moving ? rb.m_Velocity.x : 0;
                rb.vy = moving ? rb.m_Velocity.y : 0;
                rb.w = moving ? rb.m_AngularVelocity * Mathf.Deg2Rad : 0;
                rb.invMass = rb.dynamic ? 1f / rb.m_Mass : 0;
                rb.invInertia = 0;
                rb.area = rb.second = rb.extent = rb.mx = rb.my = rb.lcx = rb.lcy = 0;
                rb.touching = false;
                bodies.Add(rb);
            }
            allBodies.RemoveRange(n, allBodies.Count - n);

            ground.px = ground.py = ground.vx = ground.vy = ground.w = ground.angle = 0;
            ground.cos = 1;
            ground.sin = 0;
            shapeCount = 0;
            n = 0;
            for (int i = 0; i < allColliders.Count; i++)
            {
                var col = allColliders[i];
                if (col.m_destroyed) continue;
                allColliders[n++] = col;
                // Trigger colliders are dropped from the step, so they never block bodies and this
                // class sends no OnTriggerEnter2D, OnTriggerStay2D or OnTriggerExit2D. Unity
                // reports trigger overlaps with those messages.
                if (col.isTrigger || !Live(col, out var body)) continue;
                if (body != null && !body.live) continue;
                if (shapeCount == shapes.Length) Array.Resize(ref shapes, shapeCount * 2);
                ref var s = ref shapes[shapeCount++];
                WorldShape(col, out s);
                body = body ?? ground;
                s.body = body;
                // Relative to the body's frame.
                float dx = s.cx - body.px, dy = s.cy - body.py;
                s.lx = dx * body.cos + dy * body.sin;
                s.ly = -dx * body.sin + dy * body.cos;
                s.lux = s.ux * body.cos + s.uy * body.sin;
                s.luy = -s.ux * body.sin + s.uy * body.cos;
                if (!body.dynamic) continue;
                AddMass(ref s, dx, dy, ref body.area, ref body.second, ref body.mx, ref body.my);
            }
            allColliders.RemoveRange(n, allColliders.Count - n);

            for (int b = 0; b < bodies.Count; b++)
            {
                var rb = bodies[b];
                if (rb.dynamic && rb.area > 0)
                {
                    // The body turns about its centre of mass: from here on px, py is that point.
                    float ox = rb.mx / rb.area, oy = rb.my / rb.area;
                    rb.invInertia = rb.area / (rb.m_Mass * (rb.second - (rb.mx * ox + rb.my * oy)));
                    rb.lcx = ox * rb.cos + oy * rb.sin;
                    rb.lcy = -ox * rb.sin + oy * rb.cos;
                }
                rb.startX += rb.lcx * rb.cos - rb.lcy * rb.sin;
                rb.startY += rb.lcx * rb.sin + rb.lcy * rb.cos;
                if (rb.m_BodyType != RigidbodyType2D.Static)
                {
                    if (rb.m_HasMovePosition) { rb.px = rb.m_MovePosition.x; rb.py = rb.m_MovePosition.y; }
                    if (rb.m_HasMoveRotation)
                    {
                        rb.angle = rb.m_MoveRotation * Mathf.Deg2Rad;
                        rb.cos = (float)Math.Cos(rb.angle);
                        rb.sin = (float)Math.Sin(rb.angle);
                    }
                }
                rb.m_HasMovePosition = rb.m_HasMoveRotation = false;
                rb.px += rb.lcx * rb.cos - rb.lcy * rb.sin;
                rb.py += rb.lcx * rb.sin + rb.lcy * rb.cos;
            }
            for (int i = 0; i < shapeCount; i++)
            {
                ref var s = ref shapes[i];
                var body = s.body;
                if (!body.dynamic) continue;
                s.lx -= body.lcx;
                s.ly -= body.lcy;
                body.extent = Math.Max(body.extent, (float)Math.Sqrt(s.lx * s.lx + s.ly * s.ly) + Math.Max(s.hx, s.hy));
            }
        }

        static void Integrate(float h)
        {
            var g = Physics2D.gravity;
            float cap = Physics2D.maxTranslationSpeed;
            for (int b = 0; b < bodies.Count; b++)
            {
                var rb = bodies[b];
                if (rb.m_BodyType == RigidbodyType2D.Static) continue;
                if (rb.dynamic)
                {
                    // Gravity is applied at full strength with no linear damping. Unity scales
                    // gravity by each body's gravityScale and slows bodies by their drag; the
                    // defaults there are 1 and 0, which give the same motion.
                    rb.vx += g.x * h;
                    rb.vy += g.y * h;
                    rb.w *= 1f / (1f + h * rb.m_AngularDrag);
                    float speed2 = rb.vx * rb.vx + rb.vy * rb.vy;
                    if (speed2 > cap * cap)
                    {
                        float k = cap / (float)Math.Sqrt(speed2);
                        rb.vx *= k;
                        rb.vy *= k;
                    }
                }
                rb.px += rb.vx * h;
                rb.py += rb.vy * h;
                if (rb.w == 0) continue;
                rb.angle += rb.w * h;
                rb.cos = (float)Math.Cos(rb.angle);
                rb.sin = (float)Math.Sin(rb.angle);
            }
        }

        /// <summary>World poses of the shapes from their bodies; the first call of a step also does the fixed ones
        /// and fattens the boxes by the distance the body may travel in the step.</summary>
        static void UpdateShapes(bool all, float dt)
        {
            for (int i = 0; i < shapeCount; i++)
            {
                ref var s = ref shapes[i];
                var rb = s.body;
                if (!all && (rb == ground || rb.m_BodyType == RigidbodyType2D.Static)) continue;
                s.ox = s.lx * rb.cos - s.ly * rb.sin;
                s.oy = s.lx * rb.sin + s.ly * rb.cos;
                s.ux = s.lux * rb.cos - s.luy * rb.sin;
                s.uy = s.lux * rb.sin + s.luy * rb.cos;
                s.cx = rb.px + s.ox;
                s.cy = rb.py + s.oy;
                float travel = all && rb != ground ? (Math.Abs(rb.vx) + Math.Abs(rb.vy) + Math.Abs(rb.w) * (Math.Abs(s.lx) + Math.Abs(s.ly)) + 10 * dt) * dt : 0;
                Bound(ref s, Margin + (rb.dynamic ? 0.02f : 0) + travel);
            }
        }

        /// <summary>Broad phase once a step: sort and sweep on x over the fattened boxes.</summary>
        static void FindPairs()
        {
            pairCount = 0;
            if (order.Length < shapeCount)
            {
                order = new int[shapes.Length];
                keys = new float[shapes.Length];
            }
            for (int i = 0; i < shapeCount; i++)
            {
                order[i] = i;
                keys[i] = shapes[i].minX;
            }
            Array.Sort(keys, order, 0, shapeCount);
            for (int i = 0; i < shapeCount; i++)
            {
                int ia = order[i];
                ref var a = ref shapes[ia];
                for (int j = i + 1; j < shapeCount; j++)
                {
                    int ib = order[j];
                    ref var b = ref shapes[ib];
                    if (b.minX > a.maxX) break;
                    // Layers are not checked here, so every layer collides with every other. Unity
                    // drops pairs whose layers are unticked in the layer collision matrix, as well
                    // as pairs passed to Physics2D.IgnoreCollision.
                    if (b.minY > a.maxY || b.maxY < a.minY || a.body == b.body || !(a.body.dynamic || b.body.dynamic)) continue;
                    if (pairCount == pairKeys.Length)
                    {
                        Array.Resize(ref pairs, pairCount * 4);
                        Array.Resize(ref pairKeys, pairCount * 2);
                        Array.Resize(ref pairWarm, pairCount * 2);
                    }
                    pairs[pairCount * 2] = ia;
                    pairs[pairCount * 2 + 1] = ib;
                    long key = Key(a.col, b.col);
                    pairKeys[pairCount] = key;
                    warm.TryGetValue(key, out pairWarm[pairCount]);
                    pairCount++;
                }
            }
        }

        /// <summary>The narrow phase for the pairs of the step, at the sub-step's poses.</summary>
        static void FindContacts()
        {
            contactCount = 0;
            for (int i = 0; i < pairCount; i++)
            {
                int ia = pairs[i * 2], ib = pairs[i * 2 + 1];
                ref var a = ref shapes[ia];
                ref var b = ref shapes[ib];
                if (b.minX > a.maxX || b.maxX < a.minX || b.minY > a.maxY || b.maxY < a.minY ||
                    !Collide(ref a, a.cx, a.cy, ref b, b.cx, b.cy, Margin, out var m))
                {
                    pairWarm[i] = default;
                    continue;
                }
                if (contactCount == contacts.Length) Array.Resize(ref contacts, contactCount * 2);
                ref var c = ref contacts[contactCount++];
                c = default;
                c.pair = i;
                c.A = a.body;
                c.B = b.body;
                c.m = m;
                var ws = pairWarm[i];
                c.acc1n = ws.n1;
                c.acc1t = ws.t1;
                if (m.count == 2)
                {
                    c.acc2n = ws.n2;
                    c.acc2t = ws.t2;
                }
                // Only something at least as heavy damps a body's spin and lets it rest (not the water inside a glass).
                a.body.touching |= b.body.invMass <= a.body.invMass;
                b.body.touching |= a.body.invMass <= b.body.invMass;
                Record(ref a, ref b, ref m);
            }
        }

        /// <summary>Notes a touching pair for the collision messages (only when a side has a script for them).</summary>
        static void Record(ref Shape2D a, ref Shape2D b, ref Manifold2D m)
        {
            if (!Listens(ref a) && !Listens(ref b)) return;
            long key = Key(a.col, b.col);
            if (touches.ContainsKey(key)) return;
            var ra = a.body; var rb = b.body;
            touches[key] = new Touch2D
            {
                a = a.col, b = b.col,
                ra = ra == ground ? null : ra,
                rb = rb == ground ? null : rb,
                point = new Vector2(m.p1x, m.p1y),
            };
        }

        static long Key(Collider2D a, Collider2D b)
        {
            int ia = a.GetInstanceID(), ib = b.GetInstanceID();
            return ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
        }

        static bool Listens(ref Shape2D s)
        {
            if (s.listens == 0)
            {
                var go = s.col.gameObject;
                var bodyGo = s.body == ground ? go : s.body.gameObject;
                s.listens = HasReceiver(go) || (bodyGo != go && HasReceiver(bodyGo)) ? 2 : 1;
            }
            return s.listens == 2;
        }

        static bool HasReceiver(GameObject go)
        {
            foreach (var c in go.components)
                if (c is MonoBehaviour mb && (Receives(mb, "OnCollisionEnter2D") || Receives(mb, "OnCollisionStay2D") || Receives(mb, "OnCollisionExit2D")))
                    return true;
            return false;
        }

        static bool Receives(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!receivers.TryGetValue(key, out var yes)) receivers[key] = yes = Engine.Hook(mb.GetType(), message) != null;
            return yes;
        }

        /// <summary>Removes approaching normal velocity (allowing a gap to close) with bounded friction.</summary>
        static void SolveVelocities(float h)
        {
            for (int i = 0; i < contactCount; i++)
            {
                ref var c = ref contacts[i];
                var A = c.A;
                var B = c.B;
                Prepare(A, B, c.m.nx, c.m.ny, c.m.p1x, c.m.p1y, out c.r1ax, out c.r1ay, out c.r1bx, out c.r1by, out c.k1n, out c.k1t);
                float tx = -c.m.ny, ty = c.m.nx;
                Apply(A, B, c.m.nx * c.acc1n + tx * c.acc1t, c.m.ny * c.acc1n + ty * c.acc1t, c.r1ax, c.r1ay, c.r1bx, c.r1by);
                if (c.m.count == 2)
                {
                    Prepare(A, B, c.m.nx, c.m.ny, c.m.p2x, c.m.p2y, out c.r2ax, out c.r2ay, out c.r2bx, out c.r2by, out c.k2n, out c.k2t);
                    Apply(A, B, c.m.nx * c.acc2n + tx * c.acc2t, c.m.ny * c.acc2n + ty * c.acc2t, c.r2ax, c.r2ay, c.r2bx, c.r2by);
                }
            }
            for (int it = 0; it < VelocityIterations; it++)
            {
                for (int i = 0; i < contactCount; i++)
                {
                    ref var c = ref contacts[i];
                    var A = c.A;
                    var B = c.B;
                    float allowed = c.m.depth < 0 ? c.m.depth / h : 0;
                    Impulse(A, B, c.m.nx, c.m.ny, allowed, c.r1ax, c.r1ay, c.r1bx, c.r1by, c.k1n, c.k1t, ref c.acc1n, ref c.acc1t);
                    if (c.m.count == 2)
                        Impulse(A, B, c.m.nx, c.m.ny, allowed, c.r2ax, c.r2ay, c.r2bx, c.r2by, c.k2n, c.k2t, ref c.acc2n, ref c.acc2t);
                }
            }
            for (int i = 0; i < contactCount; i++)
            {
                ref var c = ref contacts[i];
                pairWarm[c.pair] = new Warm2D { n1 = c.acc1n, t1 = c.acc1t, n2 = c.acc2n, t2 = c.acc2t };
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void Prepare(Rigidbody2D A, Rigidbody2D B, float nx, float ny, float px, float py,
            out float rax, out float ray, out float rbx, out float rby, out float kn, out float kt)
        {
            rax = px - A.px; ray = py - A.py; rbx = px - B.px; rby = py - B.py;
            float ran = rax * ny - ray * nx, rbn = rbx * ny - rby * nx;
            float rat = rax * nx + ray * ny, rbt = rbx * nx + rby * ny;
            float n = A.invMass + B.invMass + A.invInertia * ran * ran + B.invInertia * rbn * rbn;
            float t = A.invMass + B.invMass + A.invInertia * rat * rat + B.invInertia * rbt * rbt;
            kn = n > 0 ? 1f / n : 0;
            kt = t > 0 ? 1f / t : 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void Impulse(Rigidbody2D A, Rigidbody2D B, float nx, float ny, float allowed,
            float rax, float ray, float rbx, float rby, float kn, float kt, ref float accN, ref float accT)
        {
            if (kn == 0) return;
            // Velocity of a's point relative to b's.
            float dvx = A.vx - A.w * ray - (B.vx - B.w * rby);
            float dvy = A.vy + A.w * rax - (B.vy + B.w * rbx);
            float vn = dvx * nx + dvy * ny;
            float lambda = (allowed - vn) * kn;
            float acc = Math.Max(accN + lambda, 0);
            lambda = acc - accN;
            accN = acc;
            Apply(A, B, nx * lambda, ny * lambda, rax, ray, rbx, rby);

            float tx = -ny, ty = nx;
            dvx = A.vx - A.w * ray - (B.vx - B.w * rby);
            dvy = A.vy + A.w * rax - (B.vy + B.w * rbx);
            float vt = dvx * tx + dvy * ty;
            float limit = Friction * accN;
            float lt = -vt * kt;
            float accTNew = Mathf.Clamp(accT + lt, -limit, limit);
            lt = accTNew - accT;
            accT = accTNew;
            Apply(A, B, tx * lt, ty * lt, rax, ray, rbx, rby);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void Apply(Rigidbody2D A, Rigidbody2D B, float jx, float jy, float rax, float ray, float rbx, float rby)
        {
            A.vx += jx * A.invMass;
            A.vy += jy * A.invMass;
            A.w += (rax * jy - ray * jx) * A.invInertia;
            B.vx -= jx * B.invMass;
            B.vy -= jy * B.invMass;
            B.w -= (rbx * jy - rby * jx) * B.invInertia;
        }

        /// <summary>Pushes overlapping pairs apart along the shallowest normal, split by inverse mass.</summary>
        /// <summary>The depth is kept up to date from the pushes so far (bodies only translate here).</summary>
        static void SolvePositions()
        {
            for (int i = 0; i < contactCount; i++)
            {
                ref var c = ref contacts[i];
                var A = c.A;
                var B = c.B;
                float total = A.invMass + B.invMass;
                if (total == 0) continue;
                float nx = c.m.nx, ny = c.m.ny;
                float push = c.m.depth - (A.dx - B.dx) * nx - (A.dy - B.dy) * ny - Slop;
                if (push <= 0) continue;
                float ka = push * A.invMass / total, kb = push * B.invMass / total;
                A.dx += nx * ka;
                A.dy += ny * ka;
                B.dx -= nx * kb;
                B.dy -= ny * kb;
            }
        }

        /// <summary>Rest, write-back to the transforms, and the body's public velocity.</summary>
        static void Finish(float dt)
        {
            warm.Clear();
            for (int i = 0; i < pairCount; i++)
                if (pairWarm[i].n1 != 0 || pairWarm[i].n2 != 0) warm[pairKeys[i]] = pairWarm[i];
            for (int b = 0; b < bodies.Count; b++)
            {
                var rb = bodies[b];
                if (rb.dynamic)
                {
                    // Judged by how far its points actually went: in a pile the solver's velocities never quite settle.
                    float mx = rb.px - rb.startX, my = rb.py - rb.startY;
                    bool slow = (float)Math.Sqrt(mx * mx + my * my) + Math.Abs(rb.angle - rb.startAngle) * rb.extent < RestSpeed * dt;
                    rb.restTime = rb.touching && slow ? rb.restTime + dt : 0;
                    // A body resting for RestTime has its velocities zeroed but stays simulated.
                    // Unity instead puts a body to sleep once it stays under its sleep tolerances
                    // for timeToSleep, 0.5 seconds by default.
                    if (rb.restTime >= RestTime) rb.vx = rb.vy = rb.w = 0;
                }
                if (rb.m_BodyType != RigidbodyType2D.Static)
                {
                    rb.m_Velocity = new Vector2(rb.vx, rb.vy);
                    rb.m_AngularVelocity = rb.w * Mathf.Rad2Deg;
                }
                var t = rb.transform;
                if (rb.px != rb.startX || rb.py != rb.startY || rb.angle != rb.startAngle)
                    t.position = new Vector3(rb.px - rb.lcx * rb.cos + rb.lcy * rb.sin, rb.py - rb.lcx * rb.sin - rb.lcy * rb.cos, t.position.z);
                if (rb.angle != rb.startAngle) t.rotation = Quaternion.Euler(0, 0, rb.angle * Mathf.Rad2Deg);
            }
        }

        // ---------------- messages ----------------

        static void SendMessages()
        {
            if (touches.Count == 0 && lastTouches.Count == 0) return;
            var current = touches;
            var previous = lastTouches;
            // Swap first: scripts reacting to a message may not touch the tables being read.
            lastTouches = current;
            touches = previous;
            foreach (var pair in current)
                Send(pair.Value, previous.ContainsKey(pair.Key) ? "OnCollisionStay2D" : "OnCollisionEnter2D");
            foreach (var pair in previous)
                if (!current.ContainsKey(pair.Key)) Send(pair.Value, "OnCollisionExit2D");
            touches.Clear();
        }

        static void Send(Touch2D t, string message)
        {
            SendSide(t.a, t.ra, t.b, t.rb, t.point, message);
            SendSide(t.b, t.rb, t.a, t.ra, t.point, message);
        }

        static void SendSide(Collider2D self, Rigidbody2D selfBody, Collider2D other, Rigidbody2D otherBody,
            Vector2 point, string message)
        {
            if (self.m_destroyed) return;
            var go = self.gameObject;
            var bodyGo = selfBody != null && !selfBody.m_destroyed ? selfBody.gameObject : go;
            bool toSelf = go.activeInHierarchy && HasMessage(go, message);
            bool toBody = bodyGo != go && bodyGo.activeInHierarchy && HasMessage(bodyGo, message);
            if (!toSelf && !toBody) return;
            var collision = new Collision2D
            {
                collider = other,
                gameObject = otherBody != null ? otherBody.gameObject : other.gameObject,
                contacts = new[] { new ContactPoint2D(point) },
            };
            if (toSelf) go.SendMessage(message, collision);
            if (toBody) bodyGo.SendMessage(message, collision);
        }

        static bool HasMessage(GameObject go, string message)
        {
            foreach (var c in go.components)
                if (c is MonoBehaviour mb && !mb.m_destroyed && Receives(mb, message)) return true;
            return false;
        }
    }
}
