/*
 * Controls screen with a single back button and a debug-only label for the controller name. Show
 * fires OnShown, animates the title and button in and starts a bobbing cursor. Hide saves the
 * primary player's profile and fires OnHidden only after the hide sequence completes. In debug
 * builds, the left and right arrow keys step through displayableControllers. Each step makes every
 * RewiredActionGlyphViewBinder in the scene show glyphs for that hardware, and the label shows
 * that hardware's name.
 */
using DG.Tweening;
using Rewired;
using Rewired.Data.Mapping;
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
	public class ControlsOptionsMenu : UIWidget
	{
		[Header("Controls Options Menu")]
		[NotNull, SerializeField]
		private PatternedText controllerName = null;

		[NotNull, SerializeField]
		private RectTransform cursorAnchor = null;

		[NotNull, SerializeField]
		private RectTransform cursor = null;

		[NotNull, SerializeField]
		private UIWidget titleText = null;

		[NotNull, SerializeField]
		private UIWidget backButton = null;

		[SerializeField]
		private List<HardwareJoystickMap> displayableControllers = null;
		/// <summary>
		/// The arrow keys move this index with no bounds. It becomes a list element only through
		/// GetElementAtWrappedIndex.
		/// </summary>
		private int currentDisplayControllerIndex = 0;

		private HardwareJoystickMap DisplayAbleController
		{
			get
			{
				return this.displayableControllers.GetElementAtWrappedIndex(this.currentDisplayControllerIndex);
			}
		}

		public Action<UIWidget> OnShown { get; set; }
		public Action<UIWidget> OnHidden { get; set; }

		public override Sequence Show()
		{
			this.OnShown(this);

			var sequence = base.Show();
			const float TitleDelay = 0.05f;
			const float StaggerInterval = 0.05f;

			sequence.Join(this.titleText.Show());

			// The back button's show is inserted from 0.05 s into the sequence, with a 0.05 s
			// stagger step.
			sequence.InsertCascade(TitleDelay, StaggerInterval, this.backButton.Show());

			this.cursorAnchor.SetPositionY(this.backButton.transform.position.y);

			// Existing tweens on the cursor are killed before the new endless yoyo starts, so
			// repeated calls to Show don't stack tweens on it.
			this.cursor.DOKill();
			this.cursor.anchoredPosition = new Vector2(0, -1);
			this.cursor.DOAnchorPosY(1, 0.25f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);

			// The label is shown here, but LateInitialize keeps its GameObject active only in
			// debug builds.
			this.controllerName.GetComponent<UIWidget>().Show();

			return sequence;
		}

		public override Sequence Hide()
		{
			// save config, especially inputs
			Player.Primary.User.SaveProfileToStorage();

			var sequence = base.Hide();
			// OnHidden waits until the hide animation finishes, whereas OnShown fires before Show
			// builds its sequence.
			sequence.onComplete += () => this.OnHidden(this);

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

			var profile = Player.Primary.User.Profile;

            // The controller name label is deactivated at start except in debug builds.
            this.controllerName.gameObject.SetActive(Debug.isDebugBuild);
            this.InitializeControllerText();
        }

        protected void Update()
        {
            // Cancel closes the menu and skips the debug keys for this frame.
            if (ControllingPlayer.Input.GetButtonDown(RBInput.Cancel))
            {
                this.Hide();
                return;
            }

            if (Debug.isDebugBuild)
            {
                Rewired.Controller mostRecentController = Player.FromIndex(0).GetMostRecentController();

                if (UnityEngine.Input.GetKeyDown(KeyCode.RightArrow))
                {
                    // Each arrow press moves one entry and immediately re-spoofs every glyph view.
                    this.currentDisplayControllerIndex++;
                    this.SpoofCurrentController();

                }
                else if (UnityEngine.Input.GetKeyDown(KeyCode.LeftArrow))
                {
                    this.currentDisplayControllerIndex--;
                    this.SpoofCurrentController();
                }
            }
        }

        private void InitializeControllerText()
        {
            Rewired.Controller mostRecentController = Player.FromIndex(0).GetMostRecentController();

            // The label starts with the real hardware name of player 0's most recently used
            // controller. Arrow presses later replace it with the spoofed map's name.
            this.controllerName.SetText(mostRecentController.hardwareName);
        }

        private void SpoofCurrentController()
        {
            // Find every object with rewired input viewer
            this.SpoofController(this.DisplayAbleController);
            this.controllerName.SetText(this.DisplayAbleController.ControllerName);
        }

        private void SpoofController(HardwareJoystickMap hardwareToSpoof)
        {
            // FindObjectsOfType searches the scene on every call, so each arrow press visits all
            // active glyph binders.
            foreach (RewiredActionGlyphViewBinder animView in FindObjectsOfType<RewiredActionGlyphViewBinder>())
            {
                animView.SpoofHardware(hardwareToSpoof);
            }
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
			// Moves the anchor to 2 units below the selected button over TransitionTime,
			// unaffected by time scale.
			this.cursorAnchor.DOMoveY(button.transform.position.y - 2, TransitionTime).SetUpdate(true);
		}

		private void HandleButtonClicked(UIWidget button)
		{
			if (button == this.backButton)
			{
				this.Hide();
			}
		}
	}
}
