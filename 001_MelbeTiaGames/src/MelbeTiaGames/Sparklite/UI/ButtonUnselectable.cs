using UnityEngine;
using UnityEngine.EventSystems;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Simple button that reports presses with a UnityEvent, but is NOT selectable
    /// </summary>
    public class ButtonUnselectable : UIBehaviour, IPointerDownHandler
    {
        public UnityEngine.Events.UnityEvent OnClick;

        /// <summary>
        /// Fires on pointer down, not on release, and never takes selection focus.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            this.OnClick.Invoke();
        }
    }
}
