// Stand-in for the rule tile of the engine's 2D extras: a tile whose automatic refresh of its cell
// can be switched off for all rule tiles at once.
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    /// <summary>
    /// Tile that picks its look from its neighbours.
    /// </summary>
    public class RuleTile : TileBase
    {
        /// <summary>
        /// While set, placing or removing rule tiles refreshes nothing.
        /// </summary>
        public static bool DisableRefresh;

        /// <inheritdoc/>
        public override void RefreshTile(Vector3Int position, ITilemap tilemap)
        {
            if (!RuleTile.DisableRefresh)
            {
                base.RefreshTile(position, tilemap);
            }
        }
    }
}
