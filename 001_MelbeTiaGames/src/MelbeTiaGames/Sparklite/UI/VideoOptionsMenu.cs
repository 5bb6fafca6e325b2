/*
 * Runs the video settings page: it builds the resolution list from the display's supported modes,
 * loads saved values into the option views, and writes changes back to the player's profile.
 * Fullscreen, brightness and bloom are saved as soon as they change. A new resolution is applied
 * to the camera at once, but it is only saved after the player confirms it on a separate screen.
 * If nobody answers within the countdown, Update reverts it. The resolution is stored as an index
 * into Screen.resolutions, so the option view's list and that array must keep the same order.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.Tools;

namespace MelbeTiaGames.Sparklite.UI
{
    public class VideoOptionsMenu : UIWidget
    {
        [Header("Video Options Menu")]
        [SerializeField, NotNull] private RectTransform cursorAnchor;
        [SerializeField, NotNull] private RectTransform cursor;
        [SerializeField, NotNull] private UIWidget titleText;

        [SerializeField, NotNull] private OptionView fullscreenView;
        [SerializeField, NotNull] private OptionView resolutionView;
        [SerializeField, NotNull] private ShowableGraphic resolutionApplyPrompt;
        [SerializeField, NotNull] private UIWidget resolutionApplyButton;
        [SerializeField, NotNull] private OptionView brightnessView;
        [SerializeField, NotNull] private OptionView bloomView;
        [SerializeField, NotNull] private UIWidget backButton;

        [Header("Resolution Confirmation")]
        [SerializeField, NotNull] private UIWidget confirmScreen;
        [SerializeField, NotNull] private PatternedText confirmPrompt;
        [SerializeField, NotNull] private UIWidget confirmYesButton;
        [SerializeField, NotNull] private UIWidget confirmNoButton;

        /// <summary>
        /// True while the resolution confirmation screen is open; while it is set, Update runs the
        /// countdown instead of listening for Cancel, and selection changes keep the pending
        /// resolution.
        /// </summary>
        private bool waitingForConfirm;
        /// <summary>
        /// Unscaled time when ApplyResolution ran, so the countdown still advances if the game's
        /// time scale is zero.
        /// </summary>
        private float timeResolutionApplied;
        /// <summary>
        /// Seconds the player has to confirm a new resolution before it is reverted.
        /// </summary>
        private const float ConfirmTimeout = 10;

        public System.Action<UIWidget> OnShown { get; set; }

        public System.Action<UIWidget> OnHidden { get; set; }

        private UserProfile Profile
        {
            get
            {
                return Player.Primary.User.Profile;
            }
        }

        /// <summary>
        /// Calls OnShown without a null check, so a listener must be assigned before the menu is
        /// shown.
        /// </summary>
        public override Sequence Show()
        {
            OnShown(this);
            var seq = base.Show();

            // Animate Widget assets
            seq.Join(titleText.Show()).InsertCascade(
                0.05f,
                0.05f,
                fullscreenView.Show(),
                resolutionView.Show(),
                brightnessView.Show(),
                bloomView.Show(),
                backButton.Show());

            // Puts controller focus on the first option each time the menu opens, including when
            // it reopens after the confirmation screen.
            fullscreenView.GetComponent<Selectable>().Select();
            // Kills any running cursor tween first, so repeated calls to Show do not stack several
            // endless loops on the same transform.
            cursor.DOKill();
            cursor.anchoredPosition = new Vector2(0, -1);
            // Bobs the cursor between y = -1 and y = 1, taking 0.25 s each way and looping
            // forever; SetUpdate(true) keeps it moving while the game is paused.
            cursor.DOAnchorPosY(1, 0.25f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);

            return seq;
        }

        public override Sequence Hide()
        {
            // Saves the profile before the hide animation starts, so values set by
            // HandleValueChanged and HandleConfirmYes are written even if the menu is destroyed
            // mid-tween.
            Player.Primary.User.SaveProfileToStorage();

            var seq = base.Hide();
            // OnHidden fires only when the hide sequence finishes, not when Hide is called.
            seq.onComplete += () =>
                this.OnHidden(this);
            titleText.Hide();
            fullscreenView.Hide();
            resolutionView.Hide();
            resolutionApplyPrompt.Hide();
            resolutionApplyButton.Hide();
            brightnessView.Hide();
            bloomView.Hide();
            backButton.Hide();
            confirmScreen.Hide();
            return seq;
        }

        protected override void Initialize()
        {
            base.Initialize();

            var resolutions = new List<GameStringInfo>();
            // Keeps one label per entry in the same order as Screen.resolutions. For example, if
            // that array is [1280x720, 1920x1080], option value 1 means 1920x1080.
            foreach (var res in Screen.resolutions)
            {
                resolutions.Add(this.CreateGameString(res.width + "x" + res.height));
            }

            resolutionView.PossibleValues = resolutions.ToArray();

            // Each widget passed here must have a ButtonWithSelectCallbacks component, or the
            // listener setup fails.
            this.SetupButtonListeners(fullscreenView);
            this.SetupButtonListeners(resolutionView);
            this.SetupButtonListeners(brightnessView);
            this.SetupButtonListeners(bloomView);
            this.SetupButtonListeners(backButton);
            this.SetupButtonListeners(confirmYesButton);
            this.SetupButtonListeners(confirmNoButton);

            // The apply button uses a plain Button, so it gets a click handler but no selection
            // callback to move the cursor.
            resolutionApplyButton.GetComponent<Button>().onClick.AddListener(() =>
                this.HandleButtonClicked(resolutionApplyButton));
        }

        protected override void LateInitialize()
        {
            base.LateInitialize();
            var profile = Player.Primary.User.Profile;
            // Defaults when the profile has no value: fullscreen on (1), resolution index 0,
            // brightness 10 and bloom 10.
            this.fullscreenView.CurrentValue = profile.GetBool("video.fullscreen", true) ? 1 : 0;
            this.resolutionView.CurrentValue = profile.GetInt("video.resolution", 0);
            this.brightnessView.CurrentValue = profile.GetInt("video.brightness", 10);
            this.bloomView.CurrentValue = profile.GetInt("video.bloom", 10);
        }

        private void Update()
        {
            if (this.waitingForConfirm)
            {
                // Remaining seconds, rounded up. Example: applied at t = 100 and now t = 103.2
                // gives 10 - 3.2 = 6.8, which shows as 7. At an elapsed time of 9.5 it shows 1,
                // and it reaches 0, reverting, once 10 full seconds have passed.
                float time = ConfirmTimeout - (Time.unscaledTime - timeResolutionApplied);
                int intTime = Mathf.CeilToInt(time);
                this.confirmPrompt.StringParams = new string[] { intTime.ToString() };
                if (intTime <= 0)
                {
                    this.HandleConfirmNo();
                }
            }
            else if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_Cancel))
            {
                this.Hide();
            }
        }

        private GameStringInfo CreateGameString(string text)
        {
            // Wraps a literal string in a runtime GameStringInfo so the resolution labels can go
            // through the same option-view path as localized strings.
            var gameString = ScriptableObject.CreateInstance<GameStringInfo>();
            gameString.SetAllStringsTo(text);
            return gameString;
        }

        private void SetupButtonListeners(UIWidget button)
        {
            var buttonComponent = button.GetComponent<ButtonWithSelectCallbacks>();
            buttonComponent.onClick.AddListener(() =>
                this.HandleButtonClicked(button));
            buttonComponent.OnSelected.AddListener(this.HandleButtonSelected);

            if (button is OptionView)
            {
                (button as OptionView).OnValueChanged.AddListener(this.HandleValueChanged);
            }
        }

        private void ApplyResolution()
        {
            // Indexes Screen.resolutions with the option value; this works only because Initialize
            // built the option list in that same order.
            var resolution = Screen.resolutions[this.resolutionView.CurrentValue];
            CameraManager.Instance.SetResolution(resolution,
                this.fullscreenView.CurrentValue == 1);

            this.timeResolutionApplied = Time.unscaledTime;
            this.waitingForConfirm = true;
            // Fades the menu out and blocks its input so only the confirmation buttons respond.
            // Focus moves to Yes, so pressing confirm keeps the resolution.
            this.Alpha = 0;
            this.CanvasGroup.interactable = false;
            this.confirmScreen.Show();
            this.confirmYesButton.Show();
            this.confirmNoButton.Show();
            this.confirmYesButton.GetComponent<Selectable>().Select();
        }

        private void RevertResolution(bool revertCamera)
        {
            // Restores the option view to the last saved index; the profile value is never changed
            // here.
            this.resolutionView.CurrentValue =
                this.Profile.GetInt("video.resolution", 0);

            // Pass false to reset only the displayed choice. Pass true to also switch the camera
            // back, which is needed after ApplyResolution has changed it.
            if (revertCamera)
            {
                var resolution = Screen.resolutions[this.resolutionView.CurrentValue];
                CameraManager.Instance.SetResolution(resolution,
                    this.fullscreenView.CurrentValue == 1);
            }
        }

        private void HandleConfirmYes()
        {
            // This is the only place the resolution index is written to the profile.
            this.Profile.SetInt("video.resolution", resolutionView.CurrentValue);
            this.waitingForConfirm = false;
            this.confirmScreen.Hide();
            // Show replays the open animation and calls OnShown again; focus then moves to the
            // resolution option, overriding the fullscreen selection Show makes.
            this.Show();
            this.CanvasGroup.interactable = true;
            this.resolutionView.GetComponent<Selectable>().Select();
        }

        private void HandleConfirmNo()
        {
            this.RevertResolution(true);
            this.waitingForConfirm = false;
            this.confirmScreen.Hide();
            this.Show();
            this.CanvasGroup.interactable = true;
            this.resolutionView.GetComponent<Selectable>().Select();
        }

        /// <summary>
        /// Moving focus away, when no confirmation is pending, discards an unapplied resolution
        /// choice by resetting the view to the saved index.
        /// </summary>
        private void HandleButtonSelected(Selectable button)
        {
            if (!this.waitingForConfirm)
            {
                this.RevertResolution(false);
            }

            // Moves the cursor anchor to 2 units below the selected control over TransitionTime,
            // using unscaled time so it also works while paused.
            this.cursorAnchor.DOMoveY(button.transform.position.y - 2, TransitionTime).SetUpdate(true);
        }

        private void HandleButtonClicked(UIWidget button)
        {
            if (button == this.backButton)
            {
                this.Hide();
            }
            else if (button == this.resolutionView)
            {
                // Clicking the resolution option applies only a value that differs from the saved
                // one, so it does not open the confirmation for the current mode.
                if (resolutionView.CurrentValue != Profile.GetInt("video.resolution", 0))
                {
                    ApplyResolution();
                }
            }
            else if (button == this.resolutionApplyButton)
            {
                ApplyResolution();
            }
            else if (button == this.confirmYesButton)
            {
                this.HandleConfirmYes();
            }
            else if (button == this.confirmNoButton)
            {
                this.HandleConfirmNo();
            }
        }

        private void HandleValueChanged(OptionView option)
        {
            if (option == this.fullscreenView)
            {
                // Option value 1 means fullscreen and 0 means windowed, the same encoding
                // LateInitialize reads from the profile.
                bool fullscreen = option.CurrentValue == 1;
                this.Profile.SetBool("video.fullscreen", fullscreen);

                Screen.fullScreen = fullscreen;
            }
            else if (option == this.resolutionView)
            {

                // Changing the resolution only shows or hides the apply prompt; nothing is applied
                // or saved until the option or the apply button is clicked.
                if (option.CurrentValue != Profile.GetInt("video.resolution", 0))
                {
                    this.resolutionApplyPrompt.Show();
                    this.resolutionApplyButton.Show();
                }
                else
                {
                    this.resolutionApplyPrompt.Hide();
                    this.resolutionApplyButton.Hide();
                }
            }
            else if (option == this.brightnessView)
            {
                this.Profile.SetInt("video.brightness", option.CurrentValue);
            }
            else if (option == this.bloomView)
            {
                this.Profile.SetInt("video.bloom", option.CurrentValue);
            }
        }
    }
}
