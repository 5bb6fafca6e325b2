/*
 * In-game menu page that lists the hero's gadgets, widgets and companion robots, shows what is
 * equipped, and lets the player equip or swap items. LateInitialize caches the hero and inventory
 * from the controlling player, fills the three grids and draws the GUI once. After that, while the
 * page is interactable, Update first applies Submit input to the selected reward and then redraws
 * the equip markers, panels, equipped icons, tips, description and RutNut count. Selection is
 * always resolved in the order gadgets, widgets, robots. Several display parts are looked up by
 * child object name, so those names in the hierarchy must match.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using MelbeTiaGames.Tools;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using TMPro;

    public class InventoryMenu : InGameMenuPage
    {
        [Header("Inventory Menu")]
        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Equip Panel")]
        private RectTransform equipPanel;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the ada gadgets Grid")]
        private ItemGridView gadgetsGrid;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Companion's Panel")]
        private RectTransform robotPanel;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Companion's Grid")]
        private ItemGridView robotGrid;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Widgets Panel")]
        private RectTransform widgetsPanel;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Widgets Grid")]
        private ItemGridView widgetsGrid;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the equipped widget icon.")]
        private Image equippedWidgetIcon;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Description Panel")]
        private RectTransform descriptionPanel;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Text component that display the current number of RutNuts.")]
        private Text hackRutNutText;

        [NotNull]
        [SerializeField]
        [Tooltip("Text telling player how to equip gadgets")]
        private RectTransform equipGadgetTip;

        [NotNull]
        [SerializeField]
        [Tooltip("Text telling player how to equip widgets")]
        private RectTransform equipWidgetTip;

        [NotNull]
        [SerializeField]
        [Tooltip("Text telling player \"to equip\"")]
        private GameStringInfo equipString;

        [NotNull]
        [SerializeField]
        [Tooltip("Text telling player \"to swap\"")]
        private GameStringInfo swapString;

        [Serializable]
        public class InventionEvent : UnityEvent<List<Part>>
        {
        }

        private Hero hero;
        private Inventory playerInventory;

        /// <summary>
        /// Focus goes to the first focusable slot of the gadgets grid, then falls back to widgets
        /// and then robots; if no grid has one, nothing is selected.
        /// </summary>
        public override void FocusInitialElement()
        {
            Selectable firstSelected = this.gadgetsGrid.GetFirstFocusableSlot();
            if (firstSelected == null)
            {
                firstSelected = this.widgetsGrid.GetFirstFocusableSlot();
            }

            if (firstSelected == null)
            {
                firstSelected = this.robotGrid.GetFirstFocusableSlot();
            }

            if (firstSelected != null)
            {
                firstSelected.Select();
            }
        }

        public override void UnfocusAllElements()
        {
            gadgetsGrid.ClearSelection();
            robotGrid.ClearSelection();
            widgetsGrid.ClearSelection();
        }

        protected override void LateInitialize()
        {
            // The base initialization runs before ControllingPlayer is used to read the hero and
            // inventory.
            base.LateInitialize();

            this.hero = this.ControllingPlayer.PlayerObject.GetExpectedComponent<Hero>();
            this.playerInventory = this.ControllingPlayer.PlayerObject.GetExpectedComponent<InventoryUser>().Inventory;

            // The grids are filled here, not in Update; the GUI is drawn once so the page is
            // correct before the first frame.
            this.PopulateInventorySlots();
            this.gadgetsGrid.ItemClicked += OnGadgetClicked;
            this.UpdateGUI();
        }

        private void Update()
        {
            // Interactable gates both input and redraw, so a non-interactable page keeps its last
            // drawn state.
            if (Interactable)
            {
                // Actions run before the redraw so that an equip made this frame shows at once.
                UpdateActions();
                UpdateGUI();
            }
        }

        private void UpdateActions()
        {
            Reward reward = this.GetCurrentlySelectedReward();

            // Equipping an Item
            if (this.ControllingPlayer.Input.GetButtonDown(RInput.Action.Submit))
            {
                ItemData itemData = reward as ItemData;

                if (itemData != null && itemData.IsEquippable)
                {
                    // EquippedItems is used as two slots, index 0 shown as the gun and index 1 as
                    // the gadget in UpdateGUI. The first null index is the first free slot, and -1
                    // means both are full.
                    int equipIndex = this.hero.EquippedItems.ToList().IndexOf(null);

                    // If there's an open slot
                    if (equipIndex >= 0)
                    {
                        // Equip
                        this.hero.EquipItem(itemData, equipIndex);
                    }
                    else
                    {
                        // If already equipped
                        if (this.hero.EquippedItems.Select(i => i.Data).Contains(itemData))
                        {
                            // Swap equips
                            var item0 = this.hero.EquippedItems[0];
                            // With both slots full and the selected item already in one, the two
                            // items trade places. Example: A in slot 0 and B in slot 1 becomes B
                            // in 0 and A in 1, whichever of them is selected.
                            this.hero.EquipItem(this.hero.EquippedItems[1].Data, 0);
                            this.hero.EquipItem(item0.Data, 1);
                        }
                        else
                        {
                            // An unequipped item chosen while both slots are full replaces
                            // whatever is in slot 0.
                            this.hero.EquipItem(itemData, 0);
                        }
                    }

                    // Returning here stops the widget branch below from handling the same Submit
                    // press.
                    return;
                }
            }

            // Equipping a Widget
            if (this.ControllingPlayer.Input.GetButtonDown(RInput.Action.Submit))
            {
                WidgetData widgetData = reward as WidgetData;

                if (widgetData != null && widgetData.IsEquippable)
                {
                    // Find the Matching widget
                    Widget widget = this.playerInventory.Widgets.SingleOrDefault(w => w.Data == widgetData);
                    // SingleOrDefault gives null when no inventory widget has this data and throws
                    // if more than one has it; the result goes to EquipWidget as is.
                    this.hero.EquipWidget(widget);
                }
            }
        }

        private void UpdateGUI()
        {
            Reward reward = this.GetCurrentlySelectedReward();

            this.UpdateGridViewWithEquippedIndicator(this.gadgetsGrid);

            this.UpdateWidgetPanelGUI();
            this.UpdateRobotPanelGUI();

            // The ?. means an empty slot passes null, which hides that icon.
            this.SetEquipGun(this.hero.EquippedItems[0]?.Data);
            this.SetEquipGadget(this.hero.EquippedItems[1]?.Data);
            this.SetEquipWidget(this.hero.EquippedWidget);

            this.SetEquipTipText();
            this.SetDescriptionText(reward);
            this.SetCurrencyValues();
        }

        private void Cancel()
        {
            this.Hide();
        }

        private void UpdateGridViewWithEquippedIndicator(ItemGridView gridview)
        {
            // Only active slots are checked. Slots with non-equippable rewards are skipped and
            // keep their marker as is, while empty slots have it turned off.
            var itemSlots = gridview.GetComponentsInChildrenPooled<RewardSlot>(false);

            foreach (var slot in itemSlots)
            {
                if (slot.Reward != null && !slot.Reward.IsEquippable)
                {
                    continue;
                }

                bool isEquipped = false;
                for (int i = 0; i < this.hero.EquippedItems.Length; i++)
                {
                    var item = this.hero.EquippedItems[i];
                    if (item != null && item.Data == slot.Reward)
                    {
                        isEquipped = true;
                    }
                }

                // Each slot needs a child named E with a Text; enabling it marks the slot's reward
                // as equipped.
                var equippedText = slot.transform.Find("E").GetComponent<Text>();
                equippedText.enabled = isEquipped;
            }

            ListPool.Free<RewardSlot>(itemSlots);
        }

        /// <summary>
        /// The Reward that is currently Selected.
        /// </summary>
        /// <returns>The currently selected reward.</returns>
        private Reward GetCurrentlySelectedReward()
        {
            // The first grid with a non-null selection wins, in the order gadgets, widgets,
            // robots.
            if (this.gadgetsGrid.CurrentlySelectedReward != null)
            {
                return this.gadgetsGrid.CurrentlySelectedReward;
            }
            else if (this.widgetsGrid.CurrentlySelectedReward != null)
            {
                return this.widgetsGrid.CurrentlySelectedReward;
            }
            else if (this.robotGrid.CurrentlySelectedReward != null)
            {
                return this.robotGrid.CurrentlySelectedReward;
            }

            return null;
        }

        private void UpdateRobotPanelGUI()
        {
            var saveData = ApplicationManager.Instance.CurrentSaveGameData;
            // && binds tighter than ||, so the panel shows when save data reports the companion
            // unlocked or when the hero currently has a companion.
            bool hasAcquiredCompanion = saveData != null && saveData.HasUnlockedCompanion || this.hero.Companion != null; // Have met companion
            this.robotPanel.gameObject.SetActive(hasAcquiredCompanion);
        }

        private void UpdateWidgetPanelGUI()
        {
            bool hasWidgetAmplifier = this.playerInventory.HasGearThatEnablesFunctionality(
                GearAttribute.GearEnabledFunctionality.Widgets);
            bool hasWidgetsToShow = this.playerInventory.Widgets.Length > 0;
            // The widgets panel appears when gear enables widgets or the inventory already holds
            // at least one widget.
            this.widgetsPanel.gameObject.SetActive(hasWidgetAmplifier || hasWidgetsToShow);
        }

        private void SetEquipGadget(Reward reward)
        {
            // The icon is found by name at GadgetDisplay/Icon under equipPanel. A null reward
            // disables the image and leaves its old sprite in place.
            var iconImage = this.equipPanel.Find("GadgetDisplay").Find("Icon").GetComponent<Image>();
            if (reward == null)
            {
                iconImage.enabled = false;
                return;
            }

            iconImage.enabled = true;
            iconImage.sprite = reward.RewardSprite;
        }

        private void SetEquipGun(Reward reward)
        {
            var iconImage = this.equipPanel.Find("GunDisplay").Find("Icon").GetComponent<Image>();
            if (reward == null)
            {
                iconImage.enabled = false;
                return;
            }

            iconImage.enabled = true;
            iconImage.sprite = reward.RewardSprite;
        }

        private void SetEquipWidget(Widget widget)
        {
            if (widget == null)
            {
                this.equippedWidgetIcon.enabled = false;
                return;
            }

            this.equippedWidgetIcon.enabled = true;
            this.equippedWidgetIcon.sprite = widget.Data.RewardSprite;
        }

        private void SetEquipTipText()
        {
            bool showGadgetTip = this.gadgetsGrid.CurrentlySelectedReward != null
                && this.gadgetsGrid.CurrentlySelectedReward.IsEquippable;

            // The widget tip appears only for an equippable widget that is not the one already
            // equipped.
            bool showWidgetTip = this.widgetsGrid.CurrentlySelectedReward != null
                && this.widgetsGrid.CurrentlySelectedReward.IsEquippable
                && this.widgetsGrid.CurrentlySelectedReward != this.hero.EquippedWidget?.Data;

            // Tips are shown and hidden through CanvasGroup alpha, so their objects stay active
            // and keep their layout.
            this.equipGadgetTip.GetComponent<CanvasGroup>().alpha = showGadgetTip ? 1f : 0f;
            this.equipWidgetTip.GetComponent<CanvasGroup>().alpha = showWidgetTip ? 1f : 0f;

            if (showGadgetTip)
            {
                // Only the gadget tip switches its wording between equip and swap.
                this.SetEquipSwapText();
            }
        }

        private void SetEquipSwapText()
        {
            bool isSelectedEquipped = false;
            // This runs only when the gadgets grid holds an equippable selection, and
            // GetCurrentlySelectedReward checks that grid first, so that equippable reward is what
            // is read here.
            var selectedReward = this.GetCurrentlySelectedReward();
            if (!selectedReward.IsEquippable)
            {
                isSelectedEquipped = true;
            }
            else
            {
                var selectedItemData = (ItemData)selectedReward;
                for (int i = 0; i < this.hero.EquippedItems.Length; i++)
                {
                    var item = this.hero.EquippedItems[i];
                    if (item != null && item.Data == selectedItemData)
                    {
                        isSelectedEquipped = true;
                    }
                }
            }

            // Example: with A equipped and A selected, the tooltip shows swapString; selecting an
            // unequipped C shows equipString.
            this.equipGadgetTip.Find("Tooltip").GetComponent<PatternedText>().GameString
                = isSelectedEquipped ? this.swapString : this.equipString;
        }

        private void SetDescriptionText(Reward reward)
        {
            Transform nameObject = this.descriptionPanel.Find("Text Group").Find("Name Text");
            Transform descriptionObject = this.descriptionPanel.Find("Text Group").Find("Description Text");

            string rewardName = string.Empty;
            string description = string.Empty;
            if (reward != null)
            {
                rewardName = reward.DisplayName.GetFormattedString();

                // Inventions get a name suffix based on their progress in the inventory, either
                // Schematic or Prototype; any other progress adds no suffix.
                if (reward is InventionData)
                {
                    var invention = this.playerInventory.GetInventionProgress((InventionData)reward);
                    if (invention == Invention.Progress.Schematic)
                    {
                        rewardName += " (Schematic)";
                    }
                    else if (invention == Invention.Progress.Prototyped)
                    {
                        rewardName += " (Prototype)";
                    }
                }

                description = reward.DescriptionText.GetFormattedString();
            }

            nameObject.GetComponent<TextMeshProUGUI>().text = rewardName;
            descriptionObject.GetComponent<TextMeshProUGUI>().text = description;
        }

        private void SetCurrencyValues()
        {
            // The RutNut count comes from counting the RutNut part from ItemLibrary within the
            // inventory's Parts, and it is recomputed every frame.
            var numRutNuts = ArrayExtensions.CountOf(this.playerInventory.Parts, ItemLibrary.Instance.GetPart(PartID.RutNut));
            this.hackRutNutText.text = numRutNuts.ToString();
        }

        private void OnGadgetClicked(int index)
        {
        }

        private void PopulateInventorySlots()
        {
            // Gadgets and robots are filled through SetRewards, while widgets use
            // PopulateWithInventory.
            this.gadgetsGrid.SetRewards(playerInventory);
            this.robotGrid.SetRewards(playerInventory);
            this.widgetsGrid.PopulateWithInventory(playerInventory);
        }
    }
}
