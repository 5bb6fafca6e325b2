namespace MelbeTiaGames.Tools
{
    using System;

    /// <summary>
    /// Random helpers on System.Random, whose seeded sequences repeat (world generation relies
    /// on that), and a shared generator for everything unseeded, drawing from the engine's
    /// Random so that Random.InitState repeats those draws too (DecorationWeights relies on that).
    /// </summary>
    public static class RandomUtilities
    {
        private static Random rngSingleton;

        /// <summary>
        /// Gets the shared unseeded generator.
        /// </summary>
        public static Random RNGSingleton
        {
            get
            {
                if (RandomUtilities.rngSingleton == null)
                {
                    RandomUtilities.rngSingleton = new EngineRandom();
                }

                return RandomUtilities.rngSingleton;
            }
        }

        /// <summary>
        /// Gets a generator whose sequence is fixed by <paramref name="seed"/>.
        /// </summary>
        public static Random GetRandomNumberGenerator(this int seed)
        {
            return new Random(seed);
        }

        /// <summary>
        /// Returns true with a chance of <paramref name="percentChance"/> in 100, from the shared
        /// generator.
        /// </summary>
        public static bool RandomChance(float percentChance)
        {
            return RandomUtilities.RandomChance(RandomUtilities.RNGSingleton, percentChance);
        }

        /// <summary>
        /// Returns true with a chance of <paramref name="percentChance"/> in 100: never at 0,
        /// always at 100.
        /// </summary>
        public static bool RandomChance(Random rng, float percentChance)
        {
            return rng.NextDouble() * 100.0 < percentChance;
        }

        /// <summary>
        /// Gets a float in [<paramref name="min"/>, <paramref name="max"/>).
        /// </summary>
        public static float GetFloatInRange(this Random rng, float min, float max)
        {
            return min + (float)(rng.NextDouble() * (max - min));
        }

        /// <summary>
        /// A System.Random whose draws come from UnityEngine.Random.
        /// </summary>
        private sealed class EngineRandom : Random
        {
            private const int SampleSteps = 1 << 24;

            public override int Next()
            {
                return UnityEngine.Random.Range(0, int.MaxValue);
            }

            public override int Next(int maxValue)
            {
                return UnityEngine.Random.Range(0, maxValue);
            }

            public override int Next(int minValue, int maxValue)
            {
                return UnityEngine.Random.Range(minValue, maxValue);
            }

            public override double NextDouble()
            {
                return this.Sample();
            }

            protected override double Sample()
            {
                return UnityEngine.Random.Range(0, SampleSteps) / (double)SampleSteps;
            }
        }
    }
}
