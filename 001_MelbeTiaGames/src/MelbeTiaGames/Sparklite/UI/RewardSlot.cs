namespace MelbeTiaGames.Sparklite.UI
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// One slot of an <see cref="ItemGridView"/>: a button showing a reward's icon, and a count
    /// when it holds more than one.
    /// </summary>
    [RequireComponent(typeof(ButtonWithSelectCallbacks))]
    public class RewardSlot : RBMonoBehaviour
    {
        [Header("Reward Slot")]
        [SerializeField]
        [Tooltip("The Image that shows the reward's icon.")]
        protected Image iconComponent;

        [SerializeField]
        [Tooltip("The Image of the slot's frame.")]
        private Image slotComponent;

        [SerializeField]
        [Tooltip("Optional text showing the count when it is above one.")]
        private Text amountText;

        private ButtonWithSelectCallbacks button;
        private int amount;
        private bool isSelectable = true;
        private bool isEquipped;

        /// <summary>
        /// Gets the reward shown, or null for an empty slot.
        /// </summary>
        public Reward Reward { get; private set; }

        /// <summary>
        /// Gets whether the slot holds no reward.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.Reward == null; }
        }

        /// <summary>
        /// Gets the slot's button.
        /// </summary>
        public ButtonWithSelectCallbacks Button
        {
            get
            {
                if (this.button == null)
                {
                    this.button = this.GetComponent<ButtonWithSelectCallbacks>();
                }

                return this.button;
            }
        }

        /// <summary>
        /// Gets or sets whether the slot's button can be selected and used.
        /// </summary>
        public bool IsSelectable
        {
            get
            {
                return this.isSelectable;
            }

            set
            {
                this.isSelectable = value;
                this.RefreshView();
            }
        }

        /// <summary>
        /// Gets or sets whether the slot shows an equipped reward.
        /// </summary>
        public bool IsEquipped
        {
            get
            {
                return this.isEquipped;
            }

            set
            {
                this.isEquipped = value;
                this.RefreshView();
            }
        }

        /// <summary>
        /// Gets whether the slot's button is the current selection.
        /// </summary>
        public bool IsSelected
        {
            get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == this.gameObject; }
        }

        /// <summary>
        /// Gets the Image of the slot's frame.
        /// </summary>
        protected Image SlotComponent
        {
            get { return this.slotComponent; }
        }

        /// <summary>
        /// Shows <paramref name="reward"/> (null empties the slot) with a count of
        /// <paramref name="amount"/>.
        /// </summary>
        public void SetReward(Reward reward, int amount)
        {
            this.Reward = reward;
            this.amount = amount;
            this.RefreshView();
        }

        /// <summary>
        /// Shows or hides the whole slot.
        /// </summary>
        public void SetVisible(bool visible)
        {
            this.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Gets the sprite the icon shows.
        /// </summary>
        /// <returns>The reward's sprite, or null for an empty slot.</returns>
        protected virtual Sprite GetRewardSprite()
        {
            return this.IsEmpty ? null : this.Reward.RewardSprite;
        }

        /// <summary>
        /// Redraws the slot from its reward, count and flags.
        /// </summary>
        protected virtual void RefreshView()
        {
            this.RefreshSlotImage();
            if (this.amountText != null)
            {
                this.amountText.text = !this.IsEmpty && this.amount > 1 ? this.amount.ToString() : string.Empty;
            }

            this.Button.interactable = this.isSelectable;
        }

        /// <summary>
        /// Redraws the icon.
        /// </summary>
        protected virtual void RefreshSlotImage()
        {
            this.iconComponent.enabled = !this.IsEmpty;
            this.iconComponent.sprite = this.GetRewardSprite();
        }
    }
}
