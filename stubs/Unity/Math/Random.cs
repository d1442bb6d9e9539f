// Stand-in for UnityEngine's Random (xorshift128 generator; a fixed seed, renewed by Engine.Reset, so runs repeat exactly).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static readonly object gate = new object();
        /// <summary>
        /// Every run starts from seed 1 unless InitState is called, whereas Unity seeds its
        /// generator differently at each launch.
        /// </summary>
        static State st = Seeded(1);

        static State Seeded(int seed)
        {
            State s;
            s.s0 = (uint)seed;
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
            if ((s.s0 | s.s1 | s.s2 | s.s3) == 0) s.s3 = 1u;
            return s;
        }

        static uint NextUInt()
        {
            // The lock lets any thread draw numbers here, whereas Unity's Random raises an
            // exception when it is called off the main thread.
            lock (gate)
            {
                uint t = st.s0 ^ (st.s0 << 11);
                st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
                st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
                return st.s3;
            }
        }
        static float NextFloat01() => (NextUInt() & 0x7FFFFFu) / 8388607f; // inclusive 0..1

        public static void InitState(int seed) { lock (gate) st = Seeded(seed); }

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * NextFloat01();
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(NextFloat01(), 1.0 / 3.0);
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(NextFloat01());
                return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
            }
        }
        public static Quaternion rotationUniform
        {
            get
            {
                // Shoemake's uniform random quaternion.
                float u1 = NextFloat01(), u2 = Range(0f, 2f * Mathf.PI), u3 = Range(0f, 2f * Mathf.PI);
                float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
                return Quaternion.Normalize(new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3)));
            }
        }
    }
}
