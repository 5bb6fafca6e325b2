// Stand-in for the Unity engine's Toggle: an on/off switch telling its listeners when it changes.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// An on/off switch.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        private bool isOnValue;

        /// <summary>
        /// Listeners of the switch's changes.
        /// </summary>
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>
        /// Whether the switch is on; a change invokes <see cref="onValueChanged"/>.
        /// </summary>
        public bool isOn
        {
            get
            {
                return this.isOnValue;
            }

            set
            {
                if (this.isOnValue == value)
                {
                    return;
                }

                this.isOnValue = value;
                this.onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Clicked: flips the switch when it is active and interactable.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            this.Flip();
        }

        /// <summary>
        /// Submitted while selected: flips the switch when it is active and interactable.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            this.Flip();
        }

        private void Flip()
        {
            if (this.IsActive() && this.IsInteractable())
            {
                this.isOn = !this.isOn;
            }
        }

        /// <summary>
        /// Event of a switch's change.
        /// </summary>
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }
}
