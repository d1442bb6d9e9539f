// Stand-in for UnityEngine.Physics queries (rays, sphere casts, overlaps over the live colliders), the layer collision matrix, RaycastHit and QueryTriggerInteraction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Collider collider => m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>
        /// Unity's RaycastHit.transform gives the hit rigidbody's transform when there is one; this
        /// stub always returns the collider's own transform.
        /// </summary>
        public Transform transform => m_Collider == null ? null : m_Collider.transform;
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);
        const float Inf = float.PositiveInfinity;
        const int DefMask = DefaultRaycastLayers;
        const QueryTriggerInteraction Global = QueryTriggerInteraction.UseGlobal;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        internal static readonly uint[] ignoredLayers = new uint[32]; // the project's layer collision matrix

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoredLayers[layer1] |= 1u << layer2; ignoredLayers[layer2] |= 1u << layer1; }
            else { ignoredLayers[layer1] &= ~(1u << layer2); ignoredLayers[layer2] &= ~(1u << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignoredLayers[layer1] & (1u << layer2)) != 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefMask, QueryTriggerInteraction queryTriggerInteraction = Global)
            => First(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefMask, QueryTriggerInteraction queryTriggerInteraction = Global)
            => Fill(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefMask, QueryTriggerInteraction queryTriggerInteraction = Global)
            => Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);
        // A single sphere cast ignores what the sphere overlaps at its start, as Unity's does.
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefMask, QueryTriggerInteraction queryTriggerInteraction = Global)
            => First(Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        // The NonAlloc cast reports what overlaps at the start with distance 0.
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefMask, QueryTriggerInteraction queryTriggerInteraction = Global)
            => Fill(Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction, true), results);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
            => Overlap(Shape.Sphere(position, radius), results, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Unity offers OverlapBoxNonAlloc overloads with orientation, layer mask and trigger mode.
        /// This stub has only the axis-aligned form, over all layers.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results)
            => Overlap(Shape.OBox(center, Quaternion.identity, halfExtents), results, AllLayers, Global);

        /// <summary>
        /// UseGlobal is treated like Collide here, so triggers are hit. Unity resolves UseGlobal
        /// through Physics.queriesHitTriggers, which this stub lacks.
        /// </summary>
        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q, out Shape s)
        {
            s = default;
            return !c.destroyed && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore) && c.Query(out s);
        }
        static bool RayMeetsBox(Vector3 o, Vector3 d, float grow, float maxDistance, Bounds b)
        {
            Vector3 lo = b.min, hi = b.max;
            float t0 = 0f, t1 = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i], l = lo[i] - grow, h = hi[i] + grow;
                if (Math.Abs(di) < 1e-9f) { if (oi < l || oi > h) return false; continue; }
                float a = (l - oi) / di, c = (h - oi) / di;
                if (a > c) { float x = a; a = c; c = x; }
                if (a > t0) t0 = a;
                if (c < t1) t1 = c;
                if (t0 > t1) return false;
            }
            return true;
        }

        // Hits nearest first (Unity leaves the NonAlloc results unsorted; sorted is one of its orders).
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, bool reportStartOverlaps)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return hits;
            foreach (var c in PhysicsWorld.Colliders())
            {
                if (!Accepts(c, layerMask, q, out var s) || !RayMeetsBox(origin, d, radius, maxDistance, c.box)) continue;
                if (s.Ray(origin, d, radius, out float t, out Vector3 n))
                {
                    if (t > maxDistance) continue;
                    hits.Add(new RaycastHit { m_Collider = c, distance = t, normal = n, point = radius > 0f ? s.Closest(origin + d * t) : origin + d * t });
                }
                else if (reportStartOverlaps && radius > 0f && s.Dist(origin) <= radius)
                    hits.Add(new RaycastHit { m_Collider = c, distance = 0f, normal = -d, point = s.Closest(origin) });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }
        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
        static int Overlap(Shape shape, Collider[] results, int layerMask, QueryTriggerInteraction q)
        {
            int n = 0;
            var b = shape.bounds;
            foreach (var c in PhysicsWorld.Colliders())
            {
                if (n >= results.Length) break;
                if (Accepts(c, layerMask, q, out var s) && c.box.Intersects(b) && Shape.Overlap(shape, s)) results[n++] = c;
            }
            return n;
        }
    }
}
