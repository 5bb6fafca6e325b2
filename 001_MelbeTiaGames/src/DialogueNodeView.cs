using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.TextTyper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using MelbeTiaGames.Sparklite;

/// <summary>
/// View that displays the dialogue node.
/// </summary>
public sealed class DialogueNodeView : UIWidget
{
    [Header("Chat Dialog Config")]
    [SerializeField]
    private DialogueNode dialogueNode;

    [Header("UI References")]
    [NotNull]
    [SerializeField]
    [Tooltip("The rect transform for the chat bubble")]
    private RectTransform chatBubble;

    [NotNull]
    [SerializeField]
    [Tooltip("The Image that displays the chat bubble arrow")]
    private Image chatArrowImage;

    [NotNull]
    [SerializeField]
    [Tooltip("The Sprite to use for the chat bubble normally.")]
    private Sprite chatArrowNormalStyle;

    [NotNull]
    [SerializeField]
    [Tooltip("The Sprite to use for the chat bubble for radios.")]
    private Sprite chatArrowZapStyle;

    [NotNull]
    [SerializeField]
    [Tooltip("The widget that types Chat Text")]
    private TextTyper chatTextTyper;

    [SerializeField]
    [Tooltip("The SoundEffect to play when a character is printed by the TextTyper.")]
    private SoundEffect textCharSFX;

    [NotNull]
    [Tooltip("The tooltip UI for the tutorial. This is a hack to solve bug-6501 in redmine.")]
    [SerializeField]
    private RewiredActionGlyphViewBinder tooltipGlyph;

    [NotNull]
    [SerializeField]
    [Tooltip("The widget that shows the next page indicator")]
    private Image pageIndicator;

    [NotNull]
    [SerializeField]
    [Tooltip("The sprite that shows when there is more dialogue.")]
    private Sprite nextPageIndicatorSprite;

    [NotNull]
    [SerializeField]
    [Tooltip("The sprite that shows when there are no more dialogue nodes to read.")]
    private Sprite endPageIndicatorSprite;

    [NotNull]
    [SerializeField]
    [Tooltip("The widgets that display player responses")]
    private DialogueButton[] responseWidgets;

    /// <summary>
    /// Size overshoot added in the opposite direction before the show tween, so OutBack has more
    /// distance to bounce over.
    /// </summary>
    private const float TweenBounceInPixels = 10.0f;

    /// <summary>
    /// On screens of 720 pixels or less, the larger font and wider line thresholds are used.
    /// </summary>
    private readonly DialogSizeProfile SmallScreenProfile = new DialogSizeProfile
    {
        FontSize = 12,
        OneLineWidth = 250.0f,
        TwoLinesWidth = 460.0f,
        ThreeLinesWidth = 850.0f
    };

    private readonly DialogSizeProfile BigScreenProfile = new DialogSizeProfile
    {
        FontSize = 8,
        OneLineWidth = 140.0f,
        TwoLinesWidth = 350.0f,
        ThreeLinesWidth = 500.0f
    };

    /// <summary>
    /// Preferred-width thresholds that GetSizeForBubbleToFitText uses to decide how many lines to
    /// wrap text into.
    /// </summary>
    private struct DialogSizeProfile
    {
        public int FontSize { get; set; }

        public float OneLineWidth { get; set; }

        public float TwoLinesWidth { get; set; }

        public float ThreeLinesWidth { get; set; }
    }

    // Flag that determines whether chat bubble should wait for input events
    // This does not necessarily determine whether the global submit polling goes off.
    private bool wantsToPollForGlobalConfirm;

    private UnityEngine.Events.UnityAction<int> callbackOnConfirm;

    private Func<DialogueNode, object[]> callbackGetStringParams;

    private Transform positionTarget;

    // Keep track of the outstanding timer coroutine so we can cancel it.
    private Coroutine outstandingConfirmTimer;

    private GlobalSubmitHandler submitHandler;

    private object[] stringParams;
    private DialogSizeProfile currentSizeProfile;

    // Track tweens so we can check when we're showing or hiding.
    private Tween currentShowTween;
    private Tween currentHideTween;

    public DialogueNode CurrentDialogueNode
    {
        get
        {
            return this.dialogueNode;
        }
    }

    /// <summary>
    /// Confirm input is ignored while the bubble is tweening in or out, so a press cannot skip text
    /// that has not started typing yet.
    /// </summary>
    private bool IgnoreConfirm
    {
        get
        {
            return this.IsShowing || this.IsHiding;
        }
    }

    private bool IsShowing
    {
        get { return this.currentShowTween != null; }
    }

    private bool IsHiding
    {
        get { return this.currentHideTween != null; }
    }

    /// <summary>
    /// This always returns null; base.Hide only runs after the shrink tween completes, in
    /// HandleHideTweenComplete.
    /// </summary>
    public override Sequence Hide()
    {
        this.StopOutstandingAutoConfirmTimer();

        // Reset dialogue so it doesn't keep playing over
        this.chatTextTyper.Skip();
        // The text is cleared after Skip, because skipping prints the full text.
        this.chatTextTyper.TextComponent.text = string.Empty;
        this.SetPageIndicatorVisible(false);

        // Killing the show tween prevents its OnComplete, so no text is typed after hiding starts.
        // currentShowTween keeps its reference, though.
        this.currentShowTween?.Kill();

        // Shrinks the bubble back to the same 20x5 size it starts at in LateInitialize.
        this.currentHideTween = this.chatBubble.DOSizeDelta(new Vector2(20, 5), 0.25f);
        this.currentHideTween.SetEase(Ease.InBack);
        this.currentHideTween.OnComplete(this.HandleHideTweenComplete);

        return null;
    }

    /// <summary>
    /// Shows the DialogueNode on the UI.
    /// </summary>
    /// <param name="dialogueNode">Dialogue node.</param>
    /// <param name="autoConfirmTime">Time in sec to wait before automatically confirming the dialog.
    /// If unspecified (or 0), the dialog will wait indefinitely on confirm input from a gamepad.</param>
    /// <param name="callbackOnConfirm">Callback on confirm, passed the responseKey, or -1 for empty
    /// responseKey.</param>
    /// <param name="callbackGetStringParams">A delegate that returns string format
    /// parameters for the dialogue node's text.</param>
    public void ShowDialogueNode(
        DialogueNode dialogueNode,
        float autoConfirmTime = 0.0f,
        UnityEngine.Events.UnityAction<int> callbackOnConfirm = null,
        Func<DialogueNode, object[]> callbackGetStringParams = null)
    {
        if (dialogueNode == null)
        {
            throw new ArgumentNullException(
                "dialogueNode",
                "Trying to set a null dialogue node to DialogueNodeView.");
        }

        // If we were hiding when we're told to show dialogue, cancel out of hiding
        if (this.currentHideTween != null)
        {
            // Killing the tween skips HandleHideTweenComplete, so base.Hide does not run and
            // polling stays as it is.
            this.currentHideTween.Kill();
            this.currentHideTween = null;
        }

        this.StopOutstandingAutoConfirmTimer();

        this.callbackOnConfirm = callbackOnConfirm;
        // A null callback keeps the previous delegate, so string parameters persist across nodes
        // that don't supply one.
        if (callbackGetStringParams != null)
        {
            this.callbackGetStringParams = callbackGetStringParams;
        }

        // If no speakable dialogue node, do not show this node.
        if (dialogueNode == null || dialogueNode.StringToSpeak == null)
        {
            string speak = string.Format("DialogueNodeView told to show DialogueNode [{0}], but no speakable node " +
                "exists from the node. Make sure GameStringInfo is assigned to one of the nodes in the tree.",
                dialogueNode);

            this.Hide();
            return;
        }

        // Show runs before dialogueNode is assigned; Refresh below reads the new node.
        this.Show();

        // Only poll for the confirm for acceleration if no auto confirm is specified.
        bool shouldForceConfirm = autoConfirmTime <= 0.0f;
        // With an auto-confirm timer, polling stays off until typing finishes, when
        // HandleTextShowCompleted turns it back on.
        this.SetGlobalConfirmPollingEnabled(shouldForceConfirm);

        this.dialogueNode = dialogueNode;
        this.stringParams = this.callbackGetStringParams == null ?
            null :
            this.callbackGetStringParams.Invoke(dialogueNode);
        // Refresh clears the text and sets the font size before measuring, so the bubble size uses
        // the current profile.
        this.Refresh();

        string formattedDialogue = this.dialogueNode != null ?
            this.dialogueNode.StringToSpeak.GetFormattedString(this.stringParams) :
            string.Empty;

        Vector2 targetSize = this.GetSizeForBubbleToFitText(formattedDialogue);

        // Update to give a little more bounce to the tween
        if (this.chatBubble.sizeDelta.sqrMagnitude > targetSize.sqrMagnitude)
        {
            this.chatBubble.sizeDelta += TweenBounceInPixels * Vector2.one;
        }
        else
        {
            this.chatBubble.sizeDelta -= TweenBounceInPixels * Vector2.one;
        }

        this.currentShowTween = this.chatBubble.DOSizeDelta(targetSize, 0.25f);
        this.currentShowTween.SetEase(Ease.OutBack);
        this.currentShowTween.OnComplete(this.HandleShowTweenComplete);

        // The timer confirms with key -1 after the wait, even if typing has not finished.
        if (autoConfirmTime > 0.0f)
        {
            this.outstandingConfirmTimer = StartCoroutine(this.WaitThenAdvance(autoConfirmTime));
        }
    }

    private void RefreshTooltipGlyph()
    {
        // A quick hack: shows the glyph of the current speech node's tooltip action.
        SpeechDialogueNode speechNode = this.CurrentDialogueNode as SpeechDialogueNode;
        // An action ID of 0 or -1 means no tooltip, so the glyph is hidden.
        if (speechNode == null ||
            speechNode.ActionIDForTooltip == 0 ||
            speechNode.ActionIDForTooltip == -1)
        {
            this.tooltipGlyph.GetExpectedComponent<UIWidget>().Hide();
        }
        else
        {
            this.tooltipGlyph.ActionID = speechNode.ActionIDForTooltip;
            this.tooltipGlyph.GetExpectedComponent<UIWidget>().Show();
        }
    }

    /// <summary>
    /// Sets the target to which the chat bubble should anchor itself.
    /// </summary>
    /// <param name="target">Target.</param>
    public void SetPositionTarget(Transform target)
    {
        this.positionTarget = target;
    }

    /// <summary>
    /// Sets the chat bubble arrow style.
    /// </summary>
    /// <param name="useZap">If set to <c>true</c> use zap.</param>
    public void SetChatArrowStyle(bool useZap)
    {
        this.chatArrowImage.sprite = useZap ? this.chatArrowZapStyle : this.chatArrowNormalStyle;
        this.chatArrowImage.SetNativeSize();
    }

    /// <summary>
    /// Sets the color.
    /// </summary>
    /// <param name="color">Color.</param>
    public void SetColor(Color32 color)
    {
        // Sets the colours of the appropriate objects, leaving them with their correct shading for hover etc.

        foreach (var responseButton in this.responseWidgets)
        {
            // Slightly darken the colours while leaving hover behaviour the same
            ColorBlock colorBlock = responseButton.ButtonComponent.colors;
            // The normal colour is half brightness with full alpha; for example 200,100,50 becomes
            // 100,50,25. The highlighted colour keeps the full colour.
            colorBlock.normalColor = color * new Color(0.5f, 0.5f, 0.5f, 1.0f);
            colorBlock.highlightedColor = color;
            responseButton.ButtonComponent.colors = colorBlock;
        }

        this.chatBubble.GetComponent<Image>().color = color;
        this.chatArrowImage.color = color;
    }

    protected override void Initialize()
    {
        base.Initialize();
        // The submit handler polls player index 0 only.
        this.submitHandler = GlobalSubmitHandler.Create(RectTransform);

        var singlePlayer = Player.FromIndex(0);
        this.submitHandler.PlayerToPoll = singlePlayer;
        this.submitHandler.Submit.AddListener(this.ConfirmDialog);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Start out small
        this.chatBubble.sizeDelta = new Vector2(20, 5);

        this.chatTextTyper.PrintCompleted.AddListener(this.HandleTextShowCompleted);
        this.chatTextTyper.CharacterPrinted.AddListener(this.HandleCharacterPrinted);

        // dialogueNode must be assigned in the inspector, because Refresh dereferences it.
        this.Refresh();
    }

    /// <summary>
    /// Positioning runs in LateUpdate, so it follows the target after that frame's movement.
    /// </summary>
    private void LateUpdate()
    {
        this.PositionOverTarget();
    }

    private IEnumerator WaitThenAdvance(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        this.HandleResponseConfirmed(-1);
    }

    private void StopOutstandingAutoConfirmTimer()
    {
        if (this.outstandingConfirmTimer != null)
        {
            this.StopCoroutine(this.outstandingConfirmTimer);
            this.outstandingConfirmTimer = null;
        }
    }

    private void HandleShowTweenComplete()
    {
        string formattedDialogue = this.dialogueNode != null ?
            this.dialogueNode.StringToSpeak.GetFormattedString(this.stringParams) :
            string.Empty;

        // Begin typing the text with a finish in this hardcoded time. Do not require normal type CPS.
        this.chatTextTyper.TypeText(formattedDialogue, -1f);

        // Clear the tween reference, since show is complete
        this.currentShowTween = null;
    }

    private void HandleHideTweenComplete()
    {
        this.currentHideTween = null;
        base.Hide();
        // Polling is disabled only after the hide completes, since IgnoreConfirm already blocks
        // input during the tween.
        this.SetGlobalConfirmPollingEnabled(false);
    }

    private bool IsGlobalConfirmPollingEnabled()
    {
        return this.submitHandler.gameObject.activeSelf;
    }

    private void SetGlobalConfirmPollingEnabled(bool enabled)
    {
        this.submitHandler.gameObject.SetActive(enabled);
    }

    // Don't call this from an OnValidate, since that can't have any object changes
    private void Refresh()
    {
        // Starting string is empty
        this.chatTextTyper.TextComponent.text = string.Empty;

        this.RefreshDialogSizeProfileForScreenSize();
        // The font size must be set before GetSizeForBubbleToFitText measures the text.
        this.chatTextTyper.TextComponent.fontSize = this.currentSizeProfile.FontSize;

        this.RefreshPageIndicator();
        this.RefreshResponseWidgets();

        this.RefreshTooltipGlyph();
    }

    // The anchoredPosition of the chat bubble is relative to the canvas height.
    // Use viewPortToPoint to get where on the canvas the target walker's head is at.
    private void PositionOverTarget()
    {
        if (this.positionTarget != null)
        {
            // Viewport coordinates run from 0 to 1 and are scaled by the HUD canvas size; for
            // example 0.5, 0.8 on a 640x360 canvas gives 320, 288.
            Vector3 viewPos = Camera.main.WorldToViewportPoint(this.positionTarget.position);
            var canvasRect = this.GetComponentInParent<HUD>().transform as RectTransform;
            Vector2 screenPos = new Vector2(
                                    (viewPos.x * canvasRect.sizeDelta.x),
                                    (viewPos.y * canvasRect.sizeDelta.y));

            var rt = base.transform as RectTransform;
            rt.anchoredPosition = screenPos;
        }
    }

    // This is hack-tastic, but the ideal way to do this would be letting the poor guys that ship the game
    // resize the chat bubble, then hack away some here to account for how the dialog text displays.
    // When/if we have time, that is the way to do this.
    private Vector2 GetSizeForBubbleToFitText(string chatText)
    {
        TextMeshProUGUI txt = this.chatTextTyper.TextComponent;
        RectOffset paddingOffset = this.chatBubble.GetComponent<HorizontalLayoutGroup>().padding;

        // Cut out the formatting tags since those don't actually print text, but they do get counted
        // in the preferred width
        string plainText = TextTagParser.RemoveCustomTags(chatText);

        // Set the text to what it should be so we can query the layout values
        txt.text = plainText;
        // Preferred width still includes all characters; this setting only keeps the measuring
        // text from appearing on screen.
        txt.maxVisibleCharacters = 0; // Set this so preferred width is textless

        float prefLayoutWidth = txt.preferredWidth;
        // Wider text is squeezed into a narrower box: for example, a width of 300 on the big
        // profile becomes 300/2+30 = 180, so it wraps onto about two lines.
        if (prefLayoutWidth >= this.currentSizeProfile.OneLineWidth)
        {
            if (prefLayoutWidth < this.currentSizeProfile.TwoLinesWidth)
            {
                // If it's still a one line of text, but not 2, do a little trickery
                // to make the text area smaller to make the text 1.5 lines, so that the chat bubble
                // is kind of pretty.
                prefLayoutWidth = (prefLayoutWidth / 2.0f) + 30.0f;
            }
            else if (prefLayoutWidth < this.currentSizeProfile.ThreeLinesWidth)
            {
                // If it's still two lines of text, but not 3, do a little trickery
                // to make the text area smaller to make the text 2.5 lines, so that the chat bubble
                // is kind of pretty.
                prefLayoutWidth = (prefLayoutWidth / 3.0f) + 30.0f;
            }
            else
            {
                prefLayoutWidth = (prefLayoutWidth / 4.0f) + 30.0f;
            }
        }

        // Change the layout to be wide enough for the text
        txt.rectTransform.sizeDelta = new Vector2(
            prefLayoutWidth,
            txt.rectTransform.sizeDelta.y);

        // The bubble size is the text size plus the layout group's padding on each axis.
        return new Vector2(
            prefLayoutWidth + paddingOffset.horizontal,
            txt.preferredHeight + paddingOffset.vertical);
    }

    private void RefreshPageIndicator()
    {
        this.SetPageIndicatorVisible(false);

        if (this.dialogueNode.IsLeafNode == true)
        {
            this.pageIndicator.sprite = this.endPageIndicatorSprite;
        }
        else if (this.dialogueNode.HasResponses == true)
        {
            // Don't show anything if we're offering responses.
            this.pageIndicator.sprite = null;
        }
        else
        {
            // A next node is offered, show the next page indicator
            this.pageIndicator.sprite = this.nextPageIndicatorSprite;
        }

        this.pageIndicator.SetNativeSize();
    }

    private void RefreshResponseWidgets()
    {
        this.HideAllResponseWidgets();

        // Enable however many response widgets we have, with respect to the available number of widgets
        int responseIndex = 0;
        // Responses beyond the number of widgets still advance the index but are not shown.
        foreach (KeyValuePair<int, DialogueNode.Response> responseKeyValue in this.dialogueNode.GetResponses())
        {
            if (responseIndex < this.responseWidgets.Length)
            {
                DialogueNode.Response response = responseKeyValue.Value;

                DialogueButton widget = this.responseWidgets[responseIndex];
                widget.ResponseText = response.Prompt.GetFormattedString();
                // The key is captured per iteration, so each button confirms its own response.
                // HideAllResponseWidgets removes the old listeners first.
                widget.ButtonComponent.onClick.AddListener(() => { this.HandleResponseConfirmed(responseKeyValue.Key); });
            }

            ++responseIndex;
        }
    }

    private void RefreshDialogSizeProfileForScreenSize()
    {
        // Determine if device uses high or low DPI... I recommend 720p for a boundary

        if (Screen.height > 720)
        {
            this.currentSizeProfile = this.BigScreenProfile;
        }
        else
        {
            this.currentSizeProfile = this.SmallScreenProfile;
        }
    }

    private void HandleResponseConfirmed(int responseKey)
    {
        if (this.callbackOnConfirm != null)
        {
            this.callbackOnConfirm.Invoke(responseKey);
        }
    }

    private void HideAllResponseWidgets()
    {
        foreach (DialogueButton responseWidget in this.responseWidgets)
        {
            responseWidget.ButtonComponent.onClick.RemoveAllListeners();
            responseWidget.Hide();
        }
    }

    private void HandleTextShowCompleted()
    {
        // Poll for change if we are waiting for confirm
        // Set polling is controlled by whether we're waiting for responses.
        this.SetGlobalConfirmPollingEnabled(!this.dialogueNode.HasResponses);
        // The indicator shows only when no responses are offered and polling is on.
        this.SetPageIndicatorVisible((this.IsGlobalConfirmPollingEnabled() && !this.dialogueNode.HasResponses));

        this.ShowValidResponseWidgets();
        this.SelectFirstResponse();
    }

    /// <summary>
    /// Callback triggered when a character is printed using CharacterPrinted event in TextTyper.
    /// </summary>
    private void HandleCharacterPrinted(string text)
    {
        if (this.textCharSFX != null)
        {
            Singleton<SoundManager>.Instance.PlaySound2D(this.textCharSFX);
        }
    }

    private void ShowValidResponseWidgets()
    {
        // This must return the same ordering as RefreshResponseWidgets, so that shown widgets
        // match the ones that were filled.
        var responseOptions = this.dialogueNode.GetResponses();

        // GetResponses already cuts out invalid responses, so here we just need to display some.
        for (int i = 0; i < responseOptions.Count; i++) 
        {
            if (i < this.responseWidgets.Length)
            {
                this.responseWidgets[i].Show();
            }
        }
    }

    private void SelectFirstResponse()
    {
        if (this.responseWidgets.Length > 0)
        {
            foreach (var respWidget in this.responseWidgets)
            {
                if (respWidget.gameObject.activeInHierarchy)
                {
                    respWidget.ButtonComponent.Select();
                    return;
                }
            }
        }
    }

    private void ConfirmDialog()
    {
        if (this.IgnoreConfirm)
        {
            return;
        }

        // The first confirm press finishes typing, and a second press confirms with key -1.
        if (this.chatTextTyper.IsSkippable())
        {
            this.chatTextTyper.Skip();
        }
        else
        {
            this.HandleResponseConfirmed(-1);
        }
    }

    private void SetPageIndicatorVisible(bool visible)
    {
        this.pageIndicator.gameObject.SetActive(visible);
    }
}
