/*
 * Shows a game-over message and a retry button, plus a quit button when UseQuitButton is set, then
 * bobs a cursor beside the selected button. Button clicks become GameOverInput values passed to
 * OnFinishedCallback: Retry or QuitToTown. The buttons appear through one DOTween sequence whose
 * completion reveals the cursor, and selection events slide the cursor anchor to the chosen
 * button.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Game over sequence that shows a text and a retry button,
    /// optionally a quit button, with a cursor that follows the selected button,
    /// and reports the player's choice back through the finished callback
    /// </summary>
    public class GameOverSequenceFounders : GameOverSequence
    {
        [SerializeField, Tooltip("")]
        private DialogueNode startingDialgueNode = null;

        [SerializeField, Tooltip("")]
        private DialogueNodeViewBase dialogueView = null;

        [SerializeField, Tooltip("")]
        private UIWidget nonTypingTextWidget;

        [SerializeField]
        private UIWidget retryButton;
        [SerializeField]
        private UIWidget quitButton;

        [SerializeField, NotNull]
        private RectTransform cursorAnchor;
        [SerializeField, NotNull]
        private ShowableGraphic cursor;

        /// <summary>
        /// Read only when StartSequence runs, so it must be set before then.
        /// </summary>
        public bool UseQuitButton { get; set; }

        // Privates
        private List<DialogueNode> previouslySpokenNodes;
        private DialogueNode currentNode;

        protected override void InitializeDerived()
        {
            // Handlers for both buttons are attached at initialization, whether or not the quit
            // button is shown later.
            ButtonWithSelectCallbacks retryFounderButton = this.retryButton.GetComponent<ButtonWithSelectCallbacks>();
            retryFounderButton.onClick.AddListener(this.HandleRetryClicked);
            retryFounderButton.OnSelected.AddListener(this.HandleButtonSelected);

            ButtonWithSelectCallbacks quitFounderbutton = this.quitButton.GetComponent<ButtonWithSelectCallbacks>();
            quitFounderbutton.onClick.AddListener(this.HandleQuitClicked);
            quitFounderbutton.OnSelected.AddListener(this.HandleButtonSelected);
        }

        public override void Prepare()
        {
            this.gameObject.SetActive(true);
            // The cursor stays hidden until the buttons have finished appearing.
            this.cursor.HideImmediately();
        }

        public override void StartSequence()
        {
            this.previouslySpokenNodes = new List<DialogueNode>();

            this.nonTypingTextWidget.Show();

            // Retry's show sequence is the parent and starts after a 1 s delay. The quit button's
            // show is inserted 1.25 s into it, so the cursor appears only after both have
            // finished.
            Sequence seq = this.retryButton.Show();
            seq.onComplete += this.ShowCursor;
            seq.SetDelay(1f);

            if (this.UseQuitButton)
            {
                seq.Insert(1.25f, this.quitButton.Show());
            }
        }

        private void ShowCursor()
        {
            // The cursor starts on the retry button.
            this.cursorAnchor.position = this.retryButton.transform.position;
            this.cursor.Show();
            this.cursor.RectTransform.anchoredPosition = new Vector2(0f, -1f);
            // Bobs between anchored y -1 and 1, 0.25 s each way, looping forever on unscaled time.
            this.cursor.RectTransform.DOAnchorPosY(1f,
                0.25f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
        }

        private void HandleRetryClicked()
        {
            this.OnFinishedCallback.Invoke(GameOverInput.Retry);
        }

        private void HandleQuitClicked()
        {
            this.OnFinishedCallback.Invoke(GameOverInput.QuitToTown);
        }

        private void HandleButtonSelected(UnityEngine.UI.Selectable button)
        {
            // Moves only Y, to 2 units below the selected button, so the cursor keeps the retry
            // button's X.
            this.cursorAnchor.DOMoveY(button.transform.position.y - 2, 0.1f).SetEase(Ease.OutBack).SetUpdate(true);
        }
    }
}
