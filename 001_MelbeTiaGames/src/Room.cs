/*
 * Turns a room prefab plus a generation blueprint into a live room, then manages that room while
 * the game runs. CreateInstance clones the prefab and starts a coroutine on the clone. That
 * coroutine flattens the compiled markup for the chosen openings, builds tiles and decoration,
 * waits for decoration to finish, then sets doors and exit objects, spawns compiled objects, binds
 * portals, and places beat, loot, pruning and points of interest. Initialize and LateInitialize
 * wrap the room in a container, add an exploration trigger and an optional camera target, and
 * disable the room once both IsCreated and ChildrenHaveStarted hold. At runtime the enable, run
 * and enter calls act on every room reachable through LinkedRooms, and the Handle overloads keep
 * the enemy list in step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine.Events;

/// <summary>
/// The Room contains the base data and logic for handling a generalized room that can be generated with doorFlags and a seed.
/// It should always have that exact behaviour, and does not store Irl data
/// </summary>
public class Room : RBMonoBehaviour, IMessageReceiver, INotificationSender
{
    /// <summary>
    /// Static, so one dispatcher serves every Room; SendMsg hands it this room and the struct
    /// message.
    /// </summary>
    private static MelbeTiaGames.StateMachine.MessageDispatcher<Room> dispatcher = new MelbeTiaGames.StateMachine.MessageDispatcher<Room>();

    /// <summary>
    /// Appended to the room's GameObject name to name the exploration trigger object. The leading
    /// space separates the two, so a room named Room01 gets Room01 ExplorationTrigger.
    /// </summary>
    public const string ExplorationTriggerTag = " ExplorationTrigger";
    public const string BoundsTriggerTag = " BoundsTrigger";

    /// <summary>
    /// Tile count that covers 480 by 270 game units, rounded up per axis. For example, with a 16 by
    /// 16 tile size this is 30 by 17, because 270/16 = 16.875 rounds up to 17.
    /// </summary>
    public static readonly Vector2Int StandardSize = new Vector2Int(Mathf.CeilToInt(480.0f/Consts.TileSize.x), Mathf.CeilToInt(270.0f/Consts.TileSize.y));

    // Technical Stuff
    [Header("Automated Values")]
    [ReadOnly]
    [SerializeField]
    private int version = -1;

    /// <summary>
    /// Built lazily by DefaultRoomInfo and shared by all rooms; SourceInfo falls back to it.
    /// </summary>
    private static RoomInfo defaultRoomInfo;
    /// <summary>
    /// Set only by CopyConfigIntoInstance. While it is null, SourceInfo returns DefaultRoomInfo, so
    /// rooms not built from a blueprint get a closed layout.
    /// </summary>
    private RoomInfo spawnedFromInfo;

    [SerializeField]
    private MarkupMapGroup oldMarkup;
    [SerializeField]
    private MarkupMapGroup originalMarkup;
    [SerializeField]
    private Grid gameplayGrid;
    [SerializeField]
    private Tilemap gridGameObjectsTilemap;

    [ReadOnly]
    [SerializeField]
    private CompiledMarkupMapGroup compiledMarkupMapGroup;
    [SerializeField]
    [Tooltip("Prefabs that are compiled into only the data we need to rebuild them.")]
    private CompiledRoomObjectData[] compiledObjects;

    [Header("Prefab References")]
    [SerializeField]
    private List<RelativeDoorMapping> doorMappings;
    [Tooltip("The tiles that this room instance uses. Note these are currently destroyed by Extract function.")]
    private MasterTilemaps environmentTiles;
    [SerializeField]
    private List<ExitSpecificObjectGroup> exitSpecificObjects;

    [Header("Room")]
    [SerializeField]
    [BackingFieldTooltip]
    private RoomAnchor anchor;
    [SerializeField]
    [Tooltip("The color that the camera background should be when inside this room.")]
    private Color backgroundColor;
    [SerializeField]
    [Tooltip("The size of the room in tiles")]
    private Vector2Int sizeInTiles = StandardSize;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    [Tooltip("The lightness of the room, where 0 is completely dark")]
    private float lightness = 1.0f;
    [SerializeField]
    [Tooltip("The SoundInstances to control when entering/exiting the room.")]
    private SoundInstance[] soundsToControl;
    [SerializeField]
    [Tooltip("Stops any currently-playing music when entering this Room.")]
    private bool stopMusicOnEntry;
    [SerializeField]
    [Tooltip("Play sounds on enable.")]
    private bool playSoundsOnEnable;
    [SerializeField]
    [Tooltip("Flag as true to have the Room share camera focus with the hero.")]
    private bool isCameraTarget;
    [SerializeField]
    [Tooltip("Flag as true to have the Room engage AI/Enemies when the Room runs.")]
    private bool autoEngageEnemies = true;
    [SerializeField]
    [BackingFieldTooltip]
    private Sprite minimapUnexploredSprite;
    [SerializeField]
    [BackingFieldTooltip]
    private Sprite minimapExploredSprite;

    /// <summary>
    /// Taken from the blueprint. It raises the perspective center by this many extra tile heights.
    /// </summary>
    private int roomZ;

    /// <summary>
    /// Stays NotOnMap until a blueprint setup or a caller assigns WorldCoordinate.
    /// </summary>
    private WorldmapCoordinate worldmapCoordinate = WorldmapCoordinate.NotOnMap;

    // Constructed at runtime
    private Transform cameraTargetOverride;
    /// <summary>
    /// Taken from this GameObject in Initialize. It may be null, and the encounter code checks for
    /// that.
    /// </summary>
    private Encounter encounter;
    /// <summary>
    /// One-way links followed by GetFullyLinkedRooms. A room that only links to this one is not
    /// reached from here.
    /// </summary>
    private List<Room> linkedRooms;
    /// <summary>
    /// Filled in Initialize with GetComponentsInChildren without includeInactive, so only doors
    /// active at that moment are captured. Encounter.SetDoors receives this array.
    /// </summary>
    private Door[] doors;
    /// <summary>
    /// Holds only AI-controlled Badguys characters registered through brain initialization. Entries
    /// are removed when those characters report dying.
    /// </summary>
    private List<Character> enemies;
    /// <summary>
    /// Includes inactive spawners, so SetEnemiesActive reaches all of them.
    /// </summary>
    private EnemySpawner[] enemySpawners;

    /// <summary>
    /// Last engagement state applied. Enemies that finish initializing later are sent this value so
    /// they match the rest of the room.
    /// </summary>
    private bool isEnemyActivityEngaged;
    /// <summary>
    /// Kept so OnDisable can stop the pending delayed sound start.
    /// </summary>
    private Coroutine delayedPlaySoundsCoroutine;
    /// <summary>
    /// Kept so a new SetAIEngagement call or OnDisable can cancel a pending deferred change; the
    /// latest call wins.
    /// </summary>
    private Coroutine delayedEnemyEngageCoroutine;
    /// <summary>
    /// Created in LateInitialize. Once set, Position and blueprint placement use it instead of the
    /// room's own transform.
    /// </summary>
    private Transform roomContainer;
    /// <summary>
    /// Results of flattening for the chosen openings, kept after the tiles are built from them.
    /// </summary>
    private CompiledHeightMarkupMap flattenedHeightMarkup;
    private CompiledSurfaceMarkupMap flattenedSurfaceMarkup;

    public static RoomInfo DefaultRoomInfo
    {
        get
        {
            // Created on first access and reused by every later call.
            if (defaultRoomInfo == null)
            {
                defaultRoomInfo = ScriptableObject.CreateInstance<RoomInfo>();

                // Odd flagging stuff because Foothills == 0
                BiomeID allowedBiomes = BiomeID.Foothills;
                // A ref argument must already be assigned in C#, so the enum is given a starting
                // value before FlagAll changes it in place.
                RBFlagsHelper.FlagAll(ref allowedBiomes);
                defaultRoomInfo.AllowedBiomes = allowedBiomes;

                // Closed openings, so a room with no source info offers no exits to
                // SetupDoorsForExits.
                defaultRoomInfo.Openings = RoomExits.Layouts.Closed;
            }

            return defaultRoomInfo;
        }
    }

    public int Version
    {
        get { return this.version; }
        set { this.version = value; }
    }

    /// <summary>
    /// Created in Initialize. EnemyAdded and EnemyRemoved notifications go out through it.
    /// </summary>
    public NotificationListeners NotificationListeners { get; set; }

    public Grid GameplayGrid
    {
        get { return this.gameplayGrid; }
        set { this.gameplayGrid = value; }
    }

    public Tilemap GridGameObjectsTilemap
    {
        get { return this.gridGameObjectsTilemap; }
        set { this.gridGameObjectsTilemap = value; }
    }

    /// <summary>
    /// Set true only by MarkAsFullyInitialized. EnterUser ignores calls until then, and the
    /// blueprint coroutine disables the room at its end only if this is already true.
    /// </summary>
    public bool ChildrenHaveStarted { get; private set; }
    public Sprite MinimapUnexploredSprite
    {
        get
        {
            return this.minimapUnexploredSprite;
        }
    }

    public Sprite MinimapExploredSprite
    {
        get
        {
            return this.minimapExploredSprite;
        }
    }

    public bool IsEnabled
    {
        get
        {
            return this.isActiveAndEnabled;
        }
    }

    /// <summary>
    /// This is the size of the Room in game units.
    /// </summary>
    /// <value>The size.</value>
    public Vector2 Size
    {
        get
        {
            var size = this.SizeInTiles;
            size.Scale(Consts.TileSize);

            return size;
        }
    }

    public Vector2Int SizeInTiles
    {
        get { return this.sizeInTiles; }
    }

    public RoomInfo SourceInfo
    {
        get
        {
            if (this.spawnedFromInfo == null)
            {
                return Room.DefaultRoomInfo;
            }
            else
            {
                return this.spawnedFromInfo;
            }
        }
    }

    /// <summary>
    /// The top down center raised by the overhead tile count for the room's biome plus the room's height.
    /// </summary>
    public Vector3 CenterInWorldInPerspective
    {
        get
        {
            int overheadTileCount = 2;
            if (this.BiomeID == BiomeID.Forest ||
                this.BiomeID == BiomeID.Mountains ||
                this.BiomeID == BiomeID.Desert)
            {
                overheadTileCount = 1;
            }

            Vector3 heightOffset = Vector3.up * (float)Consts.TileSize.y * (overheadTileCount + roomZ);
            return this.CenterInWorldInTopDown + heightOffset;
        }
    }

    public Rect CameraBounds
    {
        get
        {
            // Regardless of whether the room's actual size is lower, the camera views at least 1 standard room size in each direction
            var effectiveRoomSize = Vector2.Max(this.SizeInTiles, Room.StandardSize);

            var bounds = Vector2.Scale(effectiveRoomSize, Consts.TileSize);
            var halfBounds = bounds * 0.5f;
            // The Vector2 cast gives halfBounds a zero z, so the subtraction leaves z alone, and
            // the Rect constructor keeps only x and y.
            var worldMin = this.CenterInWorldInPerspective - (Vector3)halfBounds;

            return new Rect(worldMin, bounds);
        }
    }

    public Vector3 CenterInWorldInTopDown
    {
        get
        {
            var topDownPosition = new TopDown2DVector(this.Position);

            Vector3 localCenter = new Vector3(this.Size.x / 2.0f, this.Size.y / 2.0f);
            switch (this.Anchor)
            {
                case RoomAnchor.BottomLeft:
                    // BottomLeft: the room extends up and right, so the half-size offset is used
                    // unchanged.
                    localCenter.Scale(Vector3.one);
                    break;
                case RoomAnchor.TopLeft:
                    localCenter.Scale(new Vector3(1.0f, -1.0f, 1.0f));
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            return (Vector3)topDownPosition.GameSpaceXY + localCenter;
        }
    }

    /// <summary>
    /// Prefers the container from LateInitialize. Before that exists it falls back to the room's
    /// own transform.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            if (this.roomContainer != null)
            {
                return this.roomContainer.position;
            }
            else
            {
                return this.transform.position;
            }
        }
    }

    public Encounter Encounter
    {
        get { return this.encounter; }
        protected set { this.encounter = value; }
    }

    /// <summary>
    /// Returns a new array on every call, so changes to the result do not touch the tracked list.
    /// </summary>
    public Character[] Enemies
    {
        get { return this.enemies.ToArray(); }
    }

    public MarkupMapGroup OldMarkup
    {
        get
        {
            return this.oldMarkup;
        }

        set
        {
            this.oldMarkup = value;
        }
    }

    public MarkupMapGroup OriginalMarkupMap
    {
        get
        {
            return this.originalMarkup;
        }

        set
        {
            this.originalMarkup = value;
        }
    }

    public RoomAnchor Anchor
    {
        get { return this.anchor; }
        set { this.anchor = value; }
    }

    /// <summary>
    /// Created on first read, so callers and GetFullyLinkedRooms never see null.
    /// </summary>
    public List<Room> LinkedRooms
    {
        get
        {
            if (this.linkedRooms == null)
            {
                this.linkedRooms = new List<Room>();
            }

            return this.linkedRooms;
        }
        set { this.linkedRooms = value; }
    }

    public Transform RoomContainer
    {
        get { return roomContainer; }
    }

    public CompiledRoomObjectData[] CompiledRoomObjectDatas
    {
        get
        {
            return this.compiledObjects;
        }

        set
        {
            this.compiledObjects = value;
        }
    }

    public CompiledMarkupMapGroup CompiledMarkupMapGroup
    {
        get
        {
            return this.compiledMarkupMapGroup;
        }
        set
        {
            this.compiledMarkupMapGroup = value;
        }
    }

    public float Lightness
    {
        get { return lightness; }
    }


    /// <summary>
    /// Created on first read. The editor helpers and SetupDoodadsForExits rely on this.
    /// </summary>
    public List<ExitSpecificObjectGroup> ExitSpecificObjects
    {
        get
        {
            if (this.exitSpecificObjects == null)
            {
                this.exitSpecificObjects = new List<ExitSpecificObjectGroup>();
            }

            return this.exitSpecificObjects;
        }
    }

    /// <summary>
    /// Set from the blueprint. It drives the overhead tile count and the Digsite boss check.
    /// </summary>
    private BiomeID BiomeID { get; set; }

    private List<RelativeDoorMapping> DoorMappings
    {
        get
        {
            if (this.doorMappings == null)
            {
                this.doorMappings = new List<RelativeDoorMapping>();
            }

            return this.doorMappings;
        }
    }

    public WorldmapCoordinate WorldCoordinate
    {
        get { return this.worldmapCoordinate; }
        set { this.worldmapCoordinate = value; }
    }

    public bool IsCreated { get; private set; }

    /// <summary>
    /// Seeds the shuffle that picks the cave-hole spawn point in BindDoorMappings.
    /// </summary>
    private int DoodadSetupSeed { get; set; }

    /// <summary>
    /// Creates the instance of the Room using the room logic from this prefab and return it.
    /// </summary>
    /// <returns>The instance.</returns>
    /// <param name="position">Position.</param>
    public Room CreateInstance(WorldmapCoordinate worldCoordinate, Vector3 position, RoomBlueprint blueprint, BiomeInfo biome, bool skipEnvironment = false)
    {
        GameObject clone = GameObject.Instantiate(this.gameObject, position, Quaternion.identity);
        Room cloneRoom = clone.GetExpectedComponent<Room>();
        cloneRoom.SetupInstanceFromBlueprintAsync(worldCoordinate, position, blueprint, biome, skipEnvironment);

        return cloneRoom;
    }

    /// <summary>
    /// IsCreated is cleared before the coroutine starts. Unity runs a coroutine synchronously up to
    /// its first yield, so placement, config and environment building happen inside this call.
    /// </summary>
    private void SetupInstanceFromBlueprintAsync(WorldmapCoordinate worldCoordinate, Vector3 position, RoomBlueprint blueprint, BiomeInfo biome, bool skipEnvironment = false)
    {
        this.IsCreated = false;
        StartCoroutine(this.SetupInstanceFromBlueprint(worldCoordinate, position, blueprint, biome, skipEnvironment));
    }

    /// <summary>
    /// The step order matters: gameplay steps run only after decoration completes. Door and exit
    /// objects are set before beat, loot and point-of-interest placement, so filters on active
    /// objects see the final layout.
    /// </summary>
    private IEnumerator SetupInstanceFromBlueprint(WorldmapCoordinate worldCoordinate, Vector3 position, RoomBlueprint blueprint, BiomeInfo biome, bool skipEnvironment = false)
    {
        // A fresh clone normally has no container yet. If LateInitialize has already run, moving
        // the container keeps the room and its trigger together.
        if (this.roomContainer != null)
        {
            this.roomContainer.SetPositionAndRotation(position, Quaternion.identity);
        }
        else
        {
            this.transform.SetPositionAndRotation(position, Quaternion.identity);
        }

        this.BiomeID = blueprint.BiomeID;
        this.roomZ = blueprint.RoomZ;
        this.DoodadSetupSeed = blueprint.DoodadSetupSeed;

        // Replaces inspector background and lightness with the blueprint's RoomInfo values and
        // records it as SourceInfo.
        this.CopyConfigIntoInstance(blueprint.RoomInfo);
        this.WorldCoordinate = worldCoordinate;

        this.ValidateExits(blueprint.ExitsForReal);

        // Also destroys the original markup object, whether or not the environment is skipped.
        this.BuildEnvironmentFromMarkup(blueprint.ExitsForReal, blueprint.PrimaryPath, biome, skipEnvironment);

        if (!skipEnvironment)
        {
            // Decoration is seeded from the blueprint, so the same seed yields the same
            // decoration. The container is reparented under the room and keeps its world position.
            RoomDecorator decorator = RoomDecorator.CreateAndPopulateDecorationContainer(this.Position, blueprint.DecorationSeed, this.environmentTiles, biome);
            decorator.transform.SetParent(this.transform, true);

            // Polls once per frame until the decorator reports it is done.
            while (!decorator.IsDecorationComplete)
            {
                yield return null;
            }
        }

        // Yields one more frame in every case, so gameplay setup never runs in the same frame as
        // CreateInstance, even when the environment is skipped.
        yield return null;

        this.SetupGameplayForExits(blueprint.ExitsForReal);
        this.SpawnObjectsFromCompiledData(blueprint.ExitsForReal);
        this.BindDoorMappings(blueprint.DoorBindings);

        // Runs before DistributeLoot, so the dropper chosen for the beat gets a positive BeatID
        // and is then left alone by the loot pass.
        this.DistributeBeat(blueprint.Loot);
        this.PruneDoodads(blueprint.DoodadSetupSeed);
        this.DistributeLoot(blueprint.Loot);
        this.DistributePointOfInterestTags(blueprint.PointOfInterestTagsToSpawn, blueprint.PointsOfInterestSeed);
        // Needs the door mappings bound above and the save data that is current at creation time.
        this.ShutDoorsToCompletedScenes(blueprint.DoorBindings);

        this.IsCreated = true;
        // If LateInitialize ran while IsCreated was false, it left the room enabled. This disables
        // it now, so the room ends up disabled whichever of the two finishes last.
        if (this.ChildrenHaveStarted)
        {
            this.SetEnabled(false);
        }

    }

    /// <summary>
    /// All maps are sized from the RoomWalls.None variant and flattened with a zero offset into
    /// fresh maps stored on the room; tiles are then generated from both maps.
    /// </summary>
    private MasterTilemaps BuildEnvironmentFromMarkup(RoomWalls openings, RoomWalls path, BiomeInfo biome, bool skipEnvironment)
    {
        if (!skipEnvironment)
        {
            // NULL Exits is Open in all directions
            CompiledHeightMarkupMap nullExits = this.compiledMarkupMapGroup.GetCompiledHeightMarkupForExit(RoomWalls.None);
            this.flattenedHeightMarkup = new CompiledHeightMarkupMap(nullExits.Size);
            this.compiledMarkupMapGroup.FlattenHeightMarkupForExits(ref this.flattenedHeightMarkup, openings, Vector3Int.zero);

            this.flattenedSurfaceMarkup = new CompiledSurfaceMarkupMap(nullExits.Size);
            this.compiledMarkupMapGroup.FlattenSurfaceMarkupForExits(ref this.flattenedSurfaceMarkup, openings, path, Vector2Int.zero);

            this.environmentTiles = this.GetEnvironmentTilesForHeightMarkupMap(this.flattenedHeightMarkup, this.flattenedSurfaceMarkup, biome);
            this.environmentTiles.transform.SetParent(this.transform, false);
        }

        if (this.originalMarkup != null)
        {
            Destroy(this.originalMarkup.gameObject);
        }

        return this.environmentTiles;
    }

    /// <summary>
    /// Writes this room's height markup for the given openings into a caller-owned map at an
    /// offset, so several rooms can be merged into one map.
    /// </summary>
    public void ExtractHeightmap(RoomWalls openings, Vector3Int offset, ref CompiledHeightMarkupMap destinationHeightMarkup)
    {
        this.compiledMarkupMapGroup.FlattenHeightMarkupForExits(ref destinationHeightMarkup, openings, offset);
    }

    /// <summary>
    /// Same as ExtractHeightmap but for surface markup. Only the x and y of the offset are used.
    /// </summary>
    public void ExtractSurfacemarkup(RoomWalls openings, RoomWalls path, Vector3Int offset, ref CompiledSurfaceMarkupMap destinationSurfaceMarkup)
    {
        this.CompiledMarkupMapGroup.FlattenSurfaceMarkupForExits(ref destinationSurfaceMarkup, openings, path, offset.GetXY());
    }

    /// <summary>
    /// Depth-first walk over LinkedRooms using a stack. The visited list makes cycles and repeated
    /// links end, and this room is always first. Example: A links B, B links A and C; the walk
    /// gives A, B, C, and the second visit to A is skipped.
    /// </summary>
    public List<Room> GetFullyLinkedRooms()
    {
        var roomsToTreatAsRails = new Stack<Room>();
        roomsToTreatAsRails.Push(this);

        var doubleTrackedRooms = new List<Room>();
        while (roomsToTreatAsRails.Count > 0)
        {
            var nextRoom = roomsToTreatAsRails.Pop();
            if (doubleTrackedRooms.Contains(nextRoom))
            {
                continue;
            }

            doubleTrackedRooms.Add(nextRoom);
            foreach (var childRoom in nextRoom.LinkedRooms)
            {
                roomsToTreatAsRails.Push(childRoom);
            }
        }

        return doubleTrackedRooms;
    }

    /// <summary>
    /// Union of the camera bounds of every linked room. The bounds start inverted so the first room
    /// sets them; this room is always in the list, so the result is never left inverted.
    /// </summary>
    public Rect GetLinkedBounds()
    {
        var bounds = new Rect();
        bounds.xMin = float.MaxValue;
        bounds.yMin = float.MaxValue;
        bounds.xMax = float.MinValue;
        bounds.yMax = float.MinValue;

        var connectedRooms = this.GetFullyLinkedRooms();
        foreach (var room in connectedRooms)
        {
            bounds.xMin = Mathf.Min(room.CameraBounds.xMin, bounds.xMin);
            bounds.xMax = Mathf.Max(room.CameraBounds.xMax, bounds.xMax);
            bounds.yMin = Mathf.Min(room.CameraBounds.yMin, bounds.yMin);
            bounds.yMax = Mathf.Max(room.CameraBounds.yMax, bounds.yMax);
        }

        return bounds;
    }

    /// <summary>
    /// Retrieves the world position of the tile at the specified world position
    /// </summary>
    /// <param name="position"></param>
    public Vector3 GetCenterOfTileAtWorldPosition(Vector2 position)
    {
        Vector2Int localCenter = new Vector2Int(
            Mathf.FloorToInt(position.x / Consts.TileSize.x),
            Mathf.FloorToInt(position.y / Consts.TileSize.y));

        localCenter.Scale(Consts.TileSize);

        Vector2Int tileOffset = new Vector2Int(
            Mathf.RoundToInt(Consts.TileSize.x * 0.5f),
            Mathf.RoundToInt(Consts.TileSize.y * 0.5f));

        localCenter += tileOffset;

        return new Vector3(localCenter.x, localCenter.y, 0.0f);
    }

    public void SetupGameplayForExits(RoomWalls desiredOpenings)
    {
        this.SetupDoorsForExits(desiredOpenings);
        this.SetupDoodadsForExits(desiredOpenings);
    }

    /// <summary>
    /// An object whose conditional exits do not match the openings is still spawned, but left
    /// inactive, and its compiled data is still applied. Parenting with worldPositionStays false
    /// makes the stored position local to the tilemap.
    /// </summary>
    public void SpawnObjectsFromCompiledData(RoomWalls desiredOpenings)
    {
        if (this.CompiledRoomObjectDatas == null)
        {
            return;
        }

        foreach (var data in this.CompiledRoomObjectDatas)
        {
            var position = data.Position;

            if (data.Prefab == null)
            {
                continue;
            }

            GameObject spawnedObject = data.Prefab.InstantiateAsPrefabEditorSafe(position);
            spawnedObject.transform.SetParent(this.GridGameObjectsTilemap.transform, false);

            bool shouldActiveObject = data.ConditionalExits.MatchesOpenings(desiredOpenings);
            spawnedObject.gameObject.SetActive(shouldActiveObject);

            CompiledRoomObjectUser user = spawnedObject.GetComponent<CompiledRoomObjectUser>();
            if (user == null)
            {
                continue;
            }

            user.ApplyCompiledData(data);
        }
    }

    /// <summary>
    /// Routes any struct message through the shared static dispatcher, with this room as the
    /// receiver.
    /// </summary>
    public void SendMsg<T>(T msg) where T : struct
    {
        dispatcher.Dispatch(this, msg);
    }

    /// <summary>
    /// Reached when an enemy's brain finishes initializing; registration happens in
    /// HandleSentientWorldObjectInitialized.
    /// </summary>
    private void Handle(Brain.Notify.InitializationCompleted notifyInitialized)
    {
        this.HandleSentientWorldObjectInitialized(notifyInitialized.ControlledObject, notifyInitialized.Brain);
    }

    /// <summary>
    /// Reached when a subscribed character starts dying; it is dropped from the enemy list.
    /// </summary>
    private void Handle(Character.Notify.Dying notifyDying)
    {
        this.HandleEnemyDied(notifyDying.Character);
    }

    /// <summary>
    /// SetEnabled already covers every linked room; each is then told it is running. Each OnRunning
    /// sets the camera background, so the last room in walk order decides the final color.
    /// </summary>
    public void StartRunning()
    {
        this.SetEnabled(true);

        var fullyLinkedRooms = this.GetFullyLinkedRooms();
        foreach (var room in fullyLinkedRooms)
        {
            room.OnRunning();
        }
    }

    /// <summary>
    /// Acts on this room only, unlike StartRunning. OnDisable also calls it.
    /// </summary>
    public void StopRunning()
    {
        this.OnStoppedRunning();
    }

    /// <summary>
    /// For every linked room, switches its GameObject, spawners and tracked enemies, then replays
    /// the open state, fast-forwarded, for each chest (inactive ones included) recorded as opened
    /// for that room or whose reward was already acquired globally. This runs when disabling too.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        var fullyLinkedRooms = this.GetFullyLinkedRooms();
        foreach (var room in fullyLinkedRooms)
        {
            room.gameObject.SetActive(enabled);
            room.SetEnemiesActive(enabled);
            List<TreasureChest> chests = room.GetComponentsInChildrenPooled<TreasureChest>(true);
            SaveGameData saveData = ApplicationManager.Instance.CurrentSaveGameData;
            foreach (TreasureChest chest in chests)
            {
                if (saveData.GetChestOpenedForRoom(room, chest.RoomRelativeChestSaveGameKey) ||
                    saveData.GetGlobalRewardAcquired(chest.RewardSourceID))
                {
                    chest.SendMsg(new TreasureChest.Messages.Open() { FastForward = true });
                }
            }
            ListPool.Free(chests);
        }
    }

    /// <summary>
    /// Enters the room. This is regardless of whether the <see cref="DoorInteractable"/> was interacted with or the portal placed bye the LevelManager was used.
    /// </summary>
    public void EnterUser(WorldObject portedUser, DoorInteractable destinationDoorInteractable)
    {
        if (!this.ChildrenHaveStarted)
        {
            return;
        }

        if (!this.IsEnabled)
        {
            return;
        }

        if (isCameraTarget && this.cameraTargetOverride != null)
        {
            CameraManager.Instance.AddFollowTarget(this.cameraTargetOverride, 0f);
        }

        CameraManager.Instance.Lightness = this.lightness;

        if (this.Encounter != null && destinationDoorInteractable != null)
        {
            // Setup and place locked doors if this is an open encounter
            this.Encounter.SetDoors(destinationDoorInteractable.Door, this.doors);
        }

        if (portedUser != null)
        {
            var user = portedUser.GetComponent<InteractableUser>();
            // The walk-out flag is set only when both an InteractableUser and a destination door
            // exist, and before the user is queued to use that door.
            if (user != null && destinationDoorInteractable != null)
            {
                destinationDoorInteractable.NextUserShouldWalkOutOfDoor = true;
                user.StartUsingInteractableWhenAble(destinationDoorInteractable);
            }
        }

        // Begin Encounter because doors may not spawn in Builtin environments
        this.StartCoroutine(this.BeginEncounterAtEndOfFrame());
    }

    /// <summary>
    /// Checks a completion condition by room category: MineEntrance uses furnace completion this
    /// run, Shrine uses vault completion, Digsite uses the boss for this biome. On success it
    /// closes the interior door immediately. Other categories leave the door as it is.
    /// </summary>
    private void ShutDoorsToCompletedScenes(RoomDoorBindings bindings)
    {
        bool shouldShutInteriorDoor = false;
        SaveGameData saveData = ApplicationManager.Instance.CurrentSaveGameData;
        if (this.SourceInfo.PrimaryCategory == RoomInfo.Category.MineEntrance)
        {
            shouldShutInteriorDoor = saveData.IsFurnaceCompletedThisRun(bindings.InteriorDoor.DestinationCategoryVariant);
        }
        else if (this.SourceInfo.PrimaryCategory == RoomInfo.Category.Shrine)
        {
            shouldShutInteriorDoor = saveData.IsVaultCompleted(bindings.InteriorDoor.DestinationCategoryVariant);
            if (shouldShutInteriorDoor)
            {
                // A completed vault also locks the door for manual unlock and removes its
                // cinematic interaction, on top of the closing below.
                Door vaultDoor = this.GetDoorForMapping(RoomDoorBindings.RelativeKey.InteriorDoor);
                vaultDoor.SendMsg(new Door.Messages.LockForManualUnlock());
                Destroy(vaultDoor.GetComponent<CinematicInteractable>());
            }
        }
        else if (this.SourceInfo.PrimaryCategory == RoomInfo.Category.Digsite)
        {
            shouldShutInteriorDoor = saveData.IsBossDefeatedForBiome(this.BiomeID);
        }

        if (shouldShutInteriorDoor)
        {
            Door interiorDoor = this.GetDoorForMapping(RoomDoorBindings.RelativeKey.InteriorDoor);
            interiorDoor.SendMsg(new Door.Messages.CloseImmediately());
            interiorDoor.CloseAfterUserLeavesDoor = true;
        }
    }

    /// <summary>
    /// Waits one frame before sending Begin to the encounter, if there is one.
    /// </summary>
    private IEnumerator BeginEncounterAtEndOfFrame()
    {
        yield return null;

        if (this.Encounter != null)
        {
            this.Encounter.SendMsg(new Encounter.Messages.Begin());
        }
    }

    /// <summary>
    /// Exits the room. This is just a cleanup callback as the player has left.
    /// </summary>
    public void ExitRoom()
    {
        this.StopSounds();

        if (isCameraTarget && this.cameraTargetOverride != null)
        {
            CameraManager.Instance.RemoveFollowTarget(this.cameraTargetOverride, 0f);
        }

        CameraManager.Instance.Lightness = 1.0f;
    }

    /// <summary>
    /// Checks whether the provides point is within the Room's bounds.
    /// </summary>
    /// <returns><c>true</c> if the point is inside the room; otherwise, <c>false</c>.</returns>
    /// <param name="topDownPoint">Top down point.</param>
    public bool IsPointInsideRoom(TopDown2DVector topDownPoint)
    {
        float left = this.transform.position.x;
        float right = this.transform.position.x + this.Size.x;
        float up = this.transform.position.y;
        float down = this.transform.position.y - this.Size.y;

        if (this.Anchor == RoomAnchor.BottomLeft)
        {
            up = this.transform.position.y + this.Size.y;
            down = this.transform.position.y;
        }

        Vector3 point = topDownPoint.WorldSpaceVector;
        if (point.x > left && point.x < right)
        {
            if (point.y < up && point.y > down)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Cancels a pending deferred change first, so only the latest request takes effect. When
    /// deferred, the change applies one frame later through WaitAndSetEnemyEngage.
    /// </summary>
    public void SetAIEngagement(bool wantsToBeEngaged, bool queueToEndOfFrame = false)
    {
        if (this.delayedEnemyEngageCoroutine != null)
        {
            this.StopCoroutine(this.delayedEnemyEngageCoroutine);
            this.delayedEnemyEngageCoroutine = null;
        }

        if (queueToEndOfFrame)
        {
            this.delayedEnemyEngageCoroutine = this.StartCoroutine(this.WaitAndSetEnemyEngage(wantsToBeEngaged));
        }
        else
        {
            this.InternalSetRoomEnemiesEngaged(wantsToBeEngaged);
        }
    }

    /// <summary>
    /// Returns the door of the first mapping with this key, or null when no mapping has it.
    /// </summary>
    public Door GetDoorForMapping(RoomDoorBindings.RelativeKey mapping)
    {
        foreach (var doorMapping in this.DoorMappings)
        {
            if (doorMapping.Key == mapping)
            {
                return doorMapping.Door;
            }
        }

        return null;
    }

    /// <summary>
    /// Cardinal walls map to their own keys; any other value is looked up under InteriorDoor.
    /// </summary>
    private Door GetDoorForExit(RoomWalls exit)
    {
        RoomDoorBindings.RelativeKey key = this.GetRelativeKeyForWall(exit);
        return this.GetDoorForMapping(key);
    }

    /// <summary>
    /// Clamps first, so 1.4 becomes 1. The camera is updated only while this room is the level's
    /// current room.
    /// </summary>
    public void SetLightness(float newLightness)
    {
        newLightness = Mathf.Clamp(newLightness, 0.0f, 1.0f);

        this.lightness = newLightness;
        if (LevelManager.Instance.CurrentRoom == this)
        {
            CameraManager.Instance.Lightness = this.lightness;
        }
    }

    /// <summary>
    /// Adds to the group whose RequiredExits equals exits; if several match, the last one found is
    /// used. Otherwise it creates a new group. A null array is ignored, but null entries inside it
    /// are added.
    /// </summary>
    public void AddExitSpecificObjects_Editor(RoomExits exits, params GameObject[] objects)
    {
        if (objects == null)
        {
            return;
        }

        ExitSpecificObjectGroup sharedGroup = null;
        foreach (var group in this.ExitSpecificObjects)
        {
            if (group.RequiredExits.Equals(exits))
            {
                sharedGroup = group;
            }
        }

        if (sharedGroup == null)
        {
            ExitSpecificObjectGroup newGroup = new ExitSpecificObjectGroup(exits);
            newGroup.Objects.AddRange(objects);
            this.ExitSpecificObjects.Add(newGroup);
        }
        else
        {
            sharedGroup.Objects.AddRange(objects);
        }
    }

    /// <summary>
    /// Replaces the object in every group that holds it. Only the first occurrence is removed, and
    /// the replacement is appended at the end, not put in the same slot.
    /// </summary>
    public void ReplaceExitSpecificObject_Editor(GameObject objectToFind, GameObject replacement)
    {
        if (objectToFind == null || replacement == null)
        {
            return;
        }

        foreach (var group in this.ExitSpecificObjects)
        {
            if (group != null)
            {
                if (group.Objects.Contains(objectToFind))
                {
                    group.Objects.Remove(objectToFind);
                    group.Objects.Add(replacement);
                }
            }
        }
    }

    /// <summary>
    /// Also drops every group left with no objects, including groups that were already empty.
    /// Removal waits until after the loop because changing a list during foreach throws.
    /// </summary>
    public void RemoveExitSpecificObject_Editor(GameObject objectToRemove)
    {
        if (objectToRemove == null)
        {
            return;
        }

        List<ExitSpecificObjectGroup> emptiedGroups = new List<ExitSpecificObjectGroup>();
        foreach (var group in this.ExitSpecificObjects)
        {
            if (group != null)
            {
                if (group.Objects.Contains(objectToRemove))
                {
                    group.Objects.Remove(objectToRemove);
                }

                if (group.Objects.Count == 0)
                {
                    emptiedGroups.Add(group);
                }
            }
        }

        foreach (var group in emptiedGroups)
        {
            this.ExitSpecificObjects.Remove(group);
        }
    }

    /// <summary>
    /// Drops null groups and groups left empty once null objects are removed. Reading
    /// ExitSpecificObjects in the loop creates the field if needed, so the removal below can use
    /// the field directly.
    /// </summary>
    public void PurgeNullExitSpecificObjects_Editor()
    {
        List<ExitSpecificObjectGroup> emptiedGroups = new List<ExitSpecificObjectGroup>();
        foreach (var group in this.ExitSpecificObjects)
        {
            if (group == null)
            {
                emptiedGroups.Add(group);
                continue;
            }

            group.Objects.RemoveNullEntries();

            if (group.Objects.Count == 0)
            {
                emptiedGroups.Add(group);
                continue;
            }
        }

        foreach (var group in emptiedGroups)
        {
            this.exitSpecificObjects.Remove(group);
        }
    }

    /// <summary>
    /// Sounds start one frame after enable, not during it.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if (this.playSoundsOnEnable)
        {
            this.delayedPlaySoundsCoroutine = this.StartCoroutine(this.DelayThenPlaySounds());
        }
    }

    /// <summary>
    /// Clears the coroutine handles so later code does not treat them as pending. It then
    /// disengages enemies and stops sounds, so disabling a room through SetEnabled also quiets it.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        if (this.delayedPlaySoundsCoroutine != null)
        {
            this.StopCoroutine(this.delayedPlaySoundsCoroutine);
            this.delayedPlaySoundsCoroutine = null;
        }

        if (this.delayedEnemyEngageCoroutine != null)
        {
            this.StopCoroutine(this.delayedEnemyEngageCoroutine);
            this.delayedEnemyEngageCoroutine = null;
        }

        this.StopRunning();
        this.StopSounds();
    }

    /// <summary>
    /// IsCreated starts true here, so a room that never goes through a blueprint setup counts as
    /// created; SetupInstanceFromBlueprintAsync sets it back to false.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        this.NotificationListeners = new NotificationListeners();
        this.Encounter = this.GetComponent<Encounter>();

        this.enemies = new List<Character>(20);

        this.IsCreated = true;
        this.AssignChildComponentReferences();
    }

    /// <summary>
    /// Builds the container as a sibling at the room's position, then moves the room under it. The
    /// trigger needs the container, so it is created after it. Chests are subscribed to, and the
    /// room is disabled now only if creation has already finished.
    /// </summary>
    protected override void LateInitialize()
    {
        base.LateInitialize();

        Transform container = new GameObject(this.name + " Container").transform;
        container.transform.SetParent(this.transform.parent);
        container.transform.position = this.transform.position;
        this.roomContainer = container;

        // SetParent with one argument keeps the world position, so the room stays put and the
        // container now carries it.
        this.transform.SetParent(this.roomContainer);

        if (this.isCameraTarget)
        {
            GameObject cameraTargetGameObject = new GameObject("CameraTarget (Generated)");
            cameraTargetGameObject.transform.position = this.CenterInWorldInPerspective;
            // Parented keeping world position, so the target stays at the perspective center
            // computed here.
            cameraTargetGameObject.transform.SetParent(this.transform, true);

            this.cameraTargetOverride = cameraTargetGameObject.transform;
        }

        this.CreateExplorationTrigger();

        if (this.Encounter != null)
        {
            this.Encounter.NotificationListeners.AddListener(this);
        }

        List<TreasureChest> chests = this.GetComponentsInChildrenPooled<TreasureChest>(true);
        foreach (TreasureChest chest in chests)
        {
            // Every chest under the room, inactive ones included, reports its opening back so it
            // can be saved against this room.
            chest.ChestOpened += this.HandleChestOpened;
        }
        ListPool.Free(chests);

        this.MarkAsFullyInitialized();
        if (this.IsCreated)
        {
            this.SetEnabled(false);
        }
    }

    /// <summary>
    /// Inspector callback: turning the camera-target flag off drops any generated target reference.
    /// </summary>
    protected void OnValidate()
    {
        if (!this.isCameraTarget)
        {
            this.cameraTargetOverride = null;
        }
    }

    /// <summary>
    /// Stores the info as SourceInfo and overrides the inspector background color and lightness.
    /// </summary>
    private void CopyConfigIntoInstance(RoomInfo info)
    {
        this.spawnedFromInfo = info;

        this.backgroundColor = info.InitialBackgroundColor;
        this.lightness = info.InitialLightness;
    }

    private IEnumerator DelayThenPlaySounds()
    {
        yield return null;
        this.StartSounds();
    }

    private IEnumerator WaitAndMarkInitialized()
    {
        yield return null;

        this.MarkAsFullyInitialized();

        this.SetEnabled(false);
    }

    /// <summary>
    /// Clears its own handle after applying, so SetAIEngagement and OnDisable see nothing pending.
    /// </summary>
    private IEnumerator WaitAndSetEnemyEngage(bool engage)
    {
        yield return null;

        this.InternalSetRoomEnemiesEngaged(engage);
        this.delayedEnemyEngageCoroutine = null;
    }

    private void MarkAsFullyInitialized()
    {
        this.ChildrenHaveStarted = true;
    }

    /// <summary>
    /// Spawners include inactive children, while doors include only active ones.
    /// </summary>
    private void AssignChildComponentReferences()
    {
        this.enemySpawners = GetComponentsInChildren<EnemySpawner>(true);
        this.doors = GetComponentsInChildren<Door>();
    }

    /// <summary>
    /// The returned tilemaps sit on a new, unparented GameObject; the caller parents it under the
    /// room.
    /// </summary>
    private MasterTilemaps GetEnvironmentTilesForHeightMarkupMap(CompiledHeightMarkupMap heightMarkup, CompiledSurfaceMarkupMap surfaceMarkupMap, BiomeInfo biome)
    {
        GameObject child = new GameObject("EnvironmentTiles");
        var masterTilemaps = child.AddComponent<MasterTilemaps>();
        var tileGenerator = new MasterTileGenerator()
        {
            DoNotRefreshAfterSync = true,
        };

        tileGenerator.OutputMasterTilesFromMarkupMaps(ref masterTilemaps, heightMarkup, surfaceMarkupMap, biome);

        return masterTilemaps;
    }

    /// <summary>
    /// Sets the doors active based on which doors we need
    /// </summary>
    private void SetupDoorsForExits(RoomWalls desiredOpenings)
    {
        foreach (RoomWalls exits in RoomWallsUtilities.AllDirections)
        {

            var flaggedAsOpeningOnBoth = RBFlagsHelper.IsSet(desiredOpenings, exits) && this.SourceInfo.Openings[exits].MatchesWall(true);
            this.SetDoorActiveForExit(flaggedAsOpeningOnBoth, exits);
        }
    }

    private void SetDoorActiveForExit(bool isOn, RoomWalls exit)
    {
        // Walls with no mapped door are skipped silently.
        Door doorToSet = this.GetDoorForExit(exit);
        if (doorToSet != null)
        {
            doorToSet.gameObject.SetActive(isOn);
        }
    }

    /// <summary>
    /// Anything other than a single cardinal wall, such as None or combined flags, falls back to
    /// InteriorDoor.
    /// </summary>
    private RoomDoorBindings.RelativeKey GetRelativeKeyForWall(RoomWalls wall)
    {
        switch (wall)
        {
            case RoomWalls.North:
                return RoomDoorBindings.RelativeKey.North;
            case RoomWalls.East:
                return RoomDoorBindings.RelativeKey.East;
            case RoomWalls.South:
                return RoomDoorBindings.RelativeKey.South;
            case RoomWalls.West:
                return RoomDoorBindings.RelativeKey.West;
            default:
                return RoomDoorBindings.RelativeKey.InteriorDoor;
        }
    }

    private void SetupDoodadsForExits(RoomWalls desiredOpenings)
    {
        foreach (var group in this.ExitSpecificObjects)
        {
            // Null objects are skipped.
            var shouldBeActive = group.RequiredExits.MatchesOpenings(desiredOpenings);
            foreach (GameObject doodad in group.Objects)
            {
                if (doodad != null)
                {
                    doodad.SetActive(shouldBeActive);
                }
            }
        }
    }

    private void CreateExplorationTrigger()
    {
        // Needs roomContainer, so it can only run after LateInitialize has created the container.
        GameObject triggerObject = new GameObject(this.gameObject.name + Room.ExplorationTriggerTag);
        triggerObject.transform.SetParent(this.roomContainer);
        triggerObject.transform.position = this.CenterInWorldInPerspective;
        triggerObject.gameObject.layer = (int)Layer.Trigger;

        BoxCollider2D trigger = triggerObject.AddComponent<BoxCollider2D>();
        trigger.size = this.Size * 0.95f; // Should be just below the proper size to avoid trigger issues on edges
        trigger.isTrigger = true;

        var roomTrigger = MelbeTiaGames.Tools.Trigger.CreateComponent(triggerObject);
        roomTrigger.EnterEvent.AddListener(this.HandleEnterOccupationTrigger);
    }

    /// <summary>
    /// Copies each binding onto the portal of its mapped door, by concrete portal type. If no
    /// mapped door took the CaveHole binding, a seeded random DoorSpawner receives it and loses its
    /// LootDropper. All remaining spawners are disabled and destroyed.
    /// </summary>
    private void BindDoorMappings(RoomDoorBindings doorBindingsToAssign)
    {
        bool caveHoleMappedFromRoom = false;

        // First try to figure out if the room already has an open place to place down the cave hole
        foreach (var doorMapping in this.DoorMappings)
        {
            if (!doorBindingsToAssign.HasMappingForRelativeKey(doorMapping.Key))
            {
                continue;
            }

            Door door = doorMapping.Door;
            if (door == null)
            {
                continue;
            }

            // Mappings whose door has no Portal are skipped, so such a door also does not count as
            // placing the cave hole.
            Portal portalToSetup = door.GetComponent<Portal>();
            if (portalToSetup != null)
            {
                DoorBinding binding = doorBindingsToAssign[doorMapping.Key];

                var portalToScene = portalToSetup as PortalToScene;
                if (portalToScene != null)
                {
                    portalToScene.PortalID = binding.PortalID;
                    portalToScene.DesiredPortalID = binding.DestinationPortalID;
                    portalToScene.SceneToLoad = binding.DestinationZoneID;
                    portalToScene.DestinationCategoryVariant = binding.DestinationCategoryVariant;
                }

                var portalToZone = portalToSetup as PortalToZone;
                if (portalToZone != null)
                {
                    portalToZone.PortalID = binding.PortalID;
                    portalToZone.DesiredPortalID = binding.DestinationPortalID;
                    portalToZone.DesiredBiomedID = binding.DestinationBiomeID;
                    portalToZone.DestinationCategoryVariant = binding.DestinationCategoryVariant;
                }

                var portalToPortal = portalToSetup as PortalToPortal;
                if (portalToPortal != null)
                {
                    portalToPortal.PortalID = binding.PortalID;
                    portalToPortal.DesiredPortalID = binding.DestinationPortalID;
                    portalToPortal.DestinationCategoryVariant = binding.DestinationCategoryVariant;
                }

                if (doorMapping.Key == RoomDoorBindings.RelativeKey.CaveHole)
                {
                    caveHoleMappedFromRoom = true;
                }
            }
        }

        // Now spawn a missing cave hole somewhere if we can find a valid place to do so
        bool couldNeedToPlaceCaveHole = !caveHoleMappedFromRoom && doorBindingsToAssign.HasMappingForRelativeKey(RoomDoorBindings.RelativeKey.CaveHole);

        // Active spawners only; inactive ones are neither used nor destroyed. When no cave hole is
        // needed, every active spawner is removed.
        var possibleCaveHoleSpawnPoints = base.gameObject.GetComponentsInChildren<DoorSpawner>();
        int usedSpawnPointCount = 0;

        if (couldNeedToPlaceCaveHole)
        {
            if (possibleCaveHoleSpawnPoints != null && possibleCaveHoleSpawnPoints.Length > 0)
            {
                // The shuffle is seeded with the blueprint's doodad seed, so the same room places
                // the cave hole at the same spawn point.
                possibleCaveHoleSpawnPoints.Shuffle(RandomUtilities.GetRandomNumberGenerator(this.DoodadSetupSeed));

                DoorBinding binding = doorBindingsToAssign[RoomDoorBindings.RelativeKey.CaveHole];
                possibleCaveHoleSpawnPoints[0].DoorBinding = binding;
                usedSpawnPointCount++;

                LootDropper spawnPointLootDropper = possibleCaveHoleSpawnPoints[0].GetComponent<LootDropper>();
                if (spawnPointLootDropper != null)
                {
                    Destroy(spawnPointLootDropper);
                }
            }
        }

        // Remove the spawn points that were not used
        for (int i = usedSpawnPointCount; i < possibleCaveHoleSpawnPoints.Length; i++)
        {
            possibleCaveHoleSpawnPoints[i].enabled = false;
            Destroy(possibleCaveHoleSpawnPoints[i]);
        }
    }

    /// <summary>
    /// Includes inactive droppers. Droppers keyed BigChest are left untouched. Every other dropper
    /// gets the loot for its key unless it already carries a positive BeatID, such as the one
    /// DistributeBeat chose.
    /// </summary>
    private void DistributeLoot(RoomLoot roomLoot)
    {
        if (roomLoot == null)
        {
            return;
        }

        List<LootDropper> lootDroppers = base.gameObject.GetComponentsInChildrenPooled<LootDropper>(true);
        var groupedLootDroppers = lootDroppers.GroupBy((d) => d.LootKey);
        foreach (var group in groupedLootDroppers)
        {
            LootDropper.DynamicLootKey lootKey = group.Key;
            bool shouldIgnoreBeat = lootKey != LootDropper.DynamicLootKey.BigChest;

            foreach (LootDropper dropper in group)
            {
                if (shouldIgnoreBeat && dropper.BeatID <= 0)
                {
                    dropper.Loot = roomLoot.GetLootForKey(lootKey);
                }
            }
        }

        ListPool.Free(lootDroppers);
    }


    /// <summary>
    /// Runs only if the room has a beat, beats are unlocked, and this beat was not already found.
    /// One active dropper is picked from the Preferred group, else the Fallback group, else any.
    /// Seeding with BeatSeed makes the same room pick the same dropper.
    /// </summary>
    private void DistributeBeat(RoomLoot roomLoot)
    {
        SaveGameData data = ApplicationManager.Instance.CurrentSaveGameData;
        if (roomLoot.HasBeat &&
            data.GenericProgression.GetBool(SaveGameKeyLibrary.Instance.HasUnlockedBeats) &&
            !data.MetaLootTable.BeatsTable.GetBeatFoundByBeatID(roomLoot.BeatID))
        {
            List<LootDropper> lootDroppers = base.gameObject.GetComponentsInChildrenPooled<LootDropper>(true);
            // Iterates backwards so removing an entry does not shift the items still to be
            // checked.
            for (int i = lootDroppers.Count - 1; i >= 0; i--)
            {
                if (!lootDroppers[i].gameObject.activeInHierarchy)
                {
                    lootDroppers.Remove(lootDroppers[i]);
                }
            }
            if (lootDroppers.Count > 0)
            {
                System.Random rndGenerator = new System.Random(roomLoot.BeatSeed);

                LootDropper beatDropper = null;
                List<LootDropper> preferredDroppers = lootDroppers.Where((LootDropper b) => b.BeatGroup == LootDropper.BeatDropGroup.Preferred).ToList();
                if (preferredDroppers.Count > 0)
                {
                    beatDropper = preferredDroppers.GetRandomElement(rndGenerator);
                }
                else
                {
                    List<LootDropper> fallBackDroppers = lootDroppers.Where((LootDropper b) => b.BeatGroup == LootDropper.BeatDropGroup.Fallback).ToList();
                    if (fallBackDroppers.Count > 0)
                    {
                        beatDropper = fallBackDroppers.GetRandomElement(rndGenerator);
                    }
                    else
                    {
                        beatDropper = lootDroppers.GetRandomElement(rndGenerator);
                    }
                }

                // A giant plant without fruit grows one, so the beat has something to drop from.
                GiantPlant plant = beatDropper.GetComponent<GiantPlant>();
                if (plant != null && plant.HasFruit == false)
                {
                    plant.SpawnFruit();
                }

                beatDropper.BeatID = roomLoot.BeatID;
                beatDropper.Loot = roomLoot.BeatInfo;
            }

            ListPool.Free(lootDroppers);
        }
    }

    /// <summary>
    /// Active spawners only. The seeded shuffle picks a random spawner, and at most one spawner
    /// spawns the tag per call.
    /// </summary>
    private void DistributePointOfInterestTags(PointOfInterestTags tag, int seed)
    {
        if (tag == PointOfInterestTags.None)
        {
            return;
        }

        System.Random randomNumberGenerator = RandomUtilities.GetRandomNumberGenerator(seed);

        List<PointOfInterestSpawner> spawners = this.gameObject.GetComponentsInChildrenPooled<PointOfInterestSpawner>(false);
        spawners.Shuffle(randomNumberGenerator);

        foreach (PointOfInterestSpawner spawner in spawners)
        {
            if (spawner.HasPOITag(tag))
            {
                spawner.SpawnPOITag(this.transform, tag);
                break;
            }
        }

        ListPool.Free(spawners);
    }

    /// <summary>
    /// One shared generator serves all groups, in order of first appearance, so adding or
    /// reordering groups changes what gets pruned in later groups.
    /// </summary>
    private void PruneDoodads(int seed)
    {
        System.Random randomNumberGenerator = RandomUtilities.GetRandomNumberGenerator(seed);

        List<DoodadPruningGroupUser> allDoodadPruningGroupUsers = this.gameObject.GetComponentsInChildrenPooled<DoodadPruningGroupUser>();
        var weedingGroupsInRoom = allDoodadPruningGroupUsers.GroupBy((DoodadPruningGroupUser d) => d.WeedingGroup).ToList();
        foreach (var pruningGroupWithUsers in weedingGroupsInRoom)
        {
            GameObject[] usersInGroup = pruningGroupWithUsers.Select((DoodadPruningGroupUser g) => g.gameObject).ToArray();
            pruningGroupWithUsers.Key.PruneGroup(usersInGroup, randomNumberGenerator);
        }
    }

    /// <summary>
    /// Only player contact marks the room explored; repeated entries set the same status again.
    /// </summary>
    private void HandleEnterOccupationTrigger(Collider2D toucher)
    {
        Player player = Player.FromGameObject(toucher.GetMasterGameObject());
        if (player != null)
        {
            ApplicationManager.Instance.CurrentSaveGameData.SetRoomExploredStatus(this, RoomExplorationStatus.Explored);
        }
    }

    /// <summary>
    /// Only AI-controlled Badguys characters are tracked. Each one gets the room's current
    /// engagement state, is subscribed to so its dying is reported here, and is announced to
    /// listeners.
    /// </summary>
    private void HandleSentientWorldObjectInitialized(WorldObject worldObject, Brain brain)
    {
        if (worldObject is Character)
        {
            Character character = (Character)worldObject;
            if (character.IsAIControlled && character.TeamUser.Team == Team.Badguys)
            {
                brain.SendMsg(new BrainAIFighter.Messages.SetEngaged { Engaged = this.isEnemyActivityEngaged });
                character.NotificationListeners.AddListener(this);
                this.enemies.Add(character);
                this.NotificationListeners.SendMessageToAll(new Notify.EnemyAdded { Enemy = character });
            }
        }
    }

    /// <summary>
    /// Only characters in the tracked list trigger removal and the EnemyRemoved notification.
    /// </summary>
    private void HandleEnemyDied(WorldObject worldObject)
    {
        Character character = (Character)worldObject;
        if (character != null && this.enemies.Contains(character))
        {
            this.enemies.Remove(character);
            this.NotificationListeners.SendMessageToAll(new Notify.EnemyRemoved { Enemy = character });
        }
    }

    /// <summary>
    /// Records the chest against this room, but only while a level manager with a current room
    /// exists.
    /// </summary>
    private void HandleChestOpened(TreasureChest chest)
    {
        SaveGameData data = ApplicationManager.Instance.CurrentSaveGameData;
        LevelManager level = LevelManager.Instance;
        if (level != null && level.CurrentRoom != null)
        {
            data.SetChestOpenedForRoom(this, chest.RoomRelativeChestSaveGameKey, true);
        }
    }

    /// <summary>
    /// Sets the camera background for this room, then queues engagement for the next frame when
    /// autoEngageEnemies is set.
    /// </summary>
    private void OnRunning()
    {
        CameraManager.Instance.Camera.backgroundColor = this.backgroundColor;

        if (this.autoEngageEnemies)
        {
            this.SetAIEngagement(true, queueToEndOfFrame: true);
        }
    }

    private void OnStoppedRunning()
    {
        this.SetAIEngagement(false);
    }

    private void StartSounds()
    {
        foreach (var sound in this.soundsToControl)
        {
            if (sound != null)
            {
                sound.Play();
            }
        }
    }

    private void StopSounds()
    {
        foreach (var sound in this.soundsToControl)
        {
            if (sound != null)
            {
                sound.Stop();
            }
        }
    }

    /// <summary>
    /// Switches every spawner and every tracked enemy; destroyed enemies compare as null and are
    /// skipped.
    /// </summary>
    private void SetEnemiesActive(bool active)
    {
        foreach (var spawner in this.enemySpawners)
        {
            spawner.SetEnemiesActive(active);
        }

        foreach (var enemy in this.enemies)
        {
            if (enemy != null)
            {
                enemy.gameObject.SetActive(active);
            }
        }
    }

    /// <summary>
    /// The flag is stored before the messages go out, so enemies that register later adopt the same
    /// state.
    /// </summary>
    private void InternalSetRoomEnemiesEngaged(bool engaged)
    {
        this.isEnemyActivityEngaged = engaged;

        foreach (var enemy in this.enemies)
        {
            if (enemy != null)
            {
                enemy.Brain.SendMsg(new BrainAIFighter.Messages.SetEngaged { Engaged = engaged });
            }
        }
    }

    private void ValidateExits(RoomWalls openings)
    {
        this.SourceInfo.Openings.MatchesOpenings(openings);
    }

    /// <summary>
    /// Serialized group of objects shown only for a given exit set. Objects returns the live list,
    /// so callers edit the group in place.
    /// </summary>
    [System.Serializable]
    public class ExitSpecificObjectGroup
    {
        [SerializeField]
        private RoomExits requiredExits;

        [SerializeField]
        private List<GameObject> doodads;

        public ExitSpecificObjectGroup(RoomExits exitsRequired)
        {
            this.requiredExits = exitsRequired;

            this.doodads = new List<GameObject>();
        }

        public RoomExits RequiredExits { get { return this.requiredExits; } }

        public List<GameObject> Objects { get { return this.doodads; } }
    }

    /// <summary>
    /// Inspector-authored pairing of a relative key with a door in this room.
    /// </summary>
    [System.Serializable]
    private class RelativeDoorMapping
    {
        [SerializeField]
        private RoomDoorBindings.RelativeKey key;

        [SerializeField]
        private Door door;

        public RelativeDoorMapping(RoomDoorBindings.RelativeKey key, Door door)
        {
            this.key = key;
            this.door = door;
        }

        public RoomDoorBindings.RelativeKey Key { get { return this.key; } }

        public Door Door { get { return this.door; } }
    }

    /// <summary>
    /// Payloads sent through NotificationListeners when the tracked enemy list changes.
    /// </summary>
    public static class Notify
    {
        public struct EnemyAdded
        {
            public Character Enemy { get; set; }
        }

        public struct EnemyRemoved
        {
            public Character Enemy { get; set; }
        }
    }

    /// <summary>
    /// Which corner the room's position marks. BottomLeft grows up and right, TopLeft grows down
    /// and right.
    /// </summary>
    public enum RoomAnchor
    {
        BottomLeft = 0,
        TopLeft = 1,
    }
}
