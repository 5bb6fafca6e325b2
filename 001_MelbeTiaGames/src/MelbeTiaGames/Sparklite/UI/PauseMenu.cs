/*
 * Runs the pause dialog. When shown, it either opens the options sub-menu at once (if the level
 * manager is a TitleLevelManager) or animates the four pause buttons in, and it starts a looping
 * bob on the cursor. Every button click goes to one handler, which resumes, opens a sub-menu,
 * toggles co-op, or quits to the Title scene, in some cases after a confirmation overlay. The
 * sub-menus' show and hide events set isSubMenuOpen, and Update checks it before letting input
 * close the menu. Every tween here calls SetUpdate(true), so it runs on unscaled time while the
 * game is paused.
 */
using System;
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// This is the menu that shows when the game is paused.
    /// </summary>
    public class PauseMenu : UIDialog
    {
        /// <summary>
        /// Shown together with gearsLeft and gearsRight whenever a sub-menu opens, and hidden again
        /// when a sub-menu closes and the pause buttons come back.
        /// </summary>
        [Header("Pause Menu")]
        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the gears background")]
        private ShowableGraphic gearsBG;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the left group of gears")]
        private UIWidget gearsLeft;

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the right group of gears")]
        private UIWidget gearsRight;

        /// <summary>
        /// Moved to the world Y of whichever button is selected; the cursor's own bobbing is a
        /// separate tween on its local anchored position.
        /// </summary>
        [NotNull]
        [SerializeField]
        private RectTransform cursorAnchor;

        [NotNull]
        [SerializeField]
        private ShowableGraphic cursor;

        /// <summary>
        /// All four buttons share one click handler, which tells them apart by comparing references
        /// against these fields.
        /// </summary>
        [SerializeField]
        private PauseMenuWidgets pauseMenuWidgets;

        /// <summary>
        /// Called when the UIDialog is hidden
        /// </summary>
        public System.Action<UIWidget> OnHidden
        {
            // Invoked from Hide with this dialog as the argument, before base.Hide runs.
            get; set;
        }

        [Header("Sub-Menus")]
        [NotNull]
        [SerializeField]
        private OptionsMenu optionsMenu;

        [NotNull]
        [SerializeField]
        private BindSecondPlayerMenu bindSecondPlayerMenu;

        /// <summary>
        /// Update puts singlePlayerString on the co-op button while co-op is enabled and this
        /// string otherwise, so the label follows the current mode.
        /// </summary>
        [NotNull]
        [SerializeField]
        private GameStringInfo coopString;

        [NotNull]
        [SerializeField]
        private GameStringInfo singlePlayerString;

        /// <summary>
        /// Title and description of the overlay shown when the co-op button is pressed before the
        /// companion is unlocked.
        /// </summary>
        [NotNull]
        [SerializeField]
        private GameStringInfo coOpLockedTitle;

        [NotNull]
        [SerializeField]
        private GameStringInfo coOpLockedDescription;

        [NotNull]
        [SerializeField]
        private GameStringInfo quitConfirmTitle;

        [NotNull]
        [SerializeField]
        private GameStringInfo quitConfirmDescription;

        /// <summary>
        /// Goes to CustomPromptB, and the cancel label goes to CustomPromptA; only a CustomTwoB
        /// response leads to QuitToTitle.
        /// </summary>
        [NotNull]
        [SerializeField]
        private GameStringInfo quitConfirmButtonLabel;

        [NotNull]
        [SerializeField]
        private GameStringInfo quitCancelButtonLabel;

        // Determines if a sub-menu is open, which means we shouldn't respond to pause input.
        private bool isSubMenuOpen;

        /// <summary>
        /// True when the current level manager is a TitleLevelManager. In that case Show skips the
        /// buttons and opens options directly, and closing options hides the whole dialog.
        /// </summary>
        private bool OnlyShowOptions
        {
            get
            {
                return Singleton<LevelManager>.Instance is TitleLevelManager;
            }
        }

        /// <summary>
        /// Quit asks for confirmation in every active scene except the one named "Town", where it
        /// goes straight to QuitToTitle.
        /// </summary>
        private bool ShouldShowQuitConfirmation
        {
            get
            {
                return SceneManager.GetActiveScene().name != "Town";
            }
        }

        /// <summary>
        /// Chooses between the options-only state and the normal pause state before starting the
        /// cursor tween and the base show sequence.
        /// </summary>
        public override Sequence Show()
        {
            if (this.OnlyShowOptions)
            {
                // This is slightly hacky, but we want to show a different state for the pause menu, depending
                // on what scene we're in.
                this.optionsMenu.AreCreditsAvailable = true;
                this.ShowSubMenu(this.optionsMenu);
            }
            else
            {
                this.optionsMenu.AreCreditsAvailable = false;
                this.ShowPause();
            }

            // The cursor starts at y = -1 and yo-yos to 1 over 0.25 s with no loop limit (-1), so
            // it bobs between -1 and 1 until Hide kills the tween.
            this.cursor.RectTransform.anchoredPosition = new Vector2(0, -1);
            this.cursor.RectTransform.DOAnchorPosY(1f, 0.25f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad)
                .SetUpdate(true);

            return base.Show();
        }

        public override Sequence Hide()
        {
            // Stops the infinite bob loop started in Show; otherwise each Show would add another
            // looping tween on the same transform.
            this.cursor.RectTransform.DOKill();

            if (this.OnHidden != null)
            {
                this.OnHidden(this);
            }

            return base.Hide();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Each button gets the same click and selection handlers; see SetupButtonListeners.
            this.SetupButtonListeners(this.pauseMenuWidgets.ResumeButton);
            this.SetupButtonListeners(this.pauseMenuWidgets.OptionsButton);
            this.SetupButtonListeners(this.pauseMenuWidgets.CoOpButton);
            this.SetupButtonListeners(this.pauseMenuWidgets.QuitButton);

            // Hook up listeners to know when sub-menus are shown and hidden
            this.optionsMenu.OnShown += this.HandleSubMenuShown;
            this.bindSecondPlayerMenu.OnShown += this.HandleSubMenuShown;
            this.optionsMenu.OnHidden += this.HandleSubMenuHidden;
            this.bindSecondPlayerMenu.OnHidden += this.HandleSubMenuHidden;
        }

        /// <summary>
        /// The co-op label is reassigned every frame, so it also catches mode changes made
        /// elsewhere, such as SwitchToSinglePlayer called from the co-op button.
        /// </summary>
        protected void Update()
        {
            // Update Coop button.
            this.pauseMenuWidgets.CoOpButton.GetExpectedComponent<PatternedText>().GameString =
                Singleton<ApplicationManager>.Instance.IsCoOpEnabled ? this.singlePlayerString : this.coopString;

            if (!this.isSubMenuOpen)
            {
                // Any of these four actions closes the menu: inventory, world map, pause, or UI
                // cancel.
                if (ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Misc_InventoryScene) ||
                    ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Misc_WorldMapScene) ||
                    ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Misc_PauseScene) ||
                    ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_Cancel))
                {
                    this.Hide();
                }
            }
        }

        /// <summary>
        /// Expects each button to carry a ButtonWithSelectCallbacks. The lambda captures the
        /// UIWidget, so the click handler receives the widget itself and not the Selectable.
        /// </summary>
        private void SetupButtonListeners(UIWidget button)
        {
            var s = button.GetComponent<ButtonWithSelectCallbacks>();
            s.onClick.AddListener(delegate () { this.HandleButtonClicked(button); });
            s.OnSelected.AddListener(this.HandleButtonSelected);
        }

        private void HandleButtonSelected(Selectable button)
        {
            // Tweens the anchor to the selected button's world Y over TransitionTime; Ease.OutBack
            // overshoots slightly before it settles.
            this.cursorAnchor
                .DOMoveY(button.transform.position.y, TransitionTime).SetUpdate(true)
                .SetEase(Ease.OutBack);
        }

        private void HandleButtonClicked(UIWidget button)
        {
            if (button == this.pauseMenuWidgets.ResumeButton)
            {
                this.Hide();
            }
            else if (button == this.pauseMenuWidgets.OptionsButton)
            {
                this.ShowSubMenu(this.optionsMenu);
            }
            else if (button == this.pauseMenuWidgets.QuitButton)
            {
                // Outside Town, a two-choice overlay is shown instead of quitting right away.
                if (this.ShouldShowQuitConfirmation)
                {
                    // Show prompt asking if the player is sure, and reacting to their input
                    Singleton<ApplicationManager>.Instance.SystemMessageMenuPrefab.ShowAsOverlay(Player.Primary, (UIDialog d) =>
                    {
                        var dialog = d as SystemMessageDialog;
                        // CustomTwoA holds the cancel label. It is both the initial selection and
                        // the cancel response, so confirming the default or backing out keeps the
                        // game running; only picking B reaches QuitToTitle.
                        dialog.Config = new SystemMessageDialog.Configuration
                        {
                            TitleString = this.quitConfirmTitle,
                            DescriptionString = this.quitConfirmDescription,
                            IsBackgroundHidden = false,
                            UserActionPrompt = SystemMessageDialog.UserActionPrompt.CustomTwo,
                            InitiallySelectedResponse = SystemMessageDialog.UserActionResponse.CustomTwoA,
                            CustomPromptA = this.quitCancelButtonLabel,
                            CustomPromptB = this.quitConfirmButtonLabel,
                            OnHidden = this.HandleQuitConfirmResponse,
                            ResponseForCancel = SystemMessageDialog.UserActionResponse.CustomTwoA,
                        };
                    });
                }
                else
                {
                    this.QuitToTitle();
                }
            }
            else if (button == this.pauseMenuWidgets.CoOpButton)
            {
                // Locked companion: an OK-only overlay is shown. Unlocked with a second player
                // present: the game switches to single player. Unlocked with no second player: the
                // bind menu opens.
                if (Singleton<ApplicationManager>.Instance.CurrentSaveGameData.HasUnlockedCompanion)
                {
                    if (Player.Secondary != null)
                    {
                        Singleton<ApplicationManager>.Instance.SwitchToSinglePlayer();
                    }
                    else
                    {
                        this.ShowSubMenu(this.bindSecondPlayerMenu);
                    }
                }
                else
                {
                    // Player doesn't have partner in their party yet,
                    // so we tell them we want to make friends with more people, but not yet!
                    Singleton<ApplicationManager>.Instance.SystemMessageMenuPrefab.ShowAsOverlay(Player.Primary, (UIDialog d) =>
                    {
                        var dialog = d as SystemMessageDialog;
                        dialog.Config = new SystemMessageDialog.Configuration
                        {
                            TitleString = this.coOpLockedTitle,
                            DescriptionString = this.coOpLockedDescription,
                            IsBackgroundHidden = false,
                            UserActionPrompt = SystemMessageDialog.UserActionPrompt.OK,
                            InitiallySelectedResponse = SystemMessageDialog.UserActionResponse.OK,
                        };
                    });
                }
            }
        }

        /// <summary>
        /// Runs when the confirmation overlay hides. A dialog that is not a SystemMessageDialog
        /// casts to null and is treated like a cancel.
        /// </summary>
        private void HandleQuitConfirmResponse(UIWidget promptDialog)
        {
            var systemMessage = promptDialog as SystemMessageDialog;
            if (systemMessage != null && systemMessage.UserResponse == SystemMessageDialog.UserActionResponse.CustomTwoB)
            {
                QuitToTitle();
            }
        }

        private void ShowPause()
        {
            // Resume and the cursor start together at 0 s, then Options appears at 0.1 s, Co-op at
            // 0.2 s, and Quit at 0.3 s, so the buttons cascade in.
            DOTween.Sequence()
            .SetUpdate(true)
                .Append(this.pauseMenuWidgets.ResumeButton.Show())
                .Join(this.cursor.Show())
                .Insert(0.1f, this.pauseMenuWidgets.OptionsButton.Show())
                .Insert(0.2f, this.pauseMenuWidgets.CoOpButton.Show())
                .Insert(0.3f, this.pauseMenuWidgets.QuitButton.Show());

            // The anchor is snapped, not tweened, to Resume's Y, because Resume becomes the
            // selected button on the next line.
            this.cursorAnchor.SetPositionY(this.pauseMenuWidgets.ResumeButton.transform.position.y);
            this.pauseMenuWidgets.ResumeButton.GetComponent<ButtonWithSelectCallbacks>().Select();
            // Clears the flag so Update can once again close the menu from input.
            this.isSubMenuOpen = false;
        }

        /// <summary>
        /// When selected is non-null, it is shown and then hidden 1 s into an unscaled sequence.
        /// Here it is only called with null.
        /// </summary>
        private void HidePause(ShowableGraphic selected)
        {
            this.cursor.Hide();
            this.pauseMenuWidgets.ResumeButton.Hide();
            this.pauseMenuWidgets.OptionsButton.Hide();
            this.pauseMenuWidgets.CoOpButton.Hide();
            this.pauseMenuWidgets.QuitButton.Hide();
            this.isSubMenuOpen = true;

            if (selected != null)
            {
                DOTween.Sequence()
                    .SetUpdate(true)
                    .Append(selected.Show())
                    .Insert(1f, selected.Hide());
            }
        }

        /// <summary>
        /// HidePause marks a sub-menu as open before subMenu.Show runs, so Update already ignores
        /// close input during the sub-menu's own show.
        /// </summary>
        private void ShowSubMenu(UIWidget subMenu)
        {
            this.ShowGears();
            this.HidePause(null);
            subMenu.Show();
        }

        private void ShowGears()
        {
            this.gearsBG.Show();
            this.gearsLeft.Show();
            this.gearsRight.Show();
        }

        private void HideGears()
        {
            this.gearsBG.Hide();
            this.gearsLeft.Hide();
            this.gearsRight.Hide();
        }

        /// <summary>
        /// In Town, a GameEndScenario other than BossKilled is overwritten with SaveLoaded; in any
        /// other scene, or after BossKilled, it is left unchanged.
        /// </summary>
        private void QuitToTitle()
        {
            var saveData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
            if ((SceneManager.GetActiveScene().name == "Town") && (saveData.GameEndScenario != GameEndScenario.BossKilled))
            {
                saveData.GameEndScenario = GameEndScenario.SaveLoaded;
            }

            // The unpause request is made before the Title scene load starts.
            this.RequestUnpauseForDialog();

            SceneLoader.LoadScene("Title");
        }

        private void HandleSubMenuShown(UIWidget subMenu)
        {
            this.isSubMenuOpen = true;
        }

        /// <summary>
        /// Every sub-menu close returns to the pause buttons, except options in the title context,
        /// which closes the whole dialog.
        /// </summary>
        private void HandleSubMenuHidden(UIWidget subMenu)
        {
            this.isSubMenuOpen = false;

            if (this.OnlyShowOptions && subMenu == this.optionsMenu)
            {
                this.Hide();
                return;
            }

            this.HideGears();
            this.ShowPause();
        }

        /// <summary>
        /// Serializable so the four buttons can be assigned as one group in the inspector.
        /// </summary>
        [Serializable]
        private struct PauseMenuWidgets
        {
            [NotNull]
            public UIWidget ResumeButton;
            [NotNull]
            public UIWidget OptionsButton;
            [NotNull]
            public UIWidget CoOpButton;
            [NotNull]
            public UIWidget QuitButton;
        }
    }
}
