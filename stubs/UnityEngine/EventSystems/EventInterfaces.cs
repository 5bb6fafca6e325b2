// Stand-in for the Unity engine's UI event handler interfaces.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of the UI event handler interfaces.
    /// </summary>
    public interface IEventSystemHandler
    {
    }

    /// <summary>
    /// Receives the pointer press on the object.
    /// </summary>
    public interface IPointerDownHandler : IEventSystemHandler
    {
        /// <summary>Pointer pressed on the object.</summary>
        void OnPointerDown(PointerEventData eventData);
    }

    /// <summary>
    /// Receives the pointer release.
    /// </summary>
    public interface IPointerUpHandler : IEventSystemHandler
    {
        /// <summary>Pointer released.</summary>
        void OnPointerUp(PointerEventData eventData);
    }

    /// <summary>
    /// Receives the click on the object.
    /// </summary>
    public interface IPointerClickHandler : IEventSystemHandler
    {
        /// <summary>Pointer pressed and released on the object.</summary>
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>
    /// Receives the pointer entering the object.
    /// </summary>
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        /// <summary>Pointer entered the object.</summary>
        void OnPointerEnter(PointerEventData eventData);
    }

    /// <summary>
    /// Receives the pointer leaving the object.
    /// </summary>
    public interface IPointerExitHandler : IEventSystemHandler
    {
        /// <summary>Pointer left the object.</summary>
        void OnPointerExit(PointerEventData eventData);
    }

    /// <summary>
    /// Receives the object becoming selected.
    /// </summary>
    public interface ISelectHandler : IEventSystemHandler
    {
        /// <summary>Object selected.</summary>
        void OnSelect(BaseEventData eventData);
    }

    /// <summary>
    /// Receives the object losing the selection.
    /// </summary>
    public interface IDeselectHandler : IEventSystemHandler
    {
        /// <summary>Object deselected.</summary>
        void OnDeselect(BaseEventData eventData);
    }

    /// <summary>
    /// Receives the submit press while the object is selected.
    /// </summary>
    public interface ISubmitHandler : IEventSystemHandler
    {
        /// <summary>Submit pressed.</summary>
        void OnSubmit(BaseEventData eventData);
    }
}
