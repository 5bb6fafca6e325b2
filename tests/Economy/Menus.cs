using System;
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using TMPro;
using UnityEngine;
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
                    CurrencyView cost = Menus.UI(go, "Cost").AddComponent<CurrencyView>()
                        .Set("useLegacyText", true)
                        .Set("legacyTextCountText", Menus.UI(go, "CostCount").AddComponent<TextMeshProUGUI>())
                        .Set("icon", Menus.UI(go, "CostIcon").AddComponent<Image>());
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
        /// Presses the button of <paramref name="action"/> on the player's gamepad for a frame.
        /// </summary>
        public static void Press(int action)
        {
            Player.Primary.Input.SetButton(action, true);
            EngineLoop.RunFrame();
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

        private static T SlotPrefab<T>()
            where T : RewardSlot
        {
            return Objects.Prefab(
                typeof(T).Name,
                go =>
                {
                    go.AddComponent<RectTransform>();
                    go.AddComponent<ButtonWithSelectCallbacks>();
                    go.AddComponent<T>().Set("iconComponent", Menus.UI(go, "Icon").AddComponent<Image>());
                }).GetComponent<T>();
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
