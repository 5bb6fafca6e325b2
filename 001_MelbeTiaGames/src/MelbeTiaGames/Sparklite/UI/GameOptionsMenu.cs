/*
 * Runs the game options screen, whose option rows read from and write straight into the primary
 * player's profile. Initialize hooks click, select and value listeners on every row, and
 * LateInitialize then loads the stored values into the rows. Show animates the rows in, selects
 * the language row and starts a bobbing cursor; Hide saves the profile to storage. The cancel
 * input or the back button hides the menu, and OnShown and OnHidden report both transitions.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using System;
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class GameOptionsMenu : UIWidget
    {
        [Header("Game Options Menu")]
        [SerializeField, NotNull]
        private RectTransform cursorAnchor;

        [SerializeField, NotNull]
        private RectTransform cursor;

        [SerializeField, NotNull]
        private UIWidget titleText;

        [SerializeField, NotNull]
        private OptionView languageView;

        [SerializeField, NotNull]
        private OptionView achievementsView;

        [SerializeField, NotNull]
        private OptionView vibrationView;

        [SerializeField, NotNull]
        private OptionView screenshakeView;

        [SerializeField, NotNull]
        private OptionView textSpeedView;

        [SerializeField, NotNull]
        private UIWidget backButton;

        [SerializeField]
        private PlatformSpecificGameStringInfo vibrationTooltipString;

        public Action<UIWidget> OnShown { get; set; }

        public Action<UIWidget> OnHidden { get; set; }

        /// <summary>
        /// OnShown fires before the base sequence is built; the title joins that sequence while
        /// language, vibration, screenshake and back are staggered into it 0.05s apart, leaving out
        /// the deactivated achievements and text speed rows.
        /// </summary>
        public override Sequence Show()
        {
            this.OnShown(this);

            var sequence = base.Show();

            sequence.Join(this.titleText.Show())
                .InsertCascade(0.05f, 0.05f, this.languageView.Show(), this.vibrationView.Show(), this.screenshakeView.Show(), this.backButton.Show());

            this.languageView.GetComponent<Selectable>().Select();

            // Killing earlier tweens first keeps a repeated Show from stacking loops; the cursor
            // then bobs between y -1 and 1, 0.25s each way, forever and on unscaled time.
            this.cursor.DOKill();
            this.cursor.anchoredPosition = new Vector2(0f, -1f);
            this.cursor.DOAnchorPosY(1f, 0.25f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);

            // The vibration tooltip is given the platform-specific string each time the menu
            // opens.
            this.vibrationView.TooltipText.GetComponent<PatternedText>().GameString = this.vibrationTooltipString.PlatformString;

            return sequence;
        }

        public override Sequence Hide()
        {
            // Saving first persists every value HandleValueChanged wrote to the profile while the
            // menu was open.
            Player.Primary.User.SaveProfileToStorage();

            var sequence = base.Hide();

            // OnHidden waits for the base sequence only; the child widgets' hides below are
            // started but not joined into it.
            sequence.onComplete += () =>
            {
                this.OnHidden(this);
            };

            this.titleText.Hide();
            this.languageView.Hide();
            this.vibrationView.Hide();
            this.screenshakeView.Hide();
            this.backButton.Hide();

            return sequence;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.SetupButtonListeners(this.languageView);
            this.SetupButtonListeners(this.achievementsView);
            this.SetupButtonListeners(this.vibrationView);
            this.SetupButtonListeners(this.screenshakeView);
            this.SetupButtonListeners(this.textSpeedView);
            this.SetupButtonListeners(this.backButton);

            // Make achievements invisible from this game
            this.achievementsView.gameObject.SetActive(false);
            this.textSpeedView.gameObject.SetActive(false);
        }

        protected override void LateInitialize()
        {
            base.LateInitialize();
            // Missing keys default to language 0, text speed 1 and all three toggles on; toggles
            // map true to 1 and false to 0 to fit OptionView's integer value.
            var profile = Player.Primary.User.Profile;
            this.languageView.CurrentValue = profile.GetInt("game.language", 0);
            this.achievementsView.CurrentValue = profile.GetBool("game.achievements", true) ? 1 : 0;
            this.vibrationView.CurrentValue = profile.GetBool("game.vibration", true) ? 1 : 0;
            this.screenshakeView.CurrentValue = profile.GetBool("game.screen_shake", true) ? 1 : 0;
            this.textSpeedView.CurrentValue = profile.GetInt("game.text_speed", 1);
        }

        protected void Update()
        {
            if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_Cancel))
            {
                this.Hide();
                return;
            }
        }

        private void SetupButtonListeners(UIWidget button)
        {
            // Every widget passed here must carry a ButtonWithSelectCallbacks; the click lambda
            // captures the widget so HandleButtonClicked can recognise the back button by
            // reference.
            var buttonComponent = button.GetComponent<ButtonWithSelectCallbacks>();
            buttonComponent.onClick.AddListener(() => this.HandleButtonClicked(button));
            buttonComponent.OnSelected.AddListener(this.HandleButtonSelected);

            if (button is OptionView)
            {
                (button as OptionView).OnValueChanged.AddListener(this.HandleValueChanged);
            }
        }

        private void HandleButtonSelected(Selectable button)
        {
            // Slides the cursor anchor to 2 world units below the newly selected row over the
            // widget's transition time, on unscaled time.
            this.cursorAnchor.DOMoveY(button.transform.position.y - 2f, this.TransitionTime).SetUpdate(true);
        }

        private void HandleButtonClicked(UIWidget button)
        {
            if (button == this.backButton)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Toggle rows save true only when the value is exactly 1, so any other value saves false;
        /// the language row also switches the active language at once.
        /// </summary>
        private void HandleValueChanged(OptionView option)
        {
            var profile = Player.Primary.User.Profile;
            if (option == this.languageView)
            {
                profile.SetInt("game.language", option.CurrentValue);
                Singleton<LocalizationManager>.Instance.SetLanguageByValue(option.CurrentValue);
            }
            else if (option == this.achievementsView)
            {
                profile.SetBool("game.achievements", option.CurrentValue == 1);
            }
            else if (option == this.vibrationView)
            {
                profile.SetBool("game.vibration", option.CurrentValue == 1);
            }
            else if (option == this.screenshakeView)
            {
                profile.SetBool("game.screen_shake", option.CurrentValue == 1);
            }
            else if (option == this.textSpeedView)
            {
                profile.SetInt("game.text_speed", option.CurrentValue);
            }
        }
    }
}
