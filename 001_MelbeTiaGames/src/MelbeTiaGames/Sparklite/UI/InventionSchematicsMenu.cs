/*
 * Dialog where the hero turns a schematic into an invention by paying its currency cost. Show
 * caches the controlling player's inventory, fills the schematic grid from it and hides the HUD
 * interact prompt before running the base dialog show. Each frame, Update reads Cancel and Submit
 * input, tries the invention for the selected reward, and refreshes the name, description, costs
 * and Invent button for that reward. TryInventItem and CanAffordInvention both use the inventory
 * cached by Show, so Show has to run before Update handles input.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using UnityEngine;
    using System.Collections.Generic;
    using System;
    using DG.Tweening;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using TMPro;
    using MelbeTiaGames.Tools;

    /// <summary>
    /// UI that allows the Hero to Invent using Schematics.
    /// </summary>
    public class InventionSchematicsMenu : UIDialog
    {
        /// <summary>
        /// Cost text uses this color when every cost is affordable, and DisabledTextColor when any
        /// single cost is not.
        /// </summary>
        [SerializeField]
        private Color EnabledTextColor = new Color32(236, 237, 157, 255);
        [SerializeField]
        private Color DisabledTextColor = Color.grey;

        [Header("Invention Schematics Menu")]
        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Schematics Grid")]
        private ItemGridView schematicsGrid;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Invent prompt.")]
        private RectTransform inventButton;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the currently selected schematic name text.")]
        private TextMeshProUGUI selectionNameText;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the currently selected schematic description.")]
        private TextMeshProUGUI selectionDescriptionText;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the currency cost of the schematic")]
        private CurrencyView currencyAmount;

        [NotNull]
        [SerializeField]
        [Tooltip("The GameString to use for the Description text when there's nothing to show.")]
        private GameStringInfo emptyDescriptionText;

        /// <summary>
        /// Cost values and cost text colors are both found through the currency view's own
        /// transform.
        /// </summary>
        private Transform CostGroup => this.currencyAmount.transform;

        private Inventory playerInventory;

        public override Sequence Show()
        {
            this.playerInventory = ControllingPlayer.PlayerObject.GetExpectedComponent<InventoryUser>().Inventory;

            this.PopulateInventorySlots();

            var hud = LevelManager.Instance.SpawnedHUD as HUD;
            if (hud != null)
            {
                hud.HideInteractPrompt();
            }

            return base.Show();
        }

        protected override Selectable GetFirstSelectedObject()
        {
            return this.schematicsGrid.GetFirstFocusableSlot();
        }

        private void Update()
        {
            // Cancel is checked first and returns, so pressing Cancel and Submit on the same frame
            // never invents anything.
            if (this.ControllingPlayer.Input.GetButtonDown(RInput.Action.Cancel))
            {
                this.Hide();
                return;
            }

            Reward reward = this.schematicsGrid.CurrentlySelectedReward;

            if (this.ControllingPlayer.Input.GetButtonDown(RInput.Action.Submit))
            {
                // After a successful invention the dialog starts hiding, but the text and cost
                // refresh below still runs this frame for the same reward.
                if (this.TryInventItem(reward))
                {
                    this.Hide();
                }
            }

            this.SetDescriptionText(reward);
            this.SetInventCosts(reward);

            // Only show Invent button when we can actually invent
            if (reward is Schematic)
            {
                // The Invent button shows, and the costs take the enabled color, only when every
                // listed cost is covered.
                bool canAfford = this.CanAffordInvention(reward as Schematic);
                this.inventButton.gameObject.SetActive(canAfford);

                // Colorize costs
                var costTexts = this.CostGroup.GetComponentsInChildrenPooled<TextMeshProUGUI>(false);
                foreach (var costText in costTexts)
                {
                    costText.color = canAfford ? this.EnabledTextColor : this.DisabledTextColor;
                }

                ListPool.Free<TextMeshProUGUI>(costTexts);
            }
            else
            {
                this.inventButton.gameObject.SetActive(false);
            }
        }

        private void Cancel()
        {
            this.Hide();
        }

        private void SetDescriptionText(Reward reward)
        {
            string rewardName = string.Empty;
            string description = string.Empty;
            // With no selection the name text is hidden and the description falls back to
            // emptyDescriptionText.
            bool hasReward = reward != null;
            if (hasReward)
            {
                rewardName = reward.DisplayName.GetFormattedString();
                description = reward.DescriptionText.GetFormattedString();
            }
            else
            {
                description = this.emptyDescriptionText.GetFormattedString();
            }

            this.selectionNameText.gameObject.SetActive(hasReward);
            this.selectionNameText.text = rewardName;
            this.selectionDescriptionText.text = description;
        }

        private void SetInventCosts(Reward reward)
        {
            if (reward != null && reward is Schematic)
            {
                List<CurrencyAmount> costs = ((Schematic)reward).InventionData.InventCurrencyCost;
                // Passing true includes inactive CurrencyViews. Each view whose currency appears
                // in the schematic's cost list gets that amount, and a view with no matching cost
                // keeps its previous value.
                List<CurrencyView> costViews = this.CostGroup.GetComponentsInChildrenPooled<CurrencyView>(
                    true);
                foreach (var costView in costViews)
                {
                    // Find returns the first entry with a matching currency, so a repeated
                    // currency shows only its first amount. Example: costs [A:5, B:3] with views
                    // for A and C set A to 5 and leave C unchanged.
                    var cumulativeCost = costs.Find(ca => ca.Currency == costView.CurrencyCategory);
                    if (cumulativeCost != null)
                    {
                        // The cost group is activated when any view matches; if none match, it
                        // stays as it was.
                        this.currencyAmount.gameObject.SetActive(true);
                        costView.SetValue(cumulativeCost.Amount);
                    }
                }

                ListPool.Free<CurrencyView>(costViews);
            }
            else
            {
                // The cost group is hidden for a null reward and for any reward that is not a
                // Schematic.
                this.currencyAmount.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true if the Item was Invented, false if it could not be.
        /// </summary>
        /// <returns><c>true</c>, if item was unlocked, <c>false</c> otherwise.</returns>
        private bool TryInventItem(Reward reward)
        {
            var schematic = reward as Schematic;
            // Affordability is checked against all costs before any currency is removed, so a
            // failed attempt leaves the inventory unchanged.
            if (schematic != null && this.CanAffordInvention(schematic))
            {
                // Remove Invent costs
                foreach (var cost in schematic.InventionData.InventCurrencyCost)
                {
                    this.playerInventory.RemoveCurrencyAmount(cost);
                }

                // Remove Schematic
                this.playerInventory.RemoveSchematic(schematic);

                // Advance invention
                this.playerInventory.AddInvention(
                    schematic.InventionData, Invention.Progress.Prototyped);

                // Listeners receive the schematic and its invention data only after the inventory
                // has been updated.
                this.NotificationListeners.SendMessageToAll(
                    new Notify.ItemInvented() { Schematic = schematic, InventedItem = schematic.InventionData });

                return true;
            }

            return false;
        }

        private bool CanAffordInvention(Schematic schematic)
        {
            // Check if currencies give enough to pay for invention
            foreach (var amount in schematic.InventionData.InventCurrencyCost)
            {
                // Each cost entry is compared on its own, so a currency listed twice is checked
                // against the full balance each time, not against the sum. Example: holding 10
                // against a cost of 12 returns false at once, and an empty cost list returns true.
                if (this.playerInventory.GetAmountOfCurrency(amount.Currency) < amount.Amount)
                {
                    return false;
                }
            }

            return true;
        }

        private void PopulateInventorySlots()
        {
            this.schematicsGrid.PopulateWithInventory(this.playerInventory);
        }

        [Serializable]
        public class InventionEvent : UnityEvent<List<Part>>
        {
        }

        public static class Notify
        {
            /// <summary>
            /// Payload sent to NotificationListeners after an invention; InventedItem carries the
            /// schematic's InventionData.
            /// </summary>
            public struct ItemInvented
            {
                public Schematic Schematic;
                public Reward InventedItem;
            }
        }
    }
}
