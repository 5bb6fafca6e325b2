/*
 * Menu that waits for a second player to press a button and then switches the game into co-op.
 * Show sets the tooltip text, fires OnShown, builds the opening animation and starts a bobbing
 * cursor beside the back button. Hide saves the primary player's profile, fires OnHidden and stops
 * the cursor tween. Each frame, Update closes the menu on Cancel. Otherwise it asks
 * Player.CreateIfButtonPressed for a new player and, when one is returned, hands it to
 * ApplicationManager and then hides.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
	public class BindSecondPlayerMenu : UIWidget
	{
		[Header("Bind Second Player Menu")]
		[SerializeField, NotNull]
		private RectTransform cursorAnchor = null;

		[SerializeField, NotNull]
		private ShowableGraphic cursor = null;

		[SerializeField, NotNull]
		private UIWidget titleText = null;

		[SerializeField, NotNull]
		private ShowableGraphic tooltipText = null;

		[SerializeField, NotNull]
		private UIWidget backButton = null;

		[SerializeField]
		private PlatformSpecificGameStringInfo tooltipPlatformString = null;

		public Action<UIWidget> OnShown { get; set; }
		public Action<UIWidget> OnHidden { get; set; }

		public override Sequence Show()
		{
			// The tooltip text is taken from tooltipPlatformString's PlatformString on every Show.
			this.tooltipText.GetComponent<PatternedText>().GameString = tooltipPlatformString.PlatformString;

			this.OnShown(this);

			var sequence = base.Show();

			const float TooltipDelay = 0.05f;
			const float BackButtonDelay = 0.1f;

			sequence.Join(this.titleText.Show());
			sequence.Join(this.cursor.Show());
			// Title and cursor start together with the base sequence. The tooltip enters 0.05 s in
			// and the back button 0.1 s in, both measured from the start of the sequence.
			sequence.Insert(TooltipDelay, this.tooltipText.Show());
			sequence.Insert(BackButtonDelay, this.backButton.Show());

			this.cursor.RectTransform.anchoredPosition = new Vector2(0, -1);
			// Bobs the cursor between y -1 and 1 forever, taking 0.25 s each way. SetUpdate(true)
			// makes the tween ignore Time.timeScale, so it keeps moving while the game is paused.
			this.cursor.RectTransform.DOAnchorPosY(1, 0.25f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
			this.cursorAnchor.SetPositionY(this.backButton.transform.position.y);
			this.backButton.GetComponent<ButtonWithSelectCallbacks>().Select();

			return sequence;
		}

		public override Sequence Hide()
		{
			// save config, especially inputs
			Player.Primary.User.SaveProfileToStorage();

			this.OnHidden(this);

			var sequence = base.Hide();
			// Without this kill, the endless yoyo tween started in Show would keep running after
			// the menu closes.
			this.cursor.RectTransform.DOKill();
			this.titleText.Hide();
			this.backButton.Hide();

			return sequence;
		}

		protected override void Initialize()
		{
			base.Initialize();

			this.SetupButtonListeners(this.backButton);
		}

		protected override void LateInitialize()
		{
			base.LateInitialize();
		}

		private void SetupButtonListeners(UIWidget button)
		{
			var selectButton = button.GetComponent<ButtonWithSelectCallbacks>();
			selectButton.onClick.AddListener(() =>
			{
				this.HandleButtonClicked(button);
			});
			selectButton.OnSelected.AddListener(this.HandleButtonSelected);
		}

		private void HandleButtonSelected(Selectable button)
		{
			// Glides the anchor to 2 units below the newly selected button over TransitionTime,
			// also ignoring time scale.
			this.cursorAnchor.DOMoveY(button.transform.position.y - 2, TransitionTime).SetUpdate(true);
		}

		private void HandleButtonClicked(UIWidget button)
		{
			if (button == this.backButton)
			{
				this.Hide();
			}
		}

		private void Update()
		{
			if (ControllingPlayer.Input.GetButtonDown(RBInput.Cancel))
			{
				this.Hide();
			}
			else
			{
				var player = Player.FromIndex(0);
				var hero = player.PlayerObject.GetComponent<Hero>();
				var companion = hero.Companion;

				// A null result means no new player joined this frame. A non-null result switches
				// the game to co-op and closes the menu.
				var secondPlayer = Player.CreateIfButtonPressed();
				if (secondPlayer != null)
				{
					Singleton<ApplicationManager>.Instance.SwitchToCoOp(secondPlayer);

					this.Hide();
				}
			}
		}
	}
}
