using System;
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MelbeTiaGames.Tests.Economy
{
    /// <summary>
    /// The economy's menu prefabs as their prefab files would hold them (art left out), and the player's
    /// presses on them.
    /// </summary>
    internal static class Menus
    {
        /// <summary>
        /// The invention schematics menu: a grid of the schematics held, the selection's name, description and
        /// cost, and the invent prompt.
        /// </summary>
        public static InventionSchematicsMenu InventionMenu()
        {
            return Objects.Prefab(
                "InventionSchematicsMenu",
                go =>
                {
                    go.AddComponent<Canvas>();
                    CurrencyView cost = Menus.Cost(go);
                    go.AddComponent<InventionSchematicsMenu>()
                        .Set("schematicsGrid", Menus.Grid(go, "Schematics", Menus.SlotPrefab<RewardSlot>(), Inventory.RewardType.Schematic))
                        .Set("inventButton", (RectTransform)Menus.UI(go, "InventButton").transform)
                        .Set("selectionNameText", Menus.UI(go, "Name").AddComponent<TextMeshProUGUI>())
                        .Set("selectionDescriptionText", Menus.UI(go, "Description").AddComponent<TextMeshProUGUI>())
                        .Set("currencyAmount", cost)
                        .Set("emptyDescriptionText", Objects.Asset<GameStringInfo>("NothingToInvent"));
                }).GetComponent<InventionSchematicsMenu>();
        }

        /// <summary>
        /// The parts dialog: a grid of the parts held, their description, and the cancel and submit buttons.
        /// </summary>
        public static PartsDialog PartsDialog()
        {
            return Objects.Prefab(
                "PartsDialog",
                go =>
                {
                    go.AddComponent<Canvas>();
                    go.AddComponent<PartsDialog>()
                        .Set("partsGrid", Menus.Grid(go, "Parts", Menus.SlotPrefab<RewardSlot>(), Inventory.RewardType.Part))
                        .Set("partDescriptionText", Menus.UI(go, "Description").AddComponent<Text>())
                        .Set("cancelButton", Menus.UI(go, "Cancel").AddComponent<Button>())
                        .Set("submitButton", Menus.UI(go, "Submit").AddComponent<Button>());
                }).GetComponent<PartsDialog>();
        }

        /// <summary>
        /// The in-game menu (inventory, world map and patch pages), its patch page with the list of the
        /// patches held, the board, the picked-up patch and the purchase dialog for fusing.
        /// </summary>
        public static InGameMenu InGameMenu()
        {
            return Objects.Prefab(
                "InGameMenu",
                go =>
                {
                    go.AddComponent<Canvas>();
                    GameObject board = Menus.UI(go, "PatchBoardFrames");
                    PatchSlot patchSlot = Menus.SlotPrefab<PatchSlot>(slot => slot.Set("slotHighlightComponent", Menus.UI(slot.gameObject, "Highlight").AddComponent<Image>()));
                    PatchMenu patches = Menus.UI(go, "Patches").AddComponent<PatchMenu>()
                        .Set("patchesGrid", Menus.Grid(go, "PatchList", patchSlot, Inventory.RewardType.Patch))
                        .Set("patchBoardGrid", Menus.Grid(go, "PatchBoard", patchSlot, Inventory.RewardType.Patch).Set("isEquipped", true))
                        .Set("patchBoardImage", Menus.UI(go, "PatchBoardImage").AddComponent<Image>())
                        .Set("patchBoardFramesGrid", board.AddComponent<GridLayoutGroup>())
                        .Set("patchBoardFramePrefab", Objects.Prefab("PatchFrame", frame => frame.AddComponent<RectTransform>()))
                        .Set("nameText", Menus.Text(go, "PatchName"))
                        .Set("descriptionText", Menus.Text(go, "PatchDescription"))
                        .Set("pickupWidget", Menus.UI(go, "PickedUp").AddComponent<UIWidget>())
                        .Set("pickupImage", Menus.UI(go, "PickedUpImage").AddComponent<Image>())
                        .Set("interactView", Menus.UI(go, "InteractView").AddComponent<InteractView>()
                            .Set("interactableDisplay", Menus.UI(go, "Display").AddComponent<UIWidget>())
                            .Set("interactButton", Menus.UI(go, "InteractButton").AddComponent<UIWidget>())
                            .Set("nameText", Menus.Text(go, "DisplayName"))
                            .Set("promptText", Menus.Text(go, "Prompt"))
                            .Set("costView", Menus.Cost(go)))
                        .Set("purchaseDialog", Menus.UI(go, "FusePurchase").AddComponent<PurchaseDialogItemless>()
                            .Set("titleTextContainer", Menus.UI(go, "FuseTitle").AddComponent<UIWidget>())
                            .Set("titleText", Menus.Text(go, "FuseTitleText"))
                            .Set("costView", Menus.Cost(go))
                            .Set("purchasePromptText", Menus.Text(go, "FusePrompt"))
                            .Set("descriptionText", Menus.Text(go, "FuseDescription")));
                    foreach (string prompt in new[] { "dropPatchPrompt", "pickUpPatchPrompt", "fusingLockedTitle", "fusingLockedDescription", "fusePrompt", "blockedPrompt", "fuseTitle", "fuseDescription" })
                    {
                        patches.Set(prompt, Objects.Asset<GameStringInfo>(prompt));
                    }

                    GameObject pagination = Menus.UI(go, "Pagination");
                    go.AddComponent<InGameMenu>()
                        .Set("titleText", Menus.Text(go, "Title"))
                        .Set("pagination", pagination.AddComponent<PaginationView>()
                            .Set("prevPageButton", Menus.UI(pagination, "Previous").AddComponent<Button>())
                            .Set("nextPageButton", Menus.UI(pagination, "Next").AddComponent<Button>())
                            .Set("pageIcons", new[] { Menus.PageIcon(pagination), Menus.PageIcon(pagination), Menus.PageIcon(pagination) })
                            .Set("previousPageGlyph", Menus.UI(pagination, "PreviousGlyph").AddComponent<RewiredActionGlyphView>().Set("glyphImage", Menus.UI(pagination, "PreviousGlyphImage").AddComponent<Image>()))
                            .Set("nextPageGlyph", Menus.UI(pagination, "NextGlyph").AddComponent<RewiredActionGlyphView>().Set("glyphImage", Menus.UI(pagination, "NextGlyphImage").AddComponent<Image>())))
                        .Set("content", (RectTransform)Menus.UI(go, "Content").transform)
                        .Set("descriptionPanel", Menus.UI(go, "DescriptionPanel").AddComponent<UIWidget>())
                        .Set("pages", new InGameMenuPage[] { Menus.UI(go, "Inventory").AddComponent<InGameMenuPage>(), Menus.UI(go, "WorldMap").AddComponent<InGameMenuPage>(), patches })
                        .Set("pageTitles", new[] { Objects.Asset<GameStringInfo>("Inventory"), Objects.Asset<GameStringInfo>("WorldMap"), Objects.Asset<GameStringInfo>("Patches") })
                        .Set("menuPanelsLayoutGroup", Menus.UI(go, "Panels").AddComponent<HorizontalLayoutGroup>());
                }).GetComponent<InGameMenu>();
        }

        /// <summary>
        /// Presses the button of <paramref name="action"/> on the player's gamepad for a frame; a submit
        /// also submits the selected element, as the input module does.
        /// </summary>
        public static void Press(int action)
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            Player.Primary.Input.SetButton(action, true);
            EngineLoop.RunFrame();
            if (action == RInput.Action.Submit && selected != null)
            {
                ExecuteEvents.Execute(selected, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }

            Player.Primary.Input.SetButton(action, false);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Selects slot <paramref name="index"/> of <paramref name="grid"/>, as moving onto it does, and lets
        /// the grid and its menu see it.
        /// </summary>
        public static RewardSlot Select(ItemGridView grid, int index)
        {
            grid.Slots[index].Button.Select();
            EngineLoop.RunFrames(2);
            return grid.Slots[index];
        }

        private static ItemGridView Grid(GameObject parent, string name, RewardSlot slotPrefab, params Inventory.RewardType[] types)
        {
            GameObject grid = Menus.UI(parent, name);
            return grid.AddComponent<ItemGridView>()
                .Set("itemSlotPrefab", slotPrefab)
                .Set("itemGridComponent", grid.AddComponent<GridLayoutGroup>())
                .Set("numSlots", 4)
                .Set("typesOfRewardsAllowed", new List<Inventory.RewardType>(types))
                .Set("typesOfPartsAllowed", new List<Part.PartTypes> { Part.PartTypes.Basic });
        }

        private static T SlotPrefab<T>(Action<T> build = null)
            where T : RewardSlot
        {
            return Objects.Prefab(
                typeof(T).Name,
                go =>
                {
                    go.AddComponent<RectTransform>();
                    T slot = go.AddComponent<T>().Set("iconComponent", Menus.UI(go, "Icon").AddComponent<Image>());
                    build?.Invoke(slot);
                }).GetComponent<T>();
        }

        private static PatternedText Text(GameObject parent, string name)
        {
            FontPattern pattern = Objects.Asset<FontPattern>("Font").Set("english", new[] { new FontPattern.FontLayer() });
            return Menus.UI(parent, name, typeof(TextMeshProUGUI)).AddComponent<PatternedText>().Set("pattern", pattern);
        }

        private static CurrencyView Cost(GameObject parent)
        {
            return Menus.UI(parent, "Cost").AddComponent<CurrencyView>()
                .Set("useLegacyText", true)
                .Set("legacyTextCountText", Menus.UI(parent, "CostCount").AddComponent<TextMeshProUGUI>())
                .Set("icon", Menus.UI(parent, "CostIcon").AddComponent<Image>());
        }

        private static CanvasGroup PageIcon(GameObject parent)
        {
            return Menus.UI(parent, "PageIcon", typeof(Image)).AddComponent<CanvasGroup>();
        }

        private static GameObject UI(GameObject parent, string name, params Type[] components)
        {
            GameObject child = Objects.Child(parent, name, typeof(RectTransform));
            foreach (Type component in components)
            {
                child.AddComponent(component);
            }

            return child;
        }
    }
}
