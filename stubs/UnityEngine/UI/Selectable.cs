// Stand-in for the Unity engine's Selectable: the UI element's interactable flag, its selection through
// the EventSystem, pointer state, and the state transitions sent to DoStateTransition.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the UI elements that can be selected and used.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> Enabled = new List<Selectable>();
        private bool interactableValue = true;
        private bool isPointerInside;
        private bool isPointerDown;
        private bool hasSelection;

        /// <summary>
        /// State that a selectable shows.
        /// </summary>
        protected enum SelectionState
        {
            /// <summary>Nothing going on.</summary>
            Normal = 0,

            /// <summary>The pointer is over it.</summary>
            Highlighted = 1,

            /// <summary>It is being pressed.</summary>
            Pressed = 2,

            /// <summary>It is selected.</summary>
            Selected = 3,

            /// <summary>It can't be used.</summary>
            Disabled = 4,
        }

        /// <summary>
        /// Every enabled selectable.
        /// </summary>
        public static List<Selectable> allSelectables
        {
            get { return Selectable.Enabled; }
        }

        /// <summary>
        /// Whether the element can be used; turning it off takes the selection away from it.
        /// </summary>
        public bool interactable
        {
            get
            {
                return this.interactableValue;
            }

            set
            {
                if (this.interactableValue == value)
                {
                    return;
                }

                this.interactableValue = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == this.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }

                this.DoStateTransition(this.currentSelectionState, false);
            }
        }

        /// <summary>
        /// Colours of the states.
        /// </summary>
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        /// <summary>
        /// State the element shows now.
        /// </summary>
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!this.IsInteractable())
                {
                    return SelectionState.Disabled;
                }

                if (this.isPointerDown)
                {
                    return SelectionState.Pressed;
                }

                if (this.hasSelection)
                {
                    return SelectionState.Selected;
                }

                return this.isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        /// <summary>
        /// Whether the element and every CanvasGroup above it allow interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            if (!this.interactableValue)
            {
                return false;
            }

            for (Transform current = this.transform; current != null; current = current.parent)
            {
                foreach (CanvasGroup group in current.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Makes this the EventSystem's selected object.
        /// </summary>
        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
            {
                return;
            }

            eventSystem.SetSelectedGameObject(this.gameObject);
        }

        /// <summary>
        /// The element became selected.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
            this.hasSelection = true;
            this.DoStateTransition(this.currentSelectionState, false);
        }

        /// <summary>
        /// The element lost the selection.
        /// </summary>
        public virtual void OnDeselect(BaseEventData eventData)
        {
            this.hasSelection = false;
            this.DoStateTransition(this.currentSelectionState, false);
        }

        /// <summary>
        /// The pointer entered the element.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            this.isPointerInside = true;
            this.DoStateTransition(this.currentSelectionState, false);
        }

        /// <summary>
        /// The pointer left the element.
        /// </summary>
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            this.isPointerInside = false;
            this.DoStateTransition(this.currentSelectionState, false);
        }

        /// <summary>
        /// The pointer pressed the element, which selects it.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (this.IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(this.gameObject, eventData);
            }

            this.isPointerDown = true;
            this.DoStateTransition(this.currentSelectionState, false);
        }

        /// <summary>
        /// The pointer released the element.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            this.isPointerDown = false;
            this.DoStateTransition(this.currentSelectionState, false);
        }

        /// <summary>
        /// Shows the state; nothing is drawn here.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        /// <inheritdoc/>
        protected override void OnEnable()
        {
            base.OnEnable();
            Selectable.Enabled.Add(this);
            EventSystem eventSystem = EventSystem.current;
            this.hasSelection = eventSystem != null && eventSystem.currentSelectedGameObject == this.gameObject;
            this.DoStateTransition(this.currentSelectionState, true);
        }

        /// <inheritdoc/>
        protected override void OnDisable()
        {
            Selectable.Enabled.Remove(this);
            this.isPointerInside = false;
            this.isPointerDown = false;
            this.hasSelection = false;
            this.DoStateTransition(SelectionState.Normal, true);
            base.OnDisable();
        }
    }
}
