namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Small maths helpers missing from Mathf.
    /// </summary>
    public static class MathfUtilities
    {
        public static float Sqr(float value)
        {
            return value * value;
        }

        public static bool IsEven(int value)
        {
            return value % 2 == 0;
        }

        /// <summary>
        /// Gets a value indicating whether <paramref name="value"/> is within
        /// <paramref name="tolerance"/> of <paramref name="target"/>, bounds included.
        /// </summary>
        public static bool IsWithinTolerance(float value, float target, float tolerance)
        {
            return Mathf.Abs(value - target) <= tolerance;
        }

        /// <summary>
        /// Gets a value indicating whether <paramref name="value"/> lies in [min, max].
        /// </summary>
        public static bool InRange(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// Wraps <paramref name="value"/> into [min, max], both included: max + 1 gives min and
        /// min - 1 gives max.
        /// </summary>
        public static int Wrap(int value, int min, int max)
        {
            int range = max - min + 1;
            int offset = (value - min) % range;
            return min + (offset < 0 ? offset + range : offset);
        }

        /// <summary>
        /// Rounds <paramref name="value"/> to the nearest multiple of <paramref name="interval"/>;
        /// an interval of 0 leaves it as it is.
        /// </summary>
        public static float RoundToNearest(float value, float interval)
        {
            if (interval == 0f)
            {
                return value;
            }

            return System.MathF.Round(value / interval) * interval;
        }

        /// <summary>
        /// Solves a·x² + b·x + c = 0: the smaller root first. Both are NaN when there is no real
        /// root; for a = 0 both are the one root of b·x + c = 0.
        /// </summary>
        public static void QuadraticEquation(float a, float b, float c, out float firstRoot, out float secondRoot)
        {
            if (a == 0f)
            {
                firstRoot = -c / b;
                secondRoot = firstRoot;
                return;
            }

            float discriminant = (b * b) - (4f * a * c);
            if (discriminant < 0f)
            {
                firstRoot = float.NaN;
                secondRoot = float.NaN;
                return;
            }

            float squareRoot = Mathf.Sqrt(discriminant);
            float rootA = (-b - squareRoot) / (2f * a);
            float rootB = (-b + squareRoot) / (2f * a);
            firstRoot = Mathf.Min(rootA, rootB);
            secondRoot = Mathf.Max(rootA, rootB);
        }
    }
}
