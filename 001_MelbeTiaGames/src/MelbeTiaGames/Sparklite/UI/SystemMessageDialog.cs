namespace MelbeTiaGames.Sparklite.UI
{
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using Rewired.Integration.UnityUI;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// A MessageDialog for system messages that show over top everything else.
    /// These need special behavior that allows them to control the EventSystem while shown.
    /// </summary>
    public class SystemMessageDialog : UIDialog
    {
        /// <summary>
        /// Captured once from the input module's original axis and button names, so they can be
        /// restored when the last system message closes.
        /// </summary>
        private static string normalAxisHButtonName;
        private static string normalAxisVButtonName;
        private static string normalSubmitButtonName;
        private static string normalCancelButtonName;

        /// <summary>
        /// Prepended to each normal input name to form the always-enabled system variant, e.g.
        /// "Horizontal" becomes "SystemHorizontal".
        /// </summary>
        private const string SystemButtonPrefix = "System";

        /// <summary>
        /// Rewired action id polled in Update; cancel only closes the dialog when the config
        /// supplies a ResponseForCancel.
        /// </summary>
        private const int MenuCancelActionId = 60;
        /// <summary>
        /// Rewired map category left enabled while modal; every other map for the input player is
        /// switched off.
        /// </summary>
        private const int UIMenusMapCategoryId = 7;

        [Header("System Message Dialog")]
        [SerializeField]
        [NotNull]
        private RectTransform background;

        [SerializeField]
        [NotNull]
        private RectTransform cursorAnchor;

        [SerializeField]
        [NotNull]
        private ShowableGraphic cursor;

        [SerializeField]
        [NotNull]
        private ShowableGraphic title;

        [SerializeField]
        [NotNull]
        private ShowableGraphic description;

        [SerializeField]
        [NotNull]
        private UIWidget[] buttons;

        [SerializeField]
        [NotNull]
        private GameStringInfo gameStringOK;

        [SerializeField]
        [NotNull]
        private GameStringInfo gameStringYes;

        [SerializeField]
        [NotNull]
        private GameStringInfo gameStringNo;

        // This static list keeps track of the instance data across instances, allowing
        // us to restore state and remove the modal behavior when the last one closes.
        private static List<SystemMessageInstanceData> openSystemMessages = new List<SystemMessageInstanceData>();

        /// <summary>
        /// Created fresh by each Show, so UserResponse is only meaningful after Show has run at
        /// least once.
        /// </summary>
        private SystemMessageInstanceData instanceData;

        /// <summary>
        /// Gets the system axis name for horizontal inputs, which uses custom buttons that are always enabled.
        /// </summary>
        /// <value>The name of the horizontal system axis (e.g. "SystemHorizontal").</value>
        private static string SystemAxisHButtonName
        {
            get
            {
                return SystemButtonPrefix + normalAxisHButtonName;
            }
        }

        /// <summary>
        /// Gets the system axis name for vertical inputs, which uses custom buttons that are always enabled.
        /// </summary>
        /// <value>The name of the vertical system axis (e.g. "SystemVertical").</value>
        private static string SystemAxisVButtonName
        {
            get
            {
                return SystemButtonPrefix + normalAxisVButtonName;
            }
        }

        /// <summary>
        /// Gets the system axis name for submit inputs, which uses custom buttons that are always enabled.
        /// </summary>
        /// <value>The name of the system submit button (e.g. "SystemSubmit").</value>
        private static string SystemSubmitButtonName
        {
            get
            {
                return SystemButtonPrefix + normalSubmitButtonName;
            }
        }

        /// <summary>
        /// Gets the system axis name for cancel inputs, which uses custom buttons that are always enabled.
        /// </summary>
        /// <value>The name of the system cancel button (e.g. "SystemCancel").</value>
        private static string SystemCancelButtonName
        {
            get
            {
                return SystemButtonPrefix + normalCancelButtonName;
            }
        }

        /// <summary>
        /// Gets the configuration that's passed into this dialog. This must be set before Show is called or things will not work.
        /// </summary>
        /// <value>The configuration that the SystemMessageDialog was shown with.</value>
        public Configuration Config { get; set; }

        /// <summary>
        /// Gets the user action response, which will be set when the user interacts with the dialog to trigger a Hide.
        /// This is typically queried in the <see cref="Configuration.OnHidden"/> callback.
        /// </summary>
        /// <value>The user action response that triggered this close.</value>
        public UserActionResponse UserResponse
        {
            get { return this.instanceData.UserActionResponse; }
        }

        /// <summary>
        /// SystemMessageDialog cannot be shown on a camera, because it is always displayed full-screen.
        /// This will do nothing.
        /// </summary>
        /// <param name="renderCamera">Unused, pass null.</param>
        /// <param name="controllingPlayer">Unused, this always shows for all players.</param>
        public override UIDialog ShowOnCamera(Camera renderCamera, Player controllingPlayer = null, Action<UIDialog> onPreShow = null)
        {
            // Returns null rather than a dialog, so callers must not chain on the result.
            return null;
        }

        /// <summary>
        /// Completely shows the SystemMessageDialog with the passed-in configuration.
        /// This hides the entire UI behind it and creates an environment where players/mice will not interact outside the dialog.
        /// </summary>
        /// <returns>The Tween that was created for the Show, which can have callbacks appended to it.</returns>
        public override Sequence Show()
        {
            // Enable mouse/modal behavior
            this.EnableModalBehavior();

            // Must run before the button Show tweens below so the buttons never appear with stale
            // text.
            this.SetButtonStrings();

            // Handle whether the background is hidden
            if (this.Config.IsBackgroundHidden)
            {
                // Only ever deactivated here; a later config with the background visible does not
                // reactivate it.
                this.background.gameObject.SetActive(false);
            }

            // Set other strings like title and description
            this.title.GetExpectedComponent<PatternedText>().GameString = this.Config.TitleString;
            this.description.GetExpectedComponent<PatternedText>().GameString = this.Config.DescriptionString;

            // Setup the buttons to match with the config
            UserActionPrompt prompt = this.Config.UserActionPrompt;

            const float DeltaShowDuration = 0.05f;
            const float SubmenuShowDuration = 0.05f;

            // SetUpdate(true) runs the sequence on unscaled time so it still plays while the game
            // is paused.
            Sequence tween = base.Show();
            tween.SetUpdate(true)
                .Join(this.title.Show())
                .Join(this.cursor.Show())
               .InsertCascade(
                   DeltaShowDuration,
                   SubmenuShowDuration,
                   this.description.Show(),
                   prompt != UserActionPrompt.None ? this.buttons[0].Show() : null,
                   prompt == UserActionPrompt.YesNo || prompt == UserActionPrompt.CustomTwo ? this.buttons[1].Show() : null);

            // NoResponse, or any value with no case here, leaves this null, so no button is
            // selected and the cursor is hidden.
            UIWidget initiallySelectedButton = null;
            switch (this.Config.InitiallySelectedResponse)
            {
                case UserActionResponse.OK:
                    initiallySelectedButton = this.buttons[0];
                    break;
                case UserActionResponse.Yes:
                    initiallySelectedButton = this.buttons[0];
                    break;
                case UserActionResponse.No:
                    initiallySelectedButton = this.buttons[1];
                    break;
                case UserActionResponse.CustomTwoA:
                    initiallySelectedButton = this.buttons[0];
                    break;
                case UserActionResponse.CustomTwoB:
                    initiallySelectedButton = this.buttons[1];
                    break;
            }

            // Clearing first makes the Select below raise a fresh selection even when the same
            // button was already selected.
            EventSystem.current.SetSelectedGameObject(null);
            if (initiallySelectedButton != null)
            {
                initiallySelectedButton.GetExpectedComponent<Selectable>().Select();
                this.cursorAnchor.SetPositionY(initiallySelectedButton.transform.position.y);
                // The cursor starts at -1 and yoyos to +1 forever on unscaled time; Hide must kill
                // this tween.
                this.cursor.RectTransform.anchoredPosition = new Vector2(0.0f, -1.0f);
                this.cursor.RectTransform.DOAnchorPosY(1.0f, 0.25f)
                    .SetEase(Ease.InOutQuad)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetUpdate(true);
            }
            else
            {
                this.cursor.Hide();
            }

            return tween;
        }

        /// <summary>
        /// Hide the SystemMessageDialog.
        /// This restores the player and mouse controls behind the dialog.
        /// </summary>
        /// <returns>The Hide tween.</returns>
        public override Sequence Hide()
        {
            // Disable mouse/modal behavior
            this.DisableModalBehavior();

            // Stops the infinite bob loop started in Show so it does not keep running on a hidden
            // cursor.
            this.cursor.RectTransform.DOKill();
            this.cursor.Hide();

            foreach (UIWidget button in this.buttons)
            {
                button.Hide();
            }

            // Runs after UserActionResponse is set by the caller of Hide, so the callback can read
            // UserResponse.
            if (this.Config.OnHidden != null)
            {
                this.Config.OnHidden(this);
            }

            return base.Hide();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Kept across scene loads, so the static open-message list and captured input names
            // outlive scenes.
            DontDestroyOnLoad(this.gameObject);

            foreach (var button in this.buttons)
            {
                this.SetupButtonListeners(button);
            }

            // Must run after base.Initialize while the input module still holds its normal names;
            // if it ran while a system message was open it would capture the prefixed names
            // instead.
            this.SetSystemButtonNamesIfNeeded();
        }

        protected void Update()
        {
            // NoResponse disables cancel entirely, forcing the player to pick a button.
            if (this.Config.ResponseForCancel != UserActionResponse.NoResponse)
            {
                Rewired.Player inputPlayer = this.ControllingPlayer?.Input ?? Player.Primary?.Input ?? Rewired.ReInput.players.SystemPlayer;
                if (inputPlayer.GetButtonDown(MenuCancelActionId))
                {
                    this.instanceData.UserActionResponse = this.Config.ResponseForCancel;
                    this.Hide();
                }
            }
        }

        private void EnableModalBehavior()
        {
            // Falls back to the primary player, then to Rewired's system player, when no
            // controlling player is set.
            Rewired.Player inputPlayer = this.ControllingPlayer?.Input ?? Player.Primary?.Input ?? Rewired.ReInput.players.SystemPlayer;

            // Disables every map and then re-enables only UI menu maps, so gameplay input is
            // blocked while the prompt is up.
            inputPlayer.controllers.maps.SetAllMapsEnabled(false);
            inputPlayer.controllers.maps.SetMapsEnabled(true, UIMenusMapCategoryId);

            EventSystem eventSystem = EventSystem.current;
            var inputModule = eventSystem.GetExpectedComponent<RewiredStandaloneInputModule>();
            // The input module is switched to the system-prefixed names so UI navigation keeps
            // working while normal maps are off.
            inputModule.horizontalAxis = SystemMessageDialog.SystemAxisHButtonName;
            inputModule.verticalAxis = SystemMessageDialog.SystemAxisVButtonName;
            inputModule.submitButton = SystemMessageDialog.SystemSubmitButtonName;
            inputModule.cancelButton = SystemMessageDialog.SystemCancelButtonName;

            // Stores the previous selection so Hide can give focus back to the UI behind the
            // dialog.
            this.instanceData = new SystemMessageInstanceData
            {
                SystemMessageDialog = this,
                PrevSelectedObject = eventSystem.currentSelectedGameObject,
                DisabledSelectables = new HashSet<Selectable>()
            };

            // Appended last, so the newest dialog becomes the top-most one that LateUpdate lets
            // act.
            SystemMessageDialog.openSystemMessages.Add(this.instanceData);
        }

        private void DisableModalBehavior()
        {
            Rewired.Player inputPlayer = this.ControllingPlayer?.Input ?? Player.Primary?.Input ?? Rewired.ReInput.players.SystemPlayer;
            // When no other message stays open, re-enables all maps and then turns the UI menu
            // category off, rather than restoring the state from before Show.
            if (!SystemMessageDialog.openSystemMessages.Exists(d => d != this.instanceData))
            {
                inputPlayer.controllers.maps.SetAllMapsEnabled(true);
                inputPlayer.controllers.maps.SetMapsEnabled(false, UIMenusMapCategoryId);
            }

            // Enable all the other selectables that we disabled
            foreach (Selectable selectable in this.instanceData.DisabledSelectables)
            {
                selectable.interactable = true;
            }

            EventSystem eventSystem = EventSystem.current;
            // The previous selection is restored before the instance data is cleared below.
            eventSystem.SetSelectedGameObject(this.instanceData.PrevSelectedObject);

            this.instanceData.DisabledSelectables.Clear();
            this.instanceData.PrevSelectedObject = null;
            this.instanceData.SystemMessageDialog = null;

            // Removing by reference lets dialogs close out of order without disturbing the others'
            // data.
            SystemMessageDialog.openSystemMessages.Remove(this.instanceData);

            // Reset the system axis names if no other SystemMessageDialogs are shown
            if (SystemMessageDialog.openSystemMessages.Count <= 0)
            {
                var inputModule = eventSystem.GetExpectedComponent<RewiredStandaloneInputModule>();
                inputModule.horizontalAxis = SystemMessageDialog.normalAxisHButtonName;
                inputModule.verticalAxis = SystemMessageDialog.normalAxisVButtonName;
                inputModule.submitButton = SystemMessageDialog.normalSubmitButtonName;
                inputModule.cancelButton = SystemMessageDialog.normalCancelButtonName;
            }
        }

        private void SetButtonStrings()
        {
            switch (this.Config.UserActionPrompt)
            {
                // None shows no buttons, so their text is left as it is.
                case UserActionPrompt.None:
                    break;
                case UserActionPrompt.OK:
                    this.buttons[0].GetExpectedComponent<PatternedText>().GameString = this.gameStringOK;
                    break;
                case UserActionPrompt.YesNo:
                    this.buttons[0].GetExpectedComponent<PatternedText>().GameString = this.gameStringYes;
                    this.buttons[1].GetExpectedComponent<PatternedText>().GameString = this.gameStringNo;
                    break;
                case UserActionPrompt.CustomTwo:
                    this.buttons[0].GetExpectedComponent<PatternedText>().GameString = this.Config.CustomPromptA;
                    this.buttons[1].GetExpectedComponent<PatternedText>().GameString = this.Config.CustomPromptB;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// LateUpdate is called once per frame; only the top-most open SystemMessageDialog acts on it.
        /// This serves to capture any widgets that are added to the scene, so we can disable them while the SystemMessageDialog is open.
        /// </summary>
        private void LateUpdate()
        {
            // Only take over the game when there's SystemMessages to display
            bool shouldControlGame = SystemMessageDialog.openSystemMessages.Count > 0;

            // Ensure that we're the top-most SystemMessageDialog
            shouldControlGame = shouldControlGame && SystemMessageDialog.openSystemMessages.Last().SystemMessageDialog == this;

            if (shouldControlGame)
            {
                this.DisableAndTrackAnyNewSelectables();
            }
        }

        /// <summary>
        /// Disables each interactable Selectable outside this dialog and records it so
        /// DisableModalBehavior can re-enable exactly those.
        /// </summary>
        private void DisableAndTrackAnyNewSelectables()
        {
            foreach (Selectable selectable in Selectable.allSelectables)
            {
                if (selectable.interactable)
                {
                    var otherDialog = selectable.GetComponentInParent<SystemMessageDialog>();

                    if (otherDialog != null)
                    {
                        // Selectables under a hidden SystemMessageDialog are skipped and left
                        // alone.
                        bool deadSystemMessageDialog = !otherDialog.IsShown;
                        if (otherDialog == this || deadSystemMessageDialog)
                        {
                            continue;
                        }
                    }

                    selectable.interactable = false;

                    // HashSet.Add already ignores duplicates; the Contains check changes nothing.
                    if (!this.instanceData.DisabledSelectables.Contains(selectable))
                    {
                        this.instanceData.DisabledSelectables.Add(selectable);
                    }
                }
            }
        }

        private void SetSystemButtonNamesIfNeeded()
        {
            var inputModule = EventSystem.current.GetExpectedComponent<RewiredStandaloneInputModule>();
            // Only fills names that are still null or empty, so later instances keep the first
            // captured set.
            if (string.IsNullOrEmpty(SystemMessageDialog.normalAxisHButtonName))
            {
                SystemMessageDialog.normalAxisHButtonName = inputModule.horizontalAxis;
            }

            if (string.IsNullOrEmpty(SystemMessageDialog.normalAxisVButtonName))
            {
                SystemMessageDialog.normalAxisVButtonName = inputModule.verticalAxis;
            }

            if (string.IsNullOrEmpty(SystemMessageDialog.normalSubmitButtonName))
            {
                SystemMessageDialog.normalSubmitButtonName = inputModule.submitButton;
            }

            if (string.IsNullOrEmpty(SystemMessageDialog.normalCancelButtonName))
            {
                SystemMessageDialog.normalCancelButtonName = inputModule.cancelButton;
            }
        }

        private void SetupButtonListeners(UIWidget buttonWidget)
        {
            ButtonWithSelectCallbacks button = buttonWidget.GetExpectedComponent<ButtonWithSelectCallbacks>();
            button.onClick.AddListener(() =>
            {
                this.HandleButtonClicked(buttonWidget);
            });

            button.OnSelected.AddListener(this.HandleButtonSelected);
        }

        private void HandleButtonSelected(Selectable button)
        {
            // The cursor settles 2 units below the selected button and overshoots slightly with
            // OutBack.
            this.cursorAnchor
                .DOMoveY(button.transform.position.y - 2.0f, this.TransitionTime)
                .SetUpdate(true)
                .SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Clicks that don't match the current prompt's buttons are ignored and the dialog stays
        /// open.
        /// </summary>
        private void HandleButtonClicked(UIWidget buttonWidget)
        {
            switch (this.Config.UserActionPrompt)
            {
                case UserActionPrompt.None:
                    break;
                case UserActionPrompt.OK:
                    // Only button 0 responds for OK; a click on button 1 does nothing.
                    if (buttonWidget == this.buttons[0])
                    {
                        this.instanceData.UserActionResponse = UserActionResponse.OK;
                        this.Hide();
                    }

                    break;
                case UserActionPrompt.YesNo:
                    if (buttonWidget == this.buttons[0])
                    {
                        this.instanceData.UserActionResponse = UserActionResponse.Yes;
                        this.Hide();
                    }

                    if (buttonWidget == this.buttons[1])
                    {
                        this.instanceData.UserActionResponse = UserActionResponse.No;
                        this.Hide();
                    }

                    break;
                case UserActionPrompt.CustomTwo:
                    if (buttonWidget == this.buttons[0])
                    {
                        this.instanceData.UserActionResponse = UserActionResponse.CustomTwoA;
                        this.Hide();
                    }

                    if (buttonWidget == this.buttons[1])
                    {
                        this.instanceData.UserActionResponse = UserActionResponse.CustomTwoB;
                        this.Hide();
                    }

                    break;
                default:
                    break;
            }
        }

        public enum UserActionPrompt
        {
            None,
            OK,
            YesNo,
            CustomTwo
        }

        public enum UserActionResponse
        {
            NoResponse,
            OK,
            Yes,
            No,
            CustomTwoA,
            CustomTwoB,
        }

        [Serializable]
        public struct Configuration
        {
            [SerializeField]
            public GameStringInfo TitleString;

            [SerializeField]
            public GameStringInfo DescriptionString;

            [SerializeField]
            public UserActionPrompt UserActionPrompt;

            [SerializeField]
            public UserActionResponse InitiallySelectedResponse;

            /// <summary>
            /// A delegate field cannot be serialized by Unity, so OnHidden has to be set from code.
            /// </summary>
            [SerializeField]
            public Action<UIWidget> OnHidden;

            [SerializeField]
            public bool IsBackgroundHidden;

            [SerializeField]
            public GameStringInfo CustomPromptA;

            [SerializeField]
            public GameStringInfo CustomPromptB;

            /// <summary>
            /// NoResponse here means the cancel action is ignored.
            /// </summary>
            [SerializeField]
            public UserActionResponse ResponseForCancel;
        }

        /// <summary>
        /// One per Show; it tracks the state this dialog must undo on Hide and its place in the
        /// open list.
        /// </summary>
        private class SystemMessageInstanceData
        {
            public SystemMessageDialog SystemMessageDialog;
            public HashSet<Selectable> DisabledSelectables;
            public GameObject PrevSelectedObject;
            public UserActionResponse UserActionResponse;
        }
    }
}
