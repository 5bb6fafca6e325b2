// Replaces Prime31 UtilityKit's generated layer constants (Prime31.UtilityKit.Constants): layer mask helpers.
namespace Prime31.UtilityKit.Constants
{
    /// <summary>
    /// Physics layer masks.
    /// </summary>
    public static class Layers
    {
        /// <summary>
        /// The mask holding only the given layers.
        /// </summary>
        public static int onlyIncluding(params int[] layers)
        {
            int mask = 0;
            foreach (int layer in layers)
            {
                mask |= 1 << layer;
            }

            return mask;
        }

        /// <summary>
        /// Masks of the layers that things hit. The project's layer table is not in the sources, so each mask holds
        /// every layer.
        /// </summary>
        public static class HitMasks
        {
            /// <summary>Layers the player collides with.</summary>
            public const int Player = ~0;

            /// <summary>Layers attacks hit.</summary>
            public const int Attack = ~0;
        }
    }
}
