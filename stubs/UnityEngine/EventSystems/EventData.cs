// Stand-in for the Unity engine's UI event data: what handlers receive with an event.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Data sent with a UI event.
    /// </summary>
    public class BaseEventData
    {
        /// <summary>
        /// Makes event data of the event system.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        /// <summary>
        /// Event system that sends the event.
        /// </summary>
        public EventSystem eventSystem { get; }
    }

    /// <summary>
    /// Data sent with a pointer event.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Makes pointer event data of the event system.
        /// </summary>
        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }
    }
}
