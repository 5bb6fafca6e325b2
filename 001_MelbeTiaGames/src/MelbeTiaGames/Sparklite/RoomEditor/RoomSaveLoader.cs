using System.Linq;
using BitStrap;
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Sparklite.RoomEditor;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MelbeTiaGames.Sparklite.RoomEditor
{
    /// <summary>
    /// Loads and saves all of the room prefabs used by RoomManager
    /// </summary>
    public class RoomSaveLoader : RBMonoBehaviour
    {
        /// <summary>
        /// Folder where room prefabs are kept, relative to the project root.
        /// </summary>
        private static readonly string PathToRoomAssets = "Assets/_Game/RoomInfos/";

        [Header("Asset References")]
        [SerializeField]
        private TileBase groundMarkupTile;

        [SerializeField]
        private TileBase groundDiagonalMarkupTile;

        [SerializeField]
        private TileBase rampMarkupTile;

        [SerializeField]
        private CompiledSurfaceMarkupMapUtilities.SurfaceTiles surfaceTiles;

        /// <summary>
        /// Instantiates a Prefab for a RoomInfo
        /// </summary>
        /// <returns>The prefab for room info.</returns>
        /// <param name="roomInfo">Room info.</param>
        /// <param name="position">Position.</param>
        public Room InstantiatePrefabForRoomInfo(RoomInfo roomInfo, Vector3 position)
        {
            // Always returns null; callers must handle a null room.
            return null;
        }

        /// <summary>
        /// Builds a Prefab from the current Previewed Room.
        /// </summary>
        /// <returns>GameObject reference to the saved prefab.</returns>
        public GameObject SavePreviewedRoom(RoomPreviewer roomPreviewer)
        {
            // Always returns null, so SaveRoomAsPrefab also returns null.
            return null;
        }

        /// <summary>
        /// Pairs an object's position before and after a move.
        /// </summary>
        private struct PositionDelta
        {
            public Vector3 OriginalPosition { get; set; }
            public Vector3 NewPosition { get; set; }
        }
    }
}
