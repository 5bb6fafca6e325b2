/*
 * Keeps the meta loot table, a list of entries plus a beats table. Each entry is keyed by a
 * MetaLootTableEntryID and points at a reward source, a fallback reward and an acquired flag.
 * Generate builds a new table from the furnace layouts. Serialize and
 * InitializeFromSerializedObject convert it to and from a form that holds GUIDs instead of object
 * references. Loading a save below version 2 records old entries in RewardRemappings against new
 * source IDs, replaces them with fresh furnace entries and upgrades the beats table. Lookups by
 * entry ID scan the list and return null when nothing matches.
 */
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class MetaLootTable
{
    [SerializeField]
    private List<MetaLootTableEntry> encounterRewards;

    [SerializeField]
    private BeatsTable beatsTable;

    /// <summary>
    /// This value is written into every serialized table, and InitializeFromSerializedObject never
    /// assigns it from the save, so a table loaded from an old save still serializes with this
    /// field's value, 2 by default.
    /// </summary>
    [SerializeField]
    private int version = 2;
    /// <summary>
    /// Holds pairs of pre-upgrade entries and the source IDs they map to, filled only by the
    /// version 2 upgrade; the getter creates the list on first use, so it is never null.
    /// </summary>
    private List<System.ValueTuple<MetaLootTableEntry, RewardSourceID>> rewardRemappings;
    public List<System.ValueTuple<MetaLootTableEntry, RewardSourceID>> RewardRemappings
    {
        get
        {
            if (this.rewardRemappings == null)
            {
                this.rewardRemappings = new List<(MetaLootTableEntry, RewardSourceID)>();
            }

            return this.rewardRemappings;
        }
    }

    public BeatsTable BeatsTable
    {
        get
        {
            return this.beatsTable;
        }
    }

    /// <summary>
    /// From each entry, only the ID, the source ID GUID, the fallback GUID and the acquired flag
    /// are taken, and the beats table is stored as it is.
    /// </summary>
    public SerializableMetaLootTable Serialize()
    {
        SerializableMetaLootTable metaLootTable = new SerializableMetaLootTable();         
        metaLootTable.Version = this.version;
        metaLootTable.SerializedEntries = new List<SerializableMetaLootTable.SerializableMetaLootTableEntry>();
        // A table with no entry list still serializes, with an empty entry list.
        if (this.encounterRewards != null)
        {
            foreach (var encounterReward in this.encounterRewards)
            {
                // The .NET binary serializer doesn't support null values in object references
                // so use a null GUID and return null on deserialization when it's empty
                var serializedEntry = new SerializableMetaLootTable.SerializableMetaLootTableEntry();
                serializedEntry.ID = encounterReward.ID;
                // A freshly constructed SaveableGUID is written for every entry instead of one
                // taken from the entry's Reward.
                serializedEntry.RewardGUID = new SaveableGUID();
                // Each entry needs a source ID and a fallback reward here, because their GUIDs are
                // read directly.
                serializedEntry.RewardSourceIDGUID = encounterReward.RewardSourceID.SaveableGUID;
                serializedEntry.FallbackRewardGUID = encounterReward.FallbackReward.SaveableGUID;
                serializedEntry.HasAcquiredReward = encounterReward.HasAcquiredReward;

                metaLootTable.SerializedEntries.Add(serializedEntry);
            }   
        }

        metaLootTable.SerializedBeats = this.BeatsTable;

        return metaLootTable;
    }

    /// <summary>
    /// Rebuilds the entries from a save and replaces any current ones. A null table gives no
    /// entries, a null beats table and no upgrade. Entry source IDs are resolved through the global
    /// reward table, while the remaining arguments, rewardTable included, are used only by the
    /// upgrade.
    /// </summary>
    public void InitializeFromSerializedObject(
        SerializableMetaLootTable serializedTable, 
        List<RoomInfo> allRooms, 
        FurnaceLayoutTable furnaceTable,
        List<RewardSourceID> furnaceRewardIDs,
        Reward fallbackReward,
        RewardTable rewardTable)
    {
        this.encounterRewards = new List<MetaLootTableEntry>();
        if (serializedTable != null && serializedTable.SerializedEntries != null)
        {
            foreach (var serializedEntry in serializedTable.SerializedEntries)
            {
                // Note that this has to be done manually or it will find the wrong
                // ScriptableObject, likely one that's dynamically generated with the same
                // type name as the one with the sprites we want
                Patch patchReward = ItemLibrary.Instance.GetRewardFromGUID<Patch>(serializedEntry.RewardGUID);
                RewardSourceID rewardSourceID = ApplicationManager.Instance.GlobalRewardTable.GetSourceIDForSaveableGUID(serializedEntry.RewardSourceIDGUID);
                Reward fallback = ItemLibrary.Instance.GetRewardFromGUID<Reward>(serializedEntry.FallbackRewardGUID);

                // The constructor starts every entry as not acquired, so the saved flag is copied
                // after it.
                MetaLootTableEntry entry = new MetaLootTableEntry(serializedEntry.ID, patchReward, rewardSourceID, fallback);
                entry.HasAcquiredReward = serializedEntry.HasAcquiredReward;
                this.encounterRewards.Add(entry);
            }
        }
                 
        this.beatsTable = serializedTable?.SerializedBeats;

        // Tables at version 2 or above are used as loaded, and the upgrade runs after the beats
        // table is assigned because it upgrades that table.
        if (serializedTable != null && serializedTable.Version <= 1 /* unversioned */)
        {
            this.UpgradeFromUnversionedToVersion2(allRooms, furnaceTable, furnaceRewardIDs, fallbackReward, rewardTable);
        }
    }

    /// <summary>
    /// Maps old entry IDs to new reward source IDs, covering ten Mine variants 0-9 and eight named
    /// rooms, four of which map to null. Room keys leave EventVariantID at 0, so an old room entry
    /// matches only if its variant is 0.
    /// </summary>
    private void UpgradeFromUnversionedToVersion2(
        List<RoomInfo> allRooms, 
        FurnaceLayoutTable furnaceTable,
        List<RewardSourceID> furnaceRewardIDs,
        Reward fallbackReward,
        RewardTable rewardTable)
    {
        // Create a map from old IDs to new IDs
        Dictionary<MetaLootTableEntryID, RewardSourceID> oldMetaLootTableEntryIDToNewRewardIDMap = 
            new Dictionary<MetaLootTableEntryID, RewardSourceID>()
            {
                // Sandunwurm
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 0, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("cf4bebe3-fb38-4516-84ad-bd129d25803d")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 1, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("3bc0cb0a-8a00-4280-ab90-7b4ae63ca6a8")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 2, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("cb41203f-4d88-48d1-acc0-5cf72a893c9e")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 3, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("ac15e47a-3c7e-4dd2-9f6d-c200d435599e")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 4, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("006d09c4-d001-4ad8-b327-fe73d2de5b15")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 5, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("ded5b117-7775-4585-b2e5-fe20db0dbb70")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 6, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("29befbbe-0d6f-41d7-b088-cd72cbee8d74")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 7, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("2f6d8bee-7540-4ee6-8022-1d3e462be3d9")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 8, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("e90b29fe-4932-4d40-95e4-15ec45ec06e7")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Mine, EventVariantID = 9, RoomGUID = string.Empty },
                    rewardTable.GetSourceIDForSaveableGUID("3cef0805-ed31-4edb-a5c3-670130281e55")
                },
                
                // Patchwork
                // Note that many of the below used to be RoomGUIDs, but they come from Rooms that are only one variant
                // and have been moved to the Mineable/Room category, so they are now swapped to MetaEventType.Room
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Room, RoomGUID = "Room_FH_IslandCave"},
                    rewardTable.GetSourceIDForSaveableGUID("546196e5-b5d6-4cab-9f77-b1480486782d")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Room, RoomGUID = "Room_MT_DeadEnd_E_A"},
                    rewardTable.GetSourceIDForSaveableGUID("1190e0e3-1de7-4390-bdcd-ecd25bcbd225")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Room, RoomGUID = "Room_MT_DeadEnd_S_A"},
                    rewardTable.GetSourceIDForSaveableGUID("f3d0e033-490c-44c6-94b0-f61c7b62413b")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Room, RoomGUID = "Room_MT_DeadEnd_W_A"},
                    rewardTable.GetSourceIDForSaveableGUID("fe19cc6f-150b-42aa-8b3b-746b7ca90640")
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Room, RoomGUID = "Room_DT_Event_DE_E"},
                    null
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Room, RoomGUID = "Room_DT_Event_DE_N"},
                    null
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Room, RoomGUID = "Room_DT_Event_DE_S"},
                    null
                },
                {
                    new MetaLootTableEntryID() { MetaEventType = MetaLootTableEntryID.MetaEvent.Room, RoomGUID = "Room_DT_Event_DE_W"},
                    null
                },

                // Furnace sources
                // handled in AddFurnaceRewardsToTable
            };

        // Loop through all encounters and (maybe) update the RewardSourceID.
        Dictionary<MetaLootTableEntryID, RewardSourceID> map = oldMetaLootTableEntryIDToNewRewardIDMap;
        foreach (var entry in this.encounterRewards)
        {
            // Matching uses the struct's default field-by-field equality, so event type, variant
            // ID and room GUID must all agree, and an empty room GUID does not match a null one.
            if (map.ContainsKey(entry.ID))
            {
                RewardSourceID newSourceID = map[entry.ID];
                // The entry itself keeps its old source ID; only the pair is recorded, and rooms
                // mapped to null are recorded with a null source.
                this.RewardRemappings.Add((entry, newSourceID));
            }
        }

        // Every old entry is dropped, unmatched ones included, and the list is refilled with the
        // current furnace entries only, so matched entries survive only in RewardRemappings.
        this.encounterRewards.Clear();

        // Add furnace values
        AddFurnaceRewardsToTable(this, furnaceTable, furnaceRewardIDs, fallbackReward);

        // Upgrade the beats table
        this.BeatsTable.UpgradeToVersion2(allRooms); 
    }

    /// <summary>
    /// A new table holds one Mine entry per furnace layout, none of them with a Reward, and a beats
    /// table populated from all rooms.
    /// </summary>
    public static MetaLootTable Generate(
        List<RoomInfo> allRooms, 
        FurnaceLayoutTable furnaceTable,
        List<RewardSourceID> furnaceRewardIDs,
        Reward fallbackReward)
    {
        MetaLootTable metaLootTable = new MetaLootTable();
        metaLootTable.encounterRewards = new List<MetaLootTableEntry>();

        // Instantiate all of the furnace encounter rewards
        // This assumes that the furnace layoutTable has the same number of entries as furnaceRewardIDs
        AddFurnaceRewardsToTable(metaLootTable, furnaceTable, furnaceRewardIDs, fallbackReward);

        // Create and populate the beats table
        metaLootTable.beatsTable = new BeatsTable();
        metaLootTable.BeatsTable.Populate(allRooms);

        return metaLootTable;
    }

    /// <summary>
    /// Returns the source ID of the first entry whose ID equals entryID, or null if none does;
    /// GetFallbackLootForEntry searches the same way.
    /// </summary>
    public RewardSourceID GetRewardSourceIDForEntry(MetaLootTableEntryID entryID)
    {
        foreach (var entry in this.encounterRewards)
        {
            if (entry.ID.Equals(entryID))
            {
                return entry.RewardSourceID;
            }
        }

        return null;
    }

    public Reward GetFallbackLootForEntry(MetaLootTableEntryID entryID)
    {
        foreach (var entry in this.encounterRewards)
        {
            if (entry.ID.Equals(entryID))
            {
                return entry.FallbackReward;
            }
        }

        return null;
    }

    /// <summary>
    /// metaLootTable.encounterRewards must already be a list. Layout i gets furnaceRewardIDs[i],
    /// and if the counts differ nothing is added and no error is raised. Each entry ID is Mine,
    /// with the layout's list position as variant and an empty room GUID, so 20 layouts give
    /// variants 0 to 19 and need 20 source IDs.
    /// </summary>
    private static void AddFurnaceRewardsToTable(
        MetaLootTable metaLootTable, 
        FurnaceLayoutTable furnaceTable, 
        List<RewardSourceID> furnaceRewardIDs,
        Reward fallbackReward)
    {
        List<int> layoutIds = furnaceTable.GetAllIds();
        if (layoutIds.Count != furnaceRewardIDs.Count)
        {
            return;
        }

        for (int i = 0; i < layoutIds.Count; ++i)
        {
            int id = layoutIds[i];
            var entry = new MetaLootTableEntry(
                new MetaLootTableEntryID()
                {
                    MetaEventType = MetaLootTableEntryID.MetaEvent.Mine,
                    EventVariantID = id,
                    RoomGUID = string.Empty
                },
                reward: null,
                rewardID: furnaceRewardIDs[i],
                fallbackReward: fallbackReward);
            
            metaLootTable.encounterRewards.Add(entry);
        }
    }

    /// <summary>
    /// Sets only RoomGUID, so MetaEventType keeps its default, Room, which is the first enum
    /// member, and EventVariantID stays 0.
    /// </summary>
    private static MetaLootTableEntryID GenerateIDForRoomInfo(RoomInfo roomInfo)
    {
        return new MetaLootTableEntryID()
        {
            RoomGUID = roomInfo.RoomGUID
        };
    }

    /// <summary>
    /// Save form of the table, which refers to rewards and source IDs by GUID instead of by
    /// reference.
    /// </summary>
    [System.Serializable]
    public class SerializableMetaLootTable
    {
        public int Version;
        public List<SerializableMetaLootTableEntry> SerializedEntries;
        public BeatsTable SerializedBeats;

        [System.Serializable]
        public class SerializableMetaLootTableEntry
        {
            public MetaLootTableEntryID ID;
            public SaveableGUID RewardGUID;
            public SaveableGUID RewardSourceIDGUID;
            public SaveableGUID FallbackRewardGUID;
            public bool HasAcquiredReward;
        }
    }

    [System.Serializable]
    public class MetaLootTableEntry
    {
        [SerializeField]
        private MetaLootTableEntryID id;

        /// <summary>
        /// Unity also loads data stored under the name given in FormerlySerializedAs into this
        /// field, and the same holds for the acquired flag below.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("reward")]
        private Reward _o_reward;

        [SerializeField]
        private RewardSourceID rewardSourceID;

        [SerializeField]
        private Reward fallbackReward;

        [FormerlySerializedAs("hasAcquiredReward")]
        [SerializeField]
        private bool _o_hasAcquiredReward;

        public MetaLootTableEntry(MetaLootTableEntryID id, Reward reward, RewardSourceID rewardID, Reward fallbackReward)
        {
            this.id = id;
            this._o_reward = reward;
            this.rewardSourceID = rewardID;
            this.fallbackReward = fallbackReward;
            this._o_hasAcquiredReward = false;
        }

        public MetaLootTableEntryID ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public Reward Reward
        {
            get { return this._o_reward; }
            set { this._o_reward = value; }
        }

        public RewardSourceID RewardSourceID
        {
            get { return this.rewardSourceID; }
            set { this.rewardSourceID = value; }
        }

        public Reward FallbackReward
        {
            get { return this.fallbackReward; }
            set { this.fallbackReward = value; }
        }

        public bool HasAcquiredReward
        {
            get { return this._o_hasAcquiredReward; }
            set { this._o_hasAcquiredReward = value; }
        }
    }

    [System.Serializable]
    public struct MetaLootTableEntryID
    {
        [SerializeField]
        private MetaEvent metaEventType;

        [SerializeField]
        private int eventVariantID;

        /// <summary>
        /// RoomGUID reads and writes this field.
        /// </summary>
        [SerializeField]
        private string roomName;

        public MetaEvent MetaEventType
        {
            get { return this.metaEventType; }
            set { this.metaEventType = value; }
        }

        public int EventVariantID
        {
            get { return this.eventVariantID; }
            set { this.eventVariantID = value; }
        }
        
        public string RoomGUID
        {
            get { return this.roomName; }
            set { this.roomName = value; }
        }

        /// <summary>
        /// Puts all three key fields into one readable string.
        /// </summary>
        public override string ToString()
        {
            return $"[Room Name: {this.RoomGUID}, EventVariantID: {this.EventVariantID}, MetaEventType: {this.MetaEventType}]";
        }

        public enum MetaEvent
        {
            Room,
            Mine,
            Vault
        }
    }
}
