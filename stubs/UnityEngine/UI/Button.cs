// Stand-in for the Unity engine's Button: a click or a submit on a usable button invokes onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A button that invokes <see cref="onClick"/> when used.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>
        /// Listeners of the button's click.
        /// </summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Clicked: invokes <see cref="onClick"/> when the button is active and interactable.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            this.Press();
        }

        /// <summary>
        /// Submitted while selected: invokes <see cref="onClick"/> when the button is active and interactable.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            this.Press();
        }

        private void Press()
        {
            if (this.IsActive() && this.IsInteractable())
            {
                this.onClick.Invoke();
            }
        }

        /// <summary>
        /// Event of a button's click.
        /// </summary>
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}
