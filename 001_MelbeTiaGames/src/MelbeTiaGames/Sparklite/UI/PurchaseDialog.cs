/*
 * Shows a purchase prompt for an Interactable. ShowPurchaseable stores the item, user, player and
 * callback, fills in the texts, and shows the prompt as Disabled when the user cannot pay. Update
 * reads input only when no tween is running and a controlling player is set: cancel hides the
 * dialog, and submit charges the cost, runs the callback and hides it. Hide ends the user's
 * interaction and clears the player, which stops Update from reading input.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// UI that gets bound based on the interaction with an Interactable.
    /// This shows the purchase prompt and handles person pressing cancel/purchase.
    /// </summary>
    public sealed class PurchaseDialog : UIWidget
    {
        [Header("UI References")]
        [SerializeField]
        [NotNull]
        [Tooltip("Holds the Interactable's interact prompt")]
        private PatternedText purchasePromptText;

        [SerializeField]
        [NotNull]
        [Tooltip("Holds the Interactable's description")]
        private PatternedText descriptionText;

        private Interactable currentItem;
        private InteractableUser currentUser;

        [Tooltip("Event callback when this dialog is shown")]
        public UnityEvent OnShown;

        [Tooltip("Event callback when this dialog is hidden")]
        public UnityEvent OnHidden;

        /// <summary>
        /// Gets or sets the reward purchase callback.
        /// </summary>
        public UnityAction PurchaseCallback { get; set; }

        public override DG.Tweening.Sequence Show()
        {
            this.OnShown.Invoke();
            return base.Show();
        }

        public override DG.Tweening.Sequence Hide()
        {
            // Relies on ShowPurchaseable having set currentUser; calling Hide before any
            // ShowPurchaseable leaves it null.
            this.currentUser.StopUsingCurrentInteractable();
            this.controllingPlayer = null;

            this.OnHidden.Invoke();
            return base.Hide();
        }

        /// <summary>
        /// Shows this widget with Interactable item
        /// </summary>
        public void ShowPurchaseable(Interactable item, InteractableUser user, Player controllingPlayer, UnityAction purchaseCallback)
        {
            this.currentItem = item;
            this.currentUser = user;
            this.controllingPlayer = controllingPlayer;
            this.PurchaseCallback = purchaseCallback;

            this.purchasePromptText.GameString = item.InteractPrompt;
            // The Disabled state is only visual and is set once, when the dialog is shown.
            this.purchasePromptText.State = item.UserCanPayCost(user) ? PatternedText.SelectionState.Normal : PatternedText.SelectionState.Disabled;
            this.descriptionText.GameString = item.DisplayInfo.Description;

            this.Show();
        }

        /// <summary>
        /// Ticks this dialog
        /// </summary>
        private void Update()
        {
            if (this.IsTweening || this.controllingPlayer == null)
            {
                return;
            }

            // Handle input by Exiting or selecting the option
            if (this.controllingPlayer.Input.GetButtonDown((int)RewiredConsts.Action.UI_Cancel))
            {
                this.Hide();
            }
            else if (this.controllingPlayer.Input.GetButtonDown((int)RewiredConsts.Action.UI_Submit))
            {
                // Affordability is checked again on submit; when the user cannot pay, the press is
                // ignored and the dialog stays open.
                if (!this.currentItem.UserCanPayCost(this.currentUser))
                {
                    return;
                }

                // The cost is charged before the callback runs and before the dialog hides.
                this.currentItem.ChargeUserCost(this.currentUser);

                if (this.PurchaseCallback != null)
                {
                    this.PurchaseCallback();
                }

                this.Hide();
            }
        }
    }
}
