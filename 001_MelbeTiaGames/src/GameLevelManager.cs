using System;
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Game level manager for all gameplay levels (levels where hero is present)
/// </summary>
public class GameLevelManager : LevelManager
{
    /// <summary>
    /// One spawn scenario for the level. The getters hide fields that don't apply to the chosen
    /// StartLocation, so a stale door or spawn point left in the inspector is ignored rather than
    /// used.
    /// </summary>
    [Serializable]
    private class Checkpoint
    {
        [SerializeField]
        [Tooltip("")]
        private StartLocation startLocation;

        [SerializeField]
        [ConditionalShow("startLocation", true, (int)StartLocation.Room)]
        [Tooltip("The Hero's spawn point.")]
        private Node spawnPoint;

        [SerializeField]
        [ConditionalShow("startLocation", true, (int)StartLocation.Room)]
        [Tooltip("The Hero's spawn mode.")]
        private Hero.SpawnMode heroSpawnMode;

        [SerializeField]
        [ConditionalShow("startLocation", true, (int)StartLocation.Door)]
        [Tooltip("The starting door for the level.")]
        private DoorInteractable startingDoor;

        public StartLocation StartLocation
        {
            get { return this.startLocation; }

            set { this.startLocation = value; }
        }

        public Node SpawnPoint
        {
            get
            {
                // Null here makes callers fall back to FallbackSpawnPosition or to the door path.
                if (this.StartLocation != StartLocation.Room)
                {
                    return null;
                }

                return this.spawnPoint;
            }

            set { this.spawnPoint = value; }
        }

        public Hero.SpawnMode HeroSpawnMode
        {
            get
            {
                // Door starts always report Normal, whatever value is serialized.
                if (this.StartLocation != StartLocation.Room)
                {
                    return Hero.SpawnMode.Normal;
                }

                return this.heroSpawnMode;
            }

            set { this.heroSpawnMode = value; }
        }

        public DoorInteractable StartingDoor
        {
            get
            {
                if (this.StartLocation != StartLocation.Door)
                {
                    return null;
                }

                return this.startingDoor;
            }

            set { this.startingDoor = value; }
        }
    }

    public enum StartLocation
    {
        Room = 0,
        Door = 1,
    }

    /// <summary>
    /// The message dispatcher associated with the LevelManager's finite state machine
    /// </summary>
    private static MessageDispatcher<GameLevelManager> dispatcher = new MessageDispatcher<GameLevelManager>();

    [Header("Game Level Manager")]
    [NotNull]
    [SerializeField]
    [Tooltip("The Hero Player prefab")]
    private Character heroPrefab;

    [NotNull]
    [SerializeField]
    [Tooltip("Reference to the Hero's companion character.")]
    private Character companionPrefab;

    [SerializeField]
    [Tooltip("For the GDC Demo, we need to have the companion in Tutorial and no where else.")]
    private bool alwaysSpawnCompanion;

    [SerializeField]
    [BackingFieldTooltip]
    private StartLocation defaultHeroStartLocation = StartLocation.Room;

    [SerializeField]
    [ConditionalShow("defaultHeroStartLocation", true, (int)StartLocation.Room)]
    [Tooltip("The Hero's spawn point")]
    private Node spawnPoint;

    [SerializeField]
    [ConditionalShow("defaultHeroStartLocation", true, (int)StartLocation.Door)]
    [Tooltip("The starting door for the level")]
    private DoorInteractable defaultStartingDoor;

    /// <summary>
    /// Index 0 is overwritten by RebuildDefaultCheckpoint from the default start fields, so any
    /// data authored there is lost on LateInitializeDerived.
    /// </summary>
    [SerializeField]
    [Tooltip("The list of possible spawn/start scenarios for this level. NOTE: Index 0 is reserved for retrofitting the current setup! Don't use [0] for anything other than retrofitting!")]
    private List<Checkpoint> checkpoints;

    [SerializeField]
    [Tooltip("The UIDialog to show when the Player dies.")]
    private UIDialog gameOverUIDialogPrefab;

    [SerializeField]
    [Tooltip("The SoundEffect stinger to play when the player dies.")]
    private SoundEffect deathStingerStart;

    [SerializeField]
    [Tooltip("The Zone for this level")]
    private Zone zone;

    [Header("LevelManager Debug")]
    [SerializeField]
    [Tooltip("Variant to use when launching this scene from editor.")]
    private int sceneVariantID;

    public override bool IsProductionGameLevel => true;

    public Zone Zone
    {
        get { return this.zone; }

        set { this.zone = value; }
    }

    public Character HeroPrefab
    {
        get { return this.heroPrefab; }
    }

    /// <summary>
    /// Gets the last spawned Hero instance.
    /// </summary>
    public Hero LastSpawnedHero { get; private set; }

    /// <summary>
    /// Gets the Room that the Hero started in.
    /// </summary>
    /// <value>The starting room.</value>
    public Room StartingRoom { get; private set; }

    protected UIDialog GameOverUIDialogPrefab
    {
        get { return this.gameOverUIDialogPrefab; }
    }

    protected int AssignedCategoryVariantID { get; private set; }

    private Checkpoint CurrentCheckpoint
    {
        get
        {
            // No bounds check, so DesiredCheckpointIndex must be a valid index into checkpoints or
            // this throws. StartFirstRoom resets it to 0 after use.
            int checkpointIndex = ApplicationManager.Instance.DesiredCheckpointIndex;
            return this.checkpoints[checkpointIndex];
        }
    }

    /// <summary>
    /// Gets the position the Hero should spawn in if the SpawnPosition is not valid.
    /// </summary>
    /// <value>The fallback spawn position.</value>
    private TopDown2DVector FallbackSpawnPosition
    {
        get { return new TopDown2DVector(this.transform.position); }
    }

    /// <summary>
    /// Gets the starting room of the Spawn Point. This function interacts with the Critter Spawn Point, NOT the Starting Room.
    /// </summary>
    /// <returns>The room that the Spawn Point lives in, or null if no Spawn Point exists.</returns>
    public virtual Room GetStartingRoomOfSpawnPoint()
    {
        // Uses the same position rule as FindOrSpawnPlayerCharacter, so the starting room matches
        // where the hero was actually spawned.
        TopDown2DVector heroSpawnPosition =
            (this.CurrentCheckpoint.SpawnPoint != null) ? this.CurrentCheckpoint.SpawnPoint.TopDownPosition : this.FallbackSpawnPosition;
        return this.Zone.GetRoomContainingPoint(heroSpawnPosition);
    }

    public override void SendMsg<T>(T msg)
    {
        // The game-level dispatcher gets the first chance at a message, and only unhandled
        // messages fall through to the base LevelManager.
        bool wasDispatched = dispatcher.Dispatch(this, msg);
        if (!wasDispatched)
        {
            base.SendMsg(msg);
        }
    }

    public void SpawnCompanionForHero(bool autoEngageAI = true)
    {
        // The companion spawns on the hero's current position, so LastSpawnedHero must already be
        // set when this is called.
        Companion companion = WorldObject.Spawn2D<Companion>(
            this.companionPrefab,
            this.LastSpawnedHero.Root.TopDownPosition,
            -90.0f);

        companion.Hero = this.LastSpawnedHero;
        this.LastSpawnedHero.Companion = companion;
        companion.ShouldAutoEngageAI = autoEngageAI;

        // In co-op the companion becomes the secondary player's object rather than staying
        // AI-only.
        if (ApplicationManager.Instance.IsCoOpEnabled)
        {
            companion.ObeyNewPlayer(Player.Secondary);
            Player.Secondary.PlayerObject = companion.gameObject;
        }

        // When we spawn the hero and check see if the companion needs to be spawned alongside it, we need to disable the
        // snap FX while it teleports over. Need to wait a frame because there is a one-frame delay when we flag the companion
        // to skip the snap FX.
        companion.DisableSnapFX = true;
        this.StartCoroutine(this.ReEnableCompanionSnapFXAfterFrame());
    }

    public override void EnterRoom(Room room, WorldObject user, DoorInteractable doorToEnter, bool lerpCamera)
    {
        this.Zone.SetCurrentRoom(room);
        base.EnterRoom(room, user, doorToEnter, lerpCamera);
    }

    protected override void SpawnPlayers()
    {
        base.SpawnPlayers();

        this.SpawnCharacterForPlayer(0);
    }

    /// <summary>
    /// Does nothing when there is no current save game, which leaves LastSpawnedHero unset. Later
    /// code that dereferences it would then fail.
    /// </summary>
    protected void SpawnCharacterForPlayer(int playerIndex)
    {
        SaveGameData saveGame = SaveGameManager.Instance.GetCurrentSaveGame();
        if (saveGame == null)
        {
            return;
        }

        Character character = this.FindOrSpawnPlayerCharacter();
        Player.FromIndex(playerIndex).PlayerObject = character.gameObject;
        character.NotificationListeners.AddListener(this);
        // The cast assumes heroPrefab spawns a Hero. FindOrSpawnPlayerCharacter already spawns it
        // as one.
        this.LastSpawnedHero = (Hero)character;

        // LastSpawnedHero is set first because SpawnCompanionForHero reads it for the spawn
        // position and the link.
        if (saveGame.HasUnlockedCompanion || this.alwaysSpawnCompanion)
        {
            // Spawn the companion following the hero at a small offset
            this.SpawnCompanionForHero();
        }

        this.LastSpawnedHero.Inventory = saveGame.GetSavedInventory();
        this.LastSpawnedHero.Inventory.NotificationListeners.AddListener(this);
        this.LastSpawnedHero.OffseniveBonusEnemyHealthUserID = saveGame.FavoredEnemyOffenseID;

        // Set up camera
        CameraManager.Instance.RemoveAllFollowTargets();
        CameraManager.Instance.SetFollowTarget(character.CenterOfMassNode.transform, true);
    }

    protected override void LateInitializeDerived()
    {
        base.LateInitializeDerived();

        // Levels without an authored Zone get an empty one, so later Zone calls have something to
        // act on.
        if (this.Zone == null)
        {
            this.zone = this.gameObject.AddComponent<Zone>();
        }

        this.Zone.StopWeather();
        // Runs after the serialized default fields are final, so checkpoint 0 reflects them before
        // any spawn reads CurrentCheckpoint.
        this.RebuildDefaultCheckpoint();
    }

    protected override void OnScenePreUnloaded()
    {
        base.OnScenePreUnloaded();

        // Inventory is written back to the save before unload, so items picked up in this level
        // carry to the next scene.
        this.Zone.StopWeather();

        SaveGameData saveGameData = SaveGameManager.Instance.GetCurrentSaveGame();
        if (saveGameData != null)
        {
            saveGameData.SaveInventory(this.LastSpawnedHero.Inventory);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (CameraManager.Instance != null)
        {
            CameraManager.Instance.ClearAllRoomBoundaries();
        }
    }

    protected override void OnEnterWaitForLevelSetup()
    {
        base.OnEnterWaitForLevelSetup();

        // Check if it's in the editor with no GameManager.
        if (this.IsInitialScene)
        {
            this.AssignedCategoryVariantID = this.sceneVariantID;
        }
        else
        {
            this.AssignedCategoryVariantID = ApplicationManager.Instance.DesiredCategoryVariantID;
        }

        // The variant hook runs before rooms are built, so subclasses can alter the zone setup
        // first.
        this.SetupForCategoryVariant(this.AssignedCategoryVariantID);

        SaveGameData saveGameData = ApplicationManager.Instance.CurrentSaveGameData;

        // Check if the Zone has no rooms - created randomly by the shortcut tool.
        if (this.Zone.ZoneRoomSetIsEmpty && saveGameData.CurrentWorldBlueprint != null)
        {
            // This creates room prefab GameObjects. Don't wait until late initialize to do this, as virtual methods
            // such as popoulating Pig Data are based off of these prefabs being instantiated.
            var roomBlueprint = saveGameData.CurrentWorldBlueprint.GetRoomGridForBiome(ApplicationManager.Instance.DesiredBiomeID);
            var worldOrigin = saveGameData.CurrentWorldBlueprint.GetWorldOriginForBiomeID(ApplicationManager.Instance.DesiredBiomeID);
            this.Zone.Build(roomBlueprint, worldOrigin);
        }
        else
        {
            this.Zone.BuildPlacedZone();
        }
    }

    /// <summary>
    /// The state machine waits in level setup until every room has started, because height maps and
    /// camera bounds depend on them.
    /// </summary>
    protected override bool IsLevelSetupComplete()
    {
        return this.Zone.RoomsHaveStarted;
    }

    protected override void OnWaitForLevelSetupComplete()
    {
        base.OnWaitForLevelSetupComplete();

        // Generate the HeightMaps that this shrine supports
        // The Shrine directory will cache them off, so we can now go apply them to the WorldPhysics
        List<HeightMap> hmaps = this.Zone.GenerateHeightMaps();
        foreach (HeightMap hmap in hmaps)
        {
            WorldPhysics.AddHeightMap(hmap);
        }

        CameraManager.Instance.RefreshRoomBoundaries(this.Zone.AllRooms);
    }

    protected override void OnEnterRunning()
    {
        base.OnEnterRunning();

        // Every room starts disabled. StartFirstRoom and RefreshCurrentEnabledRoom then enable
        // only the one the hero is in.
        foreach (Room thisRoom in this.Zone.AllRooms)
        {
            thisRoom.SetEnabled(false);
        }

        this.StartFirstRoom();
    }

    protected virtual void SetupForCategoryVariant(int categoryVariantID)
    {
    }

    protected override void OnUpdateRunning()
    {
        base.OnUpdateRunning();

        this.RefreshCurrentEnabledRoom();
    }

    /// <summary>
    /// Changing the default door or spawn point must rebuild checkpoint 0, or the old default stays
    /// in effect.
    /// </summary>
    protected void SetDefaultStartingDoor(DoorInteractable startingDoor)
    {
        this.defaultStartingDoor = startingDoor;
        this.RebuildDefaultCheckpoint();
    }

    protected void SetDefaultSpawnPoint(Node spawnPoint)
    {
        this.spawnPoint = spawnPoint;
        this.RebuildDefaultCheckpoint();
    }

    private void Handle(Inventory.Notify.RewardAdded rewardAdded)
    {
        base.SendMsg(rewardAdded);

        SaveGameData saveGameData = SaveGameManager.Instance.GetCurrentSaveGame();
        ItemLibrary itemLibrary = ItemLibrary.Instance;
        // Reaching into ItemLibrary marks the current room's RutNut as found when that specific
        // part is the reward. The message is still forwarded to the base first.
        if (rewardAdded.Reward as Part == itemLibrary.GetPart(PartID.RutNut))
        {
            saveGameData.SetRutNutFoundForRoom(this.CurrentRoom, true);
        }
    }

    /// <summary>
    /// Enters the starting room (either via Room, Portal, SpawnPoint).
    /// </summary>
    private void StartFirstRoom()
    {
        DoorInteractable doorToStartHeroIn = this.GetStartingDoor();
        if (doorToStartHeroIn == null)
        {
            this.StartingRoom = this.GetStartingRoomOfSpawnPoint();
        }
        else
        {
            Portal portal = doorToStartHeroIn.GetComponent<Portal>();
            this.StartingRoom = portal.SourceRoom;
            // A door with no source room aborts the start entirely, so no room is entered and the
            // checkpoint index is left as is.
            if (this.StartingRoom == null)
            {
                return;
            }
        }

        Player player = Player.FromIndex(0);
        // Without a spawned player object, such as when there was no save game, no room is
        // entered. The index is still reset.
        if (player.PlayerObject != null)
        {
            WorldObject walker = player.PlayerObject.GetComponent<WorldObject>();
            this.EnterRoom(this.StartingRoom, walker, doorToStartHeroIn, false);
        }

        // Set back to default so we don't returning to the portal over and over
        ApplicationManager.Instance.DesiredCheckpointIndex = 0;
    }

    /// <summary>
    /// Gets the starting door of the Spawn Point this level should start too, or null if the Room Spawn Point should be
    /// used instead.
    /// </summary>
    /// <returns>The door if the GameManager/previous scene dictates, otherwise null.</returns>
    private DoorInteractable GetStartingDoor()
    {
        DoorInteractable desiredDoor = this.CurrentCheckpoint.StartingDoor;
        // An explicit checkpoint door wins. The portal ID is consulted only when the checkpoint
        // gives no door and the ID is non-negative.
        if (desiredDoor == null && ApplicationManager.Instance.DesiredPortalID >= 0)
        {
            int desiredID = ApplicationManager.Instance.DesiredPortalID;
            desiredDoor = this.GetDoorFromIndex(desiredID);
            if (desiredDoor == null)
            {
                return null;
            }
        }

        return desiredDoor;
    }

    private DoorInteractable GetDoorFromIndex(int doorID)
    {
        Portal portal = this.Zone.PortalDirectory.GetPortalByID(doorID);
        if (portal != null)
        {
            return portal.GetComponent<DoorInteractable>();
        }

        return null;
    }

    private void RefreshCurrentEnabledRoom()
    {
        Room room = null;
        // Get the room the hero is in - GetRoomContaining will enable a room even if it doesn't contain the location, however given the Hero location
        // it should work just fine.
        if (this.LastSpawnedHero != null)
        {
            room = this.Zone.GetRoomWithCameraPositionContainingPoint(this.LastSpawnedHero.Root.TopDownPosition.WorldSpaceVector);
        }

        // A null result means the hero is between camera areas, so the current room is kept rather
        // than cleared.
        if (room != this.CurrentRoom && room != null)
        {
            // Started just before EnterRoom so the world is paused during the lerped camera move.
            this.StartCoroutine(this.PauseCameraWhileMoving());
            this.EnterRoom(room, this.LastSpawnedHero, null, true);
        }
    }

    private IEnumerator PauseCameraWhileMoving()
    {
        if (this.LastSpawnedHero.Companion != null)
        {
            this.LastSpawnedHero.Companion.DisableSnapFX = true;
        }

        ProCamera2D proCameraInstance = ProCamera2D.Instance;
        // The camera must ignore time scale or it would freeze along with the paused game.
        proCameraInstance.IgnoreTimeScale = true;

        CameraManager.Instance.SetMotionBlurEnabled(true);

        // Waits in real time because scaled time is stopped by the pause. The pause and unpause
        // must stay paired.
        TimeManager.Instance.RequestPause();
        yield return new WaitForSecondsRealtime(CameraRoomTransitionTime);
        TimeManager.Instance.RequestUnpause();

        proCameraInstance.IgnoreTimeScale = false;
        CameraManager.Instance.SetMotionBlurEnabled(false);

        if (this.LastSpawnedHero.Companion != null)
        {
            this.LastSpawnedHero.Companion.DisableSnapFX = false;
        }
    }

    private Character FindOrSpawnPlayerCharacter()
    {
        TopDown2DVector spawnPosition =
            (this.CurrentCheckpoint.SpawnPoint != null) ? this.CurrentCheckpoint.SpawnPoint.TopDownPosition : this.FallbackSpawnPosition;
        Hero heroCharacter = WorldObject.Spawn2D<Hero>(
            this.heroPrefab,
            spawnPosition,
            -90.0f);

        // Call DesiredSpawnMode before IsAIControlled. Setting IsAIControlled will walk Hero's children (CompanionL, MasterOfPigs) asking them to TakeAIControl - MoP asks Hero's controller what the SpawnMode is. So DesiredSpawnMode has to be set correctly.
        heroCharacter.DesiredSpawnMode = this.CurrentCheckpoint.HeroSpawnMode;
        heroCharacter.IsAIControlled = false;

        // When we spawn the hero and check see if the companion needs to be spawned alongside it, we need to disable the
        // snap FX while it teleports over. Need to wait a frame because there is a one-frame delay when we flag the companion
        // to skip the snap FX.
        if (heroCharacter.Companion != null)
        {
            heroCharacter.Companion.DisableSnapFX = true;
            this.StartCoroutine(this.ReEnableCompanionSnapFXAfterFrame());
        }

        return heroCharacter;
    }

    private void RebuildDefaultCheckpoint()
    {
        if (this.checkpoints == null)
        {
            this.checkpoints = new List<Checkpoint>();
        }

        // Index 0 must always exist because CurrentCheckpoint defaults to index 0.
        if (this.checkpoints.Count <= 0)
        {
            this.checkpoints.Add(new Checkpoint());
        }

        this.checkpoints[0].StartLocation = this.defaultHeroStartLocation;
        this.checkpoints[0].SpawnPoint = this.spawnPoint;
        this.checkpoints[0].HeroSpawnMode = Hero.SpawnMode.Normal;
        this.checkpoints[0].StartingDoor = this.defaultStartingDoor;
    }

    private void TryAwardDefeatEnemyAchievements(WorldObject victim, Damage damage)
    {
        TeamUser victimTeam = victim.GetComponent<TeamUser>();
        // Only non-boss enemies on the Badguys team count toward the kill stat and the hammer
        // streak.
        if (victimTeam != null && victimTeam.Team == Team.Badguys && !(victim is Boss))
        {
            // Get the Global Achievements Data
            GlobalAchievementData globalState = ApplicationManager.Instance.GlobalAchievementData;

            // Award defeat an enemy stat
            UserStat defeatEnemyStat = globalState.DefeatAnEnemyStat;
            Player.Primary.User.Achievements.IncrementStat(defeatEnemyStat, 1);

            // HammerEnemiesConsecutivelyAchievement
            SaveGameData saveGameData = ApplicationManager.Instance.CurrentSaveGameData;
            // Any kill not made with the hammer resets the consecutive hammer streak to 0. For
            // example, three hammer kills then a sword kill gives a streak of 0.
            saveGameData.ConsecutiveHammerKills = (damage.Info.Source == DamageInfo.DamageSource.Hammer) ? saveGameData.ConsecutiveHammerKills + 1 : 0;
            UserAchievement hammerKillsAchievement = globalState.HammerEnemiesConsecutivelyAchievement;
            // The threshold is checked only while the achievement is unawarded, so it is granted
            // at most once per user.
            if (!Player.Primary.User.Achievements.HasAwarded(hammerKillsAchievement))
            {
                if (saveGameData.ConsecutiveHammerKills >= globalState.RequiredConsecutiveHammerHits)
                {
                    Player.Primary.User.Achievements.Award(hammerKillsAchievement);
                }
            }
        }
    }

    private void OnGameOverEnter()
    {
        ApplicationManager.Instance.CurrentSaveGameData.GameEndScenario = GameEndScenario.Death;

        // Slow the game down and start the circle wipe
        ProCamera2D.Instance.IgnoreTimeScale = true;
        // The camera ignores time scale so it keeps moving normally during the slow-motion death.
        TimeManager.Instance.BeginSlowMo(ApplicationManager.Instance.DeathSlowMoCurve, 2.25f);
        // The circle wipe is invoked by name, so renaming DoCircleFade silently breaks the
        // game-over sequence.
        this.Invoke("DoCircleFade", CameraRoomTransitionTime);

        // Play the death music
        float musicStopDuration = 1.0f;
        // With a stinger, the music cuts almost immediately (0.1s) so the two don't overlap.
        // Otherwise it fades out over 1s.
        if (this.deathStingerStart != null)
        {
            SoundManager sm = SoundManager.Instance;
            sm.PlaySound2D(this.deathStingerStart);
            musicStopDuration = 0.1f;
        }

        MusicManager.Instance.StopMusic(musicStopDuration);

        // Set hero graphics to fx layer in bucket 0, so they shows above all the lighting
        this.StartCoroutine(this.SetHeroToFXLayer());
    }

    private void DoCircleFade()
    {
        GearFade.Instance.FadeIn(1.0f, 0.0f, this.ShowDeath, true);
    }

    private void ShowDeath()
    {
        this.StartCoroutine(this.WaitThenShowDeathGUI());
    }

    private IEnumerator SetHeroToFXLayer()
    {
        yield return new WaitForSeconds(0.5f);

        Hero hero = this.LastSpawnedHero;

        // The beam's sprite is on a different child object, so set it anyway!
        SpriteRenderer beamSprite = hero.GetBodySpriteRenderer();
        // This loops for the coroutine's lifetime and reapplies the layer every frame, so anything
        // else resetting the sorting layer is overridden.
        while (true)
        {
            beamSprite.sortingLayerID = -1018693681;
            yield return null;
        }
    }

    private IEnumerator WaitThenShowDeathGUI()
    {
        yield return new WaitForSeconds(1.0f);

        if (this.gameOverUIDialogPrefab != null)
        {
            this.gameOverUIDialogPrefab.ShowOnCamera(ProCamera2D.Instance.GameCamera);
        }
    }

    private IEnumerator ReEnableCompanionSnapFXAfterFrame()
    {
        // There's a delay in turning the SnapFX on and off on the Companion, so we need to wait a frame.
        yield return new WaitForEndOfFrame();

        // Null-checked because the companion may be gone by the end of the frame.
        if (this.LastSpawnedHero.Companion != null)
        {
            this.LastSpawnedHero.Companion.DisableSnapFX = false;
        }
    }

    protected class GameLevelManagerStateMachine : LevelManager.LevelManagerStateMachine
    {
        protected class Running : LevelManager.LevelManagerStateMachine.Running
        {
            /// <summary>
            /// Both dying and a lethal hit enter GameOver, and the message is still passed on to
            /// the next handler.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Character.Notify.Dying msg)
            {
                StateMachine.ChangeState<GameOver>(instance);
                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, Fighter.Notify.ReceivedLethalHit msg)
            {
                StateMachine.ChangeState<GameOver>(instance);
                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, Fighter.Notify.KilledSomething msg)
            {
                GameLevelManager gameLevelManager = (GameLevelManager)instance.User;

                // Update kill count
                SaveGameData saveState = SaveGameManager.Instance.GetCurrentSaveGame();
                // A kill is counted for every victim, while the achievements filter by team
                // separately.
                saveState.IncrementKillsAgainstEnemyID(msg.VictimHealthUserID);

                gameLevelManager.TryAwardDefeatEnemyAchievements(msg.Victim, msg.Damage);

                StateMachine.StateNextHandler(instance, ref msg);
            }
        }

        protected class GameOver : StateMachine.State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                ((GameLevelManager)instance.User).OnGameOverEnter();
            }
        }
    }
}
