/*
 * Top-level options menu that opens game, audio, video and controls sub-menus, loads the credits
 * scene, or closes itself. While a sub-menu is shown, its OnShown and OnHidden callbacks hide this
 * menu's visuals and then restore them, and a flag blocks the Pause button from closing this menu
 * underneath it. The controls button is active only in debug builds, the video button only in the
 * editor and desktop players, and the credits button only when AreCreditsAvailable is set before
 * Show. A cursor bobs on a looping tween while the menu is shown and moves to whichever button
 * gets selected.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using System;
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Options menu widget for accessing sub-menus.
    /// </summary>
    public class OptionsMenu : UIWidget
    {
        [Header("Options Menu")]
        [NotNull]
        [SerializeField]
        private RectTransform cursorAnchor;

        [NotNull]
        [SerializeField]
        private ShowableGraphic cursor;

        [NotNull]
        [SerializeField]
        private UIWidget titleText;

        [NotNull]
        [SerializeField]
        public UIWidget gameOptionsButton;

        [NotNull]
        [SerializeField]
        public UIWidget audioOptionsButton;

        [NotNull]
        [SerializeField]
        public UIWidget videoOptionsButton;

        [NotNull]
        [SerializeField]
        public UIWidget controlsOptionsButton;

        [NotNull]
        [SerializeField]
        public UIWidget creditsButton;

        [NotNull]
        [SerializeField]
        private UIWidget backButton;

        [Header("Sub-Menus")]
        [NotNull]
        [SerializeField]
        private GameOptionsMenu gameOptionsMenu;

        [NotNull]
        [SerializeField]
        private AudioOptionsMenu audioOptionsMenu;

        [NotNull]
        [SerializeField]
        private VideoOptionsMenu videoOptionsMenu;

        [NotNull]
        [SerializeField]
        private ControlsOptionsMenu controlsOptionsMenu;

        /// <summary>
        /// True between a sub-menu's OnShown and OnHidden callbacks; Update reads it to decide
        /// whether Pause closes this menu.
        /// </summary>
        private bool isSubMenuOpen = false;

        public Action<UIWidget> OnShown { get; set; }

        public Action<UIWidget> OnHidden { get; set; }

        private bool AreControlOptionsAvailable
        {
            get
            {
                return Debug.isDebugBuild;
            }
        }

        private bool AreVideoOptionsAvailable
        {
            get
            {
                return Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer || 
                    Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>
        /// Read on each Show and ShowVisuals, so set it before showing the menu for it to take
        /// effect.
        /// </summary>
        public bool AreCreditsAvailable
        {
            get;
            set;
        }

        /// <summary>
        /// OnShown fires before the base show, then the buttons cascade in and the game options
        /// button gets focus.
        /// </summary>
        public override Sequence Show()
        {
            this.OnShown?.Invoke(this);
            this.creditsButton.gameObject.SetActive(this.AreCreditsAvailable);

            Sequence showSequence = base.Show();
            this.ShowVisuals(showSequence, this.gameOptionsButton);
            // The cursor starts at -1 and loops between there and 1 every 0.25 s, reversing each
            // time, forever; SetUpdate(true) makes it ignore Unity's time scale.
            this.cursor.RectTransform.anchoredPosition = new Vector2(0.0f, -1);

            this.cursor.RectTransform
                .DOAnchorPosY(1.0f, 0.25f)
                .SetEase(Ease.InOutQuad)
                .SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true);

            return showSequence;
        }

        public override Sequence Hide()
        {
            // The bobbing loop never ends by itself, so it is killed here before hiding.
            this.cursor.RectTransform.DOKill();
            this.OnHidden?.Invoke(this);

            Sequence hideSequence = base.Hide();
            this.HideVisuals();
            return hideSequence;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.SetupButtonListeners(this.gameOptionsButton);
            this.SetupButtonListeners(this.audioOptionsButton);
            this.SetupButtonListeners(this.videoOptionsButton);
            this.SetupButtonListeners(this.controlsOptionsButton);
            this.SetupButtonListeners(this.creditsButton);

            this.SetupButtonListeners(this.backButton);

            // Every sub-menu reports show and hide back here, which keeps isSubMenuOpen and this
            // menu's visuals in step.
            this.gameOptionsMenu.OnShown += this.HandleSubMenuShown;
            this.audioOptionsMenu.OnShown += this.HandleSubMenuShown;
            this.videoOptionsMenu.OnShown += this.HandleSubMenuShown;
            this.controlsOptionsMenu.OnShown += this.HandleSubMenuShown;

            this.gameOptionsMenu.OnHidden += this.HandleSubMenuHidden;
            this.audioOptionsMenu.OnHidden += this.HandleSubMenuHidden;
            this.videoOptionsMenu.OnHidden += this.HandleSubMenuHidden;
            this.controlsOptionsMenu.OnHidden += this.HandleSubMenuHidden;

            // Hide devo-only settings in retail
            this.controlsOptionsButton.gameObject.SetActive(this.AreControlOptionsAvailable);
            this.videoOptionsButton.gameObject.SetActive(this.AreVideoOptionsAvailable);
        }

        protected void Update()
        {
            // Pause closes this menu only while no sub-menu is open.
            if (!this.isSubMenuOpen &&
                ControllingPlayer.Input.GetButtonDown((int)GlobalActions.Pause))
            {
                this.Hide();
                return;
            }
        }

        private void SetupButtonListeners(UIWidget button)
        {
            
            // Each button must carry a ButtonWithSelectCallbacks component; the click passes the
            // widget itself, which HandleButtonClicked matches by reference.
            ButtonWithSelectCallbacks buttonWithEventCallbacaks = button.GetComponent<ButtonWithSelectCallbacks>();
            buttonWithEventCallbacaks.onClick.AddListener(() => { this.HandleButtonClicked(button); });
            buttonWithEventCallbacaks.OnSelected.AddListener(this.HandleButtonSelected);
        }

        private void HandleButtonSelected(Selectable button)
        {
            // Moves the cursor anchor to 2 units below the selected button in world y, over
            // TransitionTime, ignoring the time scale.
            this.cursorAnchor
                .DOMoveY(button.transform.position.y - 2.0f, TransitionTime)
                .SetUpdate(true)
                .SetEase(Ease.OutBack);
        }

        private void HandleButtonClicked(UIWidget button)
        {
            // Opening a sub-menu leads to HandleSubMenuShown through the callbacks set up in
            // Initialize.
            if (button == this.gameOptionsButton)
            {
                this.gameOptionsMenu.Show();
                return;
            }

            if (button == this.audioOptionsButton)
            {
                this.audioOptionsMenu.Show();
                return;
            }

            if (button == this.videoOptionsButton)
            {
                this.videoOptionsMenu.Show();
                return;
            }

            if (button == this.controlsOptionsButton)
            {
                this.controlsOptionsMenu.Show();
                return;
            }

            if (button == this.creditsButton)
            {
                // Unpauses and records the dialog-closed time before loading the Credits scene.
                TimeManager.Instance.RequestUnpause();
                ApplicationManager.Instance.SetPausingDialogClosedTime();

                SceneLoader.LoadScene("Credits", null, true);
                return;
            }

            if (button == this.backButton)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Hides this menu's visuals while a sub-menu is up.
        /// </summary>
        private void HandleSubMenuShown(UIWidget subMenu)
        {
            this.isSubMenuOpen = true;
            this.HideVisuals();
        }

        private void HandleSubMenuHidden(UIWidget subMenu)
        {
            // Ressstablish this visual
            this.ShowVisuals(null, this.gameOptionsButton);
            this.isSubMenuOpen = false;
        }

        /// <summary>
        /// Adds the title and cursor reveal plus a 0.05 s cascade of button reveals to the given
        /// sequence, or to a new one when null; unavailable buttons are passed as null.
        /// </summary>
        private Sequence ShowVisuals(Sequence existingSequence, UIWidget widgetToSelect)
        {
            if (existingSequence == null)
            {
                existingSequence = DOTween.Sequence();
            }

            existingSequence.SetUpdate(true)
                .Append(this.titleText.Show())
                .Join(this.cursor.Show())
                .InsertCascade(
                0.05f,
                0.05f,
                this.gameOptionsButton.Show(),
                this.audioOptionsButton.Show(),
                this.AreVideoOptionsAvailable ? this.videoOptionsButton.Show() : null,
                this.AreControlOptionsAvailable ? this.controlsOptionsButton.Show() : null,
                this.AreCreditsAvailable ? this.creditsButton.Show() : null,
                this.backButton.Show());

            // Ensure we have the correct button focused (for lingering widgets)
            widgetToSelect.GetComponent<Selectable>().Select();
            // Places the cursor anchor at the focused widget's y at once, without tweening.
            this.cursorAnchor.SetPositionY(widgetToSelect.transform.position.y);
            return existingSequence;
        }

        /// <summary>
        /// Hides all six buttons, including ones that are unavailable.
        /// </summary>
        private void HideVisuals()
        {
            this.titleText.Hide();
            this.cursor.Hide();

            this.gameOptionsButton.Hide();
            this.audioOptionsButton.Hide();
            this.creditsButton.Hide();

            this.videoOptionsButton.Hide();
            this.controlsOptionsButton.Hide();
            this.backButton.Hide();
        }
    }
}
