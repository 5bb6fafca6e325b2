/*
 * Shows the count and icon for one currency category on the UI. The count lives as text in either
 * a TextMeshPro label or a PatternedText widget, picked by useLegacyText, and Value and SetValue
 * parse that text back into an int. SetValue punches the scale when the number changes, unless
 * doNotTweenCurrency is set. ShowCurrencyBriefly fades the widget out after displayTime and then
 * deactivates it, unless displayTime is zero or less. The icon follows the category's HUDIcon on
 * LateInitialize, in the editor through OnValidate, and whenever CurrencyCategory is set.
 */
using DG.Tweening;
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    public class CurrencyView : RBMonoBehaviour
    {
        [BackingFieldTooltip]
        [SerializeField]
        private Currency currencyCategory;

        [SerializeField]
        [Tooltip("LeftJustify the currency view to text and icon.")]
        private bool leftJustify;

        [SerializeField]
        [Tooltip("Flag that prevents the currency from tweening when set")]
        private bool doNotTweenCurrency;

        [SerializeField]
        [Tooltip("Amount of time to display the widget when currency is set.")]
        private float displayTime;

        [Header("Widget references")]
        [Tooltip("The Patterned Text widget for the currency count. Uses this first, before legacyTextCountText.")]
        [SerializeField]
        private PatternedText countText;

        [SerializeField]
        private bool useLegacyText;

        [Tooltip("The Legacty Text widget for the currency count.")]
        [SerializeField]
        [ConditionalShow("useLegacyText")]
        private TextMeshProUGUI legacyTextCountText;

        [Tooltip ("The Image widget for the Icon.")]
        [SerializeField]
        [NotNull]
        private Image icon;

        private bool isHiding;
        private Tween hideTween;

        private string CountText
        {
            get
            {
                return this.useLegacyText ? this.legacyTextCountText.text : this.countText.CurrString;
            }
        }

        /// <summary>
        /// Throws if the shown text is empty or is not an integer, since int.Parse gets no fallback
        /// here.
        /// </summary>
        public int Value
        {
            get
            {
                return int.Parse(this.CountText);
            }
        }

        public Currency CurrencyCategory
        {
            get
            {
                return this.currencyCategory;
            }

            set
            {
                this.currencyCategory = value;
                this.RefreshIcon();
            }
        }

        public bool AlwaysShow
        {
            get
            {
                // A displayTime of zero or less means the widget is never faded or hidden by
                // ShowCurrencyBriefly.
                return this.displayTime <= 0.0f;
            }
        }

        public void SetValue(int newValue)
        {
            // Empty text counts as 0, so setting 5 on a blank label punches, while setting 0 on a
            // blank label does not.
            int currentValue = int.Parse(this.CountText != string.Empty ? this.CountText : "0");
            if (this.useLegacyText)
            {
                this.legacyTextCountText.text = newValue.ToString();
            }
            else
            {
                this.countText.SetText(newValue.ToString());
            }

            if (currentValue != newValue && !this.doNotTweenCurrency)
            {
                // Scale is reset and running transform tweens are killed first, so an interrupted
                // punch cannot leave the widget at a drifted scale.
                this.transform.localScale = Vector3.one;
                this.transform.DOKill();
                // Punch of 0.2 on each axis over 0.1 seconds.
                this.transform.DOPunchScale(Vector3.one * 0.2f, 0.1f);
            }
        }

        public void ShowCurrencyBriefly()
        {
            this.gameObject.SetActive(true);
            if (!this.AlwaysShow)
            {
                // Killing the previous fade restarts the countdown, so repeated calls keep the
                // widget visible until displayTime after the last call.
                if (this.hideTween != null)
                {
                    this.hideTween.Kill();
                }

                CanvasGroup canvasGroup = this.GetExpectedComponent<CanvasGroup>();
                // Alpha is reset to 1 so a partly faded widget is fully visible again.
                canvasGroup.alpha = 1.0f;
                this.hideTween = canvasGroup.DOFade(0.0f, 0.3f);
                this.hideTween.SetDelay(this.displayTime);
                this.hideTween.OnComplete(this.Deactivate);

                // Places the widget second to last among its siblings; with 5 children it gets
                // index 3.
                this.transform.SetSiblingIndex(this.transform.parent.childCount - 2);
            }
        }

        protected override void LateInitialize()
        {
            base.LateInitialize();
            this.RefreshView();
        }

        private void Deactivate()
        {
            this.gameObject.SetActive(false);
        }

        private void RefreshView()
        {
            this.RefreshIcon();
        }

        private void RefreshIcon()
        {
            if (this.icon != null)
            {
                // A null category clears the sprite.
                this.icon.sprite = this.CurrencyCategory?.HUDIcon;
            }
        }

        private void OnValidate()
        {
            this.RefreshView();
        }
    }
}
