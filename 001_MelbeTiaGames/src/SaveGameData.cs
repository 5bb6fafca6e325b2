using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DG.Tweening;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Sparklite.WorldGen;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

/// <summary>
/// Data that is saved into savegames, but isn't a PersistentState so doesn't make records of every transition.
/// This means that using this data is more straightforward (doesn't require walking a PersistentState history)
/// but less powerful and only works for data that doesn't need to make records of transitions.
/// </summary>
public class SaveGameData :
	ScriptableObject,
	MelbeTiaGames.StateMachine.IMessageReceiver,
	ISerializationCallbackReceiver // so can remap rewards
{
	[SerializeField, ReadOnly]
	private List<SaveableGUID> seenRewards;

	[SerializeField, ReadOnly]
	private Inventory.InventorySaveData savedInventory;

	[SerializeField, ReadOnly]
	private SaveableGUID[] equippedItems;

	[SerializeField, ReadOnly]
	private SavedWidget savedEquippedWidget;

	[SerializeField, ReadOnly]
	private PatchBoard.Data patchboardSaveData;

	[SerializeField]
	private ClampedValue savedHealthPoints;

	[SerializeField]
	private ClampedValue savedEnergyPoints;

	[SerializeField, ReadOnly]
	private List<SavedCurrencyAmount> totalAccumulatedCurrencies;

	[SerializeField]
	private MetaLootTable.SerializableMetaLootTable savedMetaLootTable;

	[SerializeField]
	private FurnaceLayoutTable furnaceLayouts;

	[SerializeField, ReadOnly, FormerlySerializedAs("hasViewedMap"), FormerlySerializedAs("hasRevealedDigsite")]
	private bool hasRevealedStickers;

	[SerializeField, ReadOnly, EnumKey(typeof(TownUpgrade.ID))]
	private EnumKeyedListInt townUpgradeLevels;

	[SerializeField, ReadOnly]
	private List<SaveableGUID> workbenchRewards;

	[SerializeField, ReadOnly]
	private ClampedValue amountInvestedIntoTown;

	[SerializeField, ReadOnly]
	private ClampedValue numRutNutsGiven;

	[SerializeField, ReadOnly]
	private NPCProgression npcProgression;

	[SerializeField, ReadOnly]
	private NPCProgression tempNpcProgression;

	[SerializeField, ReadOnly]
	private List<string> seenRadioMoments;

	[SerializeField, ReadOnly]
	private List<SaveableGUID> dungeonKeysGivenToDigsite;

	[SerializeField]
	private WorldmapProgress allRoomProgress;

	[SerializeField, ReadOnly]
	private SerializedProgress tutorialProgress;

	[SerializeField, ReadOnly]
	private List<SavedSkillProgression> skillProgression;

	[SerializeField]
	private EnemyStats enemyStats;

	// The player's mortal enemy that gets the ultimate door opener health buff
	[SerializeField]
	private string favoredEnemyOffenseHealthUserID;

	// Game Progression //

	[SerializeField]
	private int numDeathsUntilTwinsExplore;

	[SerializeField]
	private bool twinEvacueesAreInTown;

	[SerializeField]
	private bool jetpackRacerIsUnlocked;

	[SerializeField]
	private bool hasUnlockedCompanion;

	// Doesn't get re-generated after game is complete, since new game is created after altar event.
	[SerializeField]
	private bool shouldSkipNextWorldGen;

	[SerializeField]
	private GameEndScenario lastGameEndScenario;

	// Used for stats only
	[SerializeField]
	private int numRuns;

	[SerializeField]
	private List<QuestInstance> quests;

	[SerializeField]
	private BiomeID defeatedBosses;

	[SerializeField]
	private List<int> completedVaults;

	[SerializeField]
	private List<int> completedFurnaces;

	[SerializeField]
	private List<int> completedFurnacesThisRun; // for metrics

	[SerializeField]
	private int[] nextPatchToPutInShop;

	[SerializeField]
	private int[] maxUnlockedPatchTier;

	[SerializeField]
	private int accumulatedJumpDownTiles;

	[SerializeField]
	private int scrapAcquiredThisRun;

	[SerializeField]
	private int consecutiveHammerKills;

	[SerializeField]
	private int lastWorldSeed;

	[SerializeField, ReadOnly]
	private List<SaveableGUID> acquiredGlobalRewardIDs;

	private MetaLootTable metaLootTable;

	private WorldBlueprint worldBlueprint;

	// Version helps us upgrade save games for patches. Doesn't need to be set manually.
	[ReadOnly, SerializeField, Tooltip("Version helps us upgrade save games for patches. Doesn't need to be set manually.")]
	private int version = CurrentVersion;

	/// <summary>
	/// -1 means no beats tier has been awarded yet, so index 0 (10 beats) can still become pending.
	/// </summary>
	[SerializeField]
	private int maxAwardedBeatsTier = -1;

	// These are the number of beats reached to award corresponding completion tiers
	// 0 index is for tier 1
	public static readonly int[] BeatThresholds = new[]{ 10, 20, 30, 40, 55 };
	/// <summary>
	/// This evaluates to 4, the last index into BeatThresholds, not a count of tiers.
	/// </summary>
	public static readonly int MaxBeatsTier = BeatThresholds.Length - 1;
	/// <summary>
	/// This evaluates to 55, the last threshold. It relies on BeatThresholds being in ascending
	/// order.
	/// </summary>
	public static readonly int MaxBeats = BeatThresholds.Last();
	public static readonly int NumBeatsPerTier = 11;
	public static readonly int NumBeatsPerBiome = 10;

	private static readonly int CurrentVersion = 3;
	private static readonly int StartingMaxUnlockedPatchTier = 1;

	/// <summary>
	/// Shared by every instance of SaveGameData, so dispatched messages are not limited to one
	/// save.
	/// </summary>
	private static MessageDispatcher<SaveGameData> dispatcher = new MessageDispatcher<SaveGameData>();

	private delegate void UpgradeFunction();

	/// <summary>
	/// Some other object will probably want to get this from the player
	/// Before the game can assume the player model exists.
	/// </summary>
	/// <value>The equipped widget.</value>
	public Widget EquippedWidget { get; private set; }

	/// <summary>
	/// Gets the savedPartId a value indicating whether this player has any patches saved.
	/// </summary>
	/// <value><c>true</c> if this player has patches saved; otherwise, <c>false</c>.</value>
	public PatchBoard.Data SavedPatchBoardData
	{
		get
		{
			return this.patchboardSaveData;
		}

		set
		{
			this.patchboardSaveData = value;
		}
	}

	public ClampedValue SavedHealthPoints
	{
		get
		{
			return this.savedHealthPoints;
		}

		set
		{
			this.savedHealthPoints = value;
		}
	}

	public ClampedValue SavedEnergyPoints
	{
		get
		{
			return this.savedEnergyPoints;
		}

		set
		{
			this.savedEnergyPoints = value;
		}
	}

	public ClampedValue AmountInvestedIntoTown
	{
		get
		{
			return this.amountInvestedIntoTown;
		}

		set
		{
			this.amountInvestedIntoTown = value;
		}
	}

	public ClampedValue NumRutNutsGiven
	{
		get
		{
			return this.numRutNutsGiven;
		}

		set
		{
			this.numRutNutsGiven = value;
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this instance's digsite stickers should be shown.
	/// </summary>
	/// <value><c>true</c> if this instance stickers have been revealed; otherwise, <c>false</c>.</value>
	public bool HasRevealedStickers
	{
		get
		{
			return this.hasRevealedStickers;
		}

		set
		{
			this.hasRevealedStickers = value;
		}
	}

	public EnumKeyedListInt TownUpgradeLevels
	{
		get
		{
			return this.townUpgradeLevels;
		}
	}
		
	public NPCProgression GenericProgression
	{
		get
		{
			return this.npcProgression;
		}
	}

	// This saved progress is for conversation progression that is very specific and/or temporary, but still needs to persist
	// For the duration of a play-through, but resets on player death.
	public NPCProgression TempNPCTalkProgression
	{
		get
		{
			return this.tempNpcProgression;
		}
	}

	public WorldBlueprint CurrentWorldBlueprint
	{
		get
		{
			return this.worldBlueprint;
		}

		set
		{
			this.worldBlueprint = value;
		}
	}

	public int LastWorldSeed
	{
		get { return this.lastWorldSeed; }
		set { this.lastWorldSeed = value; }
	}

	public SerializedProgress TutorialProgress
	{
		get { return this.tutorialProgress; }
	}

	public string FavoredEnemyOffenseID
	{
		get { return this.favoredEnemyOffenseHealthUserID; }
		set { this.favoredEnemyOffenseHealthUserID = value; }
	}

	public MetaLootTable MetaLootTable
	{
		get { return this.metaLootTable; }
	}

	public bool TwinEvacueesAreInTown
	{
		get { return this.twinEvacueesAreInTown; }
	}

	public int NumDeathsUntilTwinsExplore
	{
		get
		{
			return this.numDeathsUntilTwinsExplore;
		}

		set
		{
			// Negative values are clamped to zero, and the twins count as in town only while
			// deaths remain. For example, 1 goes to true, while 0 or -3 goes to 0 and false.
			this.numDeathsUntilTwinsExplore = Mathf.Max(0, value);
			// This flag is only ever written here, so setting NumDeathsUntilTwinsExplore is the
			// one way to move the twins.
			this.twinEvacueesAreInTown = (numDeathsUntilTwinsExplore > 0);
		}
	}

	public bool JetpackRacerIsUnlocked
	{
		get { return this.jetpackRacerIsUnlocked; }
		set { this.jetpackRacerIsUnlocked = value; }
	}

	public List<Quest> ActiveQuests
	{
		get
		{
			if (this.quests == null)
			{
				return new List<Quest>();
			}

			var activeQuests = this.quests.Where(q => q.Status == QuestInstance.QuestStatus.ActiveNotStarted || q.Status == QuestInstance.QuestStatus.InProgress);
			// Where never returns null, so only an empty result reaches the Select.
			if (activeQuests == null)
			{
				return new List<Quest>();
			}

			return activeQuests.Select(q => q.SourceQuest).ToList();
		}
	}
		
	/// <summary>
	/// This is the master list of all Quests and their status.
	/// For getting a list of quests the player has picked up, see ActiveQuests
	/// </summary>
	/// <returns>The progress.</returns>
	public List<QuestInstance> QuestProgress
	{
		get
		{
			if (this.quests == null)
			{
				// The fresh list is not stored, so additions to it are lost while quests is null.
				return new List<QuestInstance>();
			}
				
			return this.quests;
		}
	}

	public bool HasUnlockedCompanion
	{
		get
		{
			return this.hasUnlockedCompanion;
		}

		set
		{
			this.hasUnlockedCompanion = value;
		}
	}

	public bool ShouldSkipNextWorldGen
	{
		get
		{
			return this.shouldSkipNextWorldGen;
		}

		set
		{
			this.shouldSkipNextWorldGen = value;
		}
	}

	public GameEndScenario GameEndScenario
	{
		get { return this.lastGameEndScenario; }
		set { this.lastGameEndScenario = value; }
	}

	public FurnaceLayoutTable FurnaceLayouts
	{
		get { return this.furnaceLayouts; }
	}

	public int NumRuns
	{
		get
		{
			return this.numRuns;
		}

		set
		{
			this.numRuns = value;
		}
	}

	public int MaxAwardedBeatsTier
	{
		get { return maxAwardedBeatsTier; }
		set { maxAwardedBeatsTier = value; }
	}

	/// <summary>
	/// This records how many tiles the player has fallen down over the course of their run.
	/// For levels 2 and above, falling down will hurt them, but if they had a device that allowed moving
	/// upward freely, this will not record their accumulated distance. For metrics only.
	/// </summary>
	public int AccumulatedJumpDownTiles
	{
		get { return accumulatedJumpDownTiles; }
		set { accumulatedJumpDownTiles = value; }
	}

	public int ScrapAcquiredThisRun
	{
		get { return scrapAcquiredThisRun; }
		set { scrapAcquiredThisRun = value; }
	}

	public int ConsecutiveHammerKills
	{
		get { return consecutiveHammerKills; }
		set { consecutiveHammerKills = value; }
	}

	public void SetupInstance()
	{
		// Generate default furnaces rather than load them from a cache.
		this.furnaceLayouts = FurnaceLayoutTable.Generate();

		if (ApplicationManager.Instance != null)
		{
			// The meta loot table is left unset when there is no ApplicationManager, so
			// MetaLootTable can be null after this.
			this.metaLootTable = MetaLootTable.Generate(RoomInfoLibrary.Instance.AllRooms, this.furnaceLayouts, ApplicationManager.Instance.FurnaceRewardIDs, ApplicationManager.Instance.Sparklite50Reward);
		}

		// Four slots: three normal patch sets, then the high-difficulty slot.
		this.maxUnlockedPatchTier = new int[]
		{
			StartingMaxUnlockedPatchTier,
			StartingMaxUnlockedPatchTier,
			StartingMaxUnlockedPatchTier,
			0 // High difficulty item slot is not unlocked from the start.
		};

		this.nextPatchToPutInShop = new int[4]; // Zeros by default
	}

	/// <summary>
	/// Needs RoomInfoLibrary and ApplicationManager instances. Unlike SetupInstance, there is no
	/// null check here.
	/// </summary>
	public void LoadSerializedAssets()
	{
		// Load from generated assets for furnaces and meta loot (created via encounter rate tool).
		this.metaLootTable = new MetaLootTable();
		this.metaLootTable.InitializeFromSerializedObject(
			this.savedMetaLootTable,
			RoomInfoLibrary.Instance.AllRooms,
			this.furnaceLayouts,
			ApplicationManager.Instance.FurnaceRewardIDs,
			ApplicationManager.Instance.Sparklite50Reward,
			ApplicationManager.Instance.GlobalRewardTable);

		// Do changes specific to this SaveGameData instance
		if (this.metaLootTable.RewardRemappings.Count > 0)
		{
			// Patches are stripped before any inventory items are swapped, so the health and
			// energy removal matches the patches that were actually on the board.
			this.UnequipPatches();

			// If a patch got remapped, we move it to the local inventory and refund the global reward.
			// Note that Patches in a SaveableGUID dictionary are stored in the global inventory
			foreach ((MetaLootTable.MetaLootTableEntry mtEntry, RewardSourceID newID) in this.metaLootTable.RewardRemappings)
			{
				// Only rewards the player already holds are refunded. Unacquired entries simply
				// take their new ID in the table.
				if (mtEntry.HasAcquiredReward && mtEntry.Reward != null)
				{
					this.savedInventory.RemoveSaveableGUID(mtEntry.Reward.SaveableGUID);
					Reward newReward = ApplicationManager.Instance.GlobalRewardTable.GetRewardForID(newID);
					if (newReward != null)
					{
						// Only Patch rewards are added back and marked acquired. Any other reward
						// type under the new ID is dropped from the inventory without a
						// replacement.
						if (newReward is Patch uptickedPatch)
						{
							this.savedInventory.AddPatch(uptickedPatch);
							this.SetGlobalRewardAcquired(newID, true);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// This removes all of the health and energy patches and from the player. Useful when remapping encounters.
	/// </summary>
	private void UnequipPatches()
	{
		// Every equipped GUID is expected to resolve to a Patch, because its fields are read
		// without a null check below.
		SaveableGUID[] equippedPatches = this.SavedPatchBoardData.EquippedPatches;
		List<Patch> equippedPatchList = new List<Patch>();
		foreach (SaveableGUID patchID in equippedPatches)
		{
			equippedPatchList.Add(ItemLibrary.Instance.GetRewardFromGUID<Patch>(patchID));
		}

		foreach (Patch equippedPatch in equippedPatchList)
		{
			// Each equipped patch's bonus is subtracted once from the saved max. Current health
			// and energy are not changed here.
			if (equippedPatch.HealthToAdd != 0)
			{
				this.SavedHealthPoints.Max -= equippedPatch.HealthToAdd;
			}

			if (equippedPatch.MaxEnergyToAdd != 0)
			{
				this.SavedEnergyPoints.Max -= equippedPatch.MaxEnergyToAdd;
			}

			if (equippedPatch.GearWhenEquipped != null)
			{
				// Removes the widget from this inventory (only has one reference, so no need to check if it is already in inventory)
				this.savedInventory.RemoveSaveableGUID(equippedPatch.GearWhenEquipped.SaveableGUID);
			}
		}

		// Remove all equipped patches to avoid duplication of removal
		this.SavedPatchBoardData.ClearEquippedPatches();
	}

	public void SaveInventory(Inventory inventory)
	{
		this.savedInventory = inventory.ExportToInventorySaveData();
	}

	/// <summary>
	/// Gets the saved inventory.
	/// </summary>
	/// <returns>The saved inventory.</returns>
	public Inventory GetSavedInventory()
	{
		Inventory inventory = new Inventory();
		inventory.InitFromInventorySaveData(this.savedInventory);

		// Now save the WidgetData from the SavedWidget to the widget in the inventory
		WidgetData equippedWidgetData = ItemLibrary.Instance.GetRewardFromGUID<WidgetData>(this.savedEquippedWidget.WidgetDataGUID);
		// SingleOrDefault gives null when no widget matches and throws InvalidOperationException
		// when more than one widget shares the same data.
		Widget equippedWidget = inventory.Widgets.SingleOrDefault(w => w.Data == equippedWidgetData);
		// EquippedWidget is only refreshed by this call, so it is stale until the inventory is
		// loaded.
		this.EquippedWidget = equippedWidget;

		return inventory;
	}

	/// <summary>
	/// Gets 1. a list of all playable biomes 2. a list of beatmap ids that are set to true in each biome
	/// </summary>
	/// <returns>List<(BiomeID, List<int>)></int></returns>
	public List<(BiomeID, List<int>)> GetBeatsFound()
	{
		List<(BiomeID, List<int>)> beatsFound = new List<(BiomeID, List<int>)>();

		foreach (BiomeID biome in BiomeIDUtilities.PlayableBiomes)
		{
			(BiomeID biome, List<int> beatIDs) beatsForBiome = (biome, MetaLootTable.BeatsTable.GetBeatIDsFoundForBiome(biome));
			beatsFound.Add(beatsForBiome);
		}

		return beatsFound;
	}

	public int GetTotalNumBeatsFound()
	{
		List<(BiomeID b, List<int> beatIDs)> beatsFound = GetBeatsFound();
		var totalNumBeatsFound = 0;
		foreach ((BiomeID b, List<int> beatIDs) beatsForBiome in beatsFound)
		{
			totalNumBeatsFound += beatsForBiome.beatIDs.Count;
		}

		return totalNumBeatsFound;
	}

	/// <summary>
	/// Gets the tiers that the number of beats is currently at are pending reward.
	/// </summary>
	public List<int> GetPendingBeatsRewardTiers()
	{
		int currentTotalNumBeatsFound = GetTotalNumBeatsFound();
		List<int> pendingRewardTierIndexes = new List<int>();
		for (var i = 0; i < SaveGameData.BeatThresholds.Length; i++)
		{
			var thisThreshold = SaveGameData.BeatThresholds[i];
			// A tier is pending when its threshold is reached and it is above the last awarded
			// index. For example, 32 beats with MaxAwardedBeatsTier 0 gives indexes 1 and 2, which
			// are thresholds 20 and 30.
			if (currentTotalNumBeatsFound >= thisThreshold && this.MaxAwardedBeatsTier < i)
			{
				pendingRewardTierIndexes.Add(i);
			}
		}

		return pendingRewardTierIndexes;
	}

	void ISerializationCallbackReceiver.OnBeforeSerialize()
	{
		if (this.metaLootTable != null)
		{
			// Without a runtime table, the last serialized table is kept as it is.
			this.savedMetaLootTable = this.metaLootTable.Serialize();
		}
	}

	void ISerializationCallbackReceiver.OnAfterDeserialize()
	{
		// Due to patches for the demo humans, they have a new atomic value in townUpgradeLevels
		// This deserialization is where setting default data onto the data from save can be lost,
		// but here, we know what the upgrade level for these humans will most likely be: 0.
		// So when needed, we can insert ensure the townUpgradelevels are as large as the enum indicates.
		if (townUpgradeLevels.Count < 5)
		{
			// Insert at index 4 needs at least four existing entries, otherwise List.Insert throws
			// ArgumentOutOfRangeException.
			townUpgradeLevels.Insert(4, 0);
		}

		//The key for this dictionary points to the version number to upgrade from and to
		Dictionary<(int, int), UpgradeFunction> upgradeFunctions = new Dictionary<(int, int), UpgradeFunction>();
		// Keys chain one step at a time, so a version 1 save runs 1→2 and then 2→3 in that order.
		upgradeFunctions.Add((1, 2), UpgradeSaveGameFromVersion1To2);
		upgradeFunctions.Add((2, 3), UpgradeSaveGameFromVersion2To3);

		// Each upgrade must set this.version to the next number, or this loop never ends. A
		// missing (n, n+1) entry throws KeyNotFoundException. A version at or above CurrentVersion
		// runs no upgrades.
		while (this.version < SaveGameData.CurrentVersion)
		{
			upgradeFunctions[(this.version, this.version + 1)]();
		}
	}

	/// <summary>
	/// Upgrade a save game from version 1 to 2.
	/// </summary>
	private void UpgradeSaveGameFromVersion1To2()
	{
		//for things that are scriptable object arrays, we can't guaruntee the SaveGameData object will be updated with every new file because SO editing occurs outside the save game.
		//so in the deserialization we'll patch things up if they have not been updated with a new save.
		//we're at the time when serialization is occuring, so version isn't possible yet. we'll test if the arrays are the number they should be at the newest version, and if not patch them up with the save file updates.
		int[] ResizeIntArray(int[] array, int newSize)
		{
			int[] newArray = new int[newSize];
			for (var i = 0; i < array.Length; i++)
			{
				newArray[i] = array[i];
			}

			return newArray;
		}

		Debug.Log("Upgrading save game from Version 1 to Version 2.");

		//set the version
		this.version = 2;

		//the 3 patch sets then the warhammer as 4th
		this.nextPatchToPutInShop = ResizeIntArray(this.nextPatchToPutInShop, 4);
		this.maxUnlockedPatchTier = ResizeIntArray(this.maxUnlockedPatchTier, 4);

		//init the unlocked patch tier
		this.maxUnlockedPatchTier[0] = StartingMaxUnlockedPatchTier;
		this.maxUnlockedPatchTier[1] = StartingMaxUnlockedPatchTier;
		this.maxUnlockedPatchTier[2] = StartingMaxUnlockedPatchTier;

		//reflects updated hp of the player from their patches
		RecalculateSavedHealthFromPatches();

		//generate the furnaces if they haven't been given a new set of furnaces (no new ones and v1 means old)
		furnaceLayouts = FurnaceLayoutTable.Generate();

		//this will strip a level 1 player's patches off thus the resized array is important
		this.UnequipPatches();

		//old widget bags are possible, so clear them out
		this.savedInventory.WidgetDatas.Clear();

		//we no longer need to skip world gen, as we're not looking for a specific biome of the new level 1
		this.ShouldSkipNextWorldGen = false;
	}

	/// <summary>
	/// Deserialize a save game from version 2 to 3
	/// Version 3 uses the Big quests (outside connector quests) replaced by the Sub quests.
	/// The 5th cell in the sub quest is the big reward.
	/// </summary>
	private void UpgradeSaveGameFromVersion2To3()
	{
		Debug.Log("Upgrading save game from Version 2 to Version 3.");

		//set the version
		this.version = 3;

		//quest Guids that got a patch reward converted to being included in the inner questgrid, removing from save data here
		List<(SaveableGUID firstQuestGUID, SaveableGUID oldPatchReward, SaveableGUID subQuestPatchReward)> rewardPatches = new List<(SaveableGUID, SaveableGUID, SaveableGUID)>();

		//Version 1.4 flame burst quest
		rewardPatches.Add((new SaveableGUID("cae2ad00-8243-4912-a03a-6ed7a8efde49"), new SaveableGUID("2dda1dc4-87f9-4f2b-996d-4cac313cbfb1"), new SaveableGUID("56ba6663-e5a3-44cc-ba2e-4dcfcf54c6b1")));

		//cooldowns
		rewardPatches.Add((new SaveableGUID("eff176a5-daa6-4568-a6b0-a7e388aabca2"), new SaveableGUID("2dda1dc4-87f9-4f2b-996d-4cac313cbfb1"), new SaveableGUID("8d29caa7-f6ef-4364-9a0b-4d469c5f0747")));

		//double tap
		rewardPatches.Add((new SaveableGUID("310761cc-8fce-4a1d-82e1-00ef89873667"), new SaveableGUID("2dda1dc4-87f9-4f2b-996d-4cac313cbfb1"), new SaveableGUID("285a4ccf-dabd-4400-acc1-18a16d442783")));

		//warhammer
		rewardPatches.Add((new SaveableGUID("d858cf7f-5246-415d-b1ed-1ac4bf55417e"), new SaveableGUID("2dda1dc4-87f9-4f2b-996d-4cac313cbfb1"), new SaveableGUID("d53a5079-3669-4f59-a2f8-19336885d906")));

		//primal souls
		rewardPatches.Add((new SaveableGUID("54dc65e5-1cdc-46dd-8fb2-cb10afbb956a"), new SaveableGUID("2dda1dc4-87f9-4f2b-996d-4cac313cbfb1"), new SaveableGUID("629e5716-7650-497d-8719-8ef302491bb6")));

		foreach ((SaveableGUID firstQuestGUID, SaveableGUID oldPatchReward, SaveableGUID subQuestPatchReward) rewardPatch in rewardPatches)
		{
			Quest questInfo = QuestLibrary.Instance.LoadQuestFromGUID(rewardPatch.firstQuestGUID);
			// Only completed quests are converted. In-progress quests are left alone and pick up
			// the new sub-quest reward when they finish.
			if(this.IsQuestComplete(questInfo))
			{
				//if the inventory was force 'caught up' to the complete mignette earlier, then it will have been added. check against the new reward already being in the inventory
				if(!this.savedInventory.Patches.Contains(rewardPatch.subQuestPatchReward))
				{
					//remove the patch old reward
					this.savedInventory.RemoveSaveableGUID(rewardPatch.oldPatchReward);
					Patch patchReward = ItemLibrary.Instance.GetRewardFromGUID<Patch>(rewardPatch.subQuestPatchReward);
					if (patchReward != null)
					{
						this.savedInventory.AddPatch(patchReward);
					}
				}
			}
		}

		//reflects updated hp of the player from their patches
		UnequipPatches();
	}

	/// <summary>
	/// Call when updating data that is persisted and needs to also be updated.
	/// Ex. patchboard data changes, and it also updates hp and energy to be correctly calculated after the patchboard save data changes but has not been recalculated.
	/// </summary>
	private void RecalculateSavedHealthFromPatches()
	{

		// The health fraction is kept across the change of max. For example, 5/10 HP (0.5) with
		// base 10 and +4 from patches becomes 7/14. A fraction of 0.55 on 14 gives 7.7, which
		// truncates to 7.
		float patchHealthPercentage = this.SavedHealthPoints.CurrentPercentage; //save the hp % of the player before changing max / current of hp (reflects levelling up with missing hp as not reTgeived)

		// Base max comes from the initial save, not from this one, because this save's max may
		// already include patch bonuses.
		int baseHP = MelbeTiaGames.Tools.Singleton<SaveGameManager>.Instance.InitialSaveGame.SavedHealthPoints.Max; //grab the base max hp because the savegame will be a few steps behind while this happens
		int extraHealthPoints = 0;

		foreach (SaveableGUID id in SavedPatchBoardData.EquippedPatches)
		{
			// GUIDs that do not resolve to a Patch add no health.
			if(ItemLibrary.Instance.GetRewardFromGUID<Patch>(id) is Patch patch)
				extraHealthPoints += patch.HealthToAdd;
		}

		int effectiveMaxHealth = baseHP + extraHealthPoints;

		//update the current health as well (incl. max) with the loss in max hp's health percent
		this.SavedHealthPoints = new ClampedValue((int)(effectiveMaxHealth * patchHealthPercentage), effectiveMaxHealth);
	}

	public void SendMsg<T>(T msg) where T : struct
	{
		SaveGameData.dispatcher.Dispatch<T>(this, msg);
	}

	public ItemData GetEquippedItem(int slotIndex)
	{
		// slotIndex must be inside equippedItems, or the array access throws.
		SaveableGUID id = this.equippedItems[slotIndex];
		return ItemLibrary.Instance.GetRewardFromGUID<ItemData>(id);
	}

	public void SetEquippedItem(ItemData itemData, int slotIndex)
	{
		// A null item stores the default GUID, which marks an empty slot.
		this.equippedItems[slotIndex] = (itemData == null) ? default(SaveableGUID) : itemData.SaveableGUID;
	}

	public void SetEquippedWidget(Widget widget)
	{
		this.savedEquippedWidget = new SavedWidget(widget);
	}

	public void SetRoomExploredStatus(WorldmapCoordinate coordinate, RoomExplorationStatus status)
	{
		// Only layer 0 is tracked. Other layers, and coordinates not present in the map, are
		// silently ignored.
		if (coordinate.LayerIndex == 0 && allRoomProgress.ContainsKey(coordinate))
		{
			RoomProgress progress = allRoomProgress[coordinate];
			progress.ExplorationStatus = status;
			allRoomProgress[coordinate] = progress;
		}
	}

	public void SetRoomExploredStatus(Room room, RoomExplorationStatus status)
	{
		SetRoomExploredStatus(room.WorldCoordinate, status);
	}

	public void SetGlobalRewardAcquired(RewardSourceID rewardID, bool isAcquired)
	{
		if (isAcquired)
		{
			// This adds without a uniqueness check, so one ID can appear more than once. Remove
			// below only takes out one occurrence.
			this.acquiredGlobalRewardIDs.Add(rewardID.SaveableGUID);
		}
		else
		{
			if (!this.acquiredGlobalRewardIDs.Contains(rewardID.SaveableGUID))
			{
				return;
			}
			else
			{
				this.acquiredGlobalRewardIDs.Remove(rewardID.SaveableGUID);
			}
		}
	}

	public bool GetGlobalRewardAcquired(RewardSourceID rewardSourceID)
	{
		// A null source is reported as not acquired instead of throwing.
		if (rewardSourceID == null)
		{
			return false;
		}

		return this.acquiredGlobalRewardIDs.Contains(rewardSourceID.SaveableGUID);
	}

	public RoomExplorationStatus GetRoomExploredStatus(Room room)
	{
		if (allRoomProgress.ContainsKey(room.WorldCoordinate))
		{
			return allRoomProgress[room.WorldCoordinate].ExplorationStatus;
		}

		// Rooms without an entry read as EmptyRoom, not as NotYetKnown.
		return RoomExplorationStatus.EmptyRoom;
	}

	public WorldmapProgress GetWorldProgress()
	{
		return allRoomProgress;
	}

	public void SetRutNutFoundForRoom(Room room, bool found)
	{
		if (allRoomProgress.ContainsKey(room.WorldCoordinate))
		{
			RoomProgress progress = allRoomProgress[room.WorldCoordinate];
			progress.RutNutFound = found;
			allRoomProgress[room.WorldCoordinate] = progress;
		}
	}

	public bool IsRutNutFoundForRoom(Room room)
	{
		// Unknown rooms read as no nut found.
		return allRoomProgress.ContainsKey(room.WorldCoordinate) ? allRoomProgress[room.WorldCoordinate].RutNutFound : false;
	}

	public void SetChestOpenedForRoom(Room room, string chestKey, bool opened)
	{
		if (allRoomProgress.ContainsKey(room.WorldCoordinate))
		{
			RoomProgress progress = allRoomProgress[room.WorldCoordinate];
			// Chest flags share the room's progress store, so the "ChestOpened_" prefix keeps them
			// apart from other keys.
			progress.SerializedProgress.SetBool("ChestOpened_" + chestKey, opened);
			allRoomProgress[room.WorldCoordinate] = progress;
		}
	}

	public bool GetChestOpenedForRoom(Room room, string chestKey)
	{
		// Unknown rooms and unset chests both read as unopened.
		return allRoomProgress.ContainsKey(room.WorldCoordinate) ? allRoomProgress[room.WorldCoordinate].SerializedProgress.GetBool("ChestOpened_" + chestKey, false) : false;
	}
		
	public void AddToTotalCurrencyAmounts(CurrencyAmount currencyAmount)
	{
		foreach (var savedCurrencyAmount in this.totalAccumulatedCurrencies)
		{
			if (savedCurrencyAmount.CurrencyGUID == currencyAmount.Currency.SaveableGUID)
			{
				// We found the same currency type, so update it.
				savedCurrencyAmount.Amount += currencyAmount.Amount;
				return;
			}
		}

		// We didn't find a matching currency, so add a new one to the list.
		this.totalAccumulatedCurrencies.Add(new SavedCurrencyAmount(currencyAmount.Currency.SaveableGUID, currencyAmount.Amount));
	}

	public int GetAmountOfTotalCurrency(Currency currency)
	{
		foreach (var savedCurrencyAmount in this.totalAccumulatedCurrencies)
		{
			if (savedCurrencyAmount.CurrencyGUID == currency.SaveableGUID)
			{
				return savedCurrencyAmount.Amount;
			}
		}

		// A currency never earned reads as 0.
		return 0;
	}

	public bool HasSeenReward(Reward reward)
	{
		if (this.seenRewards == null)
		{
			return false;
		}

		// A null list reports unseen before NeverShowAcquiredText is checked. Otherwise, rewards
		// flagged NeverShowAcquiredText always count as seen.
		return this.seenRewards.Contains(reward.SaveableGUID) || reward.NeverShowAcquiredText;
	}

	public void SetRewardSeen(Reward reward, bool seen)
	{
		if (seen)
		{
			// AddUnique keeps each GUID at most once, so one Remove fully unsets it.
			this.seenRewards.AddUnique(reward.SaveableGUID);
		}
		else
		{
			if (this.seenRewards.Contains(reward.SaveableGUID))
			{
				this.seenRewards.Remove(reward.SaveableGUID);
			}
		}
	}

	public bool IsTownUpgradeUnlocked(TownUpgrade.ID upgradeID)
	{
		// upgradeID indexes the list by its enum value, which the padding in OnAfterDeserialize
		// keeps aligned.
		return TownUpgrade.IsUpgradeLevelUnlocked(this.townUpgradeLevels[(int)upgradeID]);
	}

	public void SetSkillRankForAugment(AugmentInfo augment, int rank)
	{
		// Find the savedstate item for augment if it exists, otherwise add a new one
		foreach (var savedState in this.skillProgression)
		{
			if (savedState.AugmentGUID == augment.SaveableGUID)
			{
				savedState.Rank = rank;
				return;
			}
		}

		// Did not find a match in saved data for skill, so add it
		this.skillProgression.Add(new SavedSkillProgression(augment.SaveableGUID, rank));
	}

	public int GetSkillRankForAugment(AugmentInfo augment)
	{
		foreach (var savedState in this.skillProgression)
		{
			if (savedState.AugmentGUID == augment.SaveableGUID)
			{
				return savedState.Rank;
			}
		}

		// Augment wasn't found in list, so return zero
		return 0;
	}

	/// <summary>
	/// Gets the workbench reward at the given index.
	/// </summary>
	/// <returns>The workbench reward.</returns>
	/// <param name="index">Index.</param>
	public Reward GetWorkbenchRewardAt(int index)
	{
		// Out-of-range reads return null, while writes below throw only for negative indexes and
		// grow the list otherwise.
		if (index < 0 || index >= this.workbenchRewards.Count)
		{
			return null;
		}

		return ItemLibrary.Instance.GetRewardFromGUID<Reward>(this.workbenchRewards[index]);
	}

	/// <summary>
	/// Sets the workbench reward at index.
	/// </summary>
	/// <param name="reward">Reward.</param>
	/// <param name="index">Index.</param>
	public void SetWorkbenchRewardAt(Reward reward, int index)
	{
		if (index < 0)
		{
			throw new System.IndexOutOfRangeException(string.Format("Trying to set WorkbenchReward at index [{0}], which is not allowed.", index));
		}

		// Make sure we have enough room to add this reward at the index.
		if (index >= this.workbenchRewards.Count)
		{
			// Pads with default GUIDs up to the index. For example, Count 2 and index 4 adds 3
			// entries, then slot 4 is overwritten.
			int numberToAdd = (index - this.workbenchRewards.Count) + 1;
			this.workbenchRewards.AddRange(new SaveableGUID[numberToAdd]);
		}

		this.workbenchRewards[index] = reward.SaveableGUID;
	}

	public DungeonKey[] GetDungeonKeysGivenToDigsite()
	{
		// Unresolvable GUIDs leave null entries in the returned array, keeping the positions of
		// the saved list.
		DungeonKey[] returnArray = new DungeonKey[this.dungeonKeysGivenToDigsite.Count];
		for (int keyIndex = 0; keyIndex < returnArray.Length; keyIndex++)
		{
			returnArray[keyIndex] = ItemLibrary.Instance.GetRewardFromGUID<DungeonKey>(this.dungeonKeysGivenToDigsite[keyIndex]);
		}

		return returnArray;
	}

	public void SetDungeonKeysGivenToDigsite(List<DungeonKey> keys)
	{
		// This replaces the whole list, so keys not passed in are dropped.
		this.dungeonKeysGivenToDigsite.Clear();
		this.dungeonKeysGivenToDigsite.AddRange(keys.Select(k => k.SaveableGUID));
	}

	/// <summary>
	/// Increments the kills against enemy with ID. If this is the first kill, this creates a new entry for this
	/// enemy type and sets this first kill to 1 kill.
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void IncrementKillsAgainstEnemyID(string id)
	{
		// If we don't have an entry yet for this enemy type, create one
		if (!this.enemyStats.ContainsKey(id))
		{
			// A new entry starts at 0 so the increment below records the first kill as 1.
			this.enemyStats.Add(id, new EnemyStat() { EnemyID = id, NumTimesKilledByPlayer = 0 });
		}

		// Get the EnemyStat and increment its number of kills
		EnemyStat stat = this.enemyStats[id];
		stat.NumTimesKilledByPlayer++;
		// EnemyStat is a struct, so the changed copy has to be stored back, or the increment is
		// lost.
		this.enemyStats[id] = stat;
	}

	public int GetKillsAgainstEnemy(string id)
	{
		if (!this.enemyStats.ContainsKey(id))
		{
			return 0;
		}

		return this.enemyStats[id].NumTimesKilledByPlayer;
	}

	public void ResetForPlayerDeath()
	{
		// Only current health is refilled. Max health and patch bonuses carry over the death.
		this.ResetSavedHealthPoints();
		this.ResetPendingEvacueeQuests();

		// The decrement goes through the clamping setter, so once the count reaches 0 it stays at
		// 0 and the twins stay out of town.
		int postDeathDigsiteEvacueeQuestVal = this.NumDeathsUntilTwinsExplore - 1;
		this.NumDeathsUntilTwinsExplore = postDeathDigsiteEvacueeQuestVal;

		this.TempNPCTalkProgression.ClearAllEntries();

		// Lifetime completedFurnaces is kept, so the all-furnaces achievement still counts earlier
		// runs.
		this.completedFurnacesThisRun.Clear();

		this.ScrapAcquiredThisRun = 0;
		this.ConsecutiveHammerKills = 0;
	}

	public void ResetSavedHealthPoints()
	{
		this.SavedHealthPoints.Current = this.SavedHealthPoints.Max;
	}

	private void ResetPendingEvacueeQuests()
	{
		foreach (var quest in this.quests)
		{
			if (quest.Status == QuestInstance.QuestStatus.InProgress || quest.Status == QuestInstance.QuestStatus.ActiveNotStarted)
			{
				// The quest itself is reset, but its saved status here is left unchanged.
				quest.SourceQuest.ResetQuest();
			}
		}
	}

	public void ResetWorldMapProgress()
	{		
		this.hasRevealedStickers = false;

		// Regenerate new (empty) progress data so it isn't cached from previous level 1
		this.allRoomProgress = new WorldmapProgress();
		// worldBlueprint must be set before this call.
		for (var x = 0; x < this.worldBlueprint.Dimensions.x; x++)
		{
			for (var y = 0; y < this.worldBlueprint.Dimensions.y; y++)
			{
				RoomProgress newProgress = new RoomProgress();
				newProgress.ExplorationStatus = RoomExplorationStatus.NotYetKnown;
				newProgress.RutNutFound = false;
				WorldmapCoordinate coord = new WorldmapCoordinate(layerIndex: 0, new Vector2Int(x, y));
				this.allRoomProgress.Add(coord, newProgress);
			}
		}

		foreach (var quest in this.worldBlueprint.WorldGrid.PlacedQuests)
		{
			// Quests placed in the new world are marked ActiveNotStarted, overwriting any status
			// they had.
			this.SetQuestProgress(quest, QuestInstance.QuestStatus.ActiveNotStarted);
		}
	}

	/// <summary>
	/// Determine if a given quest has already been completed.
	/// </summary>
	/// <returns>True if the quest has been completed, False otherwise.</returns>
	/// <param name="questInfo">Quest Info.</param>
	public bool IsQuestComplete(Quest questInfo)
	{
		// First look for an InProgress quest of questInfo
		foreach (var quest in this.quests)
		{
			// We found the corresponding save data for the quest, so return those values
			if (quest.SourceQuest == questInfo && quest.Status == QuestInstance.QuestStatus.Completed)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Determines if a quest is in progress.
	/// </summary>
	/// <returns>The quest progress.</returns>
	/// <param name="questInfo">Quest info.</param>
	public QuestInstance.QuestStatus GetQuestProgress(Quest questInfo)
	{
		// First look for an InProgress quest of questInfo
		foreach (var quest in this.quests)
		{
			// We found the corresponding save data for the quest, so return those values
			if (quest.SourceQuest == questInfo)
			{
				return quest.Status;
			}
		}

		// If we get here, it's still considered to be an undiscovered quest
		return QuestInstance.QuestStatus.Inactive;
	}

	public void SetQuestProgress(Quest questInfo, QuestInstance.QuestStatus progress)
	{
		// First look for an InProgress quest of questInfo
		foreach (var quest in this.quests)
		{
			// We found the corresponding save data for the quest, so return those values
			if (quest.SourceQuest == questInfo)
			{
				quest.Status = progress;
				return;
			}
		}

		// Unknown quests are appended, so each Quest has at most one QuestInstance as long as it
		// is only added through here.
		this.quests.Add(new QuestInstance(questInfo)
		{
			Status = progress
		});
	}

	public bool IsBossDefeatedForBiome(BiomeID biome)
	{
		return this.defeatedBosses.IsSet(biome);
	}

	public void SetBossDefeatedForBiome(BiomeID biome)
	{
		RBFlagsHelper.Set(ref this.defeatedBosses, biome);

		// Also update the number of seals for the prefabs to use
		this.GenericProgression.SetInt(SaveGameKey.Create("NumSealsRemaining_DoNotRename"), this.GetNumSealsReamining());

		// Update the max patch tiers so player unlocks them
		int numBossesDefeated = GetMaxNumSeals() - GetNumSealsReamining();
		// Each defeated boss raises the three normal patch slots by two tiers above the starting
		// tier. With StartingMaxUnlockedPatchTier = 1, two bosses give tier 5 and zero bosses give
		// tier 1.
		this.maxUnlockedPatchTier[0] = (numBossesDefeated * 2) + StartingMaxUnlockedPatchTier;
		this.maxUnlockedPatchTier[1] = (numBossesDefeated * 2) + StartingMaxUnlockedPatchTier;
		this.maxUnlockedPatchTier[2] = (numBossesDefeated * 2) + StartingMaxUnlockedPatchTier;

		// This slot is set to the boss count itself, so 0 bosses keep it locked and 2 bosses give
		// tier 2.
		this.maxUnlockedPatchTier[3] = numBossesDefeated; // High difficulty is unlocked by 1 boss, then +1 per additional one
	}

	public void SetFurnaceCompleted(int furanceVariantID)
	{
		// AddUnique keeps the count of completed furnaces equal to distinct variants, which the
		// achievement check depends on.
		this.completedFurnaces.AddUnique(furanceVariantID);
		this.completedFurnacesThisRun.AddUnique(furanceVariantID);
		this.TryAwardCompleteAllFurnacesAchievement();
	}

	public bool IsFurnaceCompletedThisRun(int furnaceVariantID)
	{
		return this.completedFurnacesThisRun.Contains(furnaceVariantID);
	}

	public void SetVaultCompleted(int vaultVariantID)
	{
		this.completedVaults.AddUnique(vaultVariantID);
	}

	public bool IsVaultCompleted(int vaultVariantID)
	{
		return this.completedVaults.Contains(vaultVariantID);
	}

	public int GetNextPatchToPutInShop(int slotIndex)
	{
		// slotIndex must be in 0 to 3 for these arrays.
		return this.nextPatchToPutInShop[slotIndex];
	}

	public int GetMaxUnlockedPatchTier(int slotIndex)
	{
		return this.maxUnlockedPatchTier[slotIndex];
	}

	public void SetNextPatchToPutInShopIndex(int slotIndex, int newIndex)
	{
		this.nextPatchToPutInShop[slotIndex] = newIndex;
	}

	private int GetMaxNumSeals()
	{
		// One seal per playable biome.
		return BiomeIDUtilities.PlayableBiomes.Length;
	}

	private int GetNumSealsReamining()
	{
		int sealsRemaining = GetMaxNumSeals();

		var playableBiomes = BiomeIDUtilities.PlayableBiomes;
		for (var i = 0; i < playableBiomes.Length; i++)
		{
			BiomeID biome = playableBiomes[i];
			if (this.IsBossDefeatedForBiome(biome))
			{
				sealsRemaining--;
			}
		}

		return sealsRemaining;
	}

	private void TryAwardCompleteAllFurnacesAchievement()
	{
		var numCompletedFurnaces = this.completedFurnaces.Count;
		var numFurnaces = this.FurnaceLayouts.GetNumLayouts();

		// This fires on every completion once the count reaches the layout total, so Award is
		// called again for later completions.
		if (numCompletedFurnaces >= numFurnaces)
		{
			UserAchievement achievement = ApplicationManager.Instance.GlobalAchievementData.CompleteAllFurnacesAchievement;
			Player.Primary.User.Achievements.Award(achievement);
		}
	}

	[System.Serializable]
	public class SavedCurrencyAmount
	{
		[SerializeField]
		private SaveableGUID currencyGUID;

		[SerializeField]
		private int amount;

		/// <summary>
		/// The parameterless constructor exists for serialization. Code should use the GUID and
		/// amount constructor.
		/// </summary>
		private SavedCurrencyAmount()
		{
		}

		public SavedCurrencyAmount(SaveableGUID currencyGUID, int amount)
		{
			this.currencyGUID = currencyGUID;
			this.amount = amount;
		}

		public SaveableGUID CurrencyGUID
		{
			get { return this.currencyGUID; }
		}

		public int Amount
		{
			get { return this.amount; }
			set { this.amount = value; }
		}
	}

	[System.Serializable]
	public class SavedWidget
	{
		[SerializeField]
		private SaveableGUID widgetDataGUID;

		[SerializeField]
		private int numCharges;

		private SavedWidget()
		{
		}

		public SavedWidget(Widget widget)
		{
			// A null widget saves the default GUID and zero charges, so GetSavedInventory finds no
			// equipped widget.
			if (widget == null)
			{
				this.InitializeFromWidgetData(null);
				return;
			}

			this.InitializeFromWidgetData(widget.Data);
			this.numCharges = widget.NumCharges;
		}

		public SavedWidget(WidgetData widgetData)
		{
			// Built from data alone, the saved widget always has zero charges.
			this.InitializeFromWidgetData(widgetData);
		}

		public SaveableGUID WidgetDataGUID
		{
			get { return this.widgetDataGUID; }
		}

		public int NumCharges
		{
			get { return this.numCharges; }
		}

		private void InitializeFromWidgetData(WidgetData data)
		{
			if (data == null)
			{
				this.widgetDataGUID = default(SaveableGUID);
			}
			else
			{
				this.widgetDataGUID = data.SaveableGUID;
			}

			// Charges are reset here, so the Widget constructor must set numCharges after this
			// call.
			this.numCharges = 0;
		}
	}

	[System.Serializable]
	public class SavedSkillProgression
	{
		[SerializeField]
		private SaveableGUID augmentGUID;

		[SerializeField]
		private int rank;

		private SavedSkillProgression()
		{
		}

		/// <summary>
		/// Rank is stored as given. The callers above keep one entry per augment GUID.
		/// </summary>
		public SavedSkillProgression(SaveableGUID augmentGUID, int rank)
		{
			this.augmentGUID = augmentGUID;
			this.rank = rank;
		}

		public SaveableGUID AugmentGUID
		{
			get { return this.augmentGUID; }
		}

		public int Rank
		{
			get { return this.rank; }
			set { this.rank = value; }
		}
	}

	[System.Serializable]
	public class SerializedProgress
	{
		[SerializeField]
		private List<SerializedProgressEntry> entries;

		private List<SerializedProgressEntry> Entries
		{
			get
			{
				// Created lazily, because a list deserialized from older data can be null.
				if (this.entries == null)
				{
					this.entries = new List<SerializedProgressEntry>();
				}

				return this.entries;
			}
		}

		public void SetBool(SaveGameKey key, bool value)
		{
			this.SetBool(key.Key, value);
		}

		public void SetBool(string key, bool value)
		{
			int existingIndex = this.FindEntryIndex(key);
			if (existingIndex >= 0)
			{
				SerializedProgressEntry entry = this.Entries[existingIndex];
				entry.BoolValue = value;
				// The entry is a struct, so the edited copy must be written back into the list.
				this.Entries[existingIndex] = entry;
				return;
			}

			// Only the bool is set on a new entry. Its int value stays 0 until set.
			this.Entries.Add(new SerializedProgressEntry() { Key = key, BoolValue = value });
		}

		public bool GetBool(SaveGameKey key, bool valueIfUnfound = false)
		{
			// A null key gives the fallback here, but the SetBool and GetInt overloads dereference
			// the key directly.
			if (key == null)
			{
				return valueIfUnfound;
			}

			return this.GetBool(key.Key, valueIfUnfound);
		}

		public bool GetBool(string key, bool valueIfUnfound = false)
		{
			foreach (var entry in this.Entries)
			{
				if (entry.Key == key)
				{
					return entry.BoolValue;
				}
			}

			return valueIfUnfound;
		}

		public void SetInt(SaveGameKey key, int value)
		{
			this.SetInt(key.Key, value);
		}

		public void SetInt(string key, int value)
		{
			int existingIndex = this.FindEntryIndex(key);
			if (existingIndex >= 0)
			{
				SerializedProgressEntry entry = this.Entries[existingIndex];
				entry.IntValue = value;
				this.Entries[existingIndex] = entry;
				return;
			}

			// Only the int is set on a new entry. Its bool value stays false until set.
			this.Entries.Add(new SerializedProgressEntry() { Key = key, IntValue = value });
		}

		public int GetInt(SaveGameKey key, int valueIfUnfound = 0)
		{
			return this.GetInt(key.Key, valueIfUnfound);
		}

		public int GetInt(string key, int valueIfUnfound = 0)
		{
			foreach (var entry in this.Entries)
			{
				if (entry.Key == key)
				{
					return entry.IntValue;
				}
			}

			return valueIfUnfound;
		}

		public void ClearAllEntries()
		{
			this.Entries.Clear();
		}

		// Skips default (empty) entries when searching for a key
		private int FindEntryIndex(string key)
		{
			for (int i = 0; i < this.Entries.Count; i++)
			{
				// Entries equal to Default (null key, false, 0) are passed over when looking for a
				// slot to update.
				if (!this.Entries[i].Equals(SerializedProgressEntry.Default) && this.Entries[i].Key == key)
				{
					return i;
				}
			}

			return -1;
		}

		[System.Serializable]
		private struct SerializedProgressEntry
		{
			/// <summary>
			/// Never assigned, so every field holds its default: null key, false and 0.
			/// </summary>
			public static readonly SerializedProgressEntry Default;

			[SerializeField]
			private string key;

			[SerializeField]
			private bool boolValue;

			[SerializeField]
			private int intValue;

			public string Key
			{
				get { return this.key; }
				set { this.key = value; }
			}

			public bool BoolValue
			{
				get { return this.boolValue; }
				set { this.boolValue = value; }
			}

			public int IntValue
			{
				get { return this.intValue; }
				set { this.intValue = value; }
			}
		}
	}

	[System.Serializable]
	public class NPCProgression
	{
		/// <summary>
		/// ClearAllEntries wipes only this keyed store, which is what a death reset clears for the
		/// temporary progression.
		/// </summary>
		[SerializeField]
		private SerializedProgress npcProgressEntries;

		/// <summary>
		/// These enum fields sit beside the keyed entries but are not touched by ClearAllEntries.
		/// </summary>
		public Captain CaptainProgression;
		public OldWidgetBagHawk OldWidgetBagHawkProgression;
		public Opto OptoProgression;
		public GroundSparkleNPC GroundSparkleNPCProgression;
		public UpgradeableBuildingNPC HawkProgression;
		public UpgradeableBuildingNPC RizzleProgression;
		public UpgradeableBuildingNPC BarkeepProgression;
		public UpgradeableBuildingNPC BioLabProgression;
		public SpecialEvacuee BioLabEvacueeProgression;

		public enum Captain
		{
			Introduction = 0,
			SecondReturn = 1,
		}

		public enum GroundSparkleNPC
		{
			Introduction = 0,
			FirstRutNutPickedUp = 1,
			FirstRutNutGiven = 2,
		}

		public enum OldWidgetBagHawk
		{
			NotTalkedTo = 0,
			TalkedToQuestPending = 1,
			QuestComplete = 2,
		}

		public enum Opto
		{
			Introduction = 0,
			FirstDigsite = 1,
			SecondDigsite = 2,
			ThirdDigsite = 3,
		}

		public enum SpecialEvacuee
		{
			NotTalkedTo = 0,
			TalkedToQuestPending = 1,
			QuestFailedNotTalkedTo = 2,
			QuestRetryPending = 3,
			QuestComplete = 4,
		}

		public enum UpgradeableBuildingNPC
		{
			NotTalkedTo = 0,
			TalkedToButNotPurchased = 1,
			BuildingPurchased = 2,
		}

		private SerializedProgress SerializedNPCProgress
		{
			get
			{
				// Created on first use, so NPC flags work even when no entries were saved.
				if (this.npcProgressEntries == null)
				{
					this.npcProgressEntries = new SerializedProgress();
				}

				return this.npcProgressEntries;
			}
		}

		public void SetBool(SaveGameKey key, bool value)
		{
			this.SerializedNPCProgress.SetBool(key, value);
		}

		public bool GetBool(SaveGameKey key, bool valueIfUnfound = false)
		{
			return this.SerializedNPCProgress.GetBool(key, valueIfUnfound);
		}

		public void SetInt(SaveGameKey key, int value)
		{
			this.SerializedNPCProgress.SetInt(key, value);
		}

		public int GetInt(SaveGameKey key, int valueIfUnfound = 0)
		{
			return this.SerializedNPCProgress.GetInt(key, valueIfUnfound);
		}

		public void ClearAllEntries()
		{
			this.SerializedNPCProgress.ClearAllEntries();
		}

		[System.Serializable]
		private struct SerializedProgressEntry
		{
			[SerializeField]
			private string key;

			[SerializeField]
			private bool boolValue;

			[SerializeField]
			private int intValue;

			public string Key
			{
				get { return this.key; }
				set { this.key = value; }
			}

			public bool BoolValue
			{
				get { return this.boolValue; }
				set { this.boolValue = value; }
			}

			public int IntValue
			{
				get { return this.intValue; }
				set { this.intValue = value; }
			}
		}
	}

	[System.Serializable]
	public class RoomProgress
	{
		[SerializeField]
		private SaveGameData.SerializedProgress serializedProgress;

		[SerializeField]
		private bool rutNutFound;

		[SerializeField]
		private RoomExplorationStatus explorationStatus;

		public bool RutNutFound
		{
			get { return this.rutNutFound; }
			set { this.rutNutFound = value; }
		}

		public RoomExplorationStatus ExplorationStatus
		{
			get { return this.explorationStatus; }
			set { this.explorationStatus = value; }
		}

		public SaveGameData.SerializedProgress SerializedProgress
		{
			get
			{
				// Created on first use, so chest flags can be written to rooms saved without this
				// data.
				if (this.serializedProgress == null)
				{
					this.serializedProgress = new SaveGameData.SerializedProgress();
				}

				return this.serializedProgress;
			}
		}
	}

	[System.Serializable]
	private struct EnemyStat
	{
		[SerializeField]
		private string enemyID;

		[SerializeField]
		private int numTimesKilledByPlayer;

		public string EnemyID
		{
			get { return this.enemyID; }
			set { this.enemyID = value; }
		}

		public int NumTimesKilledByPlayer
		{
			get { return this.numTimesKilledByPlayer; }
			set { this.numTimesKilledByPlayer = value; }
		}
	}

	[System.Serializable]
	private class EnemyStats : SerializableDictionary<string, EnemyStat>
	{
	}

	[System.Serializable]
	public class WorldmapProgress : SerializableDictionary<WorldmapCoordinate, RoomProgress>
	{
	}
}
