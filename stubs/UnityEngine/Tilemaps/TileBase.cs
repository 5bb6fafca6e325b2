// Stand-in for the Unity engine's TileBase: the tilemap calls RefreshTile when the tile is placed or
// removed and GetTileData when a cell holding it is refreshed.
namespace UnityEngine.Tilemaps
{
    /// <summary>
    /// Base of every tile asset placed in a <see cref="Tilemap"/>.
    /// </summary>
    public abstract class TileBase : ScriptableObject
    {
        /// <summary>
        /// Called when the tile is placed at or removed from a cell; refreshes that cell by default.
        /// </summary>
        public virtual void RefreshTile(Vector3Int position, ITilemap tilemap)
        {
            tilemap.RefreshTile(position);
        }

        /// <summary>
        /// Fills the sprite, colour, transform and flags that the cell shows.
        /// </summary>
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
        }
    }
}
