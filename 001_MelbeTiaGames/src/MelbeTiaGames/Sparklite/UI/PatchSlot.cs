/*
 * Shows one patch in a grid cell. The icon and highlight frame are sized in whole cells, so a
 * patch several cells wide spans them. Sizes are multiples of the slot's own rect width.
 */
namespace MelbeTiaGames.Sparklite.UI
{
	using MelbeTiaGames.Tools;
	using UnityEngine;
	using UnityEngine.UI;

	public class PatchSlot : RewardSlot
	{
		[Header("Patch Slot")]
		[NotNull]
		[SerializeField]
		[Tooltip("Reference to the Image that displays the highlighted slot image.")]
		private Image slotHighlightComponent;

		private bool isHighlighted;

		public bool IsHighlighted
		{
			get
			{
				return this.isHighlighted;
			}

			set
			{
				// Redraws only when the value actually changes.
				if (this.isHighlighted != value)
				{
					this.isHighlighted = value;
					this.RefreshView();
				}
			}
		}

		public bool IsEmptyPatch { get { return this.Patch == ItemLibrary.Instance.EmptyPatch; } }

		/// <summary>
		/// Example: a 2x1 size in a 32-wide slot gives a 64x32 rect.
		/// </summary>
		public Vector2Int IconSize { set { this.iconComponent.rectTransform.sizeDelta = value * (this.PixelWidth * Vector2.one); } }
		public Vector2Int SelectionFrameSize { set { this.slotHighlightComponent.rectTransform.sizeDelta = value * (this.PixelWidth * Vector2.one); } }
		public Patch Patch { get { return this.Reward as Patch; } }
		private float PixelWidth { get { return (this.transform as RectTransform).sizeDelta.x; } }

		protected override void RefreshSlotImage()
		{
			this.transform.localScale = Vector3.one;
			// The icon is hidden for no reward or the empty placeholder. It is resized to the
			// patch's cells only when the slot is equipped.
			if (this.Reward == null
				|| this.IsEmptyPatch)
			{
				this.iconComponent.enabled = false;
			}
			else
			{
				this.iconComponent.enabled = true;
				this.iconComponent.sprite = this.GetRewardSprite();
				if (this.IsEquipped)
				{
					this.IconSize = this.Patch.PatchSize;
				}
			}
		}
	}
}
