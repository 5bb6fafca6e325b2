namespace MelbeTiaGames.Tools
{
    using System;

    /// <summary>
    /// Random helpers on System.Random, whose seeded sequences repeat (world generation relies
    /// on that), and a shared generator for everything unseeded.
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
                    RandomUtilities.rngSingleton = new Random();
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
    }
}
