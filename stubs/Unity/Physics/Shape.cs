// Stand-in for PhysX's narrow phase: a collider's world shape (point, segment or oriented box, plus a radius), rays and overlaps.
using System;

namespace UnityEngine
{
    internal struct Shape
    {
        public const int Point = 0, Segment = 1, Box = 2;
        public int kind;
        public Vector3 a, b, half; // point/segment ends (box: centre in a), box half extents
        public Quaternion rot;     // box orientation
        public float r;

        public static Shape Sphere(Vector3 c, float r) => new Shape { kind = Point, a = c, b = c, r = r, rot = Quaternion.identity };
        public static Shape Capsule(Vector3 a, Vector3 b, float r) => new Shape { kind = Segment, a = a, b = b, r = r, rot = Quaternion.identity };
        public static Shape OBox(Vector3 c, Quaternion rot, Vector3 half) => new Shape { kind = Box, a = c, rot = rot, half = half };

        public Shape Moved(Vector3 by) { var s = this; s.a += by; s.b += by; return s; }

        public Bounds bounds
        {
            get
            {
                if (kind != Box) { var bb = new Bounds(a, Vector3.zero); bb.Encapsulate(b); bb.Expand(2f * r); return bb; }
                Vector3 x = rot * new Vector3(half.x, 0, 0), y = rot * new Vector3(0, half.y, 0), z = rot * new Vector3(0, 0, half.z);
                var e = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
                return new Bounds(a, 2f * e);
            }
        }

        // Closest point of the core (point, segment or solid box) to p.
        public Vector3 Core(Vector3 p)
        {
            if (kind == Point) return a;
            if (kind == Segment)
            {
                Vector3 ab = b - a;
                float len2 = Vector3.Dot(ab, ab);
                return len2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            }
            var l = Quaternion.Inverse(rot) * (p - a);
            l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
            return a + rot * l;
        }
        // Distance from p to the shape's surface; zero or less inside.
        public float Dist(Vector3 p) => (p - Core(p)).magnitude - r;
        // Closest point of the shape to p: p itself when inside.
        public Vector3 Closest(Vector3 p)
        {
            var q = Core(p);
            var v = p - q;
            float m = v.magnitude;
            return m <= r ? p : q + v * (r / m);
        }
        public Vector3 Center => kind == Box ? a : (a + b) * 0.5f;

        public static bool Overlap(Shape s, Shape t)
        {
            if (s.kind == Point) return t.Dist(s.a) <= s.r;
            if (t.kind == Point) return s.Dist(t.a) <= t.r;
            if (s.kind == Box && t.kind == Box) return BoxBox(s, t);
            if (s.kind == Box) { var x = s; s = t; t = x; }
            // s is a segment: the distance from a point sliding along it to a convex shape is convex, so search its minimum.
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (t.Dist(Vector3.LerpUnclamped(s.a, s.b, m1)) < t.Dist(Vector3.LerpUnclamped(s.a, s.b, m2))) hi = m2; else lo = m1;
            }
            return t.Dist(Vector3.LerpUnclamped(s.a, s.b, (lo + hi) * 0.5f)) <= s.r;
        }

        static bool BoxBox(Shape s, Shape t)
        {
            var ax = new Vector3[15];
            for (int i = 0; i < 3; i++) { ax[i] = s.rot * Unit(i); ax[3 + i] = t.rot * Unit(i); }
            for (int i = 0, k = 6; i < 3; i++) for (int j = 0; j < 3; j++) ax[k++] = Vector3.Cross(ax[i], ax[3 + j]);
            Vector3 d = t.a - s.a;
            foreach (var l in ax)
            {
                if (l.sqrMagnitude < 1e-10f) continue;
                float rs = 0, rt = 0;
                for (int i = 0; i < 3; i++) { rs += s.half[i] * Math.Abs(Vector3.Dot(ax[i], l)); rt += t.half[i] * Math.Abs(Vector3.Dot(ax[3 + i], l)); }
                if (Math.Abs(Vector3.Dot(d, l)) > rs + rt + 1e-6f) return false;
            }
            return true;
        }
        internal static Vector3 Unit(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;

        // Ray (unit direction d) against the shape grown by R; false when missed or when o starts inside.
        public bool Ray(Vector3 o, Vector3 d, float R, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity; n = -d;
            if (Dist(o) <= R) return false;
            if (kind == Box)
            {
                Quaternion inv = Quaternion.Inverse(rot);
                Vector3 lo = inv * (o - a), ld = inv * d, h = half + new Vector3(R, R, R);
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity; int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-9f) { if (Math.Abs(lo[i]) > h[i]) return false; continue; }
                    float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                    if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                    if (t1 > tMin) { tMin = t1; axis = i; }
                    tMax = Math.Min(tMax, t2);
                    if (tMin > tMax) return false;
                }
                if (tMin < 0f) return false;
                t = tMin;
                n = rot * (Unit(axis) * (ld[axis] > 0 ? -1f : 1f));
                return true;
            }
            float rr = r + R;
            SphereRay(a, rr, o, d, ref t);
            if (kind == Segment)
            {
                SphereRay(b, rr, o, d, ref t);
                Vector3 ab = b - a; float len = ab.magnitude;
                if (len > 1e-6f)
                {
                    Vector3 axn = ab / len, m = o - a;
                    Vector3 dp = d - axn * Vector3.Dot(d, axn), mp = m - axn * Vector3.Dot(m, axn);
                    float A = Vector3.Dot(dp, dp), B = Vector3.Dot(mp, dp), C = Vector3.Dot(mp, mp) - rr * rr, disc = B * B - A * C;
                    if (A > 1e-12f && disc >= 0f)
                    {
                        float tc = (-B - (float)Math.Sqrt(disc)) / A, s = Vector3.Dot(m + d * tc, axn);
                        if (tc >= 0f && s >= 0f && s <= len && tc < t) t = tc;
                    }
                }
            }
            if (float.IsPositiveInfinity(t)) return false;
            var c = o + d * t;
            n = (c - Core(c)).normalized;
            return true;
        }
        static void SphereRay(Vector3 c, float rr, Vector3 o, Vector3 d, ref float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - rr * rr, disc = b * b - cc;
            if (disc < 0f) return;
            float ti = -b - (float)Math.Sqrt(disc);
            if (ti >= 0f && ti < t) t = ti;
        }
    }
}
