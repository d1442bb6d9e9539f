// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider and CharacterController.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        readonly List<(Transform t, Vector3 p, Quaternion r, Vector3 s)> posed = new List<(Transform, Vector3, Quaternion, Vector3)>();
        Shape shape;
        internal Bounds box;
        bool shapeOk;

        public Collider() => PhysicsWorld.Add(this);

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => go == null ? null : go.GetComponentInParent<Rigidbody>(true);
        public Vector3 ClosestPoint(Vector3 position) => TryShape(out var s) ? s.Closest(position) : position;

        internal virtual bool TryShape(out Shape shape) { shape = default; return false; }
        internal void Changed() => shapeOk = false;
        internal bool Live => Query(out _);

        // The world shape while the collider takes part (enabled, on an active object of a live scene);
        // kept while no transform up its hierarchy moves (many queries run each frame, and Transform's matrices are slow).
        internal bool Query(out Shape s)
        {
            s = default;
            if (destroyed || !m_Enabled || ReferenceEquals(go, null)) return false;
            bool same = shapeOk;
            int i = 0;
            for (var t = go.transform; !ReferenceEquals(t, null); t = t.parentTr, i++)
            {
                if (!t.go.activeFlag || t.go.destroyed || t.go.isPrefab) return false;
                if (same)
                {
                    if (i >= posed.Count) { same = false; continue; }
                    var e = posed[i];
                    Vector3 lp = t.localPosition, ls = t.localScale; Quaternion lr = t.localRotation;
                    same = ReferenceEquals(e.t, t) && e.p.x == lp.x && e.p.y == lp.y && e.p.z == lp.z && e.s.x == ls.x && e.s.y == ls.y && e.s.z == ls.z
                        && e.r.x == lr.x && e.r.y == lr.y && e.r.z == lr.z && e.r.w == lr.w;
                }
            }
            if (Engine.isBuilding && Engine.IsDeferred(go)) return false;
            if (!same || i != posed.Count)
            {
                posed.Clear();
                for (var t = go.transform; !ReferenceEquals(t, null); t = t.parentTr) posed.Add((t, t.localPosition, t.localRotation, t.localScale));
                shapeOk = TryShape(out shape);
                if (shapeOk) box = shape.bounds;
            }
            s = shape;
            return shapeOk;
        }
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        // World pose in one walk up the hierarchy (Transform's matrices are slow for the many queries a frame makes).
        internal static void Pose(Transform t, out Vector3 pos, out Quaternion rot, out Vector3 scl)
        {
            if (ReferenceEquals(t.parentTr, null)) { pos = t.localPosition; rot = t.localRotation; scl = t.localScale; return; }
            Pose(t.parentTr, out var pp, out var pr, out var ps);
            var lp = t.localPosition; var ls = t.localScale;
            pos = pp + pr * new Vector3(ps.x * lp.x, ps.y * lp.y, ps.z * lp.z);
            rot = pr * t.localRotation;
            scl = new Vector3(ps.x * ls.x, ps.y * ls.y, ps.z * ls.z);
        }
        internal void Pose(Vector3 center, out Vector3 c, out Quaternion rot, out Vector3 absScale)
        {
            Pose(transform, out var pos, out rot, out var s);
            c = center == Vector3.zero ? pos : pos + rot * new Vector3(s.x * center.x, s.y * center.y, s.z * center.z);
            absScale = Abs(s);
        }
        internal Shape CapsuleShape(Vector3 center, float radius, float height, int dir, bool upright)
        {
            Pose(center, out var c, out var rot, out var s);
            float r = radius * Math.Max(s[(dir + 1) % 3], s[(dir + 2) % 3]);
            float half = Math.Max(0f, height * s[dir] * 0.5f - r);
            Vector3 ax = (upright ? Vector3.up : rot * Shape.Unit(dir)) * half;
            return Shape.Capsule(c - ax, c + ax, r);
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public Vector3 size { get => m_Size; set { m_Size = value; Changed(); } }
        internal override bool TryShape(out Shape shape)
        {
            Pose(m_Center, out var c, out var rot, out var s);
            shape = Shape.OBox(c, rot, Abs(Vector3.Scale(m_Size, s) * 0.5f));
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        internal override bool TryShape(out Shape shape)
        {
            Pose(m_Center, out var c, out _, out var s);
            shape = Shape.Sphere(c, m_Radius * Math.Max(s.x, Math.Max(s.y, s.z)));
            return true;
        }
    }

    /// <summary>
    /// Unity's CapsuleCollider also exposes direction; here m_Direction has no public property.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;
        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        public float height { get => m_Height; set { m_Height = value; Changed(); } }
        internal override bool TryShape(out Shape shape) { shape = CapsuleShape(m_Center, m_Radius, m_Height, m_Direction, false); return true; }
    }

    // An upright capsule that Move slides along solid colliders (axis by axis, vertical first), resting a contact offset off them; no steps or slopes.
    public class CharacterController : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        /// <summary>
        /// Unity's CharacterController also exposes skinWidth, slopeLimit, stepOffset and more.
        /// This stub keeps only the skin width, gives it no accessor, and reads it only to widen
        /// the search box in Move.
        /// </summary>
        [SerializeField] float m_SkinWidth = 0.08f;
        public Vector3 center { get => m_Center; set { m_Center = value; Changed(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Changed(); } }
        public float height { get => m_Height; set { m_Height = value; Changed(); } }
        internal override bool TryShape(out Shape shape) { shape = CapsuleShape(m_Center, m_Radius, m_Height, 1, true); return true; }

        const float ContactOffset = 0.01f;
        /// <summary>
        /// Unity's Move returns CollisionFlags and sends OnControllerColliderHit to scripts for
        /// each hit. This stub returns nothing and sends no message.
        /// </summary>
        public void Move(Vector3 motion)
        {
            if (!Query(out var shape)) return;
            var sweep = shape.bounds;
            sweep.Encapsulate(shape.Moved(motion).bounds);
            sweep.Expand(2f * m_SkinWidth + 0.02f);
            var solids = new List<Shape>();
            foreach (var c in PhysicsWorld.Colliders())
            {
                if (c.isTrigger || !c.Query(out var s) || !c.box.Intersects(sweep) || c.transform.IsChildOf(transform)
                    || Physics.GetIgnoreLayerCollision(c.gameObject.layer, gameObject.layer)) continue;
                if (!Shape.Overlap(shape, s)) solids.Add(s); // what it already overlaps doesn't hold it
            }
            Vector3 start = transform.position, offset = Vector3.zero;
            foreach (int axis in new[] { 1, 0, 2 })
            {
                if (Math.Abs(motion[axis]) < 1e-7f) continue;
                Vector3 dir = Shape.Unit(axis) * Math.Sign(motion[axis]);
                float len = Math.Abs(motion[axis]), reach = len + ContactOffset;
                offset += dir * Math.Min(len, Sweep(shape.Moved(offset), dir * reach, solids) * reach - ContactOffset);
            }
            transform.position = start + offset;
        }

        // The fraction of the step that the capsule can travel before touching a solid.
        static float Sweep(Shape shape, Vector3 step, List<Shape> solids)
        {
            bool Blocked(float f) { var m = shape.Moved(step * f); return solids.Exists(s => Shape.Overlap(m, s)); }
            int n = Math.Max(1, (int)Math.Ceiling(step.magnitude / Math.Max(0.05f, shape.r)));
            for (int k = 1; k <= n; k++)
            {
                if (!Blocked((float)k / n)) continue;
                float lo = (k - 1f) / n, hi = (float)k / n;
                for (int i = 0; i < 12; i++) { float mid = (lo + hi) * 0.5f; if (Blocked(mid)) hi = mid; else lo = mid; }
                return lo;
            }
            return 1f;
        }
    }
}
