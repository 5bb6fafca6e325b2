/*
 * Asks for a purchase without an Interactable: the caller passes the title, prompt, description,
 * an optional cost and a disabled flag. ShowPurchaseable stores the player and callback, fills in
 * the texts, hides the cost view when no amount is given, and shows the dialog. Update, gated the
 * same way as PurchaseDialog, hides on cancel; on submit it runs the callback and hides, unless
 * the prompt is Disabled. This dialog charges no currency itself.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Similar to PurchaseDialog, this shows configurable UI and asks for a purchase.
    /// Unlike PurchaseDialog, this doesn't take an Interactable, but instead can just accept a config or default values.
    /// </summary>
    public sealed class PurchaseDialogItemless : UIWidget
    {
        /// <summary>
        /// Unlike the other references, this one carries no NotNull attribute, yet Show calls its
        /// Show every time.
        /// </summary>
        [Header("UI References")]
        [SerializeField]
        private UIWidget titleTextContainer;

        [SerializeField]
        [NotNull]
        private PatternedText titleText;

        [SerializeField]
        [NotNull]
        private CurrencyView costView;

        [SerializeField]
        [NotNull]
        [Tooltip("Holds the Interactable's interact prompt")]
        private PatternedText purchasePromptText;

        [SerializeField]
        [NotNull]
        [Tooltip("Holds the Interactable's description")]
        private PatternedText descriptionText;

        [Tooltip("Event callback when this dialog is shown")]
        public UnityEvent OnShown;

        [Tooltip("Event callback when this dialog is hidden")]
        public UnityEvent OnHidden;

        /// <summary>
        /// Gets or sets the reward purchase callback.
        /// </summary>
        public UnityAction PurchaseCallback
        {
            get; set;
        }

        public override DG.Tweening.Sequence Show()
        {
            // The title container is shown before OnShown fires and before the base show sequence
            // starts.
            this.titleTextContainer.Show();
            this.OnShown.Invoke();
            return base.Show();
        }

        public override DG.Tweening.Sequence Hide()
        {
            // There is no interactable to release here; clearing the player is enough to stop
            // Update from handling input.
            this.controllingPlayer = null;

            this.OnHidden.Invoke();
            return base.Hide();
        }

        public void ShowPurchaseable(
            GameStringInfo title,
            GameStringInfo prompt,
            GameStringInfo description,
            CurrencyAmount requiredCurrencyAmount,
            bool disabled,
            Player controllingPlayer,
            UnityAction purchaseCallback)
        {
            this.controllingPlayer = controllingPlayer;
            this.PurchaseCallback = purchaseCallback;

            this.purchasePromptText.GameString = prompt;
            // The disabled flag is stored only as the prompt's selection state, and Update reads
            // it back from there.
            this.purchasePromptText.State = disabled ? PatternedText.SelectionState.Disabled : PatternedText.SelectionState.Normal;
            this.titleText.GameString = title;
            this.descriptionText.GameString = description;

            // A null amount hides the cost view and leaves its old currency and value untouched; a
            // non-null amount activates the view and sets both.
            this.costView.gameObject.SetActive(requiredCurrencyAmount != null);
            if (requiredCurrencyAmount != null)
            {
                this.costView.CurrencyCategory = requiredCurrencyAmount.Currency;
                this.costView.SetValue(requiredCurrencyAmount.Amount);
            }

            this.Show();
        }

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
                // Submit is ignored while the prompt is Disabled, so the callback never runs and
                // the dialog stays open.
                if (this.purchasePromptText.State == PatternedText.SelectionState.Disabled)
                {
                    return;
                }

                // The callback is the only effect of a submit; no cost is checked or charged here.
                if (this.PurchaseCallback != null)
                {
                    this.PurchaseCallback();
                }

                this.Hide();
            }
        }
    }
}
