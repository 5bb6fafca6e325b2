/*
 * Builds a modal debug dialog with three stacked menu layers, and wires each button and toggle to
 * a cheat action on the hero, the save data or scene loading. Initialize caches the direct
 * children of each layer's group object, registers all listeners, then shows the main menu with
 * the other two layers hidden. The three Show methods share currentMenuGroup and the current*Menu
 * fields: each hides its layer's menus, activates one, and passes the current group to
 * EnableMenuGroupInteractability, so that only that layer's visible buttons accept input. Update
 * closes the dialog on the pause action, steps back one layer on cancel, and rewrites the toggle
 * labels every frame. Many action handlers close the dialog after they act.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using MelbeTiaGames.Tools;
    using MelbeTiaGames.Tools.SaveGame;

    /// <summary>
    /// The DebugMenu is a UIDialog that uses Unity Buttons to make a modal debug menu with
    /// primary, secondary and tertiary menu groups.
    /// </summary>
	public class DebugMenu : UIDialog
    {
        // Groups to show/hide
        [Header("Menu Groups")]
        [SerializeField]
        [NotNull]
        [Tooltip("")]
        private GameObject primaryMenuGroup;

        /// <summary>
        /// Like the primary group, this object's direct children are the menus of its layer.
        /// CacheChildren reads them once, and ShowSecondaryMenu switches among them by activating
        /// one child and deactivating the rest.
        /// </summary>
        [SerializeField]
        [NotNull]
        [Tooltip("")]
        private GameObject secondaryMenuGroup;

        /// <summary>
        /// Parent of the tertiary menus. EnableMenuGroupInteractability also scans it when it
        /// disables every button, even while none of its menus is shown.
        /// </summary>
        [SerializeField]
        [NotNull]
        [Tooltip("")]
        private GameObject tertiaryMenuGroup;

        /// <summary>
        /// Its Menu is the menu Initialize shows first. Each of its Buttons opens one secondary
        /// menu through AddMainMenuClickListener.
        /// </summary>
        [Header("Primary Menus")]
        [SerializeField]
        [Tooltip("")]
        private MainMenuResources mainMenuResources;

        /// <summary>
        /// String-named buttons load a fixed scene. Biome buttons load a generated scene through
        /// ApplicationManager instead.
        /// </summary>
        [Header("Secondary Menus")]
        [SerializeField]
        [Tooltip("")]
        private LoadSceneMenuResources loadScenesMenuResources;

        [SerializeField]
        [Tooltip("")]
        private GiveEquipmentMenuResources giveEquipmentMenuResources;

        [SerializeField]
        [Tooltip("")]
        private GiveCurrencyMenuResources giveCurrencyMenuResources;

        [SerializeField]
        [Tooltip("")]
        private HeroMenuResources heroMenuResources;

        [SerializeField]
        [Tooltip("")]
        private MiscMenuResources miscMenuResources;

        [SerializeField]
        [Tooltip("")]
        private SnapshotsMenuResources snapshotsMenuResources;

        /// <summary>
        /// Holds the quest Toggles and the Quest assets they control. Each toggle starts in sync
        /// with the save data and writes back to it when flipped.
        /// </summary>
        [SerializeField]
        private QuestsMenuResources questsMenuResources;

        /// <summary>
        /// Serialized holder for the tertiary layer's menu and its single button.
        /// </summary>
        [Header("Tertiary Menus")]
        [SerializeField]
        [Tooltip("")]
        private ThirdStubMenuResources stubUseMeResources;

        /// <summary>
        /// Reward added straight to the inventory by the post-Foothills snapshot, after the
        /// starting gun and gadget.
        /// </summary>
        [Header("Resources")]
        [SerializeField]
        private Reward clawDigger;

        // Cache of buttons in each layer
        private List<GameObject> primaryMenus;
        /// <summary>
        /// Filled by CacheChildren before any Show call. The Show methods deactivate every entry in
        /// them, so a menu must be a direct child of its group to be hidden.
        /// </summary>
        private List<GameObject> secondaryMenus;
        private List<GameObject> tertiaryMenus;

        /// <summary>
        /// Holds whichever of the three group objects last received a non-null menu. Update
        /// compares it by reference to decide what cancel does. A Show call given null leaves it
        /// unchanged.
        /// </summary>
        private GameObject currentMenuGroup;

        /// <summary>
        /// Stores the last menu passed to each Show method, null included. The cancel path shows
        /// these again to step back a layer.
        /// </summary>
        private GameObject currentPrimaryMenu;
        private GameObject currentSecondaryMenu;
        private GameObject currentTertiaryMenu;

        /// <summary>
        /// Looks up the Hero component on the controlling player's object on every access and
        /// caches nothing. Handlers therefore test it for null, and each later use repeats the
        /// lookup.
        /// </summary>
        private Hero Hero
        {
            get { return ControllingPlayer.PlayerObject.GetComponent<Hero>(); }
        }

        /// <summary>
        /// The order matters. The child lists must exist before any Show call iterates them, and
        /// the listeners are registered once here, before the first menu becomes visible.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.CacheChildren();
            this.InitializePrimaryMenus();
            this.InitializeSecondaryMenus();
            this.InitializeTertiaryMenus();

            // Showing the main menu makes the primary group the current one and gives focus to its
            // first button.
            this.ShowPrimaryMenu(this.mainMenuResources.Menu);
            // A null argument only hides the children of the lower layers. Because
            // currentMenuGroup stays at the primary group, the main menu's buttons end up as the
            // interactable ones.
            this.ShowSecondaryMenu(null);
            this.ShowTertiaryMenu(null);
        }

        /// <summary>
        /// Runs every frame while the dialog is active. Pause always closes the dialog, cancel
        /// walks back one layer, and the label refresh runs unless a cancel branch returned first.
        /// </summary>
        protected void Update()
        {
            // Pause hides the dialog but does not return, so the cancel check and the label
            // refresh below still run in this frame.
            if (ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Misc_PauseScene))
            {
                this.Hide();
            }

            if (ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_Cancel))
            {
                // Cancel on the top layer closes the dialog, since there is no layer above it to
                // go back to.
                if (this.currentMenuGroup == this.primaryMenuGroup)
                {
                    this.Hide();
                    return;
                }
                else if (this.currentMenuGroup == this.secondaryMenuGroup)
                {
                    // Going back from the secondary layer shows the remembered main menu again,
                    // which resets currentMenuGroup to the primary group, then hides all secondary
                    // menus.
                    this.ShowPrimaryMenu(this.currentPrimaryMenu);
                    this.ShowSecondaryMenu(null);
                    return;
                }
                else if (this.currentMenuGroup == this.tertiaryMenuGroup)
                {
                    // Going back from the tertiary layer shows the stored secondary menu again,
                    // which makes the secondary group current, then hides the tertiary menus.
                    this.ShowSecondaryMenu(this.currentSecondaryMenu);
                    this.ShowTertiaryMenu(null);
                    return;
                }
            }

            // Labels are rebuilt from the SparkliteDebug flags every frame, so they stay right
            // whether a flag was flipped here or elsewhere. For example, IsInvulnerable true gives
            // "Turn Invulnerability OFF". Passing true lets the search find a Text on an inactive
            // child.
            this.heroMenuResources.Buttons.ToggleInvincibility.GetComponentInChildren<Text>(true).text = SparkliteDebug.IsInvulnerable ? "Turn Invulnerability OFF" : "Turn Invulnerability ON";
            this.heroMenuResources.Buttons.ToggleInfiniteEnergy.GetComponentInChildren<Text>(true).text = SparkliteDebug.HasInfiniteEnergy ? "Turn Infinite Energy OFF" : "Turn Infinite Energy ON";
            this.heroMenuResources.Buttons.ToggleEasyKill.GetComponentInChildren<Text>(true).text = SparkliteDebug.IsEasyKillEnabled ? "Turn Easy Kill OFF" : "Turn Easy Kill ON";
            this.heroMenuResources.Buttons.ToggleFastSpeed.GetComponentInChildren<Text>(true).text = SparkliteDebug.IsFastSpeedEnabled ? "Turn Fast Speed OFF" : "Turn Fast Speed ON";
            this.miscMenuResources.Buttons.ToggleWorldMapVisibility.GetComponentInChildren<Text>(true).text = SparkliteDebug.IsWorldMapVisible ? "Turn WorldMap Visibility OFF" : "Turn WorldMap Visibility ON";
        }

        /// <summary>
        /// Builds new lists on each call, so calling it again replaces earlier contents instead of
        /// adding duplicates.
        /// </summary>
        private void CacheChildren()
        {
            this.primaryMenus = new List<GameObject>();
            this.secondaryMenus = new List<GameObject>();
            this.tertiaryMenus = new List<GameObject>();

            // Only direct children are taken, in sibling order. Objects nested deeper under a menu
            // are not listed and are never switched off by the Show methods.
            for (int i = 0; i < this.primaryMenuGroup.GetComponent<RectTransform>().childCount; i++)
            {
                this.primaryMenus.Add(this.primaryMenuGroup.GetComponent<RectTransform>().GetChild(i).gameObject);
            }

            for (int i = 0; i < this.secondaryMenuGroup.GetComponent<RectTransform>().childCount; i++)
            {
                this.secondaryMenus.Add(this.secondaryMenuGroup.GetComponent<RectTransform>().GetChild(i).gameObject);
            }

            for (int i = 0; i < this.tertiaryMenuGroup.GetComponent<RectTransform>().childCount; i++)
            {
                this.tertiaryMenus.Add(this.tertiaryMenuGroup.GetComponent<RectTransform>().GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Deactivates every primary menu and then activates the given one. Null leaves the whole
        /// layer hidden without changing the current group. The argument is always stored, null or
        /// not, for the cancel path.
        /// </summary>
        private void ShowPrimaryMenu(GameObject primaryMenu)
        {
            foreach (GameObject go in this.primaryMenus)
            {
                go.SetActive(false);
            }

            if (primaryMenu != null)
            {
                primaryMenu.SetActive(true);
                // Gives focus to the first Button found under the menu.
                // EnableMenuGroupInteractability below may move the selection to the group's first
                // button.
                primaryMenu.GetComponentInChildren<Button>().Select();
                this.currentMenuGroup = this.primaryMenuGroup;
            }

            // Runs even when the argument is null, so hiding a layer still reapplies
            // interactability for whichever group stays current.
            this.EnableMenuGroupInteractability(this.currentMenuGroup);

            this.currentPrimaryMenu = primaryMenu;
        }

        private void ShowSecondaryMenu(GameObject secondaryMenu)
        {
            foreach (GameObject go in this.secondaryMenus)
            {
                go.SetActive(false);
            }

            if (secondaryMenu != null)
            {
                secondaryMenu.SetActive(true);
                // Uses Selectable instead of Button, so a menu made of other controls, such as the
                // quest Toggles, can still take focus.
                secondaryMenu.GetComponentInChildren<Selectable>().Select();
                this.currentMenuGroup = this.secondaryMenuGroup;
            }

            this.EnableMenuGroupInteractability(this.currentMenuGroup);

            this.currentSecondaryMenu = secondaryMenu;
        }

        private void ShowTertiaryMenu(GameObject tertiaryMenu)
        {
            foreach (GameObject go in this.tertiaryMenus)
            {
                go.SetActive(false);
            }

            if (tertiaryMenu != null)
            {
                tertiaryMenu.SetActive(true);
                tertiaryMenu.GetComponentInChildren<Button>().Select();
                this.currentMenuGroup = this.tertiaryMenuGroup;
            }

            this.EnableMenuGroupInteractability(this.currentMenuGroup);

            this.currentTertiaryMenu = tertiaryMenu;
        }

        /// <summary>
        /// Enables the menu group's interactability. Note that we toggle all button interactability on and off,
        /// to make sure that buttons aren't visible but interactable.
        /// </summary>
        /// <param name="menuGroup">Menu group.</param>
        private void EnableMenuGroupInteractability(GameObject menuGroup)
        {
            // currentMenuGroup is null until a Show call has received a non-null menu. In that
            // case nothing is changed.
            if (menuGroup == null)
            {
                return;
            }

            // Collect all buttons and disable them
            List<Button> buttons = new List<Button>();
            // GetComponentsInChildren without includeInactive returns only buttons on active
            // objects. Buttons in hidden menus are skipped and keep their previous interactable
            // value.
            buttons.AddRange(this.primaryMenuGroup.GetComponentsInChildren<Button>());
            buttons.AddRange(this.secondaryMenuGroup.GetComponentsInChildren<Button>());
            buttons.AddRange(this.tertiaryMenuGroup.GetComponentsInChildren<Button>());
            foreach (Button r in buttons)
            {
                r.interactable = false;
            }

            // Enable the buttons on the show menu group
            Button[] subsetButtons = menuGroup.GetComponentsInChildren<Button>();
            var isFirst = true;
            foreach (Button button in subsetButtons)
            {
                button.interactable = true;
                if (isFirst)
                {
                    button.Select();
                    isFirst = false;
                }
            }
        }

        /// <summary>
        /// Each main menu button opens its matching secondary menu. The menu object is captured per
        /// call, so every button keeps its own target.
        /// </summary>
        private void InitializePrimaryMenus()
        {
            this.AddMainMenuClickListener(this.mainMenuResources.Buttons.LoadScenes, this.loadScenesMenuResources.Menu);
            this.AddMainMenuClickListener(this.mainMenuResources.Buttons.GiveEquipment, this.giveEquipmentMenuResources.Menu);
            this.AddMainMenuClickListener(this.mainMenuResources.Buttons.GiveCurrency, this.giveCurrencyMenuResources.Menu);
            this.AddMainMenuClickListener(this.mainMenuResources.Buttons.Hero, this.heroMenuResources.Menu);
            this.AddMainMenuClickListener(this.mainMenuResources.Buttons.Misc, this.miscMenuResources.Menu);
            this.AddMainMenuClickListener(this.mainMenuResources.Buttons.Snapshots, this.snapshotsMenuResources.Menu);
            this.AddMainMenuClickListener(this.mainMenuResources.Buttons.Quests, this.questsMenuResources.Menu);
        }

        private void InitializeSecondaryMenus()
        {
            // These buttons load fixed scene names. The Digsite name is only a marker: the real
            // scene is chosen from the desired biome at click time.
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Tutorial, "TutorialGyro");
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Town, "Town");
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Mine, "Mine");
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Digsite, "DigsiteFoothills");
            // Generated biome scenes. Foothills enters at its LandingZone room, and the other four
            // biomes enter at the room whose category is ExitToFoothills.
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Foothills, BiomeID.Foothills, RoomInfo.Category.LandingZone);
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Forest, BiomeID.Forest, RoomInfo.Category.ExitToFoothills);
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Swamp, BiomeID.Swamp, RoomInfo.Category.ExitToFoothills);
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Desert, BiomeID.Desert, RoomInfo.Category.ExitToFoothills);
            this.AddLoadSceneClickListener(this.loadScenesMenuResources.Buttons.Mountains, BiomeID.Mountains, RoomInfo.Category.ExitToFoothills);

            this.AddGiveAllEquipmentClickListener(this.giveEquipmentMenuResources.Buttons.Everything);
            this.AddGiveAllSchematicsClickListener(this.giveEquipmentMenuResources.Buttons.AllSchematics);
            this.AddGiveCompanionClickListener(this.giveEquipmentMenuResources.Buttons.Companion);

            // The currency library is read once here, and the same CurrencyAmount instances are
            // reused on every click.
            var currencyLibrary = ItemLibrary.Instance.Currencies;

            // Scrap grants 1000. The other six entries carry an amount of 0 and are still passed
            // to AddCurrencyAmount one by one.
            this.AddGiveCurrencyClickListener(
                this.giveCurrencyMenuResources.Buttons.Currencies,
                new CurrencyAmount(currencyLibrary.Scrap, 1000),
                new CurrencyAmount(currencyLibrary.SparkliteChunk, 0),
                new CurrencyAmount(currencyLibrary.FizzyPiece, 0),
                new CurrencyAmount(currencyLibrary.GreasyPiece, 0),
                new CurrencyAmount(currencyLibrary.ShinyPiece, 0),
                new CurrencyAmount(currencyLibrary.SturdyPiece, 0),
                new CurrencyAmount(currencyLibrary.WobblyPiece, 0));

            // Each click adds one part reward per listed id, five in all, by looking each id up
            // through ItemLibrary.GetPart.
            this.AddGivePartsClickListener(
                this.giveCurrencyMenuResources.Buttons.Parts,
                PartID.Fizzy,
                PartID.Greasy,
                PartID.Shiny,
                PartID.Sturdy,
                PartID.Wobbly);

            // Beat buttons map a colour to a biome: red to Foothills, blue to Forest, orange to
            // Swamp, green to Desert and purple to Mountains.
            this.giveCurrencyMenuResources.Buttons.AddRedBeat.onClick.AddListener(() => { this.AddBeat(BiomeID.Foothills); });
            this.giveCurrencyMenuResources.Buttons.AddBlueBeat.onClick.AddListener(() => { this.AddBeat(BiomeID.Forest); });
            this.giveCurrencyMenuResources.Buttons.AddOrangeBeat.onClick.AddListener(() => { this.AddBeat(BiomeID.Swamp); });
            this.giveCurrencyMenuResources.Buttons.AddGreenBeat.onClick.AddListener(() => { this.AddBeat(BiomeID.Desert); });
            this.giveCurrencyMenuResources.Buttons.AddPurpleBeat.onClick.AddListener(() => { this.AddBeat(BiomeID.Mountains); });

            // Hero toggles flip the global SparkliteDebug flags, and their labels follow through
            // Update. FullHealth and FullEnergy act on the current hero.
            this.heroMenuResources.Buttons.ToggleInvincibility.onClick.AddListener(this.HeroMenu_ClickToggleInvincibility);
            this.heroMenuResources.Buttons.ToggleInfiniteEnergy.onClick.AddListener(this.HeroMenu_ClickToggleInfiniteEnergy);
            this.heroMenuResources.Buttons.FullHealth.onClick.AddListener(this.HeroMenu_ClickFullHealth);
            this.heroMenuResources.Buttons.FullEnergy.onClick.AddListener(this.HeroMenu_ClickFullEnergy);
            this.heroMenuResources.Buttons.ToggleEasyKill.onClick.AddListener(this.HeroMenu_ClickEasyKill);
            this.heroMenuResources.Buttons.ToggleFastSpeed.onClick.AddListener(this.HeroMenu_ClickFastSpeed);

            // Misc actions. Hide and Show share ShowHero, and the other buttons flip a flag, wipe
            // the profile or reload a scene.
            this.miscMenuResources.Buttons.HideHero.onClick.AddListener(this.MiscMenu_HideHero);
            this.miscMenuResources.Buttons.ShowHero.onClick.AddListener(this.MiscMenu_ShowHero);
            this.miscMenuResources.Buttons.ToggleWorldMapVisibility.onClick.AddListener(this.MiscMenu_ClickToggleWorldMap);
            this.miscMenuResources.Buttons.ResetProfile.onClick.AddListener(this.MiscMenu_ClickResetProfile);
            this.miscMenuResources.Buttons.ToggleHUD.onClick.AddListener(this.MiscMenu_ClickToggleHUD);
            this.miscMenuResources.Buttons.RestartMap.onClick.AddListener(this.MiscMenu_ClickRestartMap);

            this.snapshotsMenuResources.Buttons.PostFoothills.onClick.AddListener(this.SnapshotsMenu_ClickPostFoothills);

            // The save data is read once, at initialization. The toggle handlers below capture
            // this reference and write to it later.
            SaveGameData saveGame = ApplicationManager.Instance.CurrentSaveGameData;

            // isOn is set before the listener is added, so matching the toggle to the saved state
            // does not run the handler and complete or reset the quest. A quest counts as on only
            // when its status is Completed.
            this.questsMenuResources.TwinToggle.isOn = saveGame.GetQuestProgress(this.questsMenuResources.TwinQuest) == QuestInstance.QuestStatus.Completed;
            // Turning the toggle on completes the quest through the Quest itself. Turning it off
            // writes ActiveNotStarted straight into the captured save data.
            this.questsMenuResources.TwinToggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    this.questsMenuResources.TwinQuest.CompleteQuest();
                }
                else
                {
                    saveGame.SetQuestProgress(this.questsMenuResources.TwinQuest, QuestInstance.QuestStatus.ActiveNotStarted);
                }
            });

            // The MonsterHunter, BioLab and Racer toggles follow the same pattern: sync from the
            // save, then complete on on and reset to ActiveNotStarted on off.
            this.questsMenuResources.MonsterHunterToggle.isOn = saveGame.GetQuestProgress(this.questsMenuResources.MonsterHunterQuest) == QuestInstance.QuestStatus.Completed;
            this.questsMenuResources.MonsterHunterToggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    this.questsMenuResources.MonsterHunterQuest.CompleteQuest();
                }
                else
                {
                    saveGame.SetQuestProgress(this.questsMenuResources.MonsterHunterQuest, QuestInstance.QuestStatus.ActiveNotStarted);
                }
            });

            this.questsMenuResources.BioLabToggle.isOn = saveGame.GetQuestProgress(this.questsMenuResources.BioLabQuest) == QuestInstance.QuestStatus.Completed;
            this.questsMenuResources.BioLabToggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    this.questsMenuResources.BioLabQuest.CompleteQuest();
                }
                else
                {
                    saveGame.SetQuestProgress(this.questsMenuResources.BioLabQuest, QuestInstance.QuestStatus.ActiveNotStarted);
                }
            });

            this.questsMenuResources.RacerToggle.isOn = saveGame.GetQuestProgress(this.questsMenuResources.RacerQuest) == QuestInstance.QuestStatus.Completed;
            this.questsMenuResources.RacerToggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    this.questsMenuResources.RacerQuest.CompleteQuest();
                }
                else
                {
                   saveGame.SetQuestProgress(this.questsMenuResources.RacerQuest, QuestInstance.QuestStatus.ActiveNotStarted);
                }
            });
        }

        private void InitializeTertiaryMenus()
        {
        }

        /// <summary>
        /// The lambda captures this call's secondaryMenu, so a click shows that menu through
        /// MainMenu_ClickSecondaryMenu.
        /// </summary>
        private void AddMainMenuClickListener(Button mainMenuButton, GameObject secondaryMenu)
        {
            mainMenuButton.onClick.AddListener(() => { this.MainMenu_ClickSecondaryMenu(secondaryMenu); });
        }

        /// <summary>
        /// Registers a click that hides the dialog and loads a scene by name. For the Digsite
        /// marker, it first picks the biome-specific scene.
        /// </summary>
        private void AddLoadSceneClickListener(Button loadSceneButton, string sceneName)
        {
            loadSceneButton.onClick.AddListener(() =>
            {
                // The Digsite marker is swapped for the scene of ApplicationManager's
                // DesiredBiomeID. For example, with Swamp the scene loaded is "DigsiteSwamp".
                if (sceneName == "DigsiteFoothills")
                {
                    switch (ApplicationManager.Instance.DesiredBiomeID)
                    {
                        case BiomeID.Foothills:
                            sceneName = "DigsiteFoothills";
                            break;
                        case BiomeID.Forest:
                            sceneName = "DigsiteForest";
                            break;
                        case BiomeID.Desert:
                            sceneName = "DigsiteDesert";
                            break;
                        case BiomeID.Swamp:
                            sceneName = "DigsiteSwamp";
                            break;
                        case BiomeID.Mountains:
                            sceneName = "DigsiteMountains";
                            break;
                        // A biome outside the five listed ones returns before
                        // LoadSceneMenu_ClickSceneName, so nothing loads and the dialog stays
                        // open.
                        default:
                            return;
                    }
                }

                this.LoadSceneMenu_ClickSceneName(sceneName);
            });
        }

        /// <summary>
        /// Overload for generated levels. The biome and room category are captured per button.
        /// </summary>
        private void AddLoadSceneClickListener(Button loadSceneButton, BiomeID biome, RoomInfo.Category roomCategory)
        {
            loadSceneButton.onClick.AddListener(() =>
            {
                // The dialog is hidden before the load request. The 0 and false arguments are
                // passed to LoadIntoGeneratedScene exactly as written.
                this.Hide();
                ApplicationManager.Instance.LoadIntoGeneratedScene(biome, roomCategory, 0, false);
            });
        }

        /// <summary>
        /// Grants the hero a fixed set of guns and gadgets plus selected gear, then equips into
        /// each slot again what the hero held before.
        /// </summary>
        private void AddGiveAllEquipmentClickListener(Button giveEquipmentButton)
        {
            giveEquipmentButton.onClick.AddListener(() =>
            {
                var hero = ControllingPlayer.PlayerObject.GetComponent<Hero>();

                // Read before any item is granted. The slot loop at the end uses it to put back
                // the earlier loadout.
                Item[] previoiuslyEquippedItems = hero.EquippedItems;
                // Runs before the gear loop, whose companion-dependent checks read hero.Companion.
                this.SpawnCompanionIfNeeded();

                // Give items from the itemlibrary
                hero.DEBUG_GiveHeroItem(ItemLibrary.Instance.GetGadgetData(GadgetID.RCBlimpDispenser));
                hero.DEBUG_GiveHeroItem(ItemLibrary.Instance.GetGunData(GunID.PeaShooters));
                hero.DEBUG_GiveHeroItem(ItemLibrary.Instance.GetGunData(GunID.LightningGun));
                hero.DEBUG_GiveHeroItem(ItemLibrary.Instance.GetGunData(GunID.PlasmaGun));
                hero.DEBUG_GiveHeroItem(ItemLibrary.Instance.GetGadgetData(GadgetID.Miniaturizer));
                hero.DEBUG_GiveHeroItem(ItemLibrary.Instance.GetGadgetData(GadgetID.MineDispenser));

                // Null entries in the library are skipped. Gear that breaks on death is never
                // added, even when it matches below.
                foreach (var gearData in ItemLibrary.Instance.AllGearDatas)
                {
                    if (gearData != null)
                    {
                        var shouldEquipGear = false;

                        // Gear whose SaveableGUID string equals this exact value is flagged
                        // without a functionality check, but it must still pass the BreaksOnDeath
                        // test.
                        if (gearData.SaveableGUID.ToString() == "c9166493-0be6-4ace-a4f4-fb58232ee57e")
                        {
                            shouldEquipGear = true;
                        }

                        // Only add the gear if it doesn't break when hero's health reaches 0.
                        if (!gearData.BreaksOnDeath)
                        {
                            // RocketDash, Hammer and Swimming gear always qualifies. ClawFisher,
                            // MuckVac and SparkLight gear qualifies only when the hero already has
                            // a companion.
                            if (gearData.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.RocketDash) ||
                                gearData.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.Hammer) ||
                                gearData.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.Swimming) ||
                                (hero.Companion != null && gearData.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.ClawFisher)) ||
                                (hero.Companion != null && gearData.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.MuckVac)) ||
                                (hero.Companion != null && gearData.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.SparkLight)))
                            {
                                shouldEquipGear = true;
                            }

                            // Qualifying gear is marked as seen in the current save before it is
                            // added to the inventory.
                            if (shouldEquipGear)
                            {
                                // Mark as seen
                                ApplicationManager.Instance.CurrentSaveGameData.SetRewardSeen(gearData, true);
                                hero.Inventory.AddReward(gearData);
                            }
                        }
                    }
                }

                foreach (var schematic in hero.Inventory.Schematics)
                {
                    hero.Inventory.RemoveSchematic(schematic);
                }

                // Reequip the items again that they previously had equipped, since this gives everything
                for (int j = 0; j < previoiuslyEquippedItems.Length; j++)
                {
                    if (previoiuslyEquippedItems[j] != null)
                    {
                        // Each item goes back into the same slot index j it came from, so an item
                        // that sat in slot 1 returns to slot 1. Empty slots are skipped.
                        hero.EquipItem(previoiuslyEquippedItems[j].Data, j);
                    }
                }

                // Closes the dialog once every grant and every re-equip is done.
                this.Hide();
            });
        }

        // All schematics give to the player
        private void AddGiveAllSchematicsClickListener(Button giveSchematicsButton)
        {
            // Grants every schematic in the library that the hero still lacks, marking each one as
            // seen first, then closes the dialog.
            giveSchematicsButton.onClick.AddListener(() =>
            {
                var hero = ControllingPlayer.PlayerObject.GetComponent<Hero>();
                foreach (Schematic schematic in ItemLibrary.Instance.AllSchematics)
                {
                    // A schematic is skipped when its invention is already owned or the schematic
                    // itself is already held, so repeated clicks add no duplicates.
                    if (!hero.Inventory.HasInvention(schematic.InventionData) && !hero.Inventory.HasReward(schematic))
                    {
                        ApplicationManager.Instance.CurrentSaveGameData.SetRewardSeen(schematic, true);
                        hero.Inventory.AddReward(schematic);
                    }
                }

                this.Hide();
            });
        }

        private void AddGiveCompanionClickListener(Button giveCompanionButton)
        {
            // Unlocks the companion and spawns it when possible, then closes the dialog even if no
            // spawn happened.
            giveCompanionButton.onClick.AddListener(() =>
            {
                this.SpawnCompanionIfNeeded();
                this.Hide();
            });
        }

        private void AddGiveEquipmentClickListener(Button giveEquipmentButton, ItemData itemData)
        {
            giveEquipmentButton.onClick.AddListener(() => { this.GiveEquipmentMenu_ClickItem(itemData); });
        }

        /// <summary>
        /// params lets callers list any number of amounts. The array is captured and reused on
        /// every click.
        /// </summary>
        private void AddGiveCurrencyClickListener(Button giveCurrencyButton, params CurrencyAmount[] currencyAmounts)
        {
            giveCurrencyButton.onClick.AddListener(() => { this.GiveCurrencyMenu_ClickCurrencies(currencyAmounts); });
        }

        private void AddGivePartsClickListener(Button givePartsButton, params PartID[] partIDs)
        {
            givePartsButton.onClick.AddListener(() => { this.GiveCurrencyMenu_ClickParts(partIDs); });
        }

        private void AddGiveRedBeatListener(Button giveRedBeatButton)
        {
            giveRedBeatButton.onClick.AddListener(() => { this.AddBeat(BiomeID.Foothills); });
        }

        /// <summary>
        /// Marks one beat of the biome as found in the current save, then refreshes the stands when
        /// the active level is the town.
        /// </summary>
        private void AddBeat(BiomeID biome)
        {
            var saveGame = ApplicationManager.Instance.CurrentSaveGameData;
            var beat = saveGame.MetaLootTable.BeatsTable.GetUnfoundBeatIDForBiome(biome);

            // A negative id is taken to mean that no unfound beat is left for the biome, so
            // nothing is changed.
            if (beat >= 0)
            {
                saveGame.MetaLootTable.BeatsTable.SetBeatFoundByID(beat, false);
            }

            // The cast yields null outside the town, so the refresh only happens when a
            // TownLevelManager is active.
            var town = LevelManager.Instance as TownLevelManager;

            if (town != null)
            {
                town.RefreshBeatsInStands();
            }
        }

        /// <summary>
        /// Sets the unlock flag in every case, but spawns only when the hero has no companion and
        /// the active level manager is a GameLevelManager.
        /// </summary>
        private void SpawnCompanionIfNeeded()
        {
            // Set before the companion check, so the save records the unlock even where no spawn
            // can happen.
            ApplicationManager.Instance.CurrentSaveGameData.HasUnlockedCompanion = true;

            if (ControllingPlayer.PlayerObject.GetComponent<Hero>().Companion == null)
            {
                // In other level types the cast yields null and only the unlock flag changes.
                var gameLevelMgr = LevelManager.Instance as GameLevelManager;
                if (gameLevelMgr != null)
                {
                    gameLevelMgr.SpawnCompanionForHero(true);
                }
            }
        }

        private void MainMenu_ClickSecondaryMenu(GameObject secondaryMenu)
        {
            this.ShowSecondaryMenu(secondaryMenu);
        }

        /// <summary>
        /// Hides the dialog first, then loads the named scene through SceneLoader with null and
        /// false passed as is.
        /// </summary>
        private void LoadSceneMenu_ClickSceneName(string sceneName)
        {
            this.Hide();
            SceneLoader.LoadScene(sceneName, null, false);
        }

        private void GiveEquipmentMenu_ClickItem(ItemData itemData)
        {
            // With no hero found, nothing is granted and the dialog stays open.
            if (this.Hero != null)
            {
                this.Hero.DEBUG_GiveHeroItem(itemData);
                this.Hide();
            }
        }

        /// <summary>
        /// Adds each amount in order. The dialog is hidden only when a hero exists.
        /// </summary>
        private void GiveCurrencyMenu_ClickCurrencies(CurrencyAmount[] currencyAmounts)
        {
            if (this.Hero != null)
            {
                foreach (var amount in currencyAmounts)
                {
                    this.Hero.Inventory.AddCurrencyAmount(amount);
                }

                this.Hide();
            }
        }

        /// <summary>
        /// Adds one part reward per id. With no hero, nothing is added and the dialog stays open.
        /// </summary>
        private void GiveCurrencyMenu_ClickParts(PartID[] partIDs)
        {
            if (this.Hero != null)
            {
                foreach (var id in partIDs)
                {
                    this.Hero.Inventory.AddReward(ItemLibrary.Instance.GetPart(id));
                }

                this.Hide();
            }
        }

        /// <summary>
        /// Flips the global flag and closes the dialog. The label changes through Update the next
        /// time the dialog is shown.
        /// </summary>
        private void HeroMenu_ClickToggleInvincibility()
        {
            SparkliteDebug.IsInvulnerable = !SparkliteDebug.IsInvulnerable;
            this.Hide();
        }

        private void HeroMenu_ClickToggleInfiniteEnergy()
        {
            SparkliteDebug.HasInfiniteEnergy = !SparkliteDebug.HasInfiniteEnergy;
            this.Hide();
        }

        private void HeroMenu_ClickFullHealth()
        {
            if (this.Hero != null)
            {
                Health health = this.Hero.GetComponent<HealthUser>().Health;
                // Heals by the full MaxHealth amount, which is enough to refill from zero.
                health.Heal(health.MaxHealth);
                this.Hide();
            }
        }

        private void HeroMenu_ClickFullEnergy()
        {
            if (this.Hero != null)
            {
                Energy energy = this.Hero.GetComponent<EnergyUser>().Energy;
                energy.GainEnergy(energy.MaxEnergy);
                this.Hide();
            }
        }

        /// <summary>
        /// Unlike the invincibility toggle, this leaves the dialog open, so Update rewrites the
        /// label on the next frame. FastSpeed behaves the same way.
        /// </summary>
        private void HeroMenu_ClickEasyKill()
        {
            SparkliteDebug.IsEasyKillEnabled = !SparkliteDebug.IsEasyKillEnabled;
        }

        private void HeroMenu_ClickFastSpeed()
        {
            SparkliteDebug.IsFastSpeedEnabled = !SparkliteDebug.IsFastSpeedEnabled;
        }

        private void MiscMenu_HideHero()
        {
            this.ShowHero(false);
        }

        private void MiscMenu_ShowHero()
        {
            this.ShowHero(true);
        }

        /// <summary>
        /// Hides or shows the first player's hero and the companion, and switches the hero's team
        /// so that a hidden hero counts as Environment.
        /// </summary>
        private void ShowHero(bool doShow)
        {

            // Uses player index 0 instead of ControllingPlayer.
            var hero = Player.FromIndex(0).PlayerObject;

            // Passing true includes inactive children, so renderers and colliders on disabled
            // objects are switched too.
            SpriteRenderer[] heroSprites = hero.GetComponentsInChildren<SpriteRenderer>(true);

            Collider2D[] heroColliders = hero.GetComponentsInChildren<Collider2D>(true);
            foreach (SpriteRenderer sr in heroSprites)
            {
                sr.enabled = doShow;
            }

            foreach (Collider2D col in heroColliders)
            {
                col.enabled = doShow;
            }

            var teamUser = hero.GetComponent<TeamUser>();

            // Shown gives Team.Player, and hidden gives Team.Environment.
            teamUser.Team = doShow ? Team.Player : Team.Environment;

            // Only the companion's sprites are toggled, on the first Companion that
            // FindObjectOfType returns. Its colliders and team are left as they are.
            SpriteRenderer[] companionSprites = FindObjectOfType<Companion>().GetComponentsInChildren<SpriteRenderer>(true);
            foreach (SpriteRenderer sr in companionSprites)
            {
                sr.enabled = doShow;
            }
        }

        private void MiscMenu_ClickToggleWorldMap()
        {
            SparkliteDebug.IsWorldMapVisible = !SparkliteDebug.IsWorldMapVisible;
            this.Hide();
        }

        /// <summary>
        /// Deletes every key in the primary user's profile, writes the emptied profile to storage,
        /// then loads the Title scene.
        /// </summary>
        private void MiscMenu_ClickResetProfile()
        {
            Player.Primary.User.Profile.DeleteAllKeys();
            Player.Primary.User.SaveProfileToStorage();
            SceneLoader.LoadScene("Title", null, false);
            this.Hide();
        }

        private void MiscMenu_ClickToggleHUD()
        {
            SparkliteDebug.IsHUDHidden = !SparkliteDebug.IsHUDHidden;
            this.Hide();
        }

        private void MiscMenu_ClickRestartMap()
        {
            // Reloads by name the scene that this dialog's GameObject belongs to.
            SceneLoader.LoadScene(this.gameObject.scene.name, null, false);
            this.Hide();
        }

        /// <summary>
        /// Resets the current save and then writes a fixed post-Foothills state before loading
        /// Town. The Foothills boss is marked defeated, the companion is unlocked, health and a
        /// town upgrade level are set, 200 scrap is granted, and the starting gun, gadget and
        /// clawDigger are given.
        /// </summary>
        private void SnapshotsMenu_ClickPostFoothills()
        {
            // The reset comes first, so every edit below applies to the fresh save and is written
            // by SaveCurrentGame before Town loads.
            SaveGameManager.Instance.ResetCurrentGame();
            SaveGameData current = SaveGameManager.Instance.GetCurrentSaveGame();
            ApplicationManager.Instance.CurrentSaveGameData.SetBossDefeatedForBiome(BiomeID.Foothills);
            SaveGameManager.Instance.GetCurrentSaveGame().HasUnlockedCompanion = true;
            // These values are written directly into the fetched save: a health maximum of 12, and
            // 1 at index 2 of TownUpgradeLevels.
            current.SavedHealthPoints.Max = 12;
            current.TownUpgradeLevels[2] = 1;
            var scrapCurrency = new CurrencyAmount(ItemLibrary.Instance.Currencies.Scrap, 200);
            // Reuses the currency handler, which also hides the dialog when a hero is found.
            this.GiveCurrencyMenu_ClickCurrencies(new CurrencyAmount[] { scrapCurrency });
            var gun = ItemLibrary.Instance.GetGunData(GunID.PeaShooters);
            this.Hero.DEBUG_GiveHeroItem(gun);
            // The gun is granted and then equipped into slot 0.
            this.Hero.EquipItem(gun, 0);
            var gadget = ItemLibrary.Instance.GetGadgetData(GadgetID.RCBlimpDispenser);
            this.Hero.DEBUG_GiveHeroItem(gadget);
            this.Hero.Inventory.AddReward(this.clawDigger);
            // Saving before the load means the Town scene starts from the edited save.
            SaveGameManager.Instance.SaveCurrentGame();
            SceneLoader.LoadScene("Town", null, false);
        }

        /// <summary>
        /// Serializable so Unity shows these nested groups in the inspector. Menu is the child
        /// object that ShowSecondaryMenu activates, and Buttons holds the controls that
        /// InitializeSecondaryMenus wires.
        /// </summary>
        [Serializable]
        private struct GiveCurrencyMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            [SerializeField]
            [Tooltip("")]
            public MenuButtons Buttons;

            [Serializable]
            public struct MenuButtons
            {
                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Currencies;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Parts;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button AddRedBeat;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button AddBlueBeat;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button AddGreenBeat;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button AddOrangeBeat;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button AddPurpleBeat;
            }
        }

        [Serializable]
        private struct GiveEquipmentMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            [SerializeField]
            [Tooltip("")]
            public MenuButtons Buttons;

            [Serializable]
            public struct MenuButtons
            {
                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Everything;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Companion;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button AllSchematics;
            }
        }

        [Serializable]
        private struct HeroMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            [SerializeField]
            [Tooltip("")]
            public MenuButtons Buttons;

            [Serializable]
            public struct MenuButtons
            {
                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button ToggleInvincibility;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button ToggleInfiniteEnergy;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button FullHealth;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button FullEnergy;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button ToggleEasyKill;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button ToggleFastSpeed;
            }
        }

        [Serializable]
        private struct LoadSceneMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            [SerializeField]
            [Tooltip("")]
            public MenuButtons Buttons;

            [Serializable]
            public struct MenuButtons
            {
                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Tutorial;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Town;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Mine;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Digsite;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Foothills;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Forest;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Swamp;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Desert;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Mountains;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Prototype;
            }
        }

        [Serializable]
        private struct MainMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            [SerializeField]
            [Tooltip("")]
            public MenuButtons Buttons;

            [Serializable]
            public struct MenuButtons
            {
                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button LoadScenes;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button GiveEquipment;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button GiveCurrency;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Hero;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Misc;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Snapshots;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Quests;
            }
        }

        [Serializable]
        private struct MiscMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            [SerializeField]
            [Tooltip("")]
            public MenuButtons Buttons;

            [Serializable]
            public struct MenuButtons
            {
                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button HideHero;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button ShowHero;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button ToggleWorldMapVisibility;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button ResetProfile;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button ToggleHUD;

                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button RestartMap;
            }
        }

        /// <summary>
        /// Unlike the other resource structs, this one holds Toggles and Quest assets, with no
        /// button group.
        /// </summary>
        [Serializable]
        private struct QuestsMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            /// <summary>
            /// Each toggle is paired by name with the Quest below that its handler completes or
            /// resets.
            /// </summary>
            public Toggle TwinToggle;
            public Toggle MonsterHunterToggle;
            public Toggle BioLabToggle;
            public Toggle RacerToggle;

            public Quest TwinQuest;
            public Quest MonsterHunterQuest;
            public Quest BioLabQuest;
            public Quest RacerQuest;
        }

        [Serializable]
        private struct SnapshotsMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            [SerializeField]
            [Tooltip("")]
            public MenuButtons Buttons;

            [Serializable]
            public struct MenuButtons
            {
                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button PostFoothills;
            }
        }

        [Serializable]
        private struct ThirdStubMenuResources
        {
            [SerializeField]
            [NotNull]
            [Tooltip("")]
            public GameObject Menu;

            [SerializeField]
            [Tooltip("")]
            public MenuButtons Buttons;

            [Serializable]
            public struct MenuButtons
            {
                [SerializeField]
                [NotNull]
                [Tooltip("")]
                public Button Stub;
            }
        }
    }
}
