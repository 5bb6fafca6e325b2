/*
 * Displays one augment slot: the assigned augment's icon, a "rank / max" count, a grey tint unless
 * unlocked, and the locked icon when locked. Callers change the rank or the unlock state, and each
 * setter, like LateInitialize, redraws the slot through RefreshView. When no augment is assigned,
 * RefreshView makes the whole slot transparent through its CanvasGroup and turns its Selectable
 * off.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
	public class AugmentSkillSlotWidget : RBMonoBehaviour
	{
		[SerializeField]
		[NotNull]
		[Tooltip("Reference to the icon to use when the slot is locked.")]
		private Sprite lockedIcon;

		[Header("UI References")]
		[SerializeField]
		[NotNull]
		[Tooltip("Reference to the slot's Image widget that displays the skill image.")]
		private Image slotBackground;

		[SerializeField]
		[NotNull]
		[Tooltip("Reference to the Image that displays the reward Icon")]
		private Image iconComponent;

		[SerializeField]
		[NotNull]
		[Tooltip("Reference to the skill count widget")]
		private Text skillCountLabel;

		[Header("Config")]
		[SerializeField]
		private AugmentInfo augment;

		/// <summary>
		/// Kept between 0 and the augment's MaxRanks by SetCurrentSkillLevel.
		/// </summary>
		private int currentRank;

		/// <summary>
		/// Starts as Unlocked, so a slot that is never configured is drawn in full white.
		/// </summary>
		private Unlockedness unlockedness = Unlockedness.Unlocked;

		public enum Unlockedness
		{
			Unlocked,
			VisibleOnly,
			Locked,
		}

		public AugmentInfo Augment
		{
			get
			{
				return this.augment;
			}
		}

		public bool IsEmpty
		{
			get
			{
				return this.Augment == null;
			}
		}

		public int CurrentRank
		{
			get
			{
				return this.currentRank;
			}
		}

		public bool IsMaxed
		{
			get
			{
				// Needs an assigned augment. With MaxRanks 3 this is true only at rank 3, because
				// the setter clamps any higher value down to 3.
				return this.CurrentRank == this.Augment.MaxRanks;
			}
		}

		public Unlockedness UnlockednessState
		{
			get
			{
				return this.unlockedness;
			}
		}

		public void SetCurrentSkillLevel(int level)
		{
			// Clamping example: with MaxRanks 3, a level of 5 stores 3 and a level of -1 stores 0.
			this.currentRank = Mathf.Clamp(level, 0, this.Augment.MaxRanks);
			this.RefreshView();
		}

		public void SetUnlockedness(Unlockedness unlockedness)
		{
			this.unlockedness = unlockedness;
			this.RefreshView();
		}

		protected override void LateInitialize()
		{
			base.LateInitialize();
			this.RefreshView();
		}

		private void RefreshView()
		{
			// An empty slot is faded to alpha 0 and its GameObject stays active.
			var alpha = this.IsEmpty ? 0.0f : 1.0f;
			this.GetComponent<CanvasGroup>().alpha = alpha;

			// Reconfigure colors
			var graphicColor = (this.UnlockednessState == Unlockedness.Unlocked) ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
            // Each child Image returned by the pooled lookup is tinted white when unlocked and mid
            // grey for VisibleOnly and Locked. The pooled list is then handed back to ListPool.
            var graphics = this.GetComponentsInChildrenPooled<Image>(false);
            foreach (var graphic in graphics)
            {
                graphic.color = graphicColor;
            }

            ListPool.Free(graphics);

			this.RefreshSlotImage();
			this.RefreshSlotLabel();

			this.GetExpectedComponent<Selectable>().interactable = !this.IsEmpty;
		}

		private void RefreshSlotImage()
		{
			Sprite icon = null;
			// Locked takes priority over the augment, so a locked slot shows lockedIcon even when
			// an augment is assigned.
			if (this.UnlockednessState == Unlockedness.Locked)
			{
				icon = this.lockedIcon;
			}
			else
			{
				if (!this.IsEmpty)
				{
					icon = this.Augment.Icon;
				}
				else
				{
					icon = null;
				}
			}
			this.iconComponent.sprite = icon;
			// SetNativeSize resizes the Image to whichever sprite was chosen above.
			this.iconComponent.SetNativeSize();
		}

		private void RefreshSlotLabel()
		{
			string labelText = string.Empty;

			// The count is blank for empty or locked slots. VisibleOnly still shows it, for
			// example "2 / 3".
			if (this.IsEmpty || this.UnlockednessState == Unlockedness.Locked)
			{
				labelText = string.Empty;
			}
			else
			{
				labelText = string.Format("{0} / {1}", this.CurrentRank, this.Augment.MaxRanks);
			}

			this.skillCountLabel.text = labelText;
		}
	}
}
