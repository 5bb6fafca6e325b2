/// <summary>
/// The project's layer settings, as constants.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Sorting layers, by ID: a value casts straight to a renderer's sortingLayerID.
    /// </summary>
    public enum SortingLayersEnum
    {
        GroundCover = -465966247,
        Decals = 1956985553,
    }

    /// <summary>
    /// Physics layers, by number.
    /// </summary>
    public static class Layers
    {
        public const int WorldTerrain = 10;

        public const int PlatformTerrain = 12;

        public const int Attack = 21;

        /// <summary>
        /// Gets the mask holding only the given layers.
        /// </summary>
        public static int onlyIncluding(params int[] layers)
        {
            return Prime31.UtilityKit.Constants.Layers.onlyIncluding(layers);
        }

        /// <summary>
        /// Masks of the layers that things hit.
        /// </summary>
        public static class HitMasks
        {
            /// <summary>
            /// Layers projectiles hit by default: all but triggers and attacks.
            /// </summary>
            public const int Projectile = ~((1 << 15) | (1 << 21));
        }
    }
}
