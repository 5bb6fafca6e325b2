/*
 * Shows an equipped widget's icon and a circular charge meter. Show and Hide pass straight through
 * to the UIWidget base animations, and callers refresh the display through UpdateView.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MelbeTiaGames.Tools;

namespace MelbeTiaGames.Sparklite.UI
{
    public sealed class WidgetUseView : UIWidget
    {
        [Header("Widget Use View")]
        [NotNull, SerializeField, Tooltip("Reference to the Widget icon Image.")]
        private Image widgetIcon;

        [NotNull, SerializeField, Tooltip("Reference to the circle charge Image.")]
        private Image circleImage;

        private Vector2 positionForPurchase;

        private bool didInteractionOccur;

        public override Sequence Show()
        {
            var seq = base.Show();

            return seq;
        }

        public override Sequence Hide()
        {
            return base.Hide();
        }

        /// <summary>
        /// chargePercent is written straight into Image.fillAmount, which Unity clamps to 0–1, so
        /// half charge is 0.5, not 50.
        /// </summary>
        public void UpdateView(Widget widget, float chargePercent)
        {
            this.widgetIcon.sprite = widget.Data.RewardSprite;
            this.circleImage.fillAmount = chargePercent;
        }
    }
}
