// Stand-in for the Unity engine's Random: a seedable xorshift128 generator shared by the whole game.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The engine's global random number generator; the same seed gives the same sequence.
    /// </summary>
    public static class Random
    {
        private static uint s0;
        private static uint s1;
        private static uint s2;
        private static uint s3;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        /// <summary>A random float in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0xFFFFFF) / (float)0xFFFFFF;

        /// <summary>Restarts the sequence from a seed.</summary>
        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        /// <summary>A random float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>
        /// A random int in [minInclusive, maxExclusive); minInclusive when they are equal, and in
        /// (maxExclusive, minInclusive] when they are given the other way round.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            long span = (long)maxExclusive - minInclusive;
            if (span == 0)
            {
                return minInclusive;
            }

            long offset = (long)(Next() % (ulong)Math.Abs(span));
            return (int)(span > 0 ? minInclusive + offset : minInclusive - offset);
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }
    }
}
