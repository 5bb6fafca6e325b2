/*
 * Configures a mine level for one variant: it picks the reward chest's loot from the save data,
 * chooses rooms per difficulty from designer-set groups using the saved layout for that variant,
 * and chains their portals from the foyer through those rooms to the reward room. Opening the
 * chest records the furnace as completed for the assigned variant.
 */
using System.Collections.Generic;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using UnityEngine;

public class MineLevelManager : GameLevelManager
{
    [Header("Mine Level Manager")]
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    Room foyer = null;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    Room rewardRoom = null;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("The chest at the end of the Mine.")]
    private TreasureChest rewardChest;

    [SerializeField]
    private List<RoomDifficultyGroup> roomGroups = null;

    [SerializeField]
    [Tooltip("References to all the radio moment Triggers to disable if the Player already has the Key.")]
    private Trigger[] radioMomentTriggers;

    private MetaLootTable.MetaLootTableEntryID MetaLootID { get; set; }

    protected override void LateInitializeDerived()
    {
        base.LateInitializeDerived();

        // Activate the triggers
        for (int i = 0; i < this.radioMomentTriggers.Length; ++i)
        {
            // Every listed trigger's GameObject is activated here, whatever the save state.
            this.radioMomentTriggers[i].gameObject.SetActive(true);
        }

        // HandleChestOpened then runs whenever the chest raises its Opened event.
        this.rewardChest.Opened.AddListener(this.HandleChestOpened);
    }

    public void HandleChestOpened()
    {
        var saveGameData = ApplicationManager.Instance.CurrentSaveGameData;
        // Uses the variant the base manager assigned, so opening the chest marks that specific
        // furnace layout as done.
        saveGameData.SetFurnaceCompleted(this.AssignedCategoryVariantID);
    }

    protected override void OnEnterWaitForLevelSetup()
    {
        base.OnEnterWaitForLevelSetup();
    }

    protected override void OnWaitForLevelSetupComplete()
    {
        base.OnWaitForLevelSetupComplete();
    }

    protected override void OnEnterRunning()
    {
        base.OnEnterRunning();
    }

    protected override void SetupForCategoryVariant(int categoryVariantID)
    {
        // The entry ID keys the meta loot table by the mine event and this variant.
        var metaLootID = new MetaLootTable.MetaLootTableEntryID()
        {
            MetaEventType = MetaLootTable.MetaLootTableEntryID.MetaEvent.Mine,
            EventVariantID = categoryVariantID,
            RoomGUID = string.Empty
        };

        this.AssignLootForMetaID(metaLootID);

        // The room indices come from the layout stored in the current save for this variant.
        var sequence = ApplicationManager.Instance.CurrentSaveGameData.FurnaceLayouts.GetRoomSequenceByID(categoryVariantID);
        this.InitializeForSequence(sequence);
    }

    private void AssignLootForMetaID(MetaLootTable.MetaLootTableEntryID metaLootID)
    {
        this.MetaLootID = metaLootID;
        var saveGameData = ApplicationManager.Instance.CurrentSaveGameData;
        var metaLootTable = saveGameData.MetaLootTable;
        var sourceID = metaLootTable.GetRewardSourceIDForEntry(metaLootID);
        var sourceCompleted = saveGameData.GetGlobalRewardAcquired(sourceID);

        // An unacquired reward source goes onto the chest by ID; once acquired, the chest gets the
        // table's fallback loot instead, so the source reward is not handed out twice.
        if (!sourceCompleted)
        {
            this.rewardChest.RewardSourceID = sourceID;
        }
        else
        {
            var fallback = metaLootTable.GetFallbackLootForEntry(metaLootID);
            this.rewardChest.Reward = fallback;
        }
    }

    private void InitializeForSequence(FurnaceRoomSequence sequence)
    {
        var roomList = this.GetRoomsFromSequence(sequence);
        LinkPortalsInRoomSequence(this.foyer, this.rewardRoom, roomList);
    }

    private List<Room> GetRoomsFromSequence(FurnaceRoomSequence roomSequence)
    {
        var rooms = new List<Room>();

        // GetValues returns values in ascending order, here declaration order, so rooms run from
        // VeryEasy to VeryHard. Example: indices (2, 0, 1, -1, 3) with one three-room group per
        // difficulty give VeryEasy room 2, Easy room 0 and Medium room 1; Hard (negative) and
        // VeryHard (3 is past the end) add nothing, leaving three rooms.
        foreach (RoomDifficulty difficulty in System.Enum.GetValues(typeof(RoomDifficulty)))
        {
            var index = roomSequence.GetRoomIndexForDifficulty(difficulty);
            foreach (var group in this.roomGroups)
            {
                // Each group matching the difficulty adds its room at that index, so two groups of
                // one difficulty add two rooms.
                if (index >= 0 && (group.Difficulty == difficulty) && index < group.Rooms.Count)
                {
                    rooms.Add(group.Rooms[index]);
                }
            }

            // If somehow the layout lists incorrect room counts, then don't add any
        }

        return rooms;
    }

    private static void LinkPortalsInRoomSequence(Room foyer, Room rewardRoom, List<Room> roomSequence)
    {
        // For rooms [R0, R1, R2] the links are foyer to R0, R0 to R1, R1 to R2 and R2 to the
        // reward room; the loop makes Count - 1 inner links.
        LinkRooms(foyer, roomSequence.First());

        for (int i = 0; i < (roomSequence.Count - 1); ++i)
        {
            var currentRoom = roomSequence[i];
            var nextRoom = roomSequence[i + 1];
            LinkRooms(currentRoom, nextRoom);
        }

        LinkRooms(roomSequence.Last(), rewardRoom);
    }

    // Links the Exit Portal of currentRoom with the Entrance Portal of nextRoom.
    // Linkage is two-way, so re-arranging the order of portals is supported.
    private static void LinkRooms(Room currentRoom, Room nextRoom)
    {
        // Exit is the interior-door portal of the room being left and entrance the ceiling-door
        // portal of the next; each side is set only when present, so a missing side leaves the
        // other pointing at null.
        var exitPortal = MineLevelManager.GetFloorDoorPortalForRoom(currentRoom);
        var entrancePortal = MineLevelManager.GetSpotlightDoorPortalForRoom(nextRoom);

        if(exitPortal != null)
        {
            exitPortal.DestinationPortal = entrancePortal;
        }

        if(entrancePortal != null)
        {
            entrancePortal.DestinationPortal = exitPortal;
        }
    }

    private static Portal GetElevatorPortalForRoom(Room room)
    {
        return room.GetDoorForMapping(RoomDoorBindings.RelativeKey.InteriorDoor).GetComponent<PortalToPortal>();
    }

    private static Portal GetFloorDoorPortalForRoom(Room room)
    {
        return room.GetDoorForMapping(RoomDoorBindings.RelativeKey.InteriorDoor).GetComponent<PortalToPortal>();
    }

    private static Portal GetSpotlightDoorPortalForRoom(Room room)
    {
        var spotlightDoor = room.GetDoorForMapping(RoomDoorBindings.RelativeKey.Ceiling);
        // A room without a ceiling door gives null, which LinkRooms tolerates.
        if (spotlightDoor != null)
        {
            return spotlightDoor.GetComponent<PortalToPortal>();
        }

        return null;
    }

    // This is a struct instead of just an array, so that designers can count each Difficulty exactly.
    [System.Serializable]
    public struct FurnaceRoomSequence
    {
        [SerializeField]
        private int veryEasyIndex;

        [SerializeField]
        private int easyIndex;

        [SerializeField]
        private int mediumIndex;

        [SerializeField]
        private int hardIndex;

        [SerializeField]
        private int veryHardIndex;

        public FurnaceRoomSequence(int veryEasyIndex, int easyIndex, int mediumIndex, int hardIndex, int veryHardIndex)
        {
            this.veryEasyIndex = veryEasyIndex;
            this.easyIndex = easyIndex;
            this.mediumIndex = mediumIndex;
            this.hardIndex = hardIndex;
            this.veryHardIndex = veryHardIndex;
        }

        /// <summary>
        /// Any value outside the five named difficulties returns -1, which GetRoomsFromSequence
        /// skips.
        /// </summary>
        public int GetRoomIndexForDifficulty(RoomDifficulty difficulty)
        {
            switch (difficulty)
            {
                case RoomDifficulty.VeryEasy:
                    return this.veryEasyIndex;
                case RoomDifficulty.Easy:
                    return this.easyIndex;
                case RoomDifficulty.Medium:
                    return this.mediumIndex;
                case RoomDifficulty.Hard:
                    return this.hardIndex;
                case RoomDifficulty.VeryHard:
                    return this.veryHardIndex;
                default:
                    return -1;
            }
        }
    }

    [System.Serializable]
    private class RoomDifficultyGroup
    {
        [SerializeField]
        private RoomDifficulty difficulty;

        [SerializeField]
        private List<Room> rooms;

        public RoomDifficulty Difficulty
        {
            get
            {
                return this.difficulty;
            }
        }

        public List<Room> Rooms
        {
            get
            {
                return this.rooms;
            }
        }
    }

    /// <summary>
    /// The order of these values sets the order in which rooms are linked through the mine.
    /// </summary>
    public enum RoomDifficulty
    {
        VeryEasy,
        Easy,
        Medium,
        Hard,
        VeryHard
    }
}
