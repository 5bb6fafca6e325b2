/*
 * Shows the name bar, cost and interact prompt for whatever the player can currently interact
 * with, and moves that bar up to head the purchase dialog while the dialog is open.
 * ShowInteractable clears the purchase flag and fills the widgets. The dialog's OnShown and
 * OnHidden events, hooked up in LateInitialize, tween the bar and hide the button, then bring both
 * back on close unless a purchase was reported through the dialog's PurchaseCallback.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public sealed class InteractView : RBMonoBehaviour
    {
        [Header("UI References")]
        [NotNull]
        [SerializeField]
        [Tooltip("The bar that displays an Interactable's name and cost")]
        private UIWidget interactableDisplay;

        [NotNull]
        [SerializeField]
        private UIWidget interactButton;

        [NotNull]
        [SerializeField]
        [Tooltip("Holds the Interactable's display name")]
        private PatternedText nameText;

        [NotNull]
        [SerializeField]
        [Tooltip("Holds the Interactable's corner interact prompt")]
        private PatternedText promptText;

        [NotNull]
        [SerializeField]
        [Tooltip("Holds the Interactable's cost")]
        private CurrencyView costView;

        [NotNull]
        [SerializeField]
        [Tooltip("Ref to the PurchaseDialog")]
        private PurchaseDialog purchaseDialog;

        [Space]
        [SerializeField]
        [Tooltip("Duration of the tween when moving to be the header of the Purchase Dialog.")]
        private float purchaseDialogTweenDuration;

        private Vector2 positionForPurchase;

        /// <summary>
        /// Cleared by every ShowInteractable and set when the purchase dialog reports a purchase;
        /// HandlePurchaseDialogHidden reads it to decide whether the bar and button return.
        /// </summary>
        private bool didInteractionOccur;

        protected override void LateInitialize()
        {
            // The listeners are added only when a dialog is assigned, so without one the bar never
            // moves and is never restored on dialog close.
            if (this.purchaseDialog != null)
            {
                this.purchaseDialog.OnShown.AddListener(this.HandlePurchaseDialogShown);
                this.purchaseDialog.OnHidden.AddListener(this.HandlePurchaseDialogHidden);
            }

            base.LateInitialize();
        }

        public void ShowInteractable(GameStringInfo displayString, GameStringInfo prompt, CurrencyAmount cost)
        {
            this.didInteractionOccur = false;

            if (displayString == null)
            {
                // Null display implies no GameString and implies the whole thing is empty
                this.interactableDisplay.Hide();
                this.nameText.GameString = null;
            }
            else
            {
                this.interactableDisplay.Show();
                this.nameText.GameString = displayString;

                // Cost is only handled when a name is shown; with a null display string the cost
                // view keeps whatever active state it had.
                if (cost != null)
                {
                    this.costView.gameObject.SetActive(true);
                    this.costView.CurrencyCategory = cost.Currency;
                    this.costView.SetValue(cost.Amount);
                }
                else
                {
                    this.costView.gameObject.SetActive(false);
                }
            }

            // An empty prompt hides the button at once without animating, while any other prompt
            // uses the normal Show and sets the prompt text.
            if (prompt.Equals(GameStringInfo.Empty))
            {
                this.interactButton.HideImmediately();
            }
            else
            {
                this.interactButton.Show();
                this.promptText.GameString = prompt;
            }
        }

        public void Hide()
        {
            this.interactableDisplay.Hide();
            this.interactButton.Hide();
        }

        public void HandlePurchaseDialogShown()
        {
            var displayBarHeight = this.nameText.GetExpectedComponent<RectTransform>().rect.height;
            // Example: with a dialog 300 units tall and a 40-unit name bar, the anchored Y tweens
            // to 300 - 20 = 280. SetUpdate(true) runs the tween on unscaled time, so it still
            // plays while time scale is zero.
            this.interactableDisplay.RectTransform.DOAnchorPosY(
                this.purchaseDialog.RectTransform.rect.height - (displayBarHeight / 2), this.purchaseDialogTweenDuration)
                .SetUpdate(true);
            this.interactButton.Hide();

            // Listen to Purchase if occurred
            this.purchaseDialog.PurchaseCallback += () =>
            {
                // A purchase marks the interaction as done, which keeps the bar and button hidden
                // after the dialog closes.
                didInteractionOccur = true;
            };
        }

        public void HandlePurchaseDialogHidden()
        {
            if (!didInteractionOccur)
            {
                // The name bar returns only if ShowInteractable last set a name, while the button
                // returns in either case.
                if (this.nameText.GameString != null)
                {
                    this.interactableDisplay.Show();
                }

                this.interactButton.Show();
            }
        }
    }
}
