/*
 * Drives one settings row that lets the player cycle through a value, shown either as text picked
 * from possibleValues or as a ten-tick meter, depending on useMeter. Arrows, meter ticks and the
 * horizontal UI axis all change the value through GoToPrevValue, GoToNextValue or the CurrentValue
 * setter. That setter wraps the value, refreshes the display and raises OnValueChanged. The paired
 * OptionViewSelectable reports select, deselect and hover events, which toggle isSelected, the
 * tooltip and the arrows. Update only reads input while isSelected is true.
 */
namespace MelbeTiaGames.Sparklite.UI
{
	using DG.Tweening;
	using DG.Tweening.Core;
	using MelbeTiaGames.Sparklite;
	using MelbeTiaGames.Tools;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	[RequireComponent(typeof(OptionViewSelectable))]
	public class OptionView : UIWidget
	{
		public class OptionViewEvent : UnityEvent<OptionView>
		{
		}

		/// <summary>
		/// Tick count for meter mode. meterTicks needs at least this many entries, and this count
		/// is also the meter's MaxValue.
		/// </summary>
		private const int MaxNumMeterTicks = 10;

		[SerializeField, NotNull, Header("Option View")]
		private UIWidget titleText;

		[SerializeField, NotNull]
		private ShowableGraphic tooltipText;
		
		[SerializeField, NotNull]
		private ShowableGraphic leftArrow;

		[SerializeField, NotNull]
		private ShowableGraphic rightArrow;

		[SerializeField, Tooltip("if true, OptionView's Value Meter will be used instead of Value Text. Should maybe be refactored?")]
		private bool useMeter;
		
		[SerializeField, NotNull, Header("Value Text")]
		private UIWidget valueText;

		[SerializeField]
		private GameStringInfo[] possibleValues;

		[SerializeField, NotNull, Header("Value Meter")]
		private UIWidget valueMeter;

		[SerializeField, NotNull]
		private ShowableGraphic[] meterTicks;

		private int currentValue;
		/// <summary>
		/// Last rounded horizontal axis reading (-1, 0 or 1), kept so that a held stick steps the
		/// value only once.
		/// </summary>
		private int lastInputDirection;
		private bool isSelected;

		public OptionView.OptionViewEvent OnValueChanged = new OptionView.OptionViewEvent();

		public GameStringInfo[] PossibleValues
		{
			get
			{
				return this.possibleValues;
			}

			set
			{
				this.possibleValues = value;
			}
		}

		public int CurrentValue
		{
			get
			{
				return this.currentValue;
			}

			// Out-of-range values wrap instead of clamping: with the meter, -1 becomes 10 and 11
			// becomes 0, so stepping past either end loops around.
			set
			{
				int maxValue = this.MaxValue;
				if (value < 0)
				{
					this.currentValue = maxValue;
				}
				else if (value > maxValue)
				{
					this.currentValue = 0;
				}
				else
				{
					this.currentValue = value;
				}

				if (this.useMeter == true)
				{
					for (int i = 0; i < OptionView.MaxNumMeterTicks; i++)
					{
						// Tick i is shown when i < currentValue, so a value of 3 shows ticks 0 to
						// 2 and a value of 0 shows none.
						if(i < this.currentValue)
						{
							this.meterTicks[i].Show();
						}
						else
						{
							this.meterTicks[i].Hide();
							// Hidden ticks stay raycastable so they can still be clicked to raise
							// the value up to that tick.
							this.meterTicks[i].Raycastable = true;
						}
					}
				}
				else
				{
					// In text mode, currentValue is an index into possibleValues.
					this.valueText.GetComponent<PatternedText>().GameString = this.possibleValues[this.currentValue];
				}

				this.OnValueChanged.Invoke(this);
			}
		}

		public int MaxValue
		{
			get
			{
				// Text mode uses the last valid index, so three possible values give a range of 0
				// to 2. The meter range is 0 to 10.
				return this.useMeter == true ? OptionView.MaxNumMeterTicks : this.possibleValues.Length - 1;
			}
		}

		public float CurrentValueNormalized
		{
			get
			{
				// With the meter, a value of 5 gives 5 / 10 = 0.5.
				return Mathf.Clamp01(((float)this.CurrentValue) / ((float)MaxValue));
			}
			set
			{
				// Scales back onto 0..MaxValue and rounds: 0.34 with the meter gives 3.4, stored
				// as 3 after passing through the wrapping setter.
				this.CurrentValue = Mathf.RoundToInt(Mathf.Lerp(0.0f, this.MaxValue, value));
			}
		}

		public ShowableGraphic TooltipText
		{
			get
			{
				return this.tooltipText;
			}
		}

		public override Sequence Show()
		{
			var sequence = base.Show();
			// The title reveal starts at the beginning of the sequence, while the tooltip is
			// hidden at once because it should only appear on selection or hover.
			sequence.Insert(0.0f, this.titleText.Show());
			sequence.Join(this.tooltipText.HideImmediately());
			if (this.useMeter)
			{
				sequence.Join(this.valueMeter.Show());
			}
			else
			{
				sequence.Join(this.valueText.Show());
			}

			return sequence;
		}

		public override Sequence Hide()
		{
			return base.Hide();
		}

		#region Private and Protected methods
		#region Overrides
		protected override void Initialize()
		{
			base.Initialize();
			this.tooltipText.Hide();
			this.leftArrow.Hide();
			this.rightArrow.Hide();

			// Setup the Value Text or Meter
			{
				// Only one of the two value displays is active at a time.
				this.valueMeter.gameObject.SetActive(this.useMeter);
				this.valueText.gameObject.SetActive(!this.useMeter);
			}

			// Tween arrows back and forth
			{
				// Left Arrow
				this.leftArrow.RectTransform.anchoredPosition = new Vector2(-1.0f, 0.0f);
				// Each arrow bobs between x = -1 and x = 1 every 0.25 s forever, the two moving in
				// opposite directions. SetUpdate(true) keeps them moving when the time scale is
				// zero.
				this.leftArrow.RectTransform.DOAnchorPosX(1f, 0.25f)
					.SetEase(Ease.InOutQuad)
					.SetLoops(-1, LoopType.Yoyo)
					.SetUpdate(true);
				// Right Arrow
				this.rightArrow.RectTransform.anchoredPosition = new Vector2(1.0f, 0.0f);
				this.rightArrow.RectTransform.DOAnchorPosX(-1f, 0.25f)
					.SetEase(Ease.InOutQuad)
					.SetLoops(-1, LoopType.Yoyo)
					.SetUpdate(true);
			}

			// Hook in interactable arrows
			var leftArrowButton = this.leftArrow.GetComponent<ButtonUnselectable>();
			var rightArrowButton = this.rightArrow.GetComponent<ButtonUnselectable>();
			leftArrowButton.OnClick.AddListener(this.GoToPrevValue);
			rightArrowButton.OnClick.AddListener(this.GoToNextValue);

			if (this.useMeter)
			{
				// Hook in interactable meter ticks
				for (int i = 0; i < OptionView.MaxNumMeterTicks; i++)
				{
					var tickButton = this.meterTicks[i].GetComponent<ButtonUnselectable>();
					// Copied on each iteration so each lambda captures its own number. Tick i sets
					// the value to i + 1, so clicking the first tick yields 1.
					var targetValue = i + 1;
					tickButton.OnClick.AddListener(() => this.CurrentValue = targetValue);
				}
			}

			var myOptionViewSelectable = this.GetExpectedComponent<OptionViewSelectable>();
			myOptionViewSelectable.OnSelected.AddListener(this.HandleSelect);
			myOptionViewSelectable.OnDeselected.AddListener(this.HandleDeselect);
			myOptionViewSelectable.OnPointerEntered.AddListener(this.HandleHoverEnter);
			myOptionViewSelectable.OnPointerExited.AddListener(this.HandleHoverExit);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Clears the selection state so a disabled row stops reading input and drops its
			// tooltip and arrows.
			this.HandleDeselect(null);
		}
		#endregion

		private void Update()
		{
			if(!this.isSelected)
			{
				return;
			}

			// Rounding turns the analog axis into -1, 0 or 1. Acting only on a change means
			// holding right steps once, and the stick must return to 0 or cross to the other side
			// before another step.
			var inputDirection = Mathf.RoundToInt(ControllingPlayer.Input.GetAxis(RewiredConsts.Action.UI_Horizontal));
			if (inputDirection != this.lastInputDirection)
			{
				this.lastInputDirection = inputDirection;
				if (inputDirection == -1)
				{
					this.GoToPrevValue();
				}
				else if (inputDirection == 1)
				{
					this.GoToNextValue();
				}
			}
		}

		private void HandleSelect(Selectable selectable)
		{
			this.isSelected = true;
			this.tooltipText.Show();
			this.leftArrow.Show();
			this.rightArrow.Show();
		}

		private void HandleDeselect(Selectable selectable)
		{
			this.isSelected = false;
			this.tooltipText.Hide();
			this.leftArrow.Hide();
			this.rightArrow.Hide();
		}

		private void HandleHoverEnter(Selectable selectable)
		{
			// Hover only toggles the tooltip when the row is not selected, because a selected row
			// keeps its tooltip shown until deselection.
			if(!this.isSelected)
			{
				this.tooltipText.Show();
			}
		}

		private void HandleHoverExit(Selectable selectable)
		{
			if(!this.isSelected)
			{
				this.tooltipText.Hide();
			}
		}

		private void GoToNextValue()
		{
			if (this.useMeter)
			{
				this.CurrentValue++;
			}
			else
			{
				// Text mode fades the old text out, changes the value at the midpoint, then fades
				// the new text in. The sequence runs on unscaled time, so it works while the game
				// is paused.
				var sequence = DOTween.Sequence().SetUpdate(true);
				sequence.Append(this.valueText.Hide());
				sequence.AppendCallback(() => this.CurrentValue++);
				sequence.Append(this.valueText.Show());
			}
		}

		private void GoToPrevValue()
		{
			if (this.useMeter)
			{
				this.CurrentValue--;
			}
			else
			{
				var sequence = DOTween.Sequence().SetUpdate(true);
				sequence.Append(this.valueText.Hide());
				sequence.AppendCallback(() => this.CurrentValue--);
				sequence.Append(this.valueText.Show());
			}
		}

		#endregion
	}
}
