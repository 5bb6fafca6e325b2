/*
 * Builds the host's menu and dialog prefabs in code. Each public menu method passes a build
 * callback to Objects.Prefab, which adds a Canvas and the menu component to the root. The callback
 * creates child objects through small helpers and assigns them to the component's fields with
 * chained Set calls. Every helper ends in UI, which creates a child carrying a RectTransform, so
 * every part of a menu is a UI child of the object passed in. Objects.Prefab fills the scripts
 * only after the callback returns, so all wiring has to happen inside the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Sparklite.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The menu and dialog prefabs the application manager holds, as their prefab files would hold
    /// them (art left out; menus not yet opened are inactive): the in-game menu, the pause menu with
    /// its options pages, the system message dialog, the invention menu, the parts dialog and the
    /// watermark; and the interface pieces they are made of.
    /// </summary>
    public static class MenuPrefabs
    {
        /// <summary>
        /// The in-game menu (inventory, world map and patch pages), its patch page with the list of the
        /// patches held, the board, the picked-up patch and the purchase dialog for fusing.
        /// </summary>
        public static InGameMenu InGameMenu()
        {
            // Objects.Prefab runs this callback and then fills the scripts. GetComponent then
            // returns the InGameMenu that the callback added to the root.
            return Objects.Prefab(
                "InGameMenu",
                go =>
                {
                    go.AddComponent<Canvas>();
                    // The board object is created first because its GridLayoutGroup becomes the
                    // patch page's patchBoardFramesGrid further down.
                    GameObject board = MenuPrefabs.UI(go, "PatchBoardFrames");
                    // One slot prefab serves both patch grids. Its callback adds a Highlight child
                    // image as slotHighlightComponent, next to the Icon child that SlotPrefab
                    // always adds.
                    PatchSlot patchSlot = MenuPrefabs.SlotPrefab<PatchSlot>(slot => slot.Set("slotHighlightComponent", MenuPrefabs.UI(slot.gameObject, "Highlight").AddComponent<Image>()));
                    // The patch page is built before the InGameMenu because it is also the third
                    // entry of the pages array. The two grids share a slot prefab and differ only
                    // by isEquipped on the board. Cost(go) is called twice, so the root ends up
                    // with two sets of children named Cost, CostCount and CostIcon.
                    PatchMenu patches = MenuPrefabs.UI(go, "Patches").AddComponent<PatchMenu>()
                        .Set("patchesGrid", MenuPrefabs.Grid(go, "PatchList", patchSlot, Inventory.RewardType.Patch))
                        .Set("patchBoardGrid", MenuPrefabs.Grid(go, "PatchBoard", patchSlot, Inventory.RewardType.Patch).Set("isEquipped", true))
                        .Set("patchBoardImage", MenuPrefabs.UI(go, "PatchBoardImage").AddComponent<Image>())
                        .Set("patchBoardFramesGrid", board.AddComponent<GridLayoutGroup>())
                        .Set("patchBoardFramePrefab", Objects.Prefab("PatchFrame", frame => frame.AddComponent<RectTransform>()))
                        .Set("nameText", MenuPrefabs.Text(go, "PatchName"))
                        .Set("descriptionText", MenuPrefabs.Text(go, "PatchDescription"))
                        .Set("pickupWidget", MenuPrefabs.UI(go, "PickedUp").AddComponent<UIWidget>())
                        .Set("pickupImage", MenuPrefabs.UI(go, "PickedUpImage").AddComponent<Image>())
                        .Set("interactView", MenuPrefabs.UI(go, "InteractView").AddComponent<InteractView>()
                            .Set("interactableDisplay", MenuPrefabs.UI(go, "Display").AddComponent<UIWidget>())
                            .Set("interactButton", MenuPrefabs.UI(go, "InteractButton").AddComponent<UIWidget>())
                            .Set("nameText", MenuPrefabs.Text(go, "DisplayName"))
                            .Set("promptText", MenuPrefabs.Text(go, "Prompt"))
                            .Set("costView", MenuPrefabs.Cost(go)))
                        .Set("purchaseDialog", MenuPrefabs.UI(go, "FusePurchase").AddComponent<PurchaseDialogItemless>()
                            .Set("titleTextContainer", MenuPrefabs.UI(go, "FuseTitle").AddComponent<UIWidget>())
                            .Set("titleText", MenuPrefabs.Text(go, "FuseTitleText"))
                            .Set("costView", MenuPrefabs.Cost(go))
                            .Set("purchasePromptText", MenuPrefabs.Text(go, "FusePrompt"))
                            .Set("descriptionText", MenuPrefabs.Text(go, "FuseDescription")));
                    // These eight text assets come from Objects.Asset, not String. Each is named
                    // after its field, but its strings stay as a newly created asset holds them.
                    foreach (string prompt in new[] { "dropPatchPrompt", "pickUpPatchPrompt", "fusingLockedTitle", "fusingLockedDescription", "fusePrompt", "blockedPrompt", "fuseTitle", "fuseDescription" })
                    {
                        // Set is given the field name from the array, so each loop pass fills one
                        // prompt field of the patch page.
                        patches.Set(prompt, Objects.Asset<GameStringInfo>(prompt));
                    }

                    // The pagination object is the parent of its buttons, page icons and glyphs,
                    // so they sit under it rather than under the root.
                    GameObject pagination = MenuPrefabs.UI(go, "Pagination");
                    // The three pages and the three page titles are in the same order: inventory,
                    // world map, patches. Three page icons are created, one for each page.
                    go.AddComponent<InGameMenu>()
                        .Set("titleText", MenuPrefabs.Text(go, "Title"))
                        .Set("pagination", pagination.AddComponent<PaginationView>()
                            .Set("prevPageButton", MenuPrefabs.UI(pagination, "Previous").AddComponent<Button>())
                            .Set("nextPageButton", MenuPrefabs.UI(pagination, "Next").AddComponent<Button>())
                            .Set("pageIcons", new[] { MenuPrefabs.PageIcon(pagination), MenuPrefabs.PageIcon(pagination), MenuPrefabs.PageIcon(pagination) })
                            .Set("previousPageGlyph", MenuPrefabs.UI(pagination, "PreviousGlyph").AddComponent<RewiredActionGlyphView>().Set("glyphImage", MenuPrefabs.UI(pagination, "PreviousGlyphImage").AddComponent<Image>()))
                            .Set("nextPageGlyph", MenuPrefabs.UI(pagination, "NextGlyph").AddComponent<RewiredActionGlyphView>().Set("glyphImage", MenuPrefabs.UI(pagination, "NextGlyphImage").AddComponent<Image>())))
                        .Set("content", (RectTransform)MenuPrefabs.UI(go, "Content").transform)
                        .Set("descriptionPanel", MenuPrefabs.UI(go, "DescriptionPanel").AddComponent<UIWidget>())
                        .Set("pages", new InGameMenuPage[] { MenuPrefabs.UI(go, "Inventory").AddComponent<InGameMenuPage>(), MenuPrefabs.UI(go, "WorldMap").AddComponent<InGameMenuPage>(), patches })
                        .Set("pageTitles", new[] { Objects.Asset<GameStringInfo>("Inventory"), Objects.Asset<GameStringInfo>("WorldMap"), Objects.Asset<GameStringInfo>("Patches") })
                        .Set("menuPanelsLayoutGroup", MenuPrefabs.UI(go, "Panels").AddComponent<HorizontalLayoutGroup>());
                }).GetComponent<InGameMenu>();
        }

        /// <summary>
        /// The pause menu: its resume, options, co-op and quit buttons, the options menu and its game, audio,
        /// video and controls pages, and the menu binding a second player.
        /// </summary>
        public static PauseMenu PauseMenu()
        {
            // Pause menu prefab. The options menu and the bind-second-player menu are created
            // inactive under this root.
            return Objects.Prefab(
                "PauseMenu",
                go =>
                {
                    go.AddComponent<Canvas>();
                    // pauseMenuWidgets is built by Serialized.New from pairs of a name and its
                    // button widget. Each button is made by Button, so it carries a label, a
                    // ButtonWithSelectCallbacks and a UIWidget.
                    PauseMenu menu = go.AddComponent<PauseMenu>()
                        .Set("pausesGame", true)
                        .Set("gearsBG", MenuPrefabs.Graphic(go, "GearsBG"))
                        .Set("gearsLeft", MenuPrefabs.Widget(go, "GearsLeft"))
                        .Set("gearsRight", MenuPrefabs.Widget(go, "GearsRight"))
                        .Set("cursorAnchor", MenuPrefabs.UI(go, "CursorAnchor").transform)
                        .Set("cursor", MenuPrefabs.Graphic(go, "Cursor"))
                        .Set("pauseMenuWidgets", Serialized.New(typeof(PauseMenu), "pauseMenuWidgets", "ResumeButton", MenuPrefabs.Button(go, "Resume"), "OptionsButton", MenuPrefabs.Button(go, "Options"), "CoOpButton", MenuPrefabs.Button(go, "CoOp"), "QuitButton", MenuPrefabs.Button(go, "Quit")))
                        .Set("optionsMenu", MenuPrefabs.OptionsMenu(go))
                        .Set("bindSecondPlayerMenu", MenuPrefabs.BindSecondPlayerMenu(go));
                    // Unlike the in-game menu prompts, these go through String, so each asset
                    // reads its own field name in every language.
                    foreach (string text in new[] { "coopString", "singlePlayerString", "coOpLockedTitle", "coOpLockedDescription", "quitConfirmTitle", "quitConfirmDescription", "quitConfirmButtonLabel", "quitCancelButtonLabel" })
                    {
                        // The asset for each field is named after that field, and so is its text.
                        menu.Set(text, MenuPrefabs.String(text));
                    }
                }).GetComponent<PauseMenu>();
        }

        /// <summary>
        /// The system message dialog: its title, description and two buttons.
        /// </summary>
        public static SystemMessageDialog SystemMessage()
        {
            // System message dialog. Its two buttons are passed as an array in the order ButtonA,
            // ButtonB.
            return Objects.Prefab(
                "SystemMessageDialog",
                go =>
                {
                    go.AddComponent<Canvas>();
                    // The title and description are texts that also carry a ShowableGraphic on the
                    // same object. The field receives the ShowableGraphic, not the text.
                    go.AddComponent<SystemMessageDialog>()
                        .Set("background", MenuPrefabs.UI(go, "Background").transform)
                        .Set("cursorAnchor", MenuPrefabs.UI(go, "CursorAnchor").transform)
                        .Set("cursor", MenuPrefabs.Graphic(go, "Cursor"))
                        .Set("title", MenuPrefabs.Graphic(MenuPrefabs.Text(go, "Title").gameObject))
                        .Set("description", MenuPrefabs.Graphic(MenuPrefabs.Text(go, "Description").gameObject))
                        .Set("buttons", new[] { MenuPrefabs.Button(go, "ButtonA"), MenuPrefabs.Button(go, "ButtonB") })
                        .Set("gameStringOK", MenuPrefabs.String("OK"))
                        .Set("gameStringYes", MenuPrefabs.String("Yes"))
                        .Set("gameStringNo", MenuPrefabs.String("No"));
                }).GetComponent<SystemMessageDialog>();
        }

        /// <summary>
        /// The overlay fade: a colour whose canvas group fades.
        /// </summary>
        public static OverlayFadeDialog OverlayFadeDialog()
        {
            // Overlay fade prefab: a Color child image whose CanvasGroup is handed to the dialog.
            return Objects.Prefab(
                "OverlayFadeDialog",
                go =>
                {
                    go.AddComponent<Canvas>();
                    OverlayFadeDialog dialog = go.AddComponent<OverlayFadeDialog>();
                    // Objects.Image is used here, not MenuPrefabs.Image, so this child gets a
                    // blank 1x1 sprite.
                    Image color = Objects.Image(go, "Color");
                    // The CanvasGroup sits on the Color child rather than the root, so it affects
                    // only that image.
                    dialog.Set("colorFadeCanvasGroup", color.gameObject.AddComponent<CanvasGroup>());
                }).GetComponent<OverlayFadeDialog>();
        }

        /// <summary>
        /// The invention schematics menu: a grid of the schematics held, the selection's name, description and
        /// cost, and the invent prompt.
        /// </summary>
        public static InventionSchematicsMenu InventionMenu()
        {
            // Invention menu prefab. Its grid accepts only schematics.
            return Objects.Prefab(
                "InventionSchematicsMenu",
                go =>
                {
                    go.AddComponent<Canvas>();
                    // The cost view is made before the menu component and assigned to
                    // currencyAmount.
                    CurrencyView cost = MenuPrefabs.Cost(go);
                    // The grid gets its own freshly built RewardSlot prefab, holding only an Icon.
                    // emptyDescriptionText is a blank asset from Objects.Asset.
                    go.AddComponent<InventionSchematicsMenu>()
                        .Set("schematicsGrid", MenuPrefabs.Grid(go, "Schematics", MenuPrefabs.SlotPrefab<RewardSlot>(), Inventory.RewardType.Schematic))
                        .Set("inventButton", (RectTransform)MenuPrefabs.UI(go, "InventButton").transform)
                        .Set("selectionNameText", MenuPrefabs.UI(go, "Name").AddComponent<TextMeshProUGUI>())
                        .Set("selectionDescriptionText", MenuPrefabs.UI(go, "Description").AddComponent<TextMeshProUGUI>())
                        .Set("currencyAmount", cost)
                        .Set("emptyDescriptionText", Objects.Asset<GameStringInfo>("NothingToInvent"));
                }).GetComponent<InventionSchematicsMenu>();
        }

        /// <summary>
        /// The parts dialog: a grid of the parts held, their description, and the cancel and submit buttons.
        /// </summary>
        public static PartsDialog PartsDialog()
        {
            // Parts dialog prefab. Its grid accepts only parts.
            return Objects.Prefab(
                "PartsDialog",
                go =>
                {
                    go.AddComponent<Canvas>();
                    // The description uses the UnityEngine.UI Text component, not TextMeshProUGUI
                    // as the other menus here do.
                    go.AddComponent<PartsDialog>()
                        .Set("partsGrid", MenuPrefabs.Grid(go, "Parts", MenuPrefabs.SlotPrefab<RewardSlot>(), Inventory.RewardType.Part))
                        .Set("partDescriptionText", MenuPrefabs.UI(go, "Description").AddComponent<Text>())
                        .Set("cancelButton", MenuPrefabs.UI(go, "Cancel").AddComponent<Button>())
                        .Set("submitButton", MenuPrefabs.UI(go, "Submit").AddComponent<Button>());
                }).GetComponent<PartsDialog>();
        }

        /// <summary>
        /// The watermark shown over screenshots: a dialog with a blank image.
        /// </summary>
        public static Watermark Watermark()
        {
            // Watermark prefab.
            return Objects.Prefab(
                "Watermark",
                go =>
                {
                    go.AddComponent<Canvas>();
                    // The Image child is created before the Watermark component and is not
                    // assigned to any field.
                    MenuPrefabs.Image(go, "Image");
                    go.AddComponent<Watermark>();
                }).GetComponent<Watermark>();
        }

        /// <summary>
        /// A text asset reading <paramref name="text"/> in every language.
        /// </summary>
        public static GameStringInfo String(string text)
        {
            // Text asset helper. For example, String("OK") yields an asset named OK whose strings
            // are all set to OK by SetAllStringsTo.
            GameStringInfo info = Objects.Asset<GameStringInfo>(text);
            info.SetAllStringsTo(text);
            return info;
        }

        /// <summary>
        /// A child widget that shows and hides as a whole.
        /// </summary>
        public static UIWidget Widget(GameObject parent, string name)
        {
            // A child with a RectTransform and a UIWidget.
            return MenuPrefabs.UI(parent, name).AddComponent<UIWidget>();
        }

        /// <summary>
        /// A button with its label.
        /// </summary>
        public static UIWidget Button(GameObject parent, string name)
        {
            // The button is built on a text object, so its label, its ButtonWithSelectCallbacks
            // and its UIWidget all sit on one child. Callers receive the UIWidget.
            GameObject button = MenuPrefabs.Text(parent, name).gameObject;
            button.AddComponent<ButtonWithSelectCallbacks>();
            return button.AddComponent<UIWidget>();
        }

        /// <summary>
        /// A child image that shows and hides.
        /// </summary>
        public static ShowableGraphic Graphic(GameObject parent, string name)
        {
            // The image child gets a ShowableGraphic on the same object.
            return MenuPrefabs.Graphic(MenuPrefabs.Image(parent, name).gameObject);
        }

        /// <summary>
        /// Lets the graphic on <paramref name="graphic"/> show and hide.
        /// </summary>
        public static ShowableGraphic Graphic(GameObject graphic)
        {
            // Adds a ShowableGraphic to an existing object; the Text results in this file are
            // passed here to make them showable.
            return graphic.AddComponent<ShowableGraphic>();
        }

        /// <summary>
        /// A child image without art.
        /// </summary>
        public static Image Image(GameObject parent, string name)
        {
            // The Image is passed to UI and so exists from creation, next to the RectTransform.
            // Unlike Objects.Image, it gets no sprite.
            return MenuPrefabs.UI(parent, name, typeof(Image)).GetComponent<Image>();
        }

        /// <summary>
        /// A child text in the game's one-layer font pattern.
        /// </summary>
        public static PatternedText Text(GameObject parent, string name)
        {
            // Every call creates a new FontPattern asset named Font with a single english layer;
            // patterns are not shared between texts.
            FontPattern pattern = Objects.Asset<FontPattern>("Font").Set("english", new[] { new FontPattern.FontLayer() });
            // The TextMeshProUGUI is added at creation, and the PatternedText added after it holds
            // the pattern.
            return MenuPrefabs.UI(parent, name, typeof(TextMeshProUGUI)).AddComponent<PatternedText>().Set("pattern", pattern);
        }

        /// <summary>
        /// A child interface object holding <paramref name="components"/>.
        /// </summary>
        public static GameObject UI(GameObject parent, string name, params Type[] components)
        {
            // The RectTransform is passed at creation so the child is a UI object.
            GameObject child = Objects.Child(parent, name, typeof(RectTransform));
            // Components are added in the order given; with none, the child holds only its
            // RectTransform.
            foreach (Type component in components)
            {
                child.AddComponent(component);
            }

            return child;
        }

        /// <summary>
        /// Builds the options menu inactive under the pause menu root, together with its four
        /// settings pages.
        /// </summary>
        private static OptionsMenu OptionsMenu(GameObject parent)
        {
            OptionsMenu menu = MenuPrefabs.Menu<OptionsMenu>(parent, "OptionsMenu");
            GameObject go = menu.gameObject;
            menu.Set("cursorAnchor", MenuPrefabs.UI(go, "CursorAnchor").transform)
                .Set("cursor", MenuPrefabs.Graphic(go, "Cursor"))
                .Set("titleText", MenuPrefabs.Widget(go, "Title"))
                .Set("backButton", MenuPrefabs.Button(go, "Back"));
            // Each button child is named after the field it fills.
            foreach (string button in new[] { "gameOptionsButton", "audioOptionsButton", "videoOptionsButton", "controlsOptionsButton", "creditsButton" })
            {
                menu.Set(button, MenuPrefabs.Button(go, button));
            }

            // The pages are created under parent, the pause menu root, so they are siblings of the
            // options menu rather than its children. The options menu reaches them only through
            // the fields set on return.
            GameObject game = MenuPrefabs.Page<GameOptionsMenu>(parent, "GameOptions", out GameOptionsMenu gameOptions);
            // Rows given values show them as text. TextSpeed, for example, has three values, Slow,
            // Normal and Fast, so its useMeter is false.
            gameOptions.Set("languageView", MenuPrefabs.Option(game, "Language", "English"))
                .Set("achievementsView", MenuPrefabs.Option(game, "Achievements", "Off", "On"))
                .Set("vibrationView", MenuPrefabs.Option(game, "Vibration", "Off", "On"))
                .Set("screenshakeView", MenuPrefabs.Option(game, "ScreenShake", "Off", "On"))
                .Set("textSpeedView", MenuPrefabs.Option(game, "TextSpeed", "Slow", "Normal", "Fast"));
            GameObject audio = MenuPrefabs.Page<AudioOptionsMenu>(parent, "AudioOptions", out AudioOptionsMenu audioOptions);
            // No values are passed, so each volume row uses the ten-tick meter.
            foreach (string volume in new[] { "masterVolumeView", "sfxVolumeView", "musicVolumeView", "uiVolumeView" })
            {
                audioOptions.Set(volume, MenuPrefabs.Option(audio, volume));
            }

            GameObject video = MenuPrefabs.Page<VideoOptionsMenu>(parent, "VideoOptions", out VideoOptionsMenu videoOptions);
            // The confirm screen, prompt and Yes/No buttons are created under parent, not under
            // the video page.
            videoOptions.Set("fullscreenView", MenuPrefabs.Option(video, "Fullscreen", "Off", "On"))
                .Set("resolutionView", MenuPrefabs.Option(video, "Resolution", "Any"))
                .Set("resolutionApplyPrompt", MenuPrefabs.Graphic(video, "ApplyPrompt"))
                .Set("resolutionApplyButton", MenuPrefabs.Button(video, "Apply"))
                .Set("brightnessView", MenuPrefabs.Option(video, "Brightness"))
                .Set("bloomView", MenuPrefabs.Option(video, "Bloom"))
                .Set("confirmScreen", MenuPrefabs.Widget(parent, "ConfirmResolution"))
                .Set("confirmPrompt", MenuPrefabs.Text(parent, "ConfirmPrompt"))
                .Set("confirmYesButton", MenuPrefabs.Button(parent, "Yes"))
                .Set("confirmNoButton", MenuPrefabs.Button(parent, "No"));
            GameObject controls = MenuPrefabs.Page<ControlsOptionsMenu>(parent, "ControlsOptions", out ControlsOptionsMenu controlsOptions);
            // The controller name also gets a UIWidget, but the field receives the PatternedText.
            PatternedText controllerName = MenuPrefabs.Text(controls, "ControllerName");
            controllerName.gameObject.AddComponent<UIWidget>();
            controlsOptions.Set("controllerName", controllerName);
            // Links the options menu to its four pages, which were created outside its own object.
            return menu.Set("gameOptionsMenu", gameOptions).Set("audioOptionsMenu", audioOptions).Set("videoOptionsMenu", videoOptions).Set("controlsOptionsMenu", controlsOptions);
        }

        /// <summary>
        /// Builds the inactive second-player menu under the pause menu root. Its tooltip is a text
        /// made showable.
        /// </summary>
        private static BindSecondPlayerMenu BindSecondPlayerMenu(GameObject parent)
        {
            BindSecondPlayerMenu menu = MenuPrefabs.Menu<BindSecondPlayerMenu>(parent, "BindSecondPlayer");
            GameObject go = menu.gameObject;
            return menu.Set("cursorAnchor", MenuPrefabs.UI(go, "CursorAnchor").transform)
                .Set("cursor", MenuPrefabs.Graphic(go, "Cursor"))
                .Set("titleText", MenuPrefabs.Widget(go, "Title"))
                .Set("tooltipText", MenuPrefabs.Graphic(MenuPrefabs.Text(go, "Tooltip").gameObject))
                .Set("backButton", MenuPrefabs.Button(go, "Back"));
        }

        /// <summary>
        /// An options page: its cursor, title and back button.
        /// </summary>
        private static GameObject Page<T>(GameObject parent, string name, out T page)
            where T : UIWidget
        {
            // Menu creates the page inactive. The out parameter hands the typed component back to
            // the caller.
            page = MenuPrefabs.Menu<T>(parent, name);
            GameObject go = page.gameObject;
            // Unlike the options and system menus, cursor here is a plain transform, not a
            // ShowableGraphic.
            page.Set("cursorAnchor", MenuPrefabs.UI(go, "CursorAnchor").transform)
                .Set("cursor", MenuPrefabs.UI(go, "Cursor").transform)
                .Set("titleText", MenuPrefabs.Widget(go, "Title"))
                .Set("backButton", MenuPrefabs.Button(go, "Back"));
            // The object is returned so the caller can add option rows under the page.
            return page.gameObject;
        }

        /// <summary>
        /// An option row: a ten-tick meter when no <paramref name="values"/> are given, else its values as text.
        /// </summary>
        private static OptionView Option(GameObject parent, string name, params string[] values)
        {
            // Each row holds Title, Tooltip, Value and Meter children, plus Left and Right arrows.
            GameObject row = MenuPrefabs.UI(parent, name);
            OptionView view = row.AddComponent<OptionView>();
            PatternedText title = MenuPrefabs.Text(row, "Title");
            PatternedText tooltip = MenuPrefabs.Text(row, "Tooltip");
            PatternedText value = MenuPrefabs.Text(row, "Value");
            UIWidget meter = MenuPrefabs.Widget(row, "Meter");
            // Ten ticks, named Tick0 to Tick9, are created under the meter. They are built even
            // when the row shows values as text.
            Image[] ticks = Enumerable.Range(0, 10).Select(i => MenuPrefabs.Image(meter.gameObject, "Tick" + i)).ToArray();
            // The selectable on the row and the OptionView share the same title, tooltip, value
            // and tick objects. The one tick array serves as both the background and the
            // foreground ticks.
            row.GetComponent<OptionViewSelectable>()
                .Set("titleText", title)
                .Set("tooltipText", tooltip)
                .Set("valueText", value)
                .Set("valueMeterBGTicks", ticks)
                .Set("valueMeterFGTicks", ticks);
            // useMeter is true only for an empty values list. Option(audio, "masterVolumeView")
            // gives a meter with no possible values, while Option(game, "Language", "English")
            // gives text with one value.
            return view.Set("useMeter", values.Length == 0)
                .Set("titleText", title.gameObject.AddComponent<UIWidget>())
                .Set("tooltipText", MenuPrefabs.Graphic(tooltip.gameObject))
                .Set("leftArrow", MenuPrefabs.Arrow(MenuPrefabs.Image(row, "Left").gameObject))
                .Set("rightArrow", MenuPrefabs.Arrow(MenuPrefabs.Image(row, "Right").gameObject))
                .Set("valueText", value.gameObject.AddComponent<UIWidget>())
                .Set("possibleValues", values.Select(MenuPrefabs.String).ToArray())
                .Set("valueMeter", meter)
                .Set("meterTicks", ticks.Select(t => MenuPrefabs.Arrow(t.gameObject)).ToArray());
        }

        private static T Menu<T>(GameObject parent, string name)
            where T : UIWidget
        {
            // The object is set inactive before the component is added, so the menu starts
            // unopened.
            GameObject menu = MenuPrefabs.UI(parent, name);
            menu.SetActive(false);
            return menu.AddComponent<T>();
        }

        private static ShowableGraphic Arrow(GameObject graphic)
        {
            // The ButtonUnselectable is added before the ShowableGraphic that callers receive.
            graphic.AddComponent<ButtonUnselectable>();
            return MenuPrefabs.Graphic(graphic);
        }

        private static ItemGridView Grid(GameObject parent, string name, RewardSlot slotPrefab, params Inventory.RewardType[] types)
        {
            // The grid's GridLayoutGroup sits on the same child as the ItemGridView.
            GameObject grid = MenuPrefabs.UI(parent, name);
            // Every grid has four slots and accepts only Basic parts. Its reward types are copied
            // into a new list from the params array.
            return grid.AddComponent<ItemGridView>()
                .Set("itemSlotPrefab", slotPrefab)
                .Set("itemGridComponent", grid.AddComponent<GridLayoutGroup>())
                .Set("numSlots", 4)
                .Set("typesOfRewardsAllowed", new List<Inventory.RewardType>(types))
                .Set("typesOfPartsAllowed", new List<Part.PartTypes> { Part.PartTypes.Basic });
        }

        /// <summary>
        /// Each call creates a new slot prefab named after the type, so the invention menu and the
        /// parts dialog each get their own RewardSlot prefab.
        /// </summary>
        private static T SlotPrefab<T>(Action<T> build = null)
            where T : RewardSlot
        {
            return Objects.Prefab(
                typeof(T).Name,
                go =>
                {
                    // The RectTransform is added by hand, since Objects.Prefab's root is not
                    // created through UI.
                    go.AddComponent<RectTransform>();
                    // Every slot gets an Icon child image as iconComponent.
                    T slot = go.AddComponent<T>().Set("iconComponent", MenuPrefabs.UI(go, "Icon").AddComponent<Image>());
                    // The optional callback runs after the icon is set and before Objects.Prefab
                    // fills the scripts.
                    build?.Invoke(slot);
                }).GetComponent<T>();
        }

        private static CurrencyView Cost(GameObject parent)
        {
            // The child names Cost, CostCount and CostIcon are fixed, so calling this twice on one
            // parent repeats them. The count text is a TextMeshProUGUI with useLegacyText set to
            // true.
            return MenuPrefabs.UI(parent, "Cost").AddComponent<CurrencyView>()
                .Set("useLegacyText", true)
                .Set("legacyTextCountText", MenuPrefabs.UI(parent, "CostCount").AddComponent<TextMeshProUGUI>())
                .Set("icon", MenuPrefabs.UI(parent, "CostIcon").AddComponent<Image>());
        }

        private static CanvasGroup PageIcon(GameObject parent)
        {
            // Each page icon is an image whose CanvasGroup is what the pagination receives; every
            // icon is named PageIcon.
            return MenuPrefabs.UI(parent, "PageIcon", typeof(Image)).AddComponent<CanvasGroup>();
        }
    }
}
