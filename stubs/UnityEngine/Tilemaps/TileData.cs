// Stand-in for the Unity engine's TileData and TileFlags: what a tile hands to its cell.
namespace UnityEngine.Tilemaps
{
    /// <summary>
    /// What a cell shows, filled by <see cref="TileBase.GetTileData"/>.
    /// </summary>
    public struct TileData
    {
        /// <summary>
        /// Sprite shown in the cell.
        /// </summary>
        public Sprite sprite { get; set; }

        /// <summary>
        /// Tint of the cell.
        /// </summary>
        public Color color { get; set; }

        /// <summary>
        /// Transform of the sprite inside the cell.
        /// </summary>
        public Matrix4x4 transform { get; set; }

        /// <summary>
        /// Which of the cell's values the tilemap may not change.
        /// </summary>
        public TileFlags flags { get; set; }
    }

    /// <summary>
    /// Locks on a cell's values.
    /// </summary>
    [System.Flags]
    public enum TileFlags
    {
        /// <summary>Nothing locked.</summary>
        None = 0,

        /// <summary>The tile's colour is kept.</summary>
        LockColor = 1,

        /// <summary>The tile's transform is kept.</summary>
        LockTransform = 2,
    }
}
