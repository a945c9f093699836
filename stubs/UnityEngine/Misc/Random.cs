// Stand-in for Unity's Random: one xorshift128 generator for the whole game, seeded by InitState
// (seeded from the clock at start). Range(int, int) excludes the maximum; Range(float, float) and value include it.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s_X, s_Y, s_Z, s_W;

        static Random() { InitState(ClockSeed()); }

        internal static int ClockSeed() { return Environment.TickCount ^ (int)DateTime.Now.Ticks; }

        public static void InitState(int seed)
        {
            // The four words of state spread from the seed (never all zero).
            s_X = (uint)seed;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        static uint NextUInt()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y; s_Y = s_Z; s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        // A number from 0 to 1, both included.
        public static float value { get { return (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF; } }

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // From min up to but not including max (down to but not including max when max is below min); min when they are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            long span = (long)maxExclusive - minInclusive;
            long offset = (long)(NextUInt() % (ulong)Math.Abs(span));
            return (int)(span > 0 ? minInclusive + offset : minInclusive - offset);
        }

        // A point inside the circle of radius 1, spread evenly over its area.
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        // A random hue, saturation and value, fully opaque.
        public static Color ColorHSV()
        {
            float h = value, s = value, v = value;
            Color c = Color.HSVToRGB(h, s, v);
            c.a = 1f;
            return c;
        }
    }
}
