/*
 * Builds and previews a room in the scene: a room is created or loaded under this component, then
 * GenerateForWalls switches the room's height and path markup tilemaps to a chosen wall and path
 * layout. It compiles those maps into a heightmap and master tilemap, spawns decorations and
 * border tiles, and then restores the markup maps' earlier active state. Generated objects
 * (heightmap renderers, master tilemap, decorator) are parented under a "Generated" container,
 * which is created on first use and emptied at the start of GenerateForWalls. Generation needs
 * SyncedRoom and MarkupTileGroup, which CreateNewRoom and LoadRoomInfo both set, and a Biome.
 * Loading and saving go through the optional RoomSaveLoader and return null without it.
 */
using BitStrap;
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Tools;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.RoomEditor
{
    /// <summary>
    /// Facilitates drawing a Room in the Editor, loading a Room from data, and
    /// saving a Room to be able to be instantiated in game.
    /// This composes functionality of various utilities.
    /// </summary>
    public class RoomPreviewer : RBMonoBehaviour
    {
        /// <summary>
        /// The room being edited. It is set by CreateNewRoom and LoadRoomInfo, and the generation
        /// methods either return early without it or rely on it.
        /// </summary>
        [Header("Automated State")]
        [SerializeField, BackingFieldTooltip]
        private Room syncedRoom;

        /// <summary>
        /// The synced room's OriginalMarkupMap. The active state of each direction's height and
        /// path map is what generation reads back to decide which exits and paths to compile.
        /// </summary>
        [SerializeField, BackingFieldTooltip]
        private MarkupMapGroup markupTileGroup;

        /// <summary>
        /// Parent of all generated objects. GeneratedChildrenContainer fills it on first use, and
        /// later accesses reuse the same transform.
        /// </summary>
        [SerializeField, BackingFieldTooltip]
        private Transform generatedChildrenContainer;

        [SerializeField, BackingFieldTooltip]
        private BiomeInfo biome;

        /// <summary>
        /// Written by BuildHeightmapFromCompiledHeightMap. GenerateForWalls reads its Bounds to
        /// place the border tiles.
        /// </summary>
        [SerializeField, MelbeTiaGames.Tools.ReadOnly, Tooltip("Reference to previously generated Compiled Height. Serialized so that it can be remembered when leaving and returning to the Previewer scene.")]
        private CompiledHeightMarkupMap lastCompiledHeightMarkupMap;

        /// <summary>
        /// Destroyed and replaced by a new tilemap on each SyncMasterTilemap call.
        /// </summary>
        [SerializeField, Tooltip("Reference to the generated Master Tilemap")]
        private MasterTilemaps generatedMasterTilemap;

        [SerializeField, Tooltip("Reference to the component that shows environment shadows")]
        private EnvironmentShadows environmentShadows;

        /// <summary>
        /// Destroyed and recreated on each GenerateDecorations call.
        /// </summary>
        [SerializeField, Tooltip("Reference to the generated Room Decorator")]
        private RoomDecorator generatedDecorator;

        /// <summary>
        /// Toggled by ShowBoundaryHelper and switched to the current biome by SetBiome. Both skip
        /// it when it is unassigned.
        /// </summary>
        [SerializeField, Tooltip("Reference to the object used to show exits / room borders.")]
        private RoomPreviewerBoundaries boundaryHelper;

        /// <summary>
        /// roomSaveLoader is optional. CanSaveAndLoad is true only when it is assigned, and
        /// LoadRoomInfo and SaveRoomAsPrefab return null without it.
        /// </summary>
        [Header("Config")]
        [SerializeField, Tooltip("Helper that handles moving the room gameObject to and from asset database")]
        private RoomSaveLoader roomSaveLoader;

        /// <summary>
        /// Read only by OnDrawGizmos. A nonzero value replaces the synced room's own size in the
        /// outline.
        /// </summary>
        [SerializeField, Tooltip("The override size of the Room, in number of tiles. Use for placed rooms, like in the Shrine.")]
        private Vector2Int overrideSizeInTiles;

        // Number of decorations for decorator. Defaults to -1.
        [SerializeField, Tooltip("The number of decorations to spawn. -1 uses default.")]
        private int maxDecorations = -1;

        /// <summary>
        /// Backing value of ShowBoundaryHelper. Assigning the field directly does not update
        /// boundaryHelper; only the property setter does.
        /// </summary>
        [SerializeField, BackingFieldTooltip]
        private bool showBoundaryHelper;
        /// <summary>
        /// Not serialized. The Generator property creates it on first access.
        /// </summary>
        private MasterTileGenerator generator;

        public Room SyncedRoom
        {
            get
            {
                return this.syncedRoom;
            }

            set
            {
                this.syncedRoom = value;
            }
        }

        public MarkupMapGroup MarkupTileGroup
        {
            get
            {
                return this.markupTileGroup;
            }

            set
            {
                this.markupTileGroup = value;
            }
        }

        public BiomeInfo Biome
        {
            get
            {
                return this.biome;
            }

            set
            {
                this.biome = value;
            }
        }

        /// <summary>
        /// Creates the MasterTileGenerator lazily, so the field needs no setup before the first
        /// generation.
        /// </summary>
        private MasterTileGenerator Generator
        {
            get
            {
                if (this.generator == null)
                {
                    this.generator = new MasterTileGenerator();
                }

                return this.generator;
            }
        }

        /// <summary>
        /// Assigned at the end of every BuildHeightmapFromCompiledHeightMap call, even when the
        /// heightmap is empty.
        /// </summary>
        public CompiledHeightMarkupMap LastCompiledHeightMakupMap
        {
            get
            {
                return this.lastCompiledHeightMarkupMap;
            }

            set
            {
                this.lastCompiledHeightMarkupMap = value;
            }
        }

        /// <summary>
        /// The setter forwards to boundaryHelper. True re-shows the boundary object for the current
        /// biome; false deactivates every boundary object.
        /// </summary>
        public bool ShowBoundaryHelper
        {
            get
            {
                return this.showBoundaryHelper;
            }

            set
            {
                this.showBoundaryHelper = value;
                if (this.boundaryHelper != null)
                {
                    this.boundaryHelper.SetBoundaryActive(this.showBoundaryHelper);
                }
            }
        }

        public bool CanSaveAndLoad
        {
            get
            {
                return this.roomSaveLoader != null;
            }
        }

        /// <summary>
        /// BuildHeightmapFromCompiledHeightMap sets this for a nonempty heightmap and leaves it
        /// unchanged otherwise.
        /// </summary>
        public ScreenHeightmap ScreenHeightmap { get; set; }

        /// <summary>
        /// Creates the container on demand at this object's position, then parents it with
        /// worldPositionStays, so it sits at zero local offset from the previewer.
        /// </summary>
        private Transform GeneratedChildrenContainer
        {
            get
            {
                if (this.generatedChildrenContainer == null)
                {
                    GameObject container = new GameObject("Generated");
                    this.generatedChildrenContainer = container.transform;
                    this.generatedChildrenContainer.transform.position = this.transform.position;
                    this.generatedChildrenContainer.transform.SetParent(this.transform, true);
                }

                return this.generatedChildrenContainer;
            }
        }

        /// <summary>
        /// Builds a new room for the biome with the RoomCreator, its ground filled with the save
        /// loader's ground markup tile when a save loader is assigned, and syncs it under this
        /// previewer at the given position.
        /// </summary>
        public Room CreateNewRoom(string roomName, Vector3 roomPosition, RoomExits roomExits)
        {
            // The ground markup tile is passed only when a save loader exists; otherwise
            // RoomCreator gets null.
            Room room = new RoomCreator(this.Biome, this.CanSaveAndLoad ? this.roomSaveLoader.GroundMarkupTile : null).BuildRoom(roomName, roomExits);
            room.transform.position = roomPosition;
            // worldPositionStays keeps the position just assigned.
            room.transform.SetParent(this.transform, true);
            this.SyncedRoom = room;
            // Generation works on the new room's original markup map group.
            this.MarkupTileGroup = room.OriginalMarkupMap;
            return room;
        }

        /// <summary>
        /// Instantiates the room of the RoomInfo at this previewer's position, brought to the latest
        /// version, and syncs it under this previewer. Returns null when no save loader is assigned.
        /// </summary>
        public Room LoadRoomInfo(RoomInfo roomInfo)
        {
            if (!this.CanSaveAndLoad)
            {
                return null;
            }

            // The save loader places the instance at this previewer's position, then upgrades it
            // to the latest room version.
            Room room = this.roomSaveLoader.InstantiatePrefabForRoomInfo(roomInfo, this.transform.position);
            room.transform.SetParent(this.transform, true);
            this.SyncedRoom = room;
            this.MarkupTileGroup = room.OriginalMarkupMap;
            return room;
        }

        /// <summary>
        /// Saves the room as prefab, to the default Room Assets folder.
        /// </summary>
        /// <returns>GameObject reference to the saved Prefab.</returns>
        public GameObject SaveRoomAsPrefab()
        {
            if (!this.CanSaveAndLoad)
            {
                return null;
            }

            // Returns the inactive copy of the synced room built by the save loader.
            return this.roomSaveLoader.SavePreviewedRoom(this);
        }

        /// <summary>
        /// Rebuilds all preview output for one layout. walls chooses which exit height maps are
        /// active and path which path maps are; then master tiles, heightmap, compiled room
        /// objects, decorations and border tiles are regenerated. The markup maps are put back as
        /// they were afterwards. Does nothing when no room or markup group is synced.
        /// </summary>
        public void GenerateForWalls(RoomWalls walls, RoomWalls path)
        {
            if (this.SyncedRoom == null)
            {
                return;
            }

            if (this.MarkupTileGroup == null)
            {
                return;
            }

            // Destroys the previous heightmap, tilemap and decorator objects before new ones are
            // built.
            this.ClearGeneratedChildren();

            // We need to store the currently active markups, because they're readonly
            // outside of the editor, and because we want to change the active state
            // to what we want it to be for generation.
            RoomWalls activeMarkups = this.MarkupTileGroup.GetActiveHeightMarkupWalls();
            RoomWalls activePathMarkups = this.MarkupTileGroup.GetActivePathMarkupWalls();
            // Activates the height maps for the directions in walls and the path maps for the
            // directions in path, and deactivates the rest. GenerateMasterTiles reads these states
            // back.
            this.SetMarkupMapsActiveForWalls(walls);
            this.SetMarkupMapsActiveForPath(path);

            this.GenerateMasterTiles();

            // Inverts walls. This matches the complement GenerateMasterTiles derives from the
            // active height maps, and it is used to pick which compiled room objects stay visible.
            RoomWalls closedExits = walls;
            RBFlagsHelper.InvertAll(ref closedExits);
            this.SetCompiledRoomObjectsActiveForExits(closedExits);

            // Border tiles need LastCompiledHeightMakupMap, which GenerateMasterTiles sets through
            // BuildHeightmapFromCompiledHeightMap, so this step must come after master tile
            // generation.
            this.GenerateDecorations();
            this.generatedMasterTilemap.GenerateBorderTiles(this.LastCompiledHeightMakupMap.Bounds, this.Biome.Borders.BorderHeight, 2);

            // Restores the active states saved before generation, so the editor sees the markup
            // maps as they were before the call.
            this.SetMarkupMapsActiveForWalls(activeMarkups);
            this.SetMarkupMapsActiveForPath(activePathMarkups);
        }

        /// <summary>
        /// Switches each direction's height markup map on when its flag is in walls and off
        /// otherwise. Does nothing when no room or group is synced.
        /// </summary>
        public void SetMarkupMapsActiveForWalls(RoomWalls walls)
        {
            if (this.SyncedRoom == null)
            {
                return;
            }

            if (this.MarkupTileGroup == null)
            {
                return;
            }

            foreach (RoomWalls direction in RoomWallsUtilities.AllDirections)
            {
                this.SetMarkupMapActive(direction, walls.IsSet(direction));
            }
        }

        /// <summary>
        /// Does the same for the path markup maps, driven by the path flags.
        /// </summary>
        public void SetMarkupMapsActiveForPath(RoomWalls path)
        {
            if (this.SyncedRoom == null)
            {
                return;
            }

            if (this.MarkupTileGroup == null)
            {
                return;
            }

            foreach (RoomWalls direction in RoomWallsUtilities.AllDirections)
            {
                this.SetPathMarkupMapActive(direction, path.IsSet(direction));
            }
        }

        /// <summary>
        /// Replaces the master tilemap with a fresh one, then fills it from the height and surface
        /// markup within bounds. With no biome, the new tilemap stays empty.
        /// </summary>
        public void SyncMasterTilemap(BoundsInt bounds, CompiledHeightMarkupMap heightMarkup, CompiledSurfaceMarkupMap surfaceMarkup)
        {
            if (this.generatedMasterTilemap != null)
            {
                this.generatedMasterTilemap.gameObject.DestroyEditorSafe(false);
            }

            this.generatedMasterTilemap = this.CreateMasterTilemap();

            if (this.Biome == null)
            {
                return;
            }

            // Passed by ref, so the generator may replace the tilemap reference stored in
            // generatedMasterTilemap.
            this.Generator.OutputMasterTilesFromMarkupMaps(ref this.generatedMasterTilemap, heightMarkup, surfaceMarkup, bounds, this.Biome);
        }

        /// <summary>
        /// Turns the compiled height markup into a heightmap texture and a screen-space heightmap
        /// texture, each on its own SpriteRendererForTexture, and hands both heightmaps to
        /// environmentShadows. The renderer objects go under the generated container in either
        /// case, and the markup is kept for the border tiles.
        /// </summary>
        public void BuildHeightmapFromCompiledHeightMap(CompiledHeightMarkupMap combinedHeightMarkup)
        {
            GameObject heightmapGO = new GameObject("HeightmapRenderer");
            SpriteRendererForTexture heightmapRenderer = heightmapGO.AddComponent<SpriteRendererForTexture>();
            CompiledHeightMarkupMapBasedHeightmap heightMap = new CompiledHeightMarkupMapBasedHeightmap(
                this.transform.position,
                combinedHeightMarkup);
            // With zero width or height, the HeightmapRenderer object gets no texture, and
            // ScreenHeightmap and the shadows are left unchanged.
            if (heightMap.Height == 0 || heightMap.Width == 0)
            {
                // Heights are zero if the room has no height markup, so we'll skip outputting it
            }
            else
            {
                heightmapRenderer.RenderTexture(heightMap.GenerateTexture());
                // The textures are generated, but the renderers are disabled, so they are not
                // drawn.
                heightmapRenderer.enabled = false;

                GameObject screenHeightmapGO = new GameObject("ScreenHeightRenderer");
                SpriteRendererForTexture screenHeightmapRenderer = screenHeightmapGO.AddComponent<SpriteRendererForTexture>();
                screenHeightmapGO.transform.SetParent(heightmapGO.transform);
                // ScreenHeightmap is derived from heightMap, so it must be built after heightMap.
                this.ScreenHeightmap = new ScreenHeightmap(heightMap);
                screenHeightmapRenderer.RenderTexture(this.ScreenHeightmap.GenerateTexture());
                screenHeightmapRenderer.enabled = false;

                if (this.environmentShadows != null)
                {
                    this.environmentShadows.RenderForHeightmaps(heightMap, this.ScreenHeightmap);
                }
            }

            this.LastCompiledHeightMakupMap = combinedHeightMarkup;

            // Also brings the screen renderer along, since it is a child of heightmapGO.
            this.AddToGeneratedObjects(heightmapGO.transform);
        }

        /// <summary>
        /// Unlike the Biome setter, this also switches the boundary helper to the biome's boundary
        /// object.
        /// </summary>
        public void SetBiome(BiomeInfo biome)
        {
            this.biome = biome;
            if (this.boundaryHelper != null)
            {
                this.boundaryHelper.SetActiveBoundaryForBiome(biome);
            }
        }

        /// <summary>
        /// Generate gameplay objects (like enemies) after the prefab has been instantiated in game.
        /// </summary>
        /// <param name="exits">Exits.</param>
        public void GenerateGameplayObjects(RoomWalls exits)
        {
            // Uses the field directly, so a room must be synced before this is called.
            this.syncedRoom.SetupGameplayForExits(exits);
            this.syncedRoom.SpawnObjectsFromCompiledData(exits);
        }

        /// <summary>
        /// Outlines the room as a rectangle. With nothing synced it uses the standard size at this
        /// object's position. Otherwise it uses the override size (if nonzero) or the room's size,
        /// anchored at the base height markup map. Example: if TileSize were (2,2), a 10×8-tile
        /// room would span 20×16 units.
        /// </summary>
        protected void OnDrawGizmos()
        {
            Vector2Int gizmoSizeInTiles = Room.StandardSize;
            Vector3 gizmoPosition = this.transform.position;

            if (this.syncedRoom != null && this.MarkupTileGroup != null)
            {
                if (this.overrideSizeInTiles != Vector2Int.zero)
                {
                    gizmoSizeInTiles = this.overrideSizeInTiles;
                }
                else
                {
                    gizmoSizeInTiles = this.syncedRoom.SizeInTiles;
                }

                gizmoPosition = this.MarkupTileGroup.BaseHeightMarkupMap.transform.position;
            }

            // Converts tile counts to world units, component by component.
            gizmoSizeInTiles.Scale(Consts.TileSize);

            // The corners are built from the bottom-left anchor, and the lines close back on it.
            Vector3 topLeft = gizmoPosition + new Vector3(0, gizmoSizeInTiles.y, 0);
            Vector3 topRight = topLeft + new Vector3(gizmoSizeInTiles.x, 0, 0);
            Vector3 bottomRight = gizmoPosition + new Vector3(gizmoSizeInTiles.x, 0, 0);
            Gizmos.DrawLine(gizmoPosition, topLeft);
            Gizmos.DrawLine(topLeft, topRight);
            Gizmos.DrawLine(topRight, bottomRight);
            Gizmos.DrawLine(bottomRight, gizmoPosition);
        }

        /// <summary>
        /// Generates the master tilemap based on the current Active markup tilemaps.
        /// This extracts and uses only the currently set RoomWalls as defined by said markup.
        /// </summary>
        [Button]
        private void GenerateMasterTiles()
        {
            // Refreshes the height tiles before compiling, so the compiled group reflects the
            // current markup.
            this.MarkupTileGroup.RefreshAllHeightTiles();
            // Empties the existing master tilemap, if there is one, before compiling.
            this.EraseMasterTiles();

            // Holds the directions whose height maps are missing or inactive; see
            // GetExitLayoutFromActiveHeightmaps.
            RoomWalls activeMarkup = this.GetExitLayoutFromActiveHeightmaps();
            CompiledMarkupMapGroup compiledMap = CompiledMarkupMapGroup.ExtractFromMarkupMapComponent(this.MarkupTileGroup);

            // Generate the layered height markup for the central tiles, and then flatten all the appropriate exits into it
            CompiledHeightMarkupMap combinedHeightMarkup = compiledMap.GetCompiledHeightMarkupForExit(RoomWalls.None);
            // Only the size of the None-exit markup is used. Flattening writes into a new blank
            // map of that size, and that map feeds the heightmap, the tilemap bounds and the
            // surface size.
            CompiledHeightMarkupMap blankCompiledHeightmap = new CompiledHeightMarkupMap(combinedHeightMarkup.Size);
            compiledMap.FlattenHeightMarkupForExits(ref blankCompiledHeightmap, activeMarkup, Vector3Int.zero);
            this.BuildHeightmapFromCompiledHeightMap(blankCompiledHeightmap);

            // Holds the path flags of the currently active path markup maps.
            RoomWalls activePathMarkup = this.GetPathFromActivePathMarkupMaps();

            // Generate the flattened Surface markup for the central tiles
            CompiledSurfaceMarkupMap combinedSurfaceMarkup = new CompiledSurfaceMarkupMap(blankCompiledHeightmap.Size);
            // Surface flattening takes both the exit layout and the path flags, whereas height
            // flattening above ignores the paths.
            compiledMap.FlattenSurfaceMarkupForExits(ref combinedSurfaceMarkup, activeMarkup, activePathMarkup, Vector2Int.zero);

            this.SyncMasterTilemap(blankCompiledHeightmap.Bounds, blankCompiledHeightmap, combinedSurfaceMarkup);

            // Biome and collision are applied to the tilemap that SyncMasterTilemap just created,
            // so these calls must follow it.
            this.generatedMasterTilemap.AssignBiome(this.Biome);
            this.generatedMasterTilemap.GenerateCollision();
        }

        /// <summary>
        /// Activates each CompiledRoomObjectUser under the room, including inactive ones, when its
        /// ConditionalExits match the given openings, and deactivates the others.
        /// </summary>
        private void SetCompiledRoomObjectsActiveForExits(RoomWalls exits)
        {
            CompiledRoomObjectUser[] compiledRoomObjectUsers = this.SyncedRoom.GetComponentsInChildren<CompiledRoomObjectUser>(true);
            foreach (CompiledRoomObjectUser compiledObjUser in compiledRoomObjectUsers)
            {
                bool matchesExits = compiledObjUser.ConditionalExits.MatchesOpenings(exits);
                compiledObjUser.gameObject.SetActive(matchesExits);
            }
        }

        [Button]
        private void CompressAndResizeBounds()
        {
            if (this.syncedRoom != null)
            {
                if (SyncedRoom.SourceInfo != Room.DefaultRoomInfo)
                {
                    // This causes the RoomInfo prefab to have changes, so only
                    // do it if the Preview is plugged into a working RoomInfo
                    // and not the Default.
                    this.MarkupTileGroup.CompressHeightBounds();
                }
            }
        }

        /// <summary>
        /// Clears the master tilemap and recreates its empty layer tilemaps. Does nothing when no
        /// tilemap exists.
        /// </summary>
        private void EraseMasterTiles()
        {
            if (this.generatedMasterTilemap == null)
            {
                return;
            }

            this.generatedMasterTilemap.Clear();
            this.generatedMasterTilemap.CreateEmptyTilemapsForLayers();
        }

        /// <summary>
        /// Names the new object after the synced room, so SyncedRoom must be set, and moves it into
        /// the generated container.
        /// </summary>
        private MasterTilemaps CreateMasterTilemap()
        {
            GameObject masterTilemapGO = new GameObject(this.SyncedRoom.name + "_MasterTiles");
            this.AddToGeneratedObjects(masterTilemapGO.transform);
            return masterTilemapGO.AddComponent<MasterTilemaps>();
        }

        /// <summary>
        /// Sets a direction's flag when its height markup map is missing or inactive. Example: if
        /// only the North and East maps are active in the hierarchy, the result is South|West.
        /// </summary>
        private RoomWalls GetExitLayoutFromActiveHeightmaps()
        {
            RoomWalls exitLayout = RoomWalls.None;
            if (!this.IsExitActive(RoomWalls.North))
            {
                exitLayout |= RoomWalls.North;
            }

            if (!this.IsExitActive(RoomWalls.East))
            {
                exitLayout |= RoomWalls.East;
            }

            if (!this.IsExitActive(RoomWalls.South))
            {
                exitLayout |= RoomWalls.South;
            }

            if (!this.IsExitActive(RoomWalls.West))
            {
                exitLayout |= RoomWalls.West;
            }

            return exitLayout;
        }

        /// <summary>
        /// Unlike the exit layout, a flag is set here when the path map is active.
        /// </summary>
        private RoomWalls GetPathFromActivePathMarkupMaps()
        {
            RoomWalls path = RoomWalls.None;
            if (this.IsPathActive(RoomWalls.North))
            {
                RBFlagsHelper.Set(ref path, RoomWalls.North);
            }

            if (this.IsPathActive(RoomWalls.East))
            {
                RBFlagsHelper.Set(ref path, RoomWalls.East);
            }

            if (this.IsPathActive(RoomWalls.South))
            {
                RBFlagsHelper.Set(ref path, RoomWalls.South);
            }

            if (this.IsPathActive(RoomWalls.West))
            {
                RBFlagsHelper.Set(ref path, RoomWalls.West);
            }

            return path;
        }

        /// <summary>
        /// Uses activeInHierarchy, so a map under an inactive parent counts as inactive, as does a
        /// missing map.
        /// </summary>
        private bool IsExitActive(RoomWalls exit)
        {
            UnityEngine.Tilemaps.Tilemap heightMarkupMap = this.MarkupTileGroup.GetHeightMarkupForExit(exit);
            return heightMarkupMap != null && heightMarkupMap.gameObject.activeInHierarchy;
        }

        private bool IsPathActive(RoomWalls exit)
        {
            UnityEngine.Tilemaps.Tilemap pathMarkupMap = this.MarkupTileGroup.GetPathMarkupMapForExit(exit);
            return pathMarkupMap != null && pathMarkupMap.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Sets the height markup tilemap active or inactive.
        /// </summary>
        /// <param name="wall">Wall.</param>
        /// <param name="isActive">If set to <c>true</c> is active.</param>
        private void SetMarkupMapActive(RoomWalls wall, bool isActive)
        {
            this.MarkupTileGroup.GetHeightMarkupForExit(wall).gameObject.SetActive(isActive);
        }

        private void SetPathMarkupMapActive(RoomWalls direction, bool isActive)
        {
            this.MarkupTileGroup.GetPathMarkupMapForExit(direction).gameObject.SetActive(isActive);
        }

        private void RefreshDoors(RoomExits exitLayout)
        {
        }

        /// <summary>
        /// Replaces the decorator with a new one built over the current master tilemap and biome,
        /// using a fresh random seed each time.
        /// </summary>
        private void GenerateDecorations()
        {
            if (this.generatedDecorator != null)
            {
                this.generatedDecorator.gameObject.DestroyEditorSafe(true);
            }

            // Unity's int Random.Range excludes its upper bound, so the seed can be any int except
            // int.MaxValue.
            this.generatedDecorator = RoomDecorator.CreateAndPopulateDecorationContainer(
                this.SyncedRoom.Position,
                Random.Range(int.MinValue, int.MaxValue),
                this.generatedMasterTilemap,
                this.Biome,
                this.maxDecorations);

            this.AddToGeneratedObjects(this.generatedDecorator.transform);
        }

        /// <summary>
        /// Moves the object to this previewer's position, then reparents it while keeping that
        /// world position.
        /// </summary>
        private void AddToGeneratedObjects(Transform childToAdd)
        {
            childToAdd.transform.position = this.transform.position;
            childToAdd.SetParent(this.GeneratedChildrenContainer, true);
        }

        /// <summary>
        /// Goes through the property, which first creates the container if it is missing.
        /// </summary>
        private void ClearGeneratedChildren()
        {
            this.GeneratedChildrenContainer.DestroyChildrenImmediate();
        }
    }
}
