/*
 * Sets up the Town from the current save game: it turns props, quests, shops, cinematics and beat
 * displays on or off to match progress, then generates and saves the next world.
 * LateInitializeDerived hooks the beat droppers and picks a spawn point from how the last run
 * ended. OnEnterWaitForLevelSetup resets run state, saves, and rebuilds upgrades, the Med Bay,
 * widget shops and workbenches through InitializeTownUpgradesFromSaveData. The beat-drop, Med Bay
 * purchase and widget purchase handlers write progress back into the same CurrentSaveGameData that
 * setup reads. Paying sparklite to a building saves its new level and starts the unlock cinematic
 * one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;

/// <summary>
/// Manage the flow of the Town wrapper.
/// </summary>
[RequireComponent(typeof(WorldGeneratorTrigger))]
public class TownLevelManager : GameLevelManager
{
    /// <summary>
    /// Default spawn when the save's GameEndScenario is SaveLoaded.
    /// </summary>
    [Header("Town Level Manager")]
    
    [NotNull(IgnorePrefab = true)] 
    [SerializeField]
    [Tooltip("The spawn location when spawning in the outside area.")]
    private Node spawnPointOutside;

    /// <summary>
    /// Default spawn after Death and for any GameEndScenario the switch does not list.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("The spawn location when spawning in the MedBay.")]
    private Node spawnPointMedBay;

    /// <summary>
    /// Default spawn after BossKilled, which is also the only case that swaps in the victory music.
    /// </summary>
    [NotNull(IgnorePrefab = true)] 
    [SerializeField]
    [Tooltip("The spawn location when spawning in the Crow's Nest.")]
    private Node spawnPointCrowsNest;
    
    /// <summary>
    /// Default spawn when the scenario is ReturnViaCruz.
    /// </summary>
    [NotNull(IgnorePrefab = true)] 
    [SerializeField]
    [Tooltip("The spawn location when spawning next to Cruz.")]
    private Node spawnPointViaCruz;

    /// <summary>
    /// Applied only on BossKilled, to the room set of the Zone that contains
    /// townRoomToUseBossVictoryMusic.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("The alternate Town music to play when returning to Town after killing a boss.")]
    private MusicTrack townMusicBossVictory;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("If the alternate music should play, what RoomSet should play it.")]
    private Room townRoomToUseBossVictoryMusic;
    
    /// <summary>
    /// Its CinematicOnBegin is reassigned on every setup: intro cinematic, return cinematic, or
    /// none with the encounter disabled.
    /// </summary>
    [Header("--Med Bay intro")]
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Encounter that plays Med Bay Cinematics.")]
    private Encounter medBayEncounter;

    /// <summary>
    /// Chosen while hasSpokenIntroKey is still false in the save.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Cinematic to play when entering the Med Bay for the first time.")]
    private CinematicManager introToMedBayCinematic;

    /// <summary>
    /// Chosen once the intro has been spoken, and only when NumRuns equals 1.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Cinematic to play when returning to the med bay for the second time.")]
    private CinematicManager returnToMedBayCinematic;

    /// <summary>
    /// Enabled only while the intro has not been spoken.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Interactable that triggers the med bay cinematic.")]
    private CinematicInteractable medTechCinematicInteract;

    /// <summary>
    /// Only read in this class; nothing here sets it.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Key stored in the save game indicating the player has seen the intro text.")]
    private SaveGameKey hasSpokenIntroKey;

    /// <summary>
    /// Active only until the Foothills boss is defeated; crowsNestOpto takes the opposite state.
    /// </summary>
    [Header("--Opto Cinematic")]
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("MedBay Opto, who needs to be disabled after beating the digsite.")]
    private GameObject medbayOpto;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("CrowsNestOpto Opto, who needs to be enabled after beating the digsite.")]
    private GameObject crowsNestOpto;
    
    /// <summary>
    /// Unlocked and opened at once on setup when the Foothills boss is defeated.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Door to the crow's nest. Need a reference to unlock it after they've beaten the first boss.")]
    private Door doorToCrowsNest;

    /// <summary>
    /// Once set, setup disables the Collider2D on optoCinematicTrigger.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Key stored in the save game indicating the cinematic has played")]
    private SaveGameKey hasPlayedOptoCinematicKey;

    /// <summary>
    /// Only its Collider2D is toggled here; the component itself stays enabled.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Trigger that plays Opto Cinematics.")]
    private Trigger optoCinematicTrigger;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Interactable that plays Opto Cinematics.")]
    private TalkInteractable optoTalkinteract;

    /// <summary>
    /// Set on the first beat pickup; decides between the intro cinematic and the delayed drum
    /// display.
    /// </summary>
    [Header("--Beats")]
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Reference to the key used to store whether or not the Beat's been picked up")]
    private SaveGameKey hasPickedUpBeatKey;

    /// <summary>
    /// Each entry ties a dropper to a BeatID and save key; BeatID - 1 is used as the drum index in
    /// the stands.
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the LootDroppers that drop beats")]
    private TownBeat[] beatSources;

    /// <summary>
    /// Cast to BeatsIntroCinematic in HandleBeatDropped so the collected beat ID can be handed
    /// over.
    /// </summary>
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Reference to the Cinematic that plays when pulling up the beat.")]
    private CinematicManager beatsIntroCinematic;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Reference to the Beat's Concert cinematic.")]
    private BeatsConcertCinematic beatsConcertCinematic;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Reference to the component that manages which beats to show.")]
    private BandStandBeats beatsInStands;

    /// <summary>
    /// Indexed by ItemShop UpgradeLevel - 1, so entry 0 holds the slots for level 1.
    /// </summary>
    [Header("--Item Shop")]
    [SerializeField]
    [Tooltip("References to the ShopItemInteractables in the ItemShop to randomize.")]
    private List<ShopItemSet> shopItemInteractablesPerTier;

    /// <summary>
    /// May be null; purchased-widget cleanup still destroys every item, it just spawns no effect.
    /// </summary>
    [SerializeField]
    [Tooltip("The FX to play when popping-out the Widgets that weren't taken.")]
    private FX shopItemPoofFX;

    [Header("--Workshop")]
    [SerializeField]
    [Tooltip("Reference to the saveGameKey that stores that Rizzle's intro is finished.")]
    private SaveGameKey rizzleIntroCompleteKey;

    /// <summary>
    /// Active only until rizzleIntroCompleteKey is set; rizzleTriggersAfterCinematic takes the
    /// opposite state.
    /// </summary>
    [SerializeField]
    private GameObject[] rizzeIntroTurnaroundTriggers;

    [SerializeField]
    private GameObject[] rizzleTriggersAfterCinematic;

    /// <summary>
    /// A workbench's position in this list becomes its SaveGameWorkbenchIndex and picks its saved
    /// reward.
    /// </summary>
    [SerializeField]
    [Tooltip("References to the interactable machines used for Invention.")]
    private List<InventionMachineInteractable> inventionWorkbenches;

    /// <summary>
    /// Started by WaitAndStartCinematic after a sparklite payment.
    /// </summary>
    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    [Tooltip("Cinematic to play when unlocking a Town building.")]
    private UpgradeTownBuildingCinematic unlockTownBuildingCinematic;

    /// <summary>
    /// Null is allowed; when set it is active only once bioLabQuest is complete.
    /// </summary>
    [Header("--BioLab")]
    [SerializeField]
    [Tooltip("Container used to prevent the BioLab Master from spawning until the quest is beaten.")]
    private GameObject bioLabEvacueeQuestContainer;

    /// <summary>
    /// Null is allowed; when set it is active only until bioLabQuest is complete.
    /// </summary>
    [SerializeField]
    [Tooltip("Objects to disable after quest is completed.")]
    private GameObject bioLabObjectsToDisable;

    [SerializeField]
    [Tooltip("The quest that unlocks the bio lab in town.")]
    private Quest bioLabQuest;

    /// <summary>
    /// Active only when monsterHunterUnlockQuest is complete.
    /// </summary>
    [Header("--Monster Hunter")]
    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    [Tooltip("The container that contains the Monster Hunter to enable/disable based on Evacuee quest.")]
    private GameObject monsterHunterContainer;

    [SerializeField]
    [Tooltip("The quest that unlocks the monster hunter in town.")]
    private Quest monsterHunterUnlockQuest;

    /// <summary>
    /// Pairs the loot table with the display slots; slot index i in MedBayItemDisplays reads tier
    /// lists from slot i of the table.
    /// </summary>
    [Header("--MedBay")]
    [SerializeField]
    private MedBayConfiguration medBayConfiguration;
    
    /// <summary>
    /// With TwinEvacueesAreInTown, decides which of the two twin containers is shown; neither shows
    /// before this quest is complete.
    /// </summary>
    [Header("--Twin Quest")]
    [NotNull]
    [SerializeField]
    private Quest twinIntro;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("The container that holds everything to enable/disable when the Twins are in town.")]
    private GameObject objectToEnableWithTwins;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("The container that holds everything to enable/disable when the Twins are questing.")]
    private GameObject objectToEnableWhenTwinsExplore;

    /// <summary>
    /// Active only when the save's JetpackRacerIsUnlocked is true.
    /// </summary>
    [Header("--Jetpack Quest")]
    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    private GameObject jetPackRacerToActivate;

    /// <summary>
    /// Looked up by ID; every listed upgrade's ID must have an entry in the save's
    /// TownUpgradeLevels.
    /// </summary>
    [Header("--Upgrades")]
    [SerializeField]
    [Tooltip("Configurations for the TownUpgrades of Town.")]
    private List<TownUpgrade> townUpgrades;

    // This should be false for release
    private static readonly bool IsSuperWidgetFeatureEnabled = false;

    /// <summary>
    /// Static, so one dispatcher serves every TownLevelManager instance.
    /// </summary>
    private static MessageDispatcher<TownLevelManager> dispatcher = new MessageDispatcher<TownLevelManager>();

    public override void SendMsg<T>(T msg)
    {
        // Dispatch returns true when this class handled the message; the base class gets it only
        // when that returns false.
        if (!dispatcher.Dispatch(this, msg))
        {
            base.SendMsg(msg);
        }
    }

    /// <summary>
    /// Raises the building's level, mirrors it into the save, grows the patch board for qualifying
    /// Med Bay levels, then queues the unlock cinematic.
    /// </summary>
    public void OnSparklitePaidToTown(TownUpgrade.ID townUpgradeID)
    {
        // Null if no configured upgrade has this ID, in which case the next line throws.
        TownUpgrade townUpgrade = this.GetTownUpgradeByID(townUpgradeID);
        townUpgrade.UnlockOrUpgrade();

        // Setup later rebuilds every building from TownUpgradeLevels, so the save must hold the
        // new level.
        ApplicationManager.Instance.CurrentSaveGameData.TownUpgradeLevels[townUpgradeID] = townUpgrade.UpgradeLevel;

        if (townUpgradeID == TownUpgrade.ID.MedicalBay)
        {
            // Modify the patch board for this first Town upgrade
            bool hasIncreasedBackpackSize = townUpgrade.UpgradeLevel >= 3;
            // The test is >= 3, so every Med Bay payment that leaves the level at 3 or more grows
            // the board, not only the one that reaches 3.
            if (hasIncreasedBackpackSize)
            {
                // Only player 0's hero gets the larger patch board.
                Player primaryPlayer = Player.FromIndex(0);
                Hero hero = primaryPlayer.PlayerObject.GetComponent<Hero>();
                hero.PatchBoard.UpgradePatchBoardSize();
            }
        }

        // Deferred through a coroutine that waits one frame before refreshing visuals and starting
        // the cinematic.
        this.StartCoroutine(this.WaitAndStartCinematic());
    }

    /// <summary>
    /// This is a hack to show the visuals for a town upgrade ahead of the cinematic.
    /// </summary>
    public void UpdateTownUpgradesDuringCinematic()
    {
        // HACK : Whatever the last spawned hero is, it should be reflected everywhere for now.
        // This is to get the penguin scientist cinematic ready to play.
        this.InitializeTownUpgradesFromSaveData(hackFromUpgrading: true, currentInventory: this.LastSpawnedHero.Inventory);
    }

    /// <summary>
    /// List.Find returns null when no configured upgrade has the ID.
    /// </summary>
    public TownUpgrade GetTownUpgradeByID(TownUpgrade.ID id)
    {
        return this.townUpgrades.Find((TownUpgrade tu) => tu.TownUpgradeID == id);
    }

    /// <summary>
    /// This method is used to refresh the beats in the stands so we can add the beats per tier from the new World
    /// generation logic. Also, we need a method to refresh the beats so that if a player dies (or save/quits), when
    /// they come back we still display the beats they have collected (instead of wiping out their collection
    /// like we used to).
    /// </summary>
    public void RefreshBeatsInStands()
    {
        // Rebuilds the stand display for each biome's found beats, then sets each Town drum from
        // its own save key.
        var saveData = ApplicationManager.Instance.CurrentSaveGameData;

        foreach ((BiomeID biomeID, List<int> beatsForBiome) in saveData.GetBeatsFound())
        {
            // A fresh Random is built for each biome from the user name's hash, so every biome's
            // call starts from the same seed.
            var localizedFakeRng = new System.Random(Player.Primary.User.Name.GetHashCode());
            var localizedBeatList = beatsForBiome;

            // Starts at the number of beats found in this biome and drops by one for each found
            // beat that also has a Town dropper. Example: found [1, 2, 5] with Town sources 1 and
            // 2 leaves beatsToShow = 1.
            int beatsToShow = localizedBeatList.Count;

            // Total Set Size is no longer hardcoded 4, it is NumBeatsPerTier (which is set in
            // code to be 4 but you never know with these things who's going to come along and change it)
            bool isSetComplete = localizedBeatList.Count >= SaveGameData.NumBeatsPerTier;

            // beatSources is not filtered by biome, so a matching BeatID in any biome's list is
            // subtracted.
            foreach (var beatInfo in beatSources)
            {
                if (localizedBeatList.Contains(beatInfo.BeatID))
                {
                    --beatsToShow;
                }
            }

            beatsInStands.SetBeatsActiveForBiome(biomeID, beatsToShow, isSetComplete, localizedFakeRng); 
        }

        // Drum visibility comes from each source's own save key, independent of the per-biome
        // lists above.
        foreach (var beatInfo in beatSources)
        {
            bool wasBeatCollected = saveData.GenericProgression.GetBool(beatInfo.SaveGameKey, false);
            beatsInStands.SetDrumbBeatVisible(beatInfo.BeatID - 1, wasBeatCollected, false);
        }
        
        // This resets if the BeatsConcert cinematic can even be played. It should play naturally the first time
        // you return to town after a foothills run, but should not play if the quest are already completed.
        beatsConcertCinematic.ResetPlayCount();
    }

    protected override void LateInitializeDerived()
    {
        // Each dropper reports through HandleBeatDropped, which finds the matching TownBeat by
        // reference.
        foreach (var beatInfo in beatSources)
        {
            beatInfo.BeatDropper.LootDropped += this.HandleBeatDropped;
        }
        
        #region Set Default Spawn Point based on GameEndScenario
        // The spawn point must be set before base.LateInitializeDerived runs.
        switch (ApplicationManager.Instance.CurrentSaveGameData.GameEndScenario)
        {
            case GameEndScenario.SaveLoaded:
            {
                this.SetDefaultSpawnPoint(this.spawnPointOutside);
                break;
            }

            case GameEndScenario.Death:
            {
                this.SetDefaultSpawnPoint(this.spawnPointMedBay);
                break;
            }

            case GameEndScenario.BossKilled:
            {
                this.SetDefaultSpawnPoint(this.spawnPointCrowsNest);
                this.Zone.SetMusicTrackOnRoomSetContainingRoom(townMusicBossVictory, townRoomToUseBossVictoryMusic);
                break;
            }

            case GameEndScenario.ReturnViaCruz:
            {
                this.SetDefaultSpawnPoint(this.spawnPointViaCruz);
                break;
            }

            // Same spawn as Death.
            default:
            {
                this.SetDefaultSpawnPoint(this.spawnPointMedBay);
                break;
            }
        }
        #endregion
        base.LateInitializeDerived();
    }

    protected override void OnEnterWaitForLevelSetup()
    {
        base.OnEnterWaitForLevelSetup();
        var saveData = ApplicationManager.Instance.CurrentSaveGameData;
        // Marks the tutorial complete on every Town setup.
        saveData.TutorialProgress.SetBool(SaveGameKeyLibrary.Instance.HasCompletedTutorial, true);
        // Resets run state and saves before anything below reads the save.
        saveData.ResetForPlayerDeath();
        SaveGameManager.Instance.SaveCurrentGame();

        // Subscriptions feed HandleMedBayItemPurchased, which finds the bought slot by its reward.
        foreach(var shopItemDisplay in this.medBayConfiguration.MedBayItemDisplays)
        {
            shopItemDisplay.RewardPurchased += this.HandleMedBayItemPurchased;
        }

        // Uses the saved inventory rather than a spawned hero, so the widget check reflects saved
        // gear.
        this.InitializeTownUpgradesFromSaveData(hackFromUpgrading: false, currentInventory: saveData.GetSavedInventory());

        // Quest-gated objects are null-checked because these two fields are optional.
        if (this.bioLabEvacueeQuestContainer != null)
        {
            this.bioLabEvacueeQuestContainer.SetActive(saveData.IsQuestComplete(bioLabQuest));
        }

        if (this.bioLabObjectsToDisable != null)
        {
            this.bioLabObjectsToDisable.SetActive(!saveData.IsQuestComplete(bioLabQuest));
        }

        bool isTwinQuestComplete = saveData.IsQuestComplete(this.twinIntro);
        // Twins show in town only when the quest is done and they are in town; otherwise, once
        // done, the exploring container shows.
        this.objectToEnableWithTwins.SetActive(isTwinQuestComplete && saveData.TwinEvacueesAreInTown);
        this.objectToEnableWhenTwinsExplore.SetActive(isTwinQuestComplete && !saveData.TwinEvacueesAreInTown);
        // Visibility follows the save's JetpackRacerIsUnlocked flag directly.
        this.jetPackRacerToActivate.SetActive(saveData.JetpackRacerIsUnlocked);

        // Activate Monster Hunter only after evacuee
        this.monsterHunterContainer.SetActive(saveData.IsQuestComplete(this.monsterHunterUnlockQuest));

        #region Med Bay intro

        bool hasSpokenIntro = saveData.GenericProgression.GetBool(this.hasSpokenIntroKey, false);
        // The med tech interaction stays available only until the intro has been spoken.
        this.medTechCinematicInteract.enabled = !hasSpokenIntro;
        if (!hasSpokenIntro)
        {
            // First visit, intro not yet spoken: the intro cinematic plays on begin.
            this.medBayEncounter.CinematicOnBegin = this.introToMedBayCinematic;
        }
        else if (saveData.NumRuns == 1)
        {
            // Intro spoken and exactly one run recorded: the return cinematic plays.
            this.medBayEncounter.CinematicOnBegin = this.returnToMedBayCinematic;
        }
        else
        {
            // Any other case: no cinematic, and the encounter is disabled.
            this.medBayEncounter.CinematicOnBegin = null;
            this.medBayEncounter.enabled = false;
        }

        #endregion

        #region Opto Cinematic

        // The Opto state and the Crow's Nest door depend only on the Foothills boss.
        bool hasDefeatedCritter = saveData.IsBossDefeatedForBiome(BiomeID.Foothills);
        if (hasDefeatedCritter)
        {
            // Unlock is sent before the immediate open.
            this.doorToCrowsNest.SendMsg(new Door.Messages.Unlock());
            this.doorToCrowsNest.SendMsg(new Door.Messages.OpenImmediately());
        }

        this.medbayOpto.gameObject.SetActive(!hasDefeatedCritter);
        this.crowsNestOpto.gameObject.SetActive(hasDefeatedCritter);

        bool hasPlayedOptoCinematic = saveData.GenericProgression.GetBool(this.hasPlayedOptoCinematicKey, false);
        // Disabling only the collider stops the trigger from firing once the cinematic is recorded
        // as played.
        this.optoCinematicTrigger.GetComponent<Collider2D>().enabled = !hasPlayedOptoCinematic;

        #endregion

        #region Beats
        // Each dropper gets its BeatID, and already-collected beats lose their dropper so they
        // cannot drop again.
        foreach(var beatInfo in this.beatSources)
        {
            beatInfo.BeatDropper.BeatID = beatInfo.BeatID;
            bool wasBeatCollected = ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.GetBool(beatInfo.SaveGameKey, false);

            if (wasBeatCollected)
            {
                if(beatInfo.KillGameObject)
                {
                    // KillGameObject removes the whole object.
                    GameObject.Destroy(beatInfo.BeatDropper.gameObject);
                }
                else
                {
                    // Only the dropper component is removed; the GameObject stays in the scene.
                    GameObject.Destroy(beatInfo.BeatDropper);
                }
            }
        }

        // Runs after the droppers are cleaned up so the stands match the save.
        this.RefreshBeatsInStands();
        #endregion
        
        #region Workshop
        // Turnaround triggers apply before the Rizzle intro; the after-cinematic triggers apply
        // once it is done.
        bool hasCompletedRizzleIntro = saveData.GenericProgression.GetBool(this.rizzleIntroCompleteKey, false);
        foreach(var turnaroundTrigger in this.rizzeIntroTurnaroundTriggers)
        {
            turnaroundTrigger.SetActive(!hasCompletedRizzleIntro);
        }

        foreach(var trigger in this.rizzleTriggersAfterCinematic)
        {
            trigger.SetActive(hasCompletedRizzleIntro);
        }
        #endregion

        #region WorldGen
        // Passes LastWorldSeed when ShouldSkipNextWorldGen is set, otherwise 0.
        int seed = saveData.ShouldSkipNextWorldGen ? ApplicationManager.Instance.CurrentSaveGameData.LastWorldSeed : 0;
        WorldGeneratorTrigger worldGenTrigger = this.GetExpectedComponent<WorldGeneratorTrigger>();
        worldGenTrigger.GenerateAndSaveWorld(seed);

        // If we're not skipping the next world gen, reset the worldMap progress.
        // This will happen if we've just died in the run.
        if (!saveData.ShouldSkipNextWorldGen)
        {
            // Skipped when the last world's seed was reused, so its map progress stays.
            ApplicationManager.Instance.CurrentSaveGameData.ResetWorldMapProgress();
        }
        #endregion
    }

    protected override void OnScenePreUnloaded()
    {
        base.OnScenePreUnloaded();
        // Saves once more so any progress made in Town is kept across the unload.
        SaveGameManager.Instance.SaveCurrentGame();
    }

    protected override void OnEnterRunning()
    {
        base.OnEnterRunning();
        // If the player character has any breakable items (Shield, Vacuum, etc.), break them.
        if (this.LastSpawnedHero != null)
        {
            // Guarded because there may be no spawned hero yet.
            this.LastSpawnedHero.Inventory.BreakAllBreakableItems();
        }
    }

    /// <summary>
    /// Finds the TownBeat whose dropper raised the event and records the pickup.
    /// </summary>
    private void HandleBeatDropped(LootDropper dropper)
    {
        foreach(var beatInfo in this.beatSources)
        {
            if(beatInfo.BeatDropper == dropper)
            {
                SaveGameData saveData = ApplicationManager.Instance.CurrentSaveGameData;

                // Decides whether this is the first beat ever picked up.
                bool hasPlayedBeatIntro = saveData.GenericProgression.GetBool(this.hasPickedUpBeatKey, false);

                // Should we play the intro to the Beats cinematic
                if (!hasPlayedBeatIntro)
                {
                    // First pickup sets both keys before the intro cinematic starts, so a save
                    // made during it keeps the beat.
                    saveData.GenericProgression.SetBool(this.hasPickedUpBeatKey, true);
                    saveData.GenericProgression.SetBool(beatInfo.SaveGameKey, true);

                    (this.beatsIntroCinematic as BeatsIntroCinematic).CollectedBeatID = beatInfo.BeatID;
                    // The cinematic receives the collected ID through the cast above.
                    this.beatsIntroCinematic.StartCinematic();
                }
                else
                {
                    // Later pickups show the drum after a two-second delay, but the save key is
                    // set at once.
                    this.StartCoroutine(this.WaitThenShowDrumBeat(beatInfo.BeatID - 1));
                    ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.SetBool(beatInfo.SaveGameKey, true);
                }
            }
        }
    }

    /// <summary>
    /// Waits two seconds before showing the drum in the stands.
    /// </summary>
    private IEnumerator WaitThenShowDrumBeat(int beatIndex)
    {
        yield return new WaitForSeconds(2f);
        this.beatsInStands.SetDrumbBeatVisible(beatIndex, true, true);
    }

    /// <summary>
    /// Given the current save game data and whether or not the player is currently in the
    /// ShopCinamatic, activate and deactivate Town components based on upgrade levels.
    /// </summary>
    /// <param name="hackFromUpgrading">If true, we should update the Town assets as if the player was holding a key.</param>
    private void InitializeTownUpgradesFromSaveData(bool hackFromUpgrading, Inventory currentInventory)
    {
        // Each building is set to the level stored for its ID; a missing entry in
        // TownUpgradeLevels throws here.
        SaveGameData saveData = ApplicationManager.Instance.CurrentSaveGameData;
        foreach(TownUpgrade upgrade in this.townUpgrades)
        {
            int levelToInitialize = saveData.TownUpgradeLevels[upgrade.TownUpgradeID];
            upgrade.InitializeToLevel(levelToInitialize);
        }

        // The Med Bay is rebuilt from per-slot save progress on each call.
        this.PopulateMedBay();

        // Two different ways to enable this functionality : having the widgets key or purchasing the ItemShop
        bool hasWidgetKey = currentInventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.Widgets);
        // The widget shop opens if the ItemShop is unlocked or the inventory holds the widget
        // functionality gear.
        this.PopulateShopWidgets(hasWidgetKey);
        this.PopulateSuperWidget();

        // Workbench indexes follow list order, so reordering the list moves saved rewards between
        // benches.
        for(int i = 0; i < this.inventionWorkbenches.Count; ++i)
        {
            this.inventionWorkbenches[i].SaveGameWorkbenchIndex = i;
            Reward assignedReward = saveData.GetWorkbenchRewardAt(i);
            this.inventionWorkbenches[i].AssignedReward = assignedReward;
        }
        
        // Every sparklite building interactable in this scene refreshes to the levels applied
        // above.
        var townBuildingSparkliteInteractables = SceneExtensions.FindComponentsOfType<TownBuildingSparkliteInteractable>(this.gameObject.scene, true);
        foreach (var sparkliteInteractable in townBuildingSparkliteInteractables)
        {
            sparkliteInteractable.InitializeInteractableForUpgrade();
        }
    }

    private IEnumerator WaitAndStartCinematic()
    {
        // Waits one frame before refreshing visuals and starting the cinematic.
        yield return null;
        this.UpdateTownUpgradesDuringCinematic();
        this.unlockTownBuildingCinematic.StartCinematic();
    }

    private void HandleMedBayItemPurchased(Reward reward)
    {
        // The reward is cast to Patch, so a non-Patch reward throws InvalidCastException here.
        var patch = (Patch)reward;

        // The slot index is found by matching the bought reward against each display's reward.
        for (int indexInSlot = 0; indexInSlot < this.medBayConfiguration.MedBayItemDisplays.Count; ++indexInSlot)
        {
            var itemInteractable = this.medBayConfiguration.MedBayItemDisplays[indexInSlot];

            if(itemInteractable.RewardToGive == reward)
            {
                SaveGameData saveGameData = ApplicationManager.Instance.CurrentSaveGameData;
                // Buying moves this slot forward one tier. For example, with 3 patches in a slot,
                // buying tier 2 makes next = 3 > max 2, which gives SoldOut. A lower
                // tier gives TemporarilyOutOfStock until the next visit restocks it.
                int nextPatchTierInSlot = saveGameData.GetNextPatchToPutInShop(indexInSlot) + 1;
                // Persisted, so PopulateMedBay restocks this slot from the new tier on the next
                // setup.
                saveGameData.SetNextPatchToPutInShopIndex(indexInSlot, nextPatchTierInSlot);

                int numPatchesInSlot = this.medBayConfiguration.MedBayLootTable.GetShopItemsInSlot(indexInSlot).Length;
                int maxPatchIndex = numPatchesInSlot - 1;
                bool hasReachedEndOfPatchesInSlot = nextPatchTierInSlot > maxPatchIndex;
                var newStatus = hasReachedEndOfPatchesInSlot ? ShopItemInteractable.StockStatus.SoldOut : ShopItemInteractable.StockStatus.TemporarilyOutOfStock;
                itemInteractable.SetSoldOut(newStatus);
            }
        }
    }

    /// <summary>
    /// Puts each slot's next saved patch tier on display, or marks the slot out of stock.
    /// </summary>
    private void PopulateMedBay()
    {
        SaveGameData saveGameData = ApplicationManager.Instance.CurrentSaveGameData;
        
        for (int index = 0; index < this.medBayConfiguration.MedBayItemDisplays.Count; ++index)
        {
            ShopItemInteractable itemInteractable = this.medBayConfiguration.MedBayItemDisplays[index];
            // Null displays are skipped, leaving their slot untouched.
            if (itemInteractable == null)
            {
                continue;
            }
            
            int nextPatchTierInSlot = saveGameData.GetNextPatchToPutInShop(index);
            int highestUnlockedPatchTier = saveGameData.GetMaxUnlockedPatchTier(index);

            // It's okay to stop on a locked patch
            var lootTable = this.medBayConfiguration.MedBayLootTable;

            var shopItemsInSlot = lootTable.GetShopItemsInSlot(index);
            // Example with 4 items in a slot: next tier 2 with highest unlocked 1 gives
            // TemporarilyOutOfStock (2 ≤ 3); next tier 4 gives SoldOut.
            if (nextPatchTierInSlot > highestUnlockedPatchTier || nextPatchTierInSlot >= shopItemsInSlot.Length)
            {
                // Sold Out Slot
                int numPatchesInSlot = shopItemsInSlot.Length;
                int maxPatchIndex = numPatchesInSlot - 1;
                bool hasReachedEndOfPatchesInSlot = nextPatchTierInSlot > maxPatchIndex;
                ShopItemInteractable.StockStatus soldOutReason = hasReachedEndOfPatchesInSlot ? ShopItemInteractable.StockStatus.SoldOut : ShopItemInteractable.StockStatus.TemporarilyOutOfStock;
                itemInteractable.SetSoldOut(soldOutReason);
                continue;
            }
            
            // In stock: shows the item at the next tier and charges its cost in Scrap.
            ShopLootTable.ShopItem shopItem = shopItemsInSlot[nextPatchTierInSlot];
            itemInteractable.SetRewardToGive(shopItem.Reward);
            itemInteractable.SetSoldOut(ShopItemInteractable.StockStatus.InStock);
            CurrencyAmount cost = new CurrencyAmount(ItemLibrary.Instance.Currencies.Scrap, shopItem.Cost);
            itemInteractable.InteractCost = cost;
        }
    }

    private void PopulateShopWidgets(bool hasWidgetBag)
    {
        // A fresh list each call, so removing from it leaves the serialized slots untouched.
        List<ShopItemInteractable> availableShopItemInteractables = this.GetAvailableShopItemInteractables();

        // Since we only want the first purchase to FX the show, subscribe to it before the others, leveraging event order
        foreach(var shopWidget in availableShopItemInteractables)
        {
            shopWidget.RewardPurchased += this.HandleShopWidgetPurchased;
        }

        // If the super widget feature is enabled, keep that slot out of the regular widgets
        if(IsSuperWidgetFeatureEnabled && availableShopItemInteractables.Count >= 3)
        {
            // Dropping index 2 removes it only from this local list; the slot keeps its purchase
            // subscription and is left for PopulateSuperWidget.
            availableShopItemInteractables.RemoveAt(2);
        }

        // All slots are hidden first; only those that get a widget below are shown again.
        foreach (var itemInteractable in availableShopItemInteractables)
        {
            if (itemInteractable != null)
            {
                itemInteractable.gameObject.SetActive(false);
            }
        }

        // We know we should return early if we haven't unlocked Widget and don't have the widget bag.
        // But we still need to deactivate all the widgets in the ItemShops.
        var isTownUpgradeUnlocked = ApplicationManager.Instance.CurrentSaveGameData.IsTownUpgradeUnlocked(TownUpgrade.ID.ItemShop);
        // When the ItemShop is locked the slot list is empty, so the loops below have nothing to
        // act on.
        if (!isTownUpgradeUnlocked && !hasWidgetBag)
        {
            return;
        }

        // Filter out the SuperWidgets from appearing in these shops, they should only be in one spot
        List<WidgetData> allWidgetDatas = new List<WidgetData>(ItemLibrary.Instance.AllWidgets.Where(w => !w.IsSuperWidget));
        // Shuffled so each setup deals widgets to slots in a random order.
        allWidgetDatas.Shuffle();

        for (int index = 0; index < availableShopItemInteractables.Count; ++index)
        {
            if (availableShopItemInteractables[index] == null)
            {
                continue;
            }

            // Slots beyond the widget count stay hidden. Example: 5 slots and 3 widgets leave
            // slots 3 and 4 hidden.
            if (index >= allWidgetDatas.Count)
            {
                availableShopItemInteractables[index].gameObject.SetActive(false);
                continue;
            }
            
            availableShopItemInteractables[index].gameObject.SetActive(true);
            // Slot index i gets the i-th shuffled widget.
            availableShopItemInteractables[index].SetRewardToGive(allWidgetDatas[index]);
        }
    }

    private void PopulateKeyShopItem(List<Gear> allOwnedGear)
    {
        Gear[] allGearDatas = ItemLibrary.Instance.AllGearDatas;

        // Create a list of key gear for this, add additional key gear here.
        // Giving the player a key item removes it from the possible rewards.
        List<Gear> possibleKeyRewards = new List<Gear>();
        // Takes the first gear that enables each functionality; if none exists, the null entry is
        // removed on the next line.
        possibleKeyRewards.Add(allGearDatas.FirstOrDefault(g => g.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.RocketDash)));
        possibleKeyRewards.Add(allGearDatas.FirstOrDefault(g => g.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.Swimming)));
        possibleKeyRewards.RemoveNullEntries();

        // Remove any possible key rewards that the player currently has
        foreach (var gear in allOwnedGear)
        {
            // Gear the player already owns is removed from the candidates.
            possibleKeyRewards.Remove(gear);
        }

        List<ShopItemInteractable> availableShopItemInteractables = this.GetAvailableShopItemInteractables();
        
        // Remove the last Shop item interactable, it is used as key item
        if (availableShopItemInteractables.Count < 3)
        {
            return;
        }

        // The last slot of the current tier is used for the key item.
        ShopItemInteractable keyItemForSale = availableShopItemInteractables.Last();

        if (possibleKeyRewards.Count > 0)
        {
            // List order decides, so RocketDash is offered before Swimming.
            var chosenKeyReward = possibleKeyRewards.First();
            keyItemForSale.gameObject.SetActive(true);
            keyItemForSale.SetRewardToGive(chosenKeyReward);
        }
        else
        {
            keyItemForSale.gameObject.SetActive(false);
        }
    }

    private void PopulateSuperWidget()
    {
        // IsSuperWidgetFeatureEnabled is a false constant, so this returns immediately.
        if (!IsSuperWidgetFeatureEnabled)
        {
            return;
        }

        // Make a list of Super Widgets to choose from
        List<WidgetData> superWidgets = new List<WidgetData>(ItemLibrary.Instance.AllWidgets.Where(w => w.IsSuperWidget));
        // Shuffling then taking the first gives a random super widget.
        superWidgets.Shuffle();

        // If the player currently has all super widgets (very unlikely but possible), then hide the super widget prop.
        List<ShopItemInteractable> availableShopItemInteractables = this.GetAvailableShopItemInteractables();
        if (availableShopItemInteractables.Count < 3)
        {
            return;
        }

        // The last slot of the current tier holds the super widget.
        ShopItemInteractable superWidgetRewardCrate = availableShopItemInteractables.Last();
        if (superWidgetRewardCrate != null)
        {
            if (superWidgets.Count > 0)
            {
                var chosenSuperWidget = superWidgets.First();
                superWidgetRewardCrate.gameObject.SetActive(true);
                superWidgetRewardCrate.SetRewardToGive(chosenSuperWidget);
            }
            else
            {
                superWidgetRewardCrate.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the slots for the ItemShop's current tier, or an empty list while the shop is
    /// locked.
    /// </summary>
    private List<ShopItemInteractable> GetAvailableShopItemInteractables()
    {
        var isTownUpgradeUnlocked = ApplicationManager.Instance.CurrentSaveGameData.IsTownUpgradeUnlocked(TownUpgrade.ID.ItemShop);
        if (isTownUpgradeUnlocked)
        {
            TownUpgrade townUpgrade = this.GetTownUpgradeByID(TownUpgrade.ID.ItemShop);
            // Level 1 maps to tier index 0 in shopItemInteractablesPerTier.
            int tier = townUpgrade.UpgradeLevel - 1;
            return new List<ShopItemInteractable>(this.shopItemInteractablesPerTier[tier].ShopItems);
        }

        return new List<ShopItemInteractable>();
    }

    /// <summary>
    /// Any widget purchase destroys every shop item in every tier, with a poof for each other
    /// visible item.
    /// </summary>
    private void HandleShopWidgetPurchased(Reward purchasedReward)
    {
        foreach(var itemSet in this.shopItemInteractablesPerTier)
        {
            foreach(var itemInteractable in itemSet.ShopItems)
            {
                // Unity's overloaded == reports destroyed objects as null, so items already
                // removed are skipped.
                if (itemInteractable == null || itemInteractable.gameObject == null)
                {
                    continue;
                }
                
                if(this.shopItemPoofFX != null)
                {
                    // Only "pop" the shop item if it wasn't the one bought
                    if (itemInteractable.gameObject.activeInHierarchy && itemInteractable.RewardToGive != purchasedReward)
                    {
                        WorldObject.Spawn2D(shopItemPoofFX, itemInteractable.GetComponent<WorldObject>().Root.TopDownPosition);
                    }
                }
                
                // Destroyed whether or not an effect was spawned.
                GameObject.Destroy(itemInteractable.gameObject);
            }
        }

        // Runs after cleanup; it awards only for widget rewards.
        this.TryAwardPurchaseWidgetAchievement(purchasedReward);
    }

    private void TryAwardPurchaseWidgetAchievement(Reward purchasedReward)
    {
        UserAchievement wasPurchaseWidgetAchievementAwarded = ApplicationManager.Instance.GlobalAchievementData.PurchaseWidgetAchievement;
        // Skips the award when the primary user already has it.
        if (!Player.Primary.User.Achievements.HasAwarded(wasPurchaseWidgetAchievementAwarded))
        {
            // Only WidgetData rewards count toward this achievement.
            if (purchasedReward is WidgetData)
            {
                Player.Primary.User.Achievements.Award(wasPurchaseWidgetAchievementAwarded);
            }
        }
    }

    #region Private Classes

    /// <summary>
    /// Holds the item slots for one ItemShop tier.
    /// </summary>
    [System.Serializable]
    private class ShopItemSet
    {
        [SerializeField]
        public List<ShopItemInteractable> ShopItems;
    }

    [System.Serializable]
    private class MedBayConfiguration
    {
        public ShopLootTable MedBayLootTable;
        public List<ShopItemInteractable> MedBayItemDisplays;
    }

    /// <summary>
    /// Links one Town beat dropper to its ID and save key.
    /// </summary>
    [System.Serializable]
    private class TownBeat
    {
        public LootDropper BeatDropper;
        public int BeatID;
        public SaveGameKey SaveGameKey;
        /// <summary>
        /// When true, a collected beat's whole GameObject is destroyed; otherwise only the dropper
        /// component.
        /// </summary>
        public bool KillGameObject = false;
    }
    #endregion
}
