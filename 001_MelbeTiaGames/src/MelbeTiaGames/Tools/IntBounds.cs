namespace MelbeTiaGames.Tools
{
    using System;

    /// <summary>
    /// A range of ints, both limits included.
    /// </summary>
    [Serializable]
    public class IntBounds : NumericBounds<int>
    {
        public IntBounds()
        {
        }

        public IntBounds(int min, int max)
            : base(min, max)
        {
        }

        /// <summary>
        /// Gets a value in [Min, Max] from <paramref name="rng"/>.
        /// </summary>
        public override int GetRandomValueWithinBounds(Random rng)
        {
            return rng.Next(this.Min, this.Max + 1);
        }
    }
}
