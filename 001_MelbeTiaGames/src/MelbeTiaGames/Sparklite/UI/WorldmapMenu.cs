/*
 * Shows the world map inside the in-game menu. It works on its own instance of the map prefab,
 * which it loads with the current save's world blueprint and exploration data and points the
 * render-texture display at. It also places the hero and landing-site markers and reveals map
 * stickers granted by the player's gear. Initialize sets everything up once, in this order: build
 * the instance, refresh the markers, then enter Normal mode. After that, SetDisplayMode switches
 * which prompts show and whether the landing site can be clicked. Whether the hero is in the world
 * or in town depends only on the active scene's name.
 */
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// The in game Worldmap Menu, lets you scroll and look at your Worldmap information
    /// as well as pick a starting biome
    /// </summary>
    public class WorldmapMenu : InGameMenuPage
    {
        /// <summary>
        /// Modes that decide which prompts are visible and whether the landing-site button
        /// responds; see EnterDisplayMode.
        /// </summary>
        public enum DisplayMode
        {
            Normal,
            SelectingLandingZone,
            RevealingMap
        }

        private DisplayMode CurrentDisplayMode { get; set; }

        [Header("Worldmap Menu")]
        [SerializeField, Tooltip("Prefab for the worldmap to use to display the worldmap")]
        private Worldmap worldmapPrefab;
        [SerializeField, NotNull, Tooltip("Reference to the UI container for the map.")]
        private RectTransform mapContainer;
        [SerializeField, NotNull, Tooltip("Reference to the UI container for the sky town.")]
        private RectTransform townContainer;
        [SerializeField, NotNull, Tooltip("Reference to the worldmap display widget")]
        private WorldmapRenderTexture worldmapRenderer;
        [SerializeField, NotNull, Tooltip("Reference to the hero's icon widget.")]
        private Image heroIcon;
        [SerializeField, NotNull, Tooltip("Reference to the landing site button")]
        private Button landingSiteButton;
        
        [SerializeField, NotNull, Tooltip("Reference to the widget to show the button to close the dialog.")]
        private Button closePrompt;
        [SerializeField, NotNull, Tooltip("Reference to the widget to show the button to confirm the dialog.")]
        private Button confirmPrompt;

        [SerializeField, NotNull]
        private Image heroInTownImage;

        // A Worldmap instance of the worldmapPrefab as an instantiated object, so we don't destroy our prefab on close
        private Worldmap worldmap;

        /// <summary>
        /// Entry point for other code to change the mode; it records the mode and applies its UI
        /// changes at once.
        /// </summary>
        public void SetDisplayMode(DisplayMode displayMode)
        {
            this.CurrentDisplayMode = displayMode;
            this.EnterDisplayMode(CurrentDisplayMode);
        }

        protected override void Initialize()
        {
            base.Initialize();
            SaveGameData saveGameData = ApplicationManager.Instance.CurrentSaveGameData;

            // Hides the map and town views until the tutorial is completed. SetupInstance runs
            // afterwards and sets the town container's active state again from the scene name.
            if (!saveGameData.TutorialProgress.GetBool(SaveGameKeyLibrary.Instance.HasCompletedTutorial, false))
            {
                this.mapContainer.gameObject.SetActive(false);
                this.townContainer.gameObject.SetActive(false);
            }

            this.SetupInstance(this.worldmapPrefab);
        }

        /// <summary>
        /// Destroys only the runtime copy and leaves the referenced prefab asset untouched.
        /// </summary>
        protected override void OnDestroy()
        {
            if (this.worldmap != null)
            {
                Destroy(this.worldmap.gameObject);
            }

            this.worldmap = null;

            base.OnDestroy();
        }

        private void SetupInstance(Worldmap worldmapPrefab)
        {
            this.worldmap = Instantiate(worldmapPrefab);
            // The town view is active only when the active scene name contains "Town".
            this.townContainer.gameObject.SetActive(!this.HeroIsInWorld());

            SaveGameData saveGame = ApplicationManager.Instance.CurrentSaveGameData;
            var blueprint = saveGame.CurrentWorldBlueprint;
            // With no blueprint in the save, the map gets no data and the renderer is not pointed
            // at it.
            if (blueprint != null)
            {
                var exploration = this.GetExplorationForWorldmapProgress(saveGame.GetWorldProgress());
                this.worldmap.SetWorldBlueprint(saveGame.CurrentWorldBlueprint, exploration);
                this.worldmapRenderer.SetTargetWorldmap(this.worldmap);

                if (this.HeroIsInWorld())
                {
                    // Stickers animate in only on the first world visit of a save; the flag is
                    // then set, so later openings show them without the transition.
                    RevealStickers(saveGame.HasRevealedStickers);
                    saveGame.HasRevealedStickers = true;
                }

                // grab the world blueprint and do a check to see if the digsite for each biome has been completed
                foreach (var biome in saveGame.CurrentWorldBlueprint.WorldGrid.GetBiomeIDsInGrid())
                {
                    // Marks each biome in the grid as complete or not, according to whether that
                    // biome's boss is defeated in the save.
                    this.worldmap.SetDigsiteCompleted(saveGame.IsBossDefeatedForBiome(biome), biome);
                }
            }

            this.RefreshMarkers(blueprint);

            this.SetDisplayMode(DisplayMode.Normal);

            // Setup button action
            this.landingSiteButton.onClick.AddListener(this.LoadFoothills);

            // Pairs each map-sticker gear ability with a room category. For each ability the
            // player's inventory provides, it shows that category's stickers in every biome. It
            // does nothing if the primary player object has no InventoryUser.
            void RevealStickers(bool skipTransition)
            {
                var inventoryUser = Player.Primary.PlayerObject.GetComponent<InventoryUser>();
                if (inventoryUser == null)
                {
                    return;
                }

                var stickerGear = new List<(GearAttribute.GearEnabledFunctionality functionality, RoomInfo.Category category)>();
                stickerGear.Add((GearAttribute.GearEnabledFunctionality.MapShowDigsiteStickers, RoomInfo.Category.Digsite));
                stickerGear.Add((GearAttribute.GearEnabledFunctionality.MapShowVaultStickers, RoomInfo.Category.Shrine));
                stickerGear.Add((GearAttribute.GearEnabledFunctionality.MapShowFurnaces, RoomInfo.Category.MineEntrance));

                foreach (var gear in stickerGear)
                {
                    if (inventoryUser.Inventory.HasGearThatEnablesFunctionality(gear.functionality))
                    {
                        this.worldmap.SetAllBiomeStickersShown(gear.category, true, skipTransition);
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the exploration status of each visited coordinate; an empty progress map
        /// gives an empty exploration, so the map shows nothing explored.
        /// </summary>
        private Worldmap.WorldExploration GetExplorationForWorldmapProgress(SaveGameData.WorldmapProgress progress)
        {
            Worldmap.WorldExploration exploration = new Worldmap.WorldExploration();
            foreach (KeyValuePair<WorldmapCoordinate, SaveGameData.RoomProgress> kvp in progress)
            {
                exploration.Add(kvp.Key, kvp.Value.ExplorationStatus);
            }

            return exploration;
        }

        /// <summary>
        /// Starts from defaults and lets each case set its flags. Only SelectingLandingZone shows
        /// the confirm prompt and makes the landing site clickable, and RevealingMap also hides the
        /// hero-in-town image. The close prompt ends up hidden in all three modes.
        /// </summary>
        private void EnterDisplayMode(DisplayMode displayMode)
        {
            bool showConfirmPrompt = false;
            bool showClosePrompt = true;
            bool interactableLandingButton = false;
            switch (displayMode)
            {
                case DisplayMode.Normal:
                    showClosePrompt = false;
                    showConfirmPrompt = false;
                    interactableLandingButton = false;
                    break;

                case DisplayMode.SelectingLandingZone:
                    showConfirmPrompt = true;
                    showClosePrompt = false;
                    interactableLandingButton = true;
                    break;

                case DisplayMode.RevealingMap:
                    showConfirmPrompt = false;
                    showClosePrompt = false;
                    interactableLandingButton = false;

                    this.heroInTownImage.gameObject.SetActive(false);
                    break;
            }

            this.landingSiteButton.interactable = interactableLandingButton;
            this.closePrompt.gameObject.SetActive(showClosePrompt);
            this.confirmPrompt.gameObject.SetActive(showConfirmPrompt);
        }

        private void RefreshMarkers(WorldBlueprint worldBlueprint)
        {
            // Only one hero marker is visible at a time: the town image when the scene is a town,
            // otherwise the map icon.
            this.heroInTownImage.gameObject.SetActive(!this.HeroIsInWorld());
            this.heroIcon.gameObject.SetActive(this.HeroIsInWorld());

            var currentWorldmapCoordinate = LevelManager.Instance.CurrentRoom.WorldCoordinate;

            var positionForWorldmapCoordinate = this.worldmap.GetWorldmapPositionForWorldmapCoordinate(currentWorldmapCoordinate.Coordinate);
            // Offsets the hero icon by half a tile from the coordinate's map position.
            positionForWorldmapCoordinate += Worldmap.HalfTileSize;
            this.heroIcon.transform.GetComponent<RectTransform>().anchoredPosition = positionForWorldmapCoordinate;

            // The landing button is positioned only if the Foothills biome of the current
            // blueprint has a landing-zone room.
            if (this.worldmap.WorldBlueprint.DoesBiomeContainRoomCateogry(BiomeID.Foothills, RoomInfo.Category.LandingZone))
            {
                this.landingSiteButton.gameObject.SetActive(true);
                var landingPosition = this.worldmap.GetWorldmapPositionForRoomCategory(BiomeID.Foothills, RoomInfo.Category.LandingZone);
                this.landingSiteButton.transform.GetComponent<RectTransform>().anchoredPosition = landingPosition;

                this.landingSiteButton.gameObject.SetActive(landingPosition != positionForWorldmapCoordinate);
            }
            else
            {
                this.landingSiteButton.gameObject.SetActive(false);
            }

            this.landingSiteButton.gameObject.SetActive(this.HeroIsInWorld());
        }

        /// <summary>
        /// Loads the generated Foothills scene at its landing zone with the final argument 0, the
        /// same call the launcher uses when no scene is saved, then closes the menu.
        /// </summary>
        private void LoadFoothills()
        {
            ApplicationManager.Instance.LoadIntoGeneratedScene(BiomeID.Foothills, RoomInfo.Category.LandingZone, 0);
            this.Hide();
        }

        private void HandleCancel()
        {
            this.Hide();
        }

        /// <summary>
        /// Any active scene whose name contains "Town", in any position, counts as being in town.
        /// </summary>
        private bool HeroIsInWorld()
        {
            return !SceneManager.GetActiveScene().name.Contains("Town");
        }
    }
}
