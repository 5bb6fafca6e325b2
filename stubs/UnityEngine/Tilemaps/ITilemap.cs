// Stand-in for the Unity engine's ITilemap: the tilemap as the tiles see it in their callbacks.
namespace UnityEngine.Tilemaps
{
    /// <summary>
    /// The tilemap handed to a tile's RefreshTile and GetTileData.
    /// </summary>
    public class ITilemap
    {
        private readonly Tilemap tilemap;

        internal ITilemap(Tilemap tilemap)
        {
            this.tilemap = tilemap;
        }

        internal Tilemap Owner
        {
            get { return this.tilemap; }
        }

        /// <summary>
        /// Tile at the cell, or null.
        /// </summary>
        public TileBase GetTile(Vector3Int position)
        {
            return this.tilemap.GetTile(position);
        }

        /// <summary>
        /// Asks for the cell's tile data to be taken again.
        /// </summary>
        public void RefreshTile(Vector3Int position)
        {
            this.tilemap.RefreshTile(position);
        }

        /// <summary>
        /// Component of the tilemap's game object.
        /// </summary>
        public T GetComponent<T>()
        {
            return this.tilemap.GetComponent<T>();
        }
    }
}
