// Stand-in for the Unity engine's EventSystem: the enabled event system first in line is current and
// keeps the selected object, sending deselect and select events as the selection changes.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the UI selection and sends UI events.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new List<EventSystem>();

        /// <summary>
        /// The event system in use, or null.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                return EventSystem.Systems.Count > 0 ? EventSystem.Systems[0] : null;
            }

            set
            {
                if (EventSystem.Systems.Remove(value))
                {
                    EventSystem.Systems.Insert(0, value);
                }
            }
        }

        /// <summary>
        /// Selected object, or null.
        /// </summary>
        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Whether a selection change is being sent.
        /// </summary>
        public bool alreadySelecting { get; private set; }

        /// <summary>
        /// Selects the object: its old selection gets OnDeselect, the new one OnSelect.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            this.SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>
        /// Selects the object with the event data sent along.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (this.alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            if (selected == this.currentSelectedGameObject)
            {
                return;
            }

            this.alreadySelecting = true;
            ExecuteEvents.Execute(this.currentSelectedGameObject, pointer, ExecuteEvents.deselectHandler);
            this.currentSelectedGameObject = selected;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            this.alreadySelecting = false;
        }

        /// <inheritdoc/>
        protected override void OnEnable()
        {
            base.OnEnable();
            EventSystem.Systems.Add(this);
        }

        /// <inheritdoc/>
        protected override void OnDisable()
        {
            EventSystem.Systems.Remove(this);
            base.OnDisable();
        }
    }
}
