/*
 * Mirrors the Unity Selectable state of an option row onto its title, tooltip and value texts. It
 * also swaps the meter tick sprites between a selected and an unselected look. It pairs with
 * OptionView, which listens to this component's select and hover events.
 */
namespace MelbeTiaGames.Sparklite.UI
{
	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(OptionView))]
	public class OptionViewSelectable : ButtonWithSelectCallbacks
	{
		[SerializeField, NotNull]
		private PatternedText titleText;

		[SerializeField, NotNull]
		private PatternedText tooltipText;

		[SerializeField, NotNull]
		private PatternedText valueText;

		[SerializeField, NotNull, Tooltip("Value meter background tick Images")]
		private Image[] valueMeterBGTicks;

		[SerializeField, NotNull, Tooltip("Value meter foreground tick Images")]
		private Image[] valueMeterFGTicks;

		[SerializeField, NotNull, Tooltip("Sprite for value meter background when selected")]
		private Sprite selectedBGSprite;

		[SerializeField, NotNull, Tooltip("Sprite for value meter background when unselected")]
		private Sprite unselectedBGSprite;

		[SerializeField, NotNull, Tooltip("Sprite for value meter foreground when selected")]
		private Sprite selectedFGSprite;

		[SerializeField, NotNull, Tooltip("Sprite for value meter foreground when unselected")]
		private Sprite unselectedFGSprite;

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			var widgetState = PatternedText.SelectionState.Normal;
			// Any state not listed, such as Selected, falls to the default case and keeps the
			// Normal text styling.
			switch (state)
			{
				case SelectionState.Normal:
					widgetState = PatternedText.SelectionState.Normal;
					break;
				case SelectionState.Highlighted:
					widgetState = PatternedText.SelectionState.Highlighted;
					break;
				case SelectionState.Pressed:
					widgetState = PatternedText.SelectionState.Pressed;
					break;
				case SelectionState.Disabled:
					widgetState = PatternedText.SelectionState.Disabled;
					break;
				default:
					break;
			}

			this.titleText.State = widgetState;
			this.tooltipText.State = widgetState;
			this.valueText.State = widgetState;

			// Ten ticks matches the meter size in OptionView, so both tick arrays need at least
			// ten entries.
			for (int i = 0; i < 10; i++)
			{
				// Normal and Disabled use the unselected sprites. Highlighted, Pressed and any
				// other state use the selected ones.
				if(state == SelectionState.Normal || state == SelectionState.Disabled)
				{
					this.valueMeterBGTicks[i].sprite = this.unselectedBGSprite;
					this.valueMeterFGTicks[i].sprite = this.unselectedFGSprite;
				}
				else
				{
					this.valueMeterBGTicks[i].sprite = this.selectedBGSprite;
					this.valueMeterFGTicks[i].sprite = this.selectedFGSprite;
				}
			}
		}
	}
}
