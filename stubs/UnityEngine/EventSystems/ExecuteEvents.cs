// Stand-in for the Unity engine's ExecuteEvents: sends a UI event to the handlers on an object's
// enabled components.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Sends UI events to handlers.
    /// </summary>
    public static class ExecuteEvents
    {
        /// <summary>
        /// Calls a handler with the event data.
        /// </summary>
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>Sends OnPointerDown.</summary>
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);

        /// <summary>Sends OnPointerUp.</summary>
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);

        /// <summary>Sends OnPointerClick.</summary>
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);

        /// <summary>Sends OnPointerEnter.</summary>
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);

        /// <summary>Sends OnPointerExit.</summary>
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);

        /// <summary>Sends OnSelect.</summary>
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);

        /// <summary>Sends OnDeselect.</summary>
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

        /// <summary>Sends OnSubmit.</summary>
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

        /// <summary>
        /// Sends the event to every enabled handler on the object; true when one received it.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }

            bool handled = false;
            foreach (T handler in target.GetComponents<T>())
            {
                Behaviour behaviour = handler as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }

                functor(handler, eventData);
                handled = true;
            }

            return handled;
        }
    }
}
