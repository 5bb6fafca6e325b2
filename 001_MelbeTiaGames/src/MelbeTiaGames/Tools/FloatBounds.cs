namespace MelbeTiaGames.Tools
{
    using System;

    /// <summary>
    /// A range of floats, both limits included.
    /// </summary>
    [Serializable]
    public class FloatBounds : NumericBounds<float>
    {
        /// <summary>
        /// Bounds with NaN limits: the marker for "no range given".
        /// </summary>
        public static readonly FloatBounds NaN = new FloatBounds(float.NaN, float.NaN);

        public FloatBounds()
        {
        }

        public FloatBounds(float min, float max)
            : base(min, max)
        {
        }

        /// <summary>
        /// Gets a value in [Min, Max) from <paramref name="rng"/>.
        /// </summary>
        public override float GetRandomValueWithinBounds(Random rng)
        {
            return this.Min + (float)(rng.NextDouble() * (this.Max - this.Min));
        }
    }
}
