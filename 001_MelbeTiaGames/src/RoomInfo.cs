using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Describes a room asset for world generation: where it may be placed (category, biomes, exits,
/// points of interest, caves) and how it looks on the worldmap. Its name matches the room prefab.
/// </summary>
public class RoomInfo : MelbeTiaGames.Tools.SOTables.ScriptableObjectTableRow
{
    [SerializeField]
    [Tooltip("The category of grid slot this room fills.")]
    private Category primaryCategory;

    [SerializeField, EnumFlags]
    [Tooltip("The biomes this room may be placed in.")]
    private BiomeID allowedBiomes;

    [SerializeField]
    [Tooltip("Which sides of the room can be open, closed, or either.")]
    private RoomExits openings;

    [SerializeField, EnumFlags]
    [Tooltip("The points of interest this room can spawn.")]
    private PointOfInterestTags poiTags;

    [SerializeField]
    [Tooltip("The room has a hole down into a cave.")]
    private bool hasCaveDoor;

    [SerializeField]
    [Tooltip("The room is only used where its cave entrance is used.")]
    private bool mustUseCaveEntrance;

    [SerializeField]
    [Tooltip("The room is never picked when fitting rooms into a zone.")]
    private bool neverFitsZones;

    [SerializeField]
    [Tooltip("The room appears at most once in a world.")]
    private bool isUnique;

    [SerializeField]
    [Tooltip("A room placed in the cave slot below this one, reached through its own doors.")]
    private EmbeddedRoomLink embeddedRoom = new EmbeddedRoomLink();

    [SerializeField]
    [Tooltip("Rooms that must be placed next to this one.")]
    private List<RequiredNeighbor> requiredNeighbors = new List<RequiredNeighbor>();

    [SerializeField]
    private Sprite mapStamp;

    [SerializeField]
    [Tooltip("The stamp shown on the worldmap before the room is known.")]
    private Sprite mapStampHidden;

    [SerializeField]
    private Color initialBackgroundColor = Color.black;

    [SerializeField]
    private float initialLightness = 1f;

    /// <summary>
    /// The kinds of grid slot that world generation assigns and rooms are made for.
    /// </summary>
    public enum Category
    {
        Null = 0,
        Empty,
        Passthrough,
        PassthroughHard,
        Event,
        Reward,
        LandingZone,
        EnterFromTutorial,
        Digsite,
        Shrine,
        Minigame,
        MineEntrance,
        CagedEvacuee,
        ExitToFoothills,
        ExitToForest,
        ExitToSwamp,
        ExitToDesert,
        ExitToMountains,
        CaveHoleEntrance,
        HasEmbeddedRoom,
        Super_1x1,
        Super_1x2_N,
        Super_1x2_S,
        Super_2x1_L,
        Super_2x1_R,
        Super_2x2BL,
        Super_2x2BR,
        Super_2x2TL,
        Super_2x2TR,
    }

    public Category PrimaryCategory
    {
        get { return this.primaryCategory; }
    }

    public BiomeID AllowedBiomes
    {
        get { return this.allowedBiomes; }
        set { this.allowedBiomes = value; }
    }

    public RoomExits Openings
    {
        get { return this.openings; }
        set { this.openings = value; }
    }

    public PointOfInterestTags POITags
    {
        get { return this.poiTags; }
    }

    public bool HasCaveDoor
    {
        get { return this.hasCaveDoor; }
    }

    public bool MustUseCaveEntrance
    {
        get { return this.mustUseCaveEntrance; }
    }

    public bool NeverFitsZones
    {
        get { return this.neverFitsZones; }
    }

    public bool IsUnique
    {
        get { return this.isUnique; }
    }

    public EmbeddedRoomLink EmbeddedRoom
    {
        get { return this.embeddedRoom; }
    }

    /// <summary>
    /// True when a room is linked in the embedded slot.
    /// </summary>
    public bool HasEmbeddedRoom
    {
        get { return this.embeddedRoom != null && this.embeddedRoom.RoomInfo != null; }
    }

    public List<RequiredNeighbor> RequiredNeighbors
    {
        get { return this.requiredNeighbors; }
    }

    public Sprite MapStamp
    {
        get { return this.mapStamp; }
    }

    public Sprite MapStampHidden
    {
        get { return this.mapStampHidden; }
    }

    public Color InitialBackgroundColor
    {
        get { return this.initialBackgroundColor; }
    }

    public float InitialLightness
    {
        get { return this.initialLightness; }
    }

    /// <summary>
    /// The key of the room in saved data: the asset name.
    /// </summary>
    public string RoomGUID
    {
        get { return this.name; }
    }

    /// <summary>
    /// Room infos export no table columns.
    /// </summary>
    public override string[] GetHeaders()
    {
        return new string[0];
    }

    /// <summary>
    /// True when every side of <see cref="Openings"/> accepts the given exits.
    /// </summary>
    public bool DoesRoomFitWalls(RoomWalls desiredOpenings)
    {
        return this.openings.MatchesOpenings(desiredOpenings);
    }

    /// <summary>
    /// The side states of <see cref="Openings"/> as wall types: a Closed side is a wall.
    /// </summary>
    public static class WallType
    {
        public const RoomExitOpening Wall = RoomExitOpening.Closed;
    }

    /// <summary>
    /// A room that must sit in the grid cell at <see cref="NeighborDirection"/> from this one.
    /// </summary>
    [Serializable]
    public class RequiredNeighbor
    {
        [SerializeField]
        private Vector2Int neighborDirection;

        [SerializeField]
        private RoomInfo neighborRoomInfo;

        public Vector2Int NeighborDirection
        {
            get { return this.neighborDirection; }
        }

        public RoomInfo NeighborRoomInfo
        {
            get { return this.neighborRoomInfo; }
        }
    }

    /// <summary>
    /// A room built in the cave slot under its owner, joined to it by pairs of doors.
    /// </summary>
    [Serializable]
    public class EmbeddedRoomLink
    {
        [SerializeField]
        private RoomInfo roomInfo;

        [SerializeField]
        private List<Connection> connections = new List<Connection>();

        public RoomInfo RoomInfo
        {
            get { return this.roomInfo; }
        }

        /// <summary>
        /// The door pairs: each joins a door of the owner room to a door of the embedded room.
        /// </summary>
        public List<Connection> GetConnections()
        {
            return this.connections;
        }

        /// <summary>
        /// Joins the owner room's door at <see cref="FromKey"/> to the embedded room's door at
        /// <see cref="ToKey"/>.
        /// </summary>
        [Serializable]
        public struct Connection
        {
            [SerializeField]
            private RoomDoorBindings.RelativeKey fromKey;

            [SerializeField]
            private RoomDoorBindings.RelativeKey toKey;

            public RoomDoorBindings.RelativeKey FromKey
            {
                get { return this.fromKey; }
            }

            public RoomDoorBindings.RelativeKey ToKey
            {
                get { return this.toKey; }
            }
        }
    }
}
