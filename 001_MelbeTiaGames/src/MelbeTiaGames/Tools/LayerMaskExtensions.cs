namespace MelbeTiaGames.Tools
{
    /// <summary>
    /// Edits layer masks held as ints.
    /// </summary>
    public static class LayerMaskExtensions
    {
        /// <summary>
        /// Gets the mask with <paramref name="layer"/> added.
        /// </summary>
        public static int SetLayer(this int mask, int layer)
        {
            return mask | (1 << layer);
        }

        /// <summary>
        /// Gets the mask with <paramref name="layer"/> removed.
        /// </summary>
        public static int UnSetLayer(this int mask, int layer)
        {
            return mask & ~(1 << layer);
        }
    }
}
