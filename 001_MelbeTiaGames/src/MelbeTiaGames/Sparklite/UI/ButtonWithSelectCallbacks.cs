/*
 * Extends Unity's Button so that other code can listen for select, deselect, pointer enter and
 * pointer exit through UnityEvents that pass the button itself. Each override runs the base
 * behaviour first and then raises its event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
	/// <summary>
	/// A non-generic subclass, so that the event fields below have a concrete type.
	/// </summary>
	public class SelectableEvent : UnityEngine.Events.UnityEvent<Selectable> { }

	/// <summary>
	/// Button that allows listening to the OnDeselect event as well.
	/// </summary>
	public class ButtonWithSelectCallbacks : Button
	{
		public SelectableEvent OnSelected = new SelectableEvent();
		public SelectableEvent OnDeselected = new SelectableEvent();
		public SelectableEvent OnPointerExited = new SelectableEvent();
		public SelectableEvent OnPointerEntered = new SelectableEvent();

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			// Raised after base.OnSelect, so the button is already in its selected state when
			// listeners run.
			this.OnSelected.Invoke(this);
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			this.OnDeselected.Invoke(this);
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			this.OnPointerExited.Invoke(this);
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			this.OnPointerEntered.Invoke(this);
		}
	}
}
