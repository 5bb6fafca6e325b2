/*
 * Groups rooms into room sets, each with its own weather, ambience sounds, player buff, music and
 * compiled height and surface markup maps, and swaps those effects when the current room moves
 * from one set to another. A zone becomes ready in one of two ways. BuildPlacedZone works on rooms
 * already wired into the serialized sets. Build starts a chain of coroutines that spawns a
 * blueprint grid of rooms and then cave rooms, and afterwards generates tiles, collision and
 * decoration for each set. The coroutines report progress through shared boolean flags and
 * built-room fields, which the parent coroutine polls once per frame. Both paths finish with
 * CacheAllRooms, BuildPortalDirectory and SpawnSinkholeDoors, in that order, before IsZoneBuilt
 * becomes true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Profiling;
using MelbeTiaGames.Tools;
using System.Diagnostics;

/// <summary>
/// Runtime entry points are SetCurrentRoom, which switches room-set effects, and the point lookups,
/// which search AllRooms and so only work after CacheAllRooms has run.
/// </summary>
public class Zone : RBMonoBehaviour
{
    /// <summary>
    /// A group of rooms that share environment settings. Serialized sets are edited in the
    /// inspector, while BuildAsync and SetUpInEditor create them in code.
    /// </summary>
    [Serializable]
    private class RoomSet
    {
        /// <summary>
        /// Chooses what EnterRoomSet does with music when this set is entered.
        /// </summary>
        public enum MusicAction
        {
            /// <summary>
            /// Zero is the enum default, so a set keeps the current music until a track is assigned
            /// through the MusicTrack setter.
            /// </summary>
            LeaveUnchanged = 0,
            StopMusic,
            PlayNewMusic,
        }

        [SerializeField]
        [BackingFieldTooltip]
        private string name;

        [SerializeField]
        [BackingFieldTooltip]
        private List<Room> rooms;

        [SerializeField]
        [BackingFieldTooltip]
        private List<SoundEffect> ambiences;

        [SerializeField]
        [BackingFieldTooltip]
        private WeatherID weather;

        [SerializeField]
        [BackingFieldTooltip]
        private BuffTemplate buffTemplate;

        [SerializeField]
        [BackingFieldTooltip]
        private MusicAction musicAction;

        /// <summary>
        /// Only read by EnterRoomSet when musicAction is PlayNewMusic, and also by
        /// PlayCurrentRoomSetMusic.
        /// </summary>
        [SerializeField]
        [ConditionalShow("musicAction", false, (int)MusicAction.PlayNewMusic)]
        [BackingFieldTooltip]
        private MusicTrack musicTrack;
        
        /// <summary>
        /// Filled by the build coroutines or by SetUpInEditor. GenerateHeightMaps and the tile
        /// generation in BuildAsync read it.
        /// </summary>
        [SerializeField]
        private CompiledHeightMarkupMap compiledHeightMarkupMap;

        [SerializeField]
        private CompiledSurfaceMarkupMap compiledSurfaceMarkupMap;

        /// <summary>
        /// The lists start empty so that build code can add rooms to a set made in code right away.
        /// </summary>
        public RoomSet()
        {
            this.rooms = new List<Room>();
            this.ambiences = new List<SoundEffect>();
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public List<Room> Rooms
        {
            get { return this.rooms; }
        }

        public List<SoundEffect> Ambiences
        {
            get { return this.ambiences; }
        }

        public WeatherID Weather
        {
            get { return this.weather; }
            set { this.weather = value; }
        }

        public BuffTemplate BuffTemplate
        {
            get { return this.buffTemplate; }
            set { this.buffTemplate = value; }
        }

        public MusicTrack MusicTrack
        {
            get { return this.musicTrack;  }
            // Assigning a track also switches the action to PlayNewMusic, so every set built in
            // code plays its track when it is entered.
            set
            {
                this.musicTrack = value;
                this.musicAction = MusicAction.PlayNewMusic;
            }
        }

        public MusicAction MusicActionOnEnter
        {
            get { return this.musicAction; }
        }

        /// <summary>
        /// Bounding box of the set's rooms in world units. The minimum corner comes from room
        /// positions and the maximum from position plus Size. Example: rooms at (0,0) and (10,0),
        /// each of size (10,8), give xMin 0, xMax 20, yMin 0, yMax 8, so the result is
        /// Rect(0,0,20,8).
        /// </summary>
        public Rect SizeRect
        {
            get
            {
                // A set with no rooms reports a zero rect, so anything placed at its min corner
                // lands at the origin.
                if(this.rooms == null || this.rooms.Count == 0)
                {
                    return Rect.zero;
                }

                float xMax = 0f;
                float yMax = 0f;
                float xMin = float.MaxValue;
                float yMin = float.MaxValue;
                foreach (Room room in this.rooms)
                {
                    xMin = Mathf.Min(xMin, room.transform.position.x);
                    yMin = Mathf.Min(yMin, room.transform.position.y);

                    xMax = Mathf.Max(xMax, room.transform.position.x + room.Size.x);
                    yMax = Mathf.Max(yMax, room.transform.position.y + room.Size.y);
                }

                // The second argument to Rect here is a width and height, the extent from the
                // minimum corner to the maximum corner.
                return new Rect(new Vector2(xMin, yMin), new Vector2(xMax - xMin, yMax - yMin));
            }
        }

        public CompiledHeightMarkupMap CompiledHeightMarkupMap
        {
            get { return this.compiledHeightMarkupMap; }
            set { this.compiledHeightMarkupMap = value; }
        }

        public CompiledSurfaceMarkupMap CompiledSurfaceMarkupMap
        {
            get { return this.compiledSurfaceMarkupMap; }
            set { this.compiledSurfaceMarkupMap = value; }
        }

        /// <summary>
        /// Has no SerializeField, and in this class only BuildAsync sets it. Tile generation,
        /// border generation and decoration read it.
        /// </summary>
        public BiomeInfo BiomeInfo { get; set;}
    }
    
    [SerializeField]
    private SaveGameKey beatsUnlockedKey;
    
    [SerializeField]
    [BackingFieldTooltip]
    private bool hideMinimap;
    
    [SerializeField]
    [BackingFieldTooltip]
    private List<RoomSet> roomSets;

    [SerializeField]
    private CloudParticles cloudParticles;

    [SerializeField]
    [Tooltip("Reference to the component that renders environment shadows for the zone.")]
    private EnvironmentShadows environmentShadows;
    /// <summary>
    /// Exterior rooms indexed [x, y] by local grid coordinate. A cell stays null where the
    /// blueprint has no room or no prefab matches.
    /// </summary>
    private Room[,] builtRooms;
    private HeightMap heightmap;
    private List<Room> allRooms;
    private BuffMaintainer zoneBuffMaintainer;
    private PortalDirectory portalDirectory;
    /// <summary>
    /// The room most recently passed to SetCurrentRoom. It is null until then.
    /// </summary>
    private Room currentRoom;    
    /// <summary>
    /// Completion flags and result fields shared between BuildAsync and the coroutines it starts.
    /// Each child resets its flag at the start and sets it at the end, while the parent waits on
    /// it.
    /// </summary>
    private bool isZoneExteriorBuilt;
    private List<Room> builtZoneExterior;
    /// <summary>
    /// Zone-wide maps sized by BuildZoneExterior. BuildRoomGrid writes every exterior room into
    /// them at that room's tile offset.
    /// </summary>
    private CompiledHeightMarkupMap builtHeightMarkupMap;
    private CompiledSurfaceMarkupMap builtSurfaceMarkupMap;
    private bool areCaveHolesBuilt;
    /// <summary>
    /// Parallel lists: entry i in each of the three belongs to the same cave.
    /// </summary>
    private List<Room> builtCaveHoles;
    private List<CompiledHeightMarkupMap> builtCaveHeightMaps;
    private List<CompiledSurfaceMarkupMap> builtCaveSurfaceMaps;
    private bool areRoomsBuilt;
    
    /// <summary>
    /// True when the room-set list is null or has no entries.
    /// </summary>
    public bool ZoneRoomSetIsEmpty
    {
        get { return this.RoomSets.IsNullOrEmpty(); }
    }

    public bool HideMinimap
    {
        get { return this.hideMinimap; }
    }

    public List<Room> AllRooms
    {
        get { return this.allRooms; }
    }

    /// <summary>
    /// True only once the zone is built and every non-null room is created and reports that its
    /// children have started. It is false while an async build is running.
    /// </summary>
    public bool RoomsHaveStarted
    {
        get
        {
            if (!this.IsZoneBuilt)
            {
                return false;
            }

            foreach(Room r in this.AllRooms)
            {
                if(r == null)
                {
                    string.Format("Zone Manager encountered null room in list of Zone's rooms. Skipping it.Is a null room wired up on the zone [{0}]?", this.name);
                    // Null entries are skipped, so they do not keep the zone from counting as
                    // started.
                    continue;
                }
                
                if (!r.IsCreated)
                {
                    return false;
                }

                if (!r.ChildrenHaveStarted)
                {
                    return false;
                }
            }

            return true;
        }
    }

    private List<RoomSet> RoomSets
    {
        get { return this.roomSets; }
    }

    public PortalDirectory PortalDirectory
    {
        get { return this.portalDirectory; }
    }

    /// <summary>
    /// Set to false at the start of BuildAsync and to true at the end of either build path.
    /// </summary>
    private bool IsZoneBuilt { get; set; }

    /// <summary>
    /// Produces one heightmap per room set, offset to the set's SizeRect minimum corner. A set with
    /// no rooms gets a zero offset.
    /// </summary>
    public List<HeightMap> GenerateHeightMaps()
    {
        List<HeightMap> maps = new List<HeightMap>();
        foreach (RoomSet roomSet in this.RoomSets)
        {
            Vector2 offset = roomSet.SizeRect.position;
            maps.Add(new CompiledHeightMarkupMapBasedHeightmap(offset, roomSet.CompiledHeightMarkupMap));
        }

        return maps;
    }

    /// <summary>
    /// Synchronous build for rooms already placed in roomSets. The directory is assigned to door
    /// spawners before they spawn doors, and the flag is set last.
    /// </summary>
    public void BuildPlacedZone()
    {
        this.CacheAllRooms();
        this.BuildPortalDirectory();
        this.SpawnSinkholeDoors();
        this.IsZoneBuilt = true;
    }

    /// <summary>
    /// An empty blueprint returns at once and leaves IsZoneBuilt as it was. Otherwise the build
    /// runs over many frames, so callers should poll RoomsHaveStarted rather than assume the rooms
    /// exist on return.
    /// </summary>
    public void Build(RoomGridBlueprint roomGrid, Vector2Int worldmapOrigin)
    {
        if (roomGrid == RoomGridBlueprint.Empty)
        {
            return;
        }
        
        this.StartCoroutine(this.BuildAsync(roomGrid, worldmapOrigin));
    }

    /// <summary>
    /// Builds the portal directory. Call after all the zone's Rooms have been Awoken
    /// to avoid race conditions and null references.
    /// </summary>
    public void BuildPortalDirectory()
    {
        // Each call replaces the previous directory object. Portals added below are pointed at the
        // new one.
        this.portalDirectory = new PortalDirectory();        

        List<Portal> portals = new List<Portal>();

        // The search covers the whole scene this zone is in, not only the zone's children. Portals
        // of any other zones in the same scene are therefore gathered as well.
        PortalToPortal[] localPortals = this.gameObject.scene.FindComponentsOfType<PortalToPortal>(true);
        portals.AddRange(localPortals);

        PortalToScene[] sceneExits = this.gameObject.scene.FindComponentsOfType<PortalToScene>(true);
        portals.AddRange(sceneExits);

        PortalToZone[] zoneExits = this.gameObject.scene.FindComponentsOfType<PortalToZone>(true);
        portals.AddRange(zoneExits);

        foreach (Portal p in portals)
        {
            // Portals with an ID of zero or less never enter the directory and keep their current
            // PortalDirectory reference.
            if(p.PortalID <= 0)
            {
                continue;
            }

            // If this portal already has a destination, don't add it to the zone directory.
            // We don't want to override the destination of already established portals which should
            // coming from the SceneExitCache. We should generate these caches in a separate process
            // later once the entire world is built.
            if (p.DestinationPortal != null)
            {
                continue;
            }

            this.portalDirectory.AddPortal(p);
            p.PortalDirectory = this.portalDirectory;
        }

        // Every door spawner in the scene receives this directory. Both build paths call this
        // method before SpawnSinkholeDoors.
        DoorSpawner[] doorSpawners = this.gameObject.scene.FindComponentsOfType<DoorSpawner>(true);
        foreach (var spawner in doorSpawners)
        {
            spawner.PortalDirectory = this.portalDirectory;
        }
    }

    /// <summary>
    /// Spawns doors only from spawners that are not owned by a world object. Owned spawners are
    /// left alone.
    /// </summary>
    private void SpawnSinkholeDoors()
    {
        DoorSpawner[] doorSpawners = this.gameObject.scene.FindComponentsOfType<DoorSpawner>(true);        
        foreach(DoorSpawner doorSpawner in doorSpawners)
        {            
            if (doorSpawner.IsOwnedByAWorldObject())
            {
                continue;
            }

            doorSpawner.SpawnDoor();
        }
    }

    /// <summary>
    /// Each set switches to PlayNewMusic with this track. The change is heard only the next time a
    /// set is entered, because EnterRoomSet is where music is acted on.
    /// </summary>
    public void SetMusicTrackOnAllRoomSets(MusicTrack track)
    {
        foreach (RoomSet roomSet in this.RoomSets)
        {
            roomSet.MusicTrack = track;
        }
    }

    /// <summary>
    /// Updates every set whose Rooms list contains the room. A null room changes nothing.
    /// </summary>
    public void SetMusicTrackOnRoomSetContainingRoom(MusicTrack musicTrack, Room room)
    {
        if(room != null)
        {
            foreach (RoomSet roomSet in this.roomSets)
            {
                if (roomSet.Rooms.Contains(room))
                {
                    roomSet.MusicTrack = musicTrack;
                }
            }
        }
    }

    /// <summary>
    /// Order matters. Exterior rooms come first, then the exterior room set, then cave rooms and
    /// their sets, then the room cache, portals and doors. Tiles, collision and decoration are
    /// built for each set one at a time, and the zone is marked built last.
    /// </summary>
    private IEnumerator BuildAsync(RoomGridBlueprint roomGridBlueprint, Vector2Int worldmapOrigin)
    {
        this.IsZoneBuilt = false;

        // The exterior biome is taken from the blueprint's first biome ID. It supplies buff, music
        // and room size for the generated rooms.
        BiomeInfo exteriorBiome = Singleton<BiomeInfoLibrary>.Instance.GetBiomeInfoForID(roomGridBlueprint.GetFirstBiomeID());
        // The zone's world position is converted to whole tiles by flooring. For example, x = 100
        // with a tile width of 16 gives 6.
        Vector3Int zonePositionInTiles = new Vector3Int(Mathf.FloorToInt(this.transform.position.x / Consts.TileSize.x),
                                                        Mathf.FloorToInt(this.transform.position.y / Consts.TileSize.y),
                                                        0);
        Vector2Int sizeInTiles = this.GetZoneSizeIncludingSinkholes(roomGridBlueprint);

        this.StartCoroutine(this.BuildZoneExterior(zonePositionInTiles, roomGridBlueprint, exteriorBiome, worldmapOrigin));
        // Waits one frame per check until BuildZoneExterior, and through it BuildRoomGrid, has
        // finished.
        while(!this.isZoneExteriorBuilt)
        {
            yield return null;
        }

        // Room Sets
        this.roomSets = new List<RoomSet>();
        RoomSet exteriorRoomSet = new RoomSet();
        string exteriorRoomSetName = "GeneratedRooms";
        // Null grid cells are skipped, so the exterior set holds only the rooms that were actually
        // spawned.
        foreach (Room room in this.builtRooms)
        {
            if(room == null)
            {
                continue;
            }

            exteriorRoomSet.Rooms.Add(room);
        }

        exteriorRoomSet.Name = exteriorRoomSetName;
        exteriorRoomSet.Weather = roomGridBlueprint.WeatherFX;
        exteriorRoomSet.BuffTemplate = exteriorBiome.BuffTemplate;
        // Going through the setter also sets PlayNewMusic for the exterior set.
        exteriorRoomSet.MusicTrack = exteriorBiome.MusicTrack;
        exteriorRoomSet.CompiledHeightMarkupMap = this.builtHeightMarkupMap;
        exteriorRoomSet.CompiledSurfaceMarkupMap = this.builtSurfaceMarkupMap;
        exteriorRoomSet.BiomeInfo = exteriorBiome;
        // The exterior set is always first in the list. Its name is checked later to keep border
        // tiles off it.
        this.RoomSets.Add(exteriorRoomSet);

        // Caves
        BiomeInfo caveBiomeInfo = Singleton<BiomeInfoLibrary>.Instance.GetBiomeInfoForID(BiomeID.Caves);
        this.StartCoroutine(this.BuildCaveHolesForGrid(zonePositionInTiles.GetXY(), roomGridBlueprint, caveBiomeInfo));
        while (!this.areCaveHolesBuilt)
        {
            yield return null;
        }

        // One set per cave, named Caves0, Caves1 and so on. Index i selects matching entries from
        // the three parallel cave lists.
        for(int i = 0; i < builtCaveHoles.Count; i++)
        {
            RoomSet caveRoomSet = new RoomSet();
            caveRoomSet.Rooms.Add(this.builtCaveHoles[i]);
            string caveName = "Caves" + i.ToString();
            caveRoomSet.Name = caveName;
            caveRoomSet.MusicTrack = exteriorBiome.MusicTrack; // Same music as overworld for now.
            caveRoomSet.CompiledHeightMarkupMap = this.builtCaveHeightMaps[i];
            caveRoomSet.CompiledSurfaceMarkupMap = this.builtCaveSurfaceMaps[i];
            caveRoomSet.BiomeInfo = caveBiomeInfo;
            this.RoomSets.Add(caveRoomSet);
        }

        // Runs only after all sets exist, so that AllRooms, and the portal and door searches that
        // follow, include the cave rooms.
        this.CacheAllRooms();
        this.BuildPortalDirectory();
        this.SpawnSinkholeDoors();

        // Build the tilesets before building the World physics
        MasterTileGenerator generator = new MasterTileGenerator();
        generator.DoNotRefreshAfterSync = true;
        
        foreach (RoomSet roomSet in this.RoomSets)
        {
            MasterTilemaps masterTiles = this.CreateMasterTilesContainerAsChild("Tiles_" + roomSet.Name, this.transform);
            // The tile container sits at the set's min corner so that the tiles line up with the
            // rooms' world positions.
            masterTiles.transform.position = roomSet.SizeRect.min;
            generator.OutputMasterTilesFromMarkupMaps(ref masterTiles, roomSet.CompiledHeightMarkupMap, roomSet.CompiledSurfaceMarkupMap, roomSet.BiomeInfo);
            masterTiles.RefreshAllTilesAsync();

            // Collision and decoration must wait until the asynchronous tile refresh finishes, one
            // frame per check.
            while (masterTiles.IsRefreshingTiles)
            {
                yield return null;
            }

            // Physics
            masterTiles.AssignBiome(roomSet.BiomeInfo);
            masterTiles.GenerateCollision();

            // Border tiles are generated only for cave sets, around the bounds of each cave's
            // compiled height map.
            if(roomSet.Name != exteriorRoomSetName)
            {               
                masterTiles.GenerateBorderTiles(roomSet.CompiledHeightMarkupMap.Bounds, roomSet.BiomeInfo.Borders.BorderHeight, 2);
            }
            
            // Decoration
            int seed = UnityEngine.Random.Range(0, 10000);
            // The cap scales with room count at 60 per room. For example, a set of 12 rooms gets
            // 720.
            int softCapForZRengeItems = roomSet.Rooms.Count * 60;
            RoomDecorator decorator = RoomDecorator.CreateAndPopulateDecorationContainer(roomSet.SizeRect.min, seed, masterTiles, roomSet.BiomeInfo,softCapForZRengeItems);
            decorator.name = "RoomDecorator " + roomSet.Name;
            decorator.transform.SetParent(this.transform, true);

            // The next set is not started until this set's decoration reports completion.
            while (!decorator.IsDecorationComplete)
            {
                yield return null;
            }
        }

        this.IsZoneBuilt = true;
        yield return null;
    }

    /// <summary>
    /// Bundles the inputs for BuildRoomGrid. The constructor supplies the standard tile and room
    /// sizes, and BuildZoneExterior overrides the room size with the biome's value.
    /// </summary>
    private class MultiRoomBuildingConfig
    {
        public MultiRoomBuildingConfig()
        {
            this.TileSize = Consts.TileSize;
            this.RoomSizeInTiles = Room.StandardSize;
        }

        public Transform Parent { get; set; }

        public WorldmapCoordinate OriginCoordinate { get; set; }

        public Vector3Int WorldPositionInTiles { get; set; }

        public Vector2 TileSize { get; set; }

        public Vector2Int RoomSizeInTiles { get; set; }

        public RoomGridBlueprint RoomGridBlueprint { get; set; }
    }

    /// <summary>
    /// Spawns the exterior grid, links rooms, builds enemy boundaries and then raises
    /// isZoneExteriorBuilt. BuildAsync waits on that flag.
    /// </summary>
    private IEnumerator BuildZoneExterior(Vector3Int originInTiles, RoomGridBlueprint roomGridBlueprint, BiomeInfo exteriorBiome, Vector2Int worldmapOrigin)
    {
        this.isZoneExteriorBuilt = false;
        this.builtZoneExterior = new List<Room>();
        

        MultiRoomBuildingConfig roomBuilderConfig = new MultiRoomBuildingConfig();
        roomBuilderConfig.Parent = this.transform;
        roomBuilderConfig.RoomSizeInTiles = exteriorBiome.StandardRoomSizeInTiles;
        roomBuilderConfig.OriginCoordinate = new WorldmapCoordinate(0, worldmapOrigin);
        roomBuilderConfig.WorldPositionInTiles = originInTiles;
        roomBuilderConfig.RoomGridBlueprint = roomGridBlueprint;

        // The map size in tiles is room size times grid dimensions. For example, 20×12-tile rooms
        // in a 3×2 grid give a 60×24 map.
        this.builtHeightMarkupMap = new CompiledHeightMarkupMap(Vector2Int.Scale(roomBuilderConfig.RoomSizeInTiles, roomGridBlueprint.Dimensions));
        this.builtSurfaceMarkupMap = new CompiledSurfaceMarkupMap(this.builtHeightMarkupMap.Size);

        // Zero padding makes adjacent rooms touch edge to edge.
        this.StartCoroutine(this.BuildRoomGrid(roomBuilderConfig, Vector2Int.zero, exteriorBiome));

        while (!this.areRoomsBuilt)
        {
            yield return null;
        }

        //Sewn the rooms together
        foreach(RoomGridBlueprint.LinkedIndeces links in roomGridBlueprint.AllRoomLinks)
        {
            if (this.builtRooms.PointIsInBounds(links.LinkA) && this.builtRooms.PointIsInBounds(links.LinkB))
            {
                this.builtRooms.GetValue(links.LinkA).LinkedRooms.Add(this.builtRooms.GetValue(links.LinkB));
            }
        }

        // Runs after linking, because boundaries are sized from each room's linked bounds.
        this.CreateEnemyBoundariesForRooms(this.builtRooms);

        foreach (Room room in this.builtRooms)
        {
            this.builtZoneExterior.Add(room);
        }

        this.isZoneExteriorBuilt = true;
        yield return null;
    }

    /// <summary>
    /// Creates one edge-collider rectangle per group of linked rooms. The visited list stops later
    /// members of a group from getting a second collider.
    /// </summary>
    private void CreateEnemyBoundariesForRooms(Room[,] rooms)
    {
        List<Room> visitedRooms = new List<Room>();
        foreach (Room currentRoom in rooms)
        {
            if(currentRoom == null)
            {
                continue;
            }

            if (visitedRooms.Contains(currentRoom))
            {
                continue;
            }
                        
            Rect localLinkedBounds = currentRoom.GetLinkedBounds();

            // Create a new collider.
            GameObject boundaryGO = new GameObject(currentRoom.name + "_EnemyCollider");
            // The collider object sits at the room's camera-bounds corner and is parented under
            // its room container. The edge points below are offsets from that corner.
            boundaryGO.transform.position = currentRoom.CameraBounds.position;
            boundaryGO.transform.SetParent(currentRoom.RoomContainer);
            boundaryGO.layer = 22;

            EdgeCollider2D edgeCollider = boundaryGO.AddComponent<EdgeCollider2D>();
            // A closed loop that traces the linked bounds: (0,0), then (0,h), then (w,h), then
            // (w,0), and back to (0,0).
            edgeCollider.points = new Vector2[] {   Vector2.zero,
                                                    Vector2.up * localLinkedBounds.height,
                                                    Vector2.Scale(Vector2.one, localLinkedBounds.size),
                                                    Vector2.right * localLinkedBounds.width,
                                                    Vector2.zero };

            List<Room> linkedRooms = currentRoom.GetFullyLinkedRooms();
            visitedRooms.AddRange(linkedRooms);
        }
    }

    /// <summary>
    /// Spawns the cave room, if any, for each grid cell and compiles a separate height map and
    /// surface map for each. It spawns at most one cave per frame.
    /// </summary>
    private IEnumerator BuildCaveHolesForGrid(Vector2Int originInTiles, RoomGridBlueprint roomGridBlueprint, BiomeInfo biome)
    {
        this.areCaveHolesBuilt = false;
        this.builtCaveHoles = new List<Room>();
        this.builtCaveHeightMaps = new List<CompiledHeightMarkupMap>();
        this.builtCaveSurfaceMaps = new List<CompiledSurfaceMarkupMap>();
        
        // Cave positioning
        Vector2Int caveOffsetInTiles = new Vector2Int(0, (roomGridBlueprint.Dimensions.y + 1) * Room.StandardSize.y);
        // Each cave cell is spaced two standard rooms plus 2 tiles of padding apart. With 20×12
        // rooms the stride is 42×26 tiles, so cell (1,0) sits 42 tiles right of the cave origin.
        Vector2Int maxCaveSizeInTiles = Vector2Int.Scale(Room.StandardSize, Vector2Int.one * 2);
        Vector2Int cavePaddingInTiles = new Vector2Int(2, 2);
        
        for (int row = roomGridBlueprint.Dimensions.y - 1; row >= 0; row--)
        {
            for (int col = roomGridBlueprint.Dimensions.x - 1; col >= 0; col--)
            {
                Vector2Int localCoordinate = new Vector2Int(col, row);
                RoomBlueprint room = roomGridBlueprint.GetCaveBlueprintForRoomByLocalCoordinate(localCoordinate);
                // A cell is skipped when it has no cave blueprint, no matching prefab, or a room
                // info whose primary category is Null.
                if(room == RoomBlueprint.Null)
                {
                    continue;
                }
                
                Room roomForSpawn = Singleton<RoomPrefabLibrary>.Instance.FindRoomForRoomInfo(room.RoomInfo);
                if (roomForSpawn == null)
                {
                    continue;
                }
                
                if (room.RoomInfo.PrimaryCategory == RoomInfo.Category.Null)
                {
                    continue;
                }

                Vector2Int localPosInTilesInt = Vector2Int.Scale(localCoordinate, maxCaveSizeInTiles + cavePaddingInTiles);
                Vector2Int worldPositionInTiles = originInTiles + caveOffsetInTiles + localPosInTilesInt;
                Vector3Int worldPositionInPixels = Vector2Int.Scale(worldPositionInTiles, Consts.TileSize).ToVector3Int();

                // Instantiate
                Room instantiatedRoom = roomForSpawn.CreateInstance(WorldmapCoordinate.NotOnMap, worldPositionInPixels, room, biome);
                // Extraction needs the room fully created, so the loop waits one frame per check.
                while (!instantiatedRoom.IsCreated)
                {
                    yield return null;
                }

                // Extract decoration data from the room to build the zone.
                CompiledHeightMarkupMap compiledHeightMap = new CompiledHeightMarkupMap(instantiatedRoom.SizeInTiles);
                // Each cave map carries its world origin in tiles and is extracted with a zero
                // offset, so its contents are local to the cave.
                compiledHeightMap.Origin = worldPositionInTiles;
                instantiatedRoom.ExtractHeightmap(room.ExitsForReal, Vector3Int.zero, ref compiledHeightMap);

                CompiledSurfaceMarkupMap compiledSurfaceMap = new CompiledSurfaceMarkupMap(instantiatedRoom.SizeInTiles);
                compiledSurfaceMap.Origin = worldPositionInTiles;
                instantiatedRoom.ExtractSurfacemarkup(room.ExitsForReal, room.PrimaryPath, Vector3Int.zero, ref compiledSurfaceMap);
                
                this.builtCaveHoles.Add(instantiatedRoom);
                this.builtCaveHeightMaps.Add(compiledHeightMap);
                this.builtCaveSurfaceMaps.Add(compiledSurfaceMap);
                instantiatedRoom.transform.SetParent(this.transform, true);

                yield return null;
            }
        }

        this.areCaveHolesBuilt = true;
        yield return null;
    }

    /// <summary>
    /// Spawns every blueprint room in the grid, placing each at its grid slot, and writes each room
    /// into the shared markup maps. Work is time-sliced so that one frame does not run long.
    /// </summary>
    private IEnumerator BuildRoomGrid(MultiRoomBuildingConfig config, Vector2Int paddingInTiles, BiomeInfo biome)
    {
        this.areRoomsBuilt = false;
        
        this.builtRooms = new Room[config.RoomGridBlueprint.Dimensions.x, config.RoomGridBlueprint.Dimensions.y];
        Vector3 originPosition = Vector3.Scale(config.WorldPositionInTiles, config.TileSize);

        Stopwatch watch = new Stopwatch();
        float maxMillisecondsSpentWithoutYielding = 100f;
        // A 100 ms budget converted to stopwatch ticks. For example, a frequency of 10,000,000
        // gives 1,000,000 ticks. The budget is checked before each cell, so one cell can overrun
        // it.
        long maxTicksSpentWithoutYielding = (long)(Stopwatch.Frequency * maxMillisecondsSpentWithoutYielding / 1000f);
        watch.Restart();
        for (int row = config.RoomGridBlueprint.Dimensions.y - 1; row >= 0; row--)
        {
            for (int col = config.RoomGridBlueprint.Dimensions.x - 1; col >= 0; col--)
            {
                if (watch.ElapsedTicks >= maxTicksSpentWithoutYielding)
                {
                    yield return null;
                    watch.Restart();
                }

                // Instantiate the new room
                Vector2Int localCoordinate = new Vector2Int(col, row);
                RoomBlueprint desiredRoom = config.RoomGridBlueprint.GetBlueprintByLocalCoordinate(new Vector2Int(col, row));
                if(desiredRoom == RoomBlueprint.Null)
                {
                    continue;
                }
                
                Room roomForSpawn = Singleton<RoomPrefabLibrary>.Instance.FindRoomForRoomInfo(desiredRoom.RoomInfo);
                if(roomForSpawn == null)
                {
                    continue;
                }

                // The tile offset is room size times grid coordinate plus padding times
                // coordinate. With 20×12 rooms, zero padding and cell (2,1), this gives (40,12,0).
                Vector3Int relativePosInTiles = Vector2Int.Scale(config.RoomSizeInTiles, localCoordinate).ToVector3Int();
                Vector2Int localPosInTilesInt = Vector2Int.Scale(paddingInTiles, localCoordinate);
                relativePosInTiles += localPosInTilesInt.ToVector3Int();
                Vector3 posInPixelsFloat = Vector3.Scale(relativePosInTiles, config.TileSize);
                TopDown2DVector localPosTopDown = new TopDown2DVector(posInPixelsFloat);
                // Shifts the room up by the height of its Z layer, so that raised rooms appear
                // higher on screen.
                localPosTopDown += (TopDown2DVector.Up * WorldPhysics.GetHeightForLayer(desiredRoom.RoomZ));
                posInPixelsFloat = localPosTopDown.WorldSpaceVector;

                // Keeps the origin's layer index and offsets its coordinate by the local cell.
                WorldmapCoordinate desiredCoordinate = new WorldmapCoordinate(config.OriginCoordinate.LayerIndex, config.OriginCoordinate.Coordinate + localCoordinate);
                Room instantiatedRoom = roomForSpawn.CreateInstance(desiredCoordinate, originPosition + posInPixelsFloat, desiredRoom, biome, true);
                while (!instantiatedRoom.IsCreated)
                {
                    yield return null;
                }

                // Surface markup is written at the ground-level tile position, before the Z offset
                // below is added.
                instantiatedRoom.ExtractSurfacemarkup(desiredRoom.ExitsForReal, desiredRoom.PrimaryPath, config.WorldPositionInTiles + relativePosInTiles, ref this.builtSurfaceMarkupMap);
                
                relativePosInTiles.z += desiredRoom.RoomZ; // extrude from the ground for placement, but hide the offset from the heightmap.
                instantiatedRoom.ExtractHeightmap(desiredRoom.ExitsForReal, config.WorldPositionInTiles + relativePosInTiles, ref this.builtHeightMarkupMap);
                
                this.builtRooms.SetValueAtXY(localCoordinate, instantiatedRoom);
                instantiatedRoom.transform.SetParent(config.Parent, true);
            }
        }

        this.areRoomsBuilt = true;
        yield return null;
    }

    /// <summary>
    /// WORKFLOW: Set up the editor. This is meant to be called before Awake(), only when setting the fields
    /// in the editor using EZEditor
    /// </summary>
    public void SetUpInEditor(IEnumerable<Room> rooms, List<CompiledHeightMarkupMap> compiledHeightMaps, WeatherID weather, BuffTemplate buffTemplate)
    {
        if(this.roomSets == null)
        {
            this.roomSets = new List<RoomSet>();
        }

        if(rooms == null)
        {
            return;
        }

        this.roomSets.Clear();

        for(int i = 0; i < rooms.Count(); i++)
        {
            Room room = rooms.ElementAt(i);
            RoomSet newRoomSet = new RoomSet();
            newRoomSet.Name = room.name;
            newRoomSet.Weather = weather;
            newRoomSet.BuffTemplate = buffTemplate;
            newRoomSet.Rooms.Add(room);

            if (i < compiledHeightMaps.Count)
            {
                newRoomSet.CompiledHeightMarkupMap = compiledHeightMaps[i];
            }

            this.RoomSets.Add(newRoomSet);
        }
    }

    /// <summary>
    /// Returns the first room in AllRooms order whose area contains the point. It returns null when
    /// nothing matches or the rooms have not been cached.
    /// </summary>
    public Room GetRoomContainingPoint(TopDown2DVector topDownPoint)
    {
        if (this.AllRooms != null)
        {
            foreach (Room room in this.AllRooms)
            {
                if (room.IsPointInsideRoom(topDownPoint))
                {
                    return room;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the room who's Camera Bounds contain the specified world point.
    /// </summary>
    /// <param name="worldPoint">World point.</param>
    public Room GetRoomWithCameraPositionContainingPoint(Vector3 worldPoint)
    {
        foreach (Room room in this.AllRooms)
        {
            if (room.CameraBounds.Contains(worldPoint))
            {
                return room;
            }
        }

        return null;
    }
   

    /// <summary>
    /// Sets the current room. This should only be called by the RoomManager,
    /// because the RoomManager coordinates when rooms need to be switched.
    /// </summary>
    /// <param name="desiredRoom">Desired room.</param>
    public void SetCurrentRoom(Room desiredRoom)
    {
        if (this.currentRoom != desiredRoom)
        {
            // SingleOrDefault throws if a room appears in more than one set. Each room must
            // therefore belong to at most one set. A null or unlisted room maps to a null set.
            RoomSet oldRoomSet = this.FindRoomSetThatContainsRoom(this.currentRoom);
            RoomSet newRoomSet = this.FindRoomSetThatContainsRoom(desiredRoom);

            if(oldRoomSet != newRoomSet)
            {
                this.ExitRoomSet(oldRoomSet);
                this.EnterRoomSet(newRoomSet);
            }
        }

        this.currentRoom = desiredRoom;
    }

    /// <summary>
    /// A null set, meaning a room that belongs to no set, changes nothing on entry.
    /// </summary>
    private void EnterRoomSet(RoomSet roomSet)
    {
        if (roomSet == null)
        {
            return;
        }

        this.PlayAmbiencesForRoomSet(roomSet);

        if(this.cloudParticles != null)
        {
            this.cloudParticles.InitializeForSize(roomSet.SizeRect);
        }

        this.PlayWeatherEffectsForRoomSet(roomSet);

        this.ApplyEnvironmentBuffForRoomSet(roomSet);
        
        switch (roomSet.MusicActionOnEnter)
        {

            case RoomSet.MusicAction.PlayNewMusic:
                // A track that is already playing is left running rather than restarted.
                if (!Singleton<MusicManager>.Instance.IsPlayingTrack(roomSet.MusicTrack))
                {
                    Singleton<MusicManager>.Instance.StopMusic(1f);
                    Singleton<MusicManager>.Instance.PlayMusic(roomSet.MusicTrack);
                }
                break;

            case RoomSet.MusicAction.StopMusic:
                Singleton<MusicManager>.Instance.StopMusic(1f);
                break;

            case RoomSet.MusicAction.LeaveUnchanged:
            default:
                break;
        }
    }

    /// <summary>
    /// Plays the current set's track without checking its MusicAction.
    /// </summary>
    public void PlayCurrentRoomSetMusic()
    {
        RoomSet roomSet = this.FindRoomSetThatContainsRoom(this.currentRoom);
        if (roomSet.MusicTrack != null)
        {
            Singleton<MusicManager>.Instance.PlayMusic(roomSet.MusicTrack);
        }
    }

    /// <summary>
    /// Weather and clouds are not reset here. The next EnterRoomSet replaces them through
    /// PlayWeatherEffect.
    /// </summary>
    private void ExitRoomSet(RoomSet roomSet)
    {
        this.StopAmbiencesForRoomSet(roomSet);
        this.RemoveEnvironmentBuffForRoomSet(roomSet);
    }
    
    /// <summary>
    /// Cloud particles are enabled only for the Clouds weather and disabled for every other value.
    /// </summary>
    public void PlayWeatherEffect(WeatherID weather)
    {
        Singleton<CameraManager>.Instance.EnableWeatherEffect(weather);

        if (this.cloudParticles != null)
        {
            this.cloudParticles.SetEnabled(weather == WeatherID.Clouds);
        }
    }

    public void StopWeather()
    {
        Singleton<CameraManager>.Instance.EnableWeatherEffect(WeatherID.None);

        if (this.cloudParticles != null)
        {
            this.cloudParticles.SetEnabled(false);
        }
    }

    /// <summary>
    /// Guarantees a non-null roomSets list for zones serialized without one.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        if (this.roomSets == null)
        {
            this.roomSets = new List<RoomSet>();
        }
    }

    /// <summary>
    /// Caches all rooms into one big list.
    /// </summary>
    private void CacheAllRooms()
    {
        if(this.allRooms == null)
        {
            this.allRooms = new List<Room>();
        }
        else
        {
            this.allRooms.Clear();
        }

        foreach (RoomSet roomSet in this.RoomSets)
        {
            if (roomSet.Rooms == null || roomSet.Rooms.Count <= 0)
            {
                continue;
            }

            this.allRooms.AddRange(roomSet.Rooms);
        }
    }

    /// <summary>
    /// The new object keeps its local transform under the parent. The caller sets its world
    /// position afterwards.
    /// </summary>
    private MasterTilemaps CreateMasterTilesContainerAsChild(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<MasterTilemaps>();
    }
    
    /// <summary>
    /// Calculate the size of the full zone include it's surrounding sinkholes
    /// </summary>
    /// <returns>The size.</returns>
    private Vector2Int GetZoneSizeIncludingSinkholes(RoomGridBlueprint roomGrid)
    {
        return Vector2Int.Scale(roomGrid.Dimensions * 4, Room.StandardSize);
    }

    private RoomSet FindRoomSetThatContainsRoom(Room room)
    {
        return this.RoomSets.SingleOrDefault(rs => rs.Rooms.Contains(room));
    }

    /// <summary>
    /// Handles for every ambience started through EnterRoomSet. They are shared across sets rather
    /// than stored per set.
    /// </summary>
    private List<SoundInstance> playingAmbiences = new List<SoundInstance>();
    private void PlayAmbiencesForRoomSet(RoomSet roomSet)
    {
        if (roomSet != null)
        {
            if (roomSet.Ambiences.IsNullOrEmpty())
            {
                return;
            }

            foreach(var ambience in roomSet.Ambiences)
            {
                this.playingAmbiences.Add(Singleton<SoundManager>.Instance.PlaySound2D(ambience));
            }
        }
    }

    private void StopAmbiencesForRoomSet(RoomSet roomSet)
    {
        // Every tracked ambience is stopped and the list cleared, whichever set is passed in.
        foreach(var ambience in this.playingAmbiences)
        {
            ambience.Stop();
        }

        this.playingAmbiences.Clear();
    }

    private void PlayWeatherEffectsForRoomSet(RoomSet roomSet)
    {
        if (roomSet != null)
        {
            this.PlayWeatherEffect(roomSet.Weather);
        }
    }

    /// <summary>
    /// A maintainer is created only when none exists, so at most one environment buff runs at a
    /// time. It applies the set's buff template to player 0's hero every 0.25 seconds.
    /// </summary>
    private void ApplyEnvironmentBuffForRoomSet(RoomSet roomSet)
    {
        // This is very simple for now, because it assumes the entire Zone will be one
        // "RoomSet". This is either a hack to get around making RoomSet worknig right now,
        // or planned architecture. Doesn't matter either way for now. RoomSets are stupid.
        // Probably will just get rid of them.
        if (this.zoneBuffMaintainer == null && roomSet != null && roomSet.BuffTemplate != null)
        {
            Hero hero = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();
            if (hero != null)
            {
                var config = new BuffMaintainer.Config
                {
                    ApplicationInterval = 0.25f,
                    BuffsToApply = new[] { roomSet.BuffTemplate },
                    RemoveBuffsWhenFinished = true,
                };

                List<BuffUser> targets = new List<BuffUser>() { hero.BuffUser };
                this.zoneBuffMaintainer = BuffMaintainer.CreateInstance(base.gameObject, config, targets);
            }
        }
    }

    /// <summary>
    /// The maintainer is removed only when the set being left has a buff template and player 0
    /// still has a Hero component.
    /// </summary>
    private void RemoveEnvironmentBuffForRoomSet(RoomSet roomSet)
    {
        // Assume everything is in one roomset, so all rooms will have the same buff.
        if (roomSet != null && roomSet.BuffTemplate != null)
        {
            Hero hero = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();
            if (hero != null && this.zoneBuffMaintainer != null)
            {
                UnityEngine.Object.Destroy(this.zoneBuffMaintainer);
                this.zoneBuffMaintainer = null;
            }
        }
    }
}
