using System;
using System.Collections.Generic;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;

/// <summary>
/// The game's application-wide state: where the next level starts (biome, portal, checkpoint,
/// category variant), co-op, the current save, and the prefabs and assets every level uses.
/// It lives in the "Singletons" scene and keeps that scene's objects across scene loads.
/// </summary>
public class ApplicationManager : Singleton<ApplicationManager>
{
    [Header("Menus and Dialogs")]
    [NotNull]
    [SerializeField]
    private UIDialog inGameMenuPrefab;

    [NotNull]
    [SerializeField]
    private UIDialog pauseMenuPrefab;

    [NotNull]
    [SerializeField]
    private UIDialog systemMessageMenuPrefab;

    [NotNull]
    [SerializeField]
    private UIDialog overlayFadeDialogPrefab;

    [NotNull]
    [SerializeField]
    private UIDialog inventionMenuPrefab;

    [NotNull]
    [SerializeField]
    private UIDialog partsDialogPrefab;

    [NotNull]
    [SerializeField]
    private UIDialog watermarkPrefab;

    [Header("Global Data")]
    [SerializeField]
    private GlobalAchievementData globalAchievementData;

    [NotNull]
    [SerializeField]
    private RewardTable globalRewardTable;

    [SerializeField]
    [Tooltip("The rewards furnaces hand out.")]
    private List<RewardSourceID> furnaceRewardIDs;

    [NotNull]
    [SerializeField]
    [Tooltip("The reward given when a reward can't be found (50 Sparklite).")]
    private Reward sparklite50Reward;

    [SerializeField]
    private BuffTemplateSet buffTemplates;

    [SerializeField]
    private HeadingPatternSet headingPatterns;

    [Header("Effects")]
    [SerializeField]
    private Material shadowMaterial;

    [SerializeField]
    private SoundEffect smallWinFanfare;

    [SerializeField]
    [Tooltip("The time scale over the slow motion when the hero dies.")]
    private Curve deathSlowMoCurve;

    [Header("Generated Levels")]
    [SerializeField]
    [Tooltip("The name of the scene a generated level is built in.")]
    private string generatedSceneName = "GeneratedZone";

    private int pausingDialogClosedFrame = -1;

    private BiomeID previouslyUsedBiomeID;

    private int previouslyUsedPortalID = -1;

    /// <summary>
    /// Whether the game runs as the demo (demo-only objects shown, demo exits leave the game);
    /// off by default: the full game.
    /// </summary>
    public static bool IsInDemoMode { get; set; }

    /// <summary>
    /// The save being played. An empty current slot gets a new game.
    /// </summary>
    public SaveGameData CurrentSaveGameData
    {
        get
        {
            SaveGameManager saveGameManager = SaveGameManager.Instance;
            return saveGameManager.GetCurrentSaveGame() ?? saveGameManager.ResetCurrentGame();
        }
    }

    /// <summary>
    /// The biome the next generated level is built for.
    /// </summary>
    public BiomeID DesiredBiomeID { get; private set; }

    /// <summary>
    /// The portal the hero comes out of in the next level, or -1 for the level's checkpoint.
    /// </summary>
    public int DesiredPortalID { get; private set; } = -1;

    /// <summary>
    /// The checkpoint the hero starts at in the next level.
    /// </summary>
    public int DesiredCheckpointIndex { get; set; }

    /// <summary>
    /// The category variant the next level sets itself up for.
    /// </summary>
    public int DesiredCategoryVariantID { get; private set; }

    /// <summary>
    /// Whether a second player controls the companion.
    /// </summary>
    public bool IsCoOpEnabled { get; private set; }

    /// <summary>
    /// Whether a pausing dialog closed this frame, so the press that closed it does not also
    /// act in the game.
    /// </summary>
    public bool WasPausingDialogClosedThisFrame
    {
        get { return this.pausingDialogClosedFrame == Time.frameCount; }
    }

    /// <summary>The in-game menu (inventory, world map...).</summary>
    public UIDialog InGameMenuPrefab
    {
        get { return this.inGameMenuPrefab; }
    }

    /// <summary>The pause menu.</summary>
    public UIDialog PauseMenuPrefab
    {
        get { return this.pauseMenuPrefab; }
    }

    /// <summary>The system message dialog.</summary>
    public UIDialog SystemMessageMenuPrefab
    {
        get { return this.systemMessageMenuPrefab; }
    }

    /// <summary>The full-screen colour flash.</summary>
    public UIDialog OverlayFadeDialogPrefab
    {
        get { return this.overlayFadeDialogPrefab; }
    }

    /// <summary>The invention schematics menu.</summary>
    public UIDialog InventionMenuPrefab
    {
        get { return this.inventionMenuPrefab; }
    }

    /// <summary>The parts dialog.</summary>
    public UIDialog PartsDialogPrefab
    {
        get { return this.partsDialogPrefab; }
    }

    /// <summary>The watermark shown on screenshots.</summary>
    public UIDialog WatermarkPrefab
    {
        get { return this.watermarkPrefab; }
    }

    /// <summary>The achievements and the measures for earning them.</summary>
    public GlobalAchievementData GlobalAchievementData
    {
        get { return this.globalAchievementData; }
    }

    /// <summary>Every reward, by reward source.</summary>
    public RewardTable GlobalRewardTable
    {
        get { return this.globalRewardTable; }
    }

    /// <summary>The rewards furnaces hand out.</summary>
    public List<RewardSourceID> FurnaceRewardIDs
    {
        get { return this.furnaceRewardIDs; }
    }

    /// <summary>The reward given when a reward can't be found.</summary>
    public Reward Sparklite50Reward
    {
        get { return this.sparklite50Reward; }
    }

    /// <summary>The buffs the game applies itself.</summary>
    public BuffTemplateSet BuffTemplates
    {
        get { return this.buffTemplates; }
    }

    /// <summary>The shot patterns spawners use.</summary>
    public HeadingPatternSet HeadingPatterns
    {
        get { return this.headingPatterns; }
    }

    /// <summary>The material of world shadows.</summary>
    public Material ShadowMaterial
    {
        get { return this.shadowMaterial; }
    }

    /// <summary>The fanfare of a small win (an encounter completed).</summary>
    public SoundEffect SmallWinFanfare
    {
        get { return this.smallWinFanfare; }
    }

    /// <summary>The time scale over the slow motion when the hero dies.</summary>
    public Curve DeathSlowMoCurve
    {
        get { return this.deathSlowMoCurve; }
    }

    /// <summary>
    /// Records that a pausing dialog closed this frame.
    /// </summary>
    public void SetPausingDialogClosedTime()
    {
        this.pausingDialogClosedFrame = Time.frameCount;
    }

    /// <summary>
    /// Loads a generated level of <paramref name="biome"/> whose hero comes out of the door of
    /// its room of <paramref name="category"/> (at the checkpoint when there is none).
    /// <paramref name="portalID"/> is the portal used to leave the current level.
    /// </summary>
    public void LoadIntoGeneratedScene(BiomeID biome, RoomInfo.Category category, int portalID, bool skipFadeOut = false)
    {
        this.LoadIntoGeneratedScene(biome, this.GetInteriorDoorPortalID(biome, category), portalID, skipFadeOut);
    }

    /// <summary>
    /// Loads a generated level of <paramref name="biome"/> whose hero comes out of portal
    /// <paramref name="desiredPortalID"/>. <paramref name="portalID"/> is the portal used to
    /// leave the current level.
    /// </summary>
    public void LoadIntoGeneratedScene(BiomeID biome, int desiredPortalID, int portalID, bool skipFadeOut = false)
    {
        if (SceneLoader.CurrentSceneLoader != null)
        {
            return;
        }

        this.RememberUsedPortal(portalID);
        this.DesiredBiomeID = biome;
        this.DesiredPortalID = desiredPortalID;
        this.DesiredCheckpointIndex = 0;
        this.DesiredCategoryVariantID = 0;
        SceneLoader.CreateAndLoadScene(SceneCreator.Instance, this.generatedSceneName, null, skipFadeOut);
    }

    /// <summary>
    /// Goes back to the generated level and portal the hero left by when entering the current
    /// level. <paramref name="portalID"/> is the portal used to leave the current level.
    /// </summary>
    public void LoadIntoPreviouslyUsedPortal(int portalID)
    {
        this.LoadIntoGeneratedScene(this.previouslyUsedBiomeID, this.previouslyUsedPortalID, portalID);
    }

    /// <summary>
    /// Loads the level <paramref name="sceneName"/>, set up for
    /// <paramref name="categoryVariantID"/>, starting at its checkpoint.
    /// <paramref name="portalID"/> is the portal used to leave the current level.
    /// </summary>
    public void LoadScene(string sceneName, int categoryVariantID, int portalID)
    {
        if (SceneLoader.CurrentSceneLoader != null)
        {
            return;
        }

        this.RememberUsedPortal(portalID);
        this.DesiredPortalID = -1;
        this.DesiredCheckpointIndex = 0;
        this.DesiredCategoryVariantID = categoryVariantID;
        SceneLoader.LoadScene(sceneName);
    }

    /// <summary>
    /// Gives the companion to <paramref name="secondPlayer"/>.
    /// </summary>
    public void SwitchToCoOp(Player secondPlayer)
    {
        this.IsCoOpEnabled = true;
        Companion companion = Player.Primary.PlayerObject.GetComponent<Hero>().Companion;
        if (companion != null)
        {
            companion.ObeyNewPlayer(secondPlayer);
            secondPlayer.PlayerObject = companion.gameObject;
        }
    }

    /// <summary>
    /// Gives the companion back to its AI and lets the second player go.
    /// </summary>
    public void SwitchToSinglePlayer()
    {
        this.IsCoOpEnabled = false;
        Player secondPlayer = Player.Secondary;
        if (secondPlayer != null)
        {
            if (secondPlayer.PlayerObject != null)
            {
                secondPlayer.PlayerObject.GetComponent<Companion>().ObeyNewPlayer(null);
            }

            secondPlayer.Destroy();
        }
    }

    protected override void Initialize()
    {
        base.Initialize();

        foreach (GameObject root in this.gameObject.scene.GetRootGameObjects())
        {
            DontDestroyOnLoad(root);
        }
    }

    private void RememberUsedPortal(int portalID)
    {
        this.previouslyUsedBiomeID = this.DesiredBiomeID;
        this.previouslyUsedPortalID = portalID;
    }

    private int GetInteriorDoorPortalID(BiomeID biome, RoomInfo.Category category)
    {
        WorldBlueprint world = this.CurrentSaveGameData.CurrentWorldBlueprint;
        if (world == null || !world.DoesBiomeContainRoomCateogry(biome, category))
        {
            return -1;
        }

        RoomDoorBindings doorBindings = world.GetRoomBlueprintAtCell(world.GetCellForCategoryInBiome(biome, category)).DoorBindings;
        return doorBindings != null && doorBindings.HasMappingForRelativeKey(RoomDoorBindings.RelativeKey.InteriorDoor)
            ? doorBindings.InteriorDoor.PortalID
            : -1;
    }

    /// <summary>
    /// The buffs the game applies itself.
    /// </summary>
    [Serializable]
    public class BuffTemplateSet
    {
        /// <summary>Keeps a hurt hero from being hurt again for a moment.</summary>
        public BuffTemplate HitInvulnerability;

        /// <summary>Turns the hero's controls around.</summary>
        public BuffTemplate Confusion;
    }

    /// <summary>
    /// The shot patterns spawners use.
    /// </summary>
    [Serializable]
    public class HeadingPatternSet
    {
        /// <summary>A single shot straight ahead.</summary>
        public HeadingPattern Straight;

        /// <summary>Shots in random directions all around.</summary>
        public HeadingPattern RandomRadial;
    }
}
