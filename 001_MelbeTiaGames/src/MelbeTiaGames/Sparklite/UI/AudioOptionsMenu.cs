/*
 * Shows four volume options and a back button. Each volume is loaded from the primary player's
 * profile under its own key, with 0.8 as the fallback. Changing an option writes its normalized
 * value to the profile and applies it to the matching SoundManager mixer volume; hiding the menu
 * saves the profile to storage. Show cascades in the child widgets, selects the master volume
 * option and starts a bobbing cursor, and selecting any widget moves the cursor anchor to its
 * height.
 */
using DG.Tweening;
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    public class AudioOptionsMenu : UIWidget
    {
        /// <summary>
        /// The input action id that Update checks each frame to close the menu.
        /// </summary>
        private const int CancelActionId = 12;

        [Header("Audio Options Menu")]
        [NotNull]
        [SerializeField]
        private RectTransform cursorAnchor;

        [NotNull]
        [SerializeField]
        private RectTransform cursor;

        [NotNull]
        [SerializeField]
        private UIWidget titleText;

        [NotNull]
        [SerializeField]
        private OptionView masterVolumeView;

        [NotNull]
        [SerializeField]
        private OptionView sfxVolumeView;

        [NotNull]
        [SerializeField]
        private OptionView musicVolumeView;

        [NotNull]
        [SerializeField]
        private OptionView uiVolumeView;

        [NotNull]
        [SerializeField]
        private UIWidget backButton;

        /// <summary>
        /// Show invokes OnShown, and Hide invokes OnHidden when its sequence completes. Both must
        /// be assigned before Show or Hide runs.
        /// </summary>
        public System.Action<UIWidget> OnShown { get; set; }

        public System.Action<UIWidget> OnHidden { get; set; }

        public override Sequence Show()
        {
            this.OnShown(this);

            Sequence showSequence = base.Show();

            // The title joins the base sequence, and the four options and the back button are
            // inserted staggered by InsertCascade.
            showSequence.Join(this.titleText.Show()).
            InsertCascade(0.05f, 0.05f, this.masterVolumeView.Show(), this.sfxVolumeView.Show(), this.musicVolumeView.Show(), this.uiVolumeView.Show(), this.backButton.Show());

            // Setup the cursor
            this.masterVolumeView.GetComponent<Selectable>().Select();
            // Kills any running cursor tween so that repeated Show calls do not stack loops.
            this.cursor.DOKill();
            this.cursor.anchoredPosition = new Vector2(0.0f, -1.0f);
            // The cursor yo-yos between y = -1 and y = 1 over 0.25 s per leg, looping forever.
            // SetUpdate(true) makes it ignore Time.timeScale, so it keeps moving while the game is
            // paused.
            this.cursor.DOAnchorPosY(1.0f, 0.25f).
            SetEase(Ease.InOutQuad).
            SetLoops(-1, LoopType.Yoyo).
            SetUpdate(true);

            return showSequence;
        }

        public override Sequence Hide()
        {
            // Saves before hiding, so volume changes made in the menu reach storage.
            Player.Primary.User.SaveProfileToStorage();
            Sequence hideSequence = base.Hide();
            // OnHidden fires when the base hide sequence finishes, not immediately.
            hideSequence.onComplete += () =>
            {
                this.OnHidden(this);
            };

            // The child widgets are hidden by separate calls and are not joined to the returned
            // sequence.
            this.titleText.Hide();
            this.masterVolumeView.Hide();
            this.sfxVolumeView.Hide();
            this.musicVolumeView.Hide();
            this.uiVolumeView.Hide();
            this.backButton.Hide();

            return hideSequence;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Each widget gets click and select listeners, and option views also get a
            // value-changed listener.
            this.SetupButtonListeners(this.masterVolumeView);
            this.SetupButtonListeners(this.sfxVolumeView);
            this.SetupButtonListeners(this.musicVolumeView);
            this.SetupButtonListeners(this.uiVolumeView);
            this.SetupButtonListeners(this.backButton);
        }

        protected override void LateInitialize()
        {
            base.LateInitialize();

            var userProfile = Player.Primary.User.Profile;
            // These keys match the ones HandleValueChanged writes, and 0.8 is the fallback passed
            // to GetFloat.
            this.masterVolumeView.CurrentValueNormalized = userProfile.GetFloat("audio.master_volume", 0.8f);
            this.sfxVolumeView.CurrentValueNormalized = userProfile.GetFloat("audio.sfx_volume", 0.8f);
            this.musicVolumeView.CurrentValueNormalized = userProfile.GetFloat("audio.music_volume", 0.8f);
            this.uiVolumeView.CurrentValueNormalized = userProfile.GetFloat("audio.ui_volume", 0.8f);
        }

        protected void Update()
        {
            // Pressing the cancel action hides the menu.
            if (this.ControllingPlayer.Input.GetButtonDown(CancelActionId))
            {
                this.Hide();
            }
        }

        private void SetupButtonListeners(UIWidget button)
        {
            // Every widget passed in must carry a ButtonWithSelectCallbacks component.
            ButtonWithSelectCallbacks menuButton = button.GetComponent<ButtonWithSelectCallbacks>();
            // The closure captures button, so the shared click handler knows which widget was
            // clicked.
            menuButton.onClick.AddListener(delegate
               {
                   this.HandleButtonClicked(button);
               });

            menuButton.OnSelected.AddListener(this.HandleButtonSelected);

            if (button is OptionView)
            {
                (button as OptionView).OnValueChanged.AddListener(this.HandleValueChanged);
            }
        }

        private void HandleButtonSelected(Selectable button)
        {
            // Moves the cursor anchor to 2 units below the selected widget's world y over
            // TransitionTime, unaffected by time scale.
            this.cursorAnchor.DOMoveY(button.transform.position.y - 2.0f, TransitionTime).
            SetUpdate(true);
        }

        private void HandleButtonClicked(UIWidget button)
        {
            if (button == this.backButton)
            {
                this.Hide();
            }
        }

        private void HandleValueChanged(OptionView option)
        {
            var userProfile = Player.Primary.User.Profile;
            var value = option.CurrentValueNormalized;
            // The option is matched by reference to pick the profile key and the mixer channel.
            if (option == this.masterVolumeView)
            {
                userProfile.SetFloat("audio.master_volume", value);
                // The profile keeps the value and the mixer applies it right away; it is written
                // to storage when Hide saves the profile.
                SoundManager.Instance.SetMixerVolume(SoundManager.ExposedUserMixerVolume.UserMasterVolume, value);
            }
            else if (option == this.sfxVolumeView)
            {
                userProfile.SetFloat("audio.sfx_volume", value);
                SoundManager.Instance.SetMixerVolume(SoundManager.ExposedUserMixerVolume.UserFXVolume, value);
            }
            else if (option == this.musicVolumeView)
            {
                userProfile.SetFloat("audio.music_volume", value);
                SoundManager.Instance.SetMixerVolume(SoundManager.ExposedUserMixerVolume.UserMusicVolume, value);
            }
            else if (option == this.uiVolumeView)
            {
                userProfile.SetFloat("audio.ui_volume", value);
                SoundManager.Instance.SetMixerVolume(SoundManager.ExposedUserMixerVolume.UserUIVolume, value);
            }
        }
    }
}
