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
        /// The ground markup tile that new rooms are filled with.
        /// </summary>
        public TileBase GroundMarkupTile
        {
            get { return this.groundMarkupTile; }
        }

        /// <summary>
        /// Instantiates a Prefab for a RoomInfo: the room prefab of the same name in the
        /// RoomPrefabLibrary, keeping that name and brought to the latest room version.
        /// </summary>
        /// <returns>The prefab for room info.</returns>
        /// <param name="roomInfo">Room info.</param>
        /// <param name="position">Position.</param>
        public Room InstantiatePrefabForRoomInfo(RoomInfo roomInfo, Vector3 position)
        {
            Room roomPrefab = Singleton<RoomPrefabLibrary>.Instance.FindRoomForRoomInfo(roomInfo);
            Room room = roomPrefab.gameObject.InstantiateAsPrefabEditorSafe(position).GetExpectedComponent<Room>();
            room.name = roomPrefab.name;
            RoomCreator.UpgradeRoomToLatestVersion(room);
            return room;
        }

        /// <summary>
        /// Builds a Prefab from the current Previewed Room: an inactive copy named after it. Writing
        /// it as an asset under PathToRoomAssets is left to the editor.
        /// </summary>
        /// <returns>GameObject reference to the saved prefab.</returns>
        public GameObject SavePreviewedRoom(RoomPreviewer roomPreviewer)
        {
            GameObject prefab = Object.Instantiate(roomPreviewer.SyncedRoom.gameObject);
            prefab.SetActive(false);
            prefab.name = roomPreviewer.SyncedRoom.name;
            return prefab;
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
