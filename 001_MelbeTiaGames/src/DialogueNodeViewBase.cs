using DG.Tweening;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.TextTyper;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// This UI Widget displays all content from a DialogueNode and waits for confirmation to advance
/// to the next node in a tree.
/// </summary>
public class DialogueNodeViewBase : UIWidget {
	[Header("UI References")]
	[Tooltip("The widget that types Chat Text")]
	[NotNull] [SerializeField] TextTyper chatTextTyper = null;

	[Tooltip("The SoundEffect to play when a character is printed by the TextTyper.")]
	[SerializeField] SoundEffect textCharSFX = null;

	[Tooltip("The widget that shows the next page indicator")]
	[SerializeField] Image pageIndicator = null;

	[Tooltip("The sprite that shows when there is more dialogue.")]
	[SerializeField] Sprite nextPageIndicatorSprite = null;

	[Tooltip("The sprite that shows when there are no more dialogue nodes to read.")]
	[SerializeField] Sprite endPageIndicatorSprite = null;

	[Tooltip("The widgets that display player responses")]
	[NotNull] [SerializeField] DialogueButton[] responseWidgets = null;

	DialogueNode currentDialogueNode;

	// Some details we store here so that Hide()/Show() doesn't have to worry about state.
	bool wantsToPollForGlobalConfirm;
	UnityAction<int> callbackOnConfirm;
	Func<DialogueNode, object[]> callbackGetStringParams;
	Coroutine outstandingConfirmTimer = null;
	Tween outstandingConfirmTween = null;
	GlobalSubmitHandler submitHandler;
	float desiredPrintDelay = 0f;
	object[] stringParams = null;
	Tween currentShowTween;
	Tween currentHideTween;

	public DialogueNode CurrentDialogueNode { get { return this.currentDialogueNode; } }

	// Ignore confirm during the various Show/Hide transitions.
	bool IgnoreConfirm { get { return this.IsShowing || this.IsHiding; } }

	bool IsShowing { get { return this.currentShowTween != null; } }

	bool IsHiding { get { return this.currentHideTween != null; } }

	/// <summary>
	/// Hides this dialogue node, clearing its text and playing the hide tween if there is one.
	/// </summary>
	/// <returns>Always null.</returns>
	public override Sequence Hide() {
		// A pending auto-confirm coroutine must stop first, or it could fire the confirm callback
		// for a node that is no longer shown.
		this.StopOutstandingAutoConfirmTimer();

		// Skip before clearing the text so the typer finishes its current print rather than
		// writing more characters into the emptied label afterwards.
		this.chatTextTyper.Skip();
		this.chatTextTyper.GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;
		this.SetPageIndicatorVisible(false);
		if (this.currentShowTween != null) {
			this.currentShowTween.Kill();
			this.currentShowTween = null;
		}

		// With no hide tween the object is deactivated synchronously here, so callers must not
		// expect this view to stay active after Hide returns.
		this.currentHideTween = this.DoHideTween();
		if (this.currentHideTween != null) {
			this.currentHideTween.OnComplete(this.HandleHideTweenComplete);
		} else {
			this.HandleHideTweenComplete();
		}

		// The tween is tracked internally through currentHideTween; callers cannot chain on the
		// return value.
		return null;
	}

	/// <summary>
	/// Displays a dialogue node, waiting for a callback when the player confirms they've seen it.
	/// </summary>
	/// <param name="dialogueNode">The node to display.</param>
	/// <param name="printDelay">Delay between prints if you want printing instead of instant display.</param>
	/// <param name="autoConfirmTime">Automatically advance to next the node after the given time has passed.</param>
	/// <param name="callbackOnConfirm">Callback when the player confirms they've seen the node.</param>
	/// <param name="callbackGetStringParams">An optional function that returns the list of strings needed
	/// by the dialogue node for string formatting (with {0}, {1} replacements).</param>
	public void ShowDialogueNode(
		DialogueNode dialogueNode,
		float printDelay = -1f,
		float autoConfirmTime = 0,
		UnityAction<int> callbackOnConfirm = null,
		Func<DialogueNode, object[]> callbackGetStringParams = null) {
		if (dialogueNode == null)
			throw new ArgumentNullException("dialogueNode", "Trying to set a null dialogue node to DialogueNodeView.");

		// Killing the hide tween stops its completion handler from deactivating the object after
		// this node is shown.
		if (this.currentHideTween != null) {
			this.currentHideTween.Kill();
			this.currentHideTween = null;
		}

		// Set our data
		this.StopOutstandingAutoConfirmTimer();
		this.callbackOnConfirm = callbackOnConfirm;
		// A null argument keeps the previously supplied formatter, so string parameters persist
		// across nodes until replaced.
		if (callbackGetStringParams != null)
			this.callbackGetStringParams = callbackGetStringParams;

		// May seem odd, but there are valid cases where we just want to auto-advance to the next
		// node. For example, the the GameStringInfo was removed on purpose so the player wouldn't
		// see the allergy response.  An alternative approach would have been to reformat the tree:
		// make the node with the nonexistent GameStringInfo an "empty node" with no content. That
		// would have been a bit tedious to author, so opted for this approach instead.
		bool hasDialogueToShow = dialogueNode != null && dialogueNode.StringToSpeak != null;
		if (hasDialogueToShow == false) {
			string warning = string.Format("DialogueNodeView told to show DialogueNode [{0}], but no speakable node"
				+ " exists from the node. Make sure GameStringInfo is assigned to one of the nodes in the tree.", dialogueNode);
			// Nodes without a speakable string auto-advance with key -1 after 0.1 seconds, without
			// showing this view.
			this.outstandingConfirmTween = DOVirtual.DelayedCall(0.1f, () => {
				this.outstandingConfirmTween = null;
				this.HandleResponseConfirmed(-1);
			}, false);
			return;
		}

		this.Show();

		// Player confirm is polled only when there is no auto-confirm; a timed node ignores the
		// submit button.
		bool pollingForGlobalConfirm = autoConfirmTime <= 0;
		this.SetGlobalConfirmPollingEnabled(pollingForGlobalConfirm);

		this.currentDialogueNode = dialogueNode;
		// Parameters are computed once per node here and reused when typing begins after the show
		// tween.
		this.stringParams = this.callbackGetStringParams == null ? null : this.callbackGetStringParams(dialogueNode);
		this.desiredPrintDelay = printDelay;
		this.Refresh();
		this.currentShowTween = this.DoShowTween();

		// If there wasn't a show tween, we should just reach around to the end of the show tween. HandleShowTweenComplete()
		// handles setting references and intefaces appropriately at show finish.
		if (this.currentShowTween != null) {
			// Typing starts only after the show tween completes, and confirms are ignored until
			// then because IsShowing stays true.
			this.currentShowTween.OnComplete(this.HandleShowTweenComplete);
		} else {
			this.HandleShowTweenComplete();
		}

		if (autoConfirmTime > 0) {
			this.outstandingConfirmTimer = this.StartCoroutine(this.WaitThenAdvance(autoConfirmTime));
		}
	}

	/// <summary>
	/// Create a sequence for showing that can be overridden by subclasses to get custom show behavior.
	/// </summary>
	/// <returns>The Tween to use as the show animation, or null for none.</returns>
	protected virtual Tween DoShowTween() {
		return null;
	}

	/// <summary>
	/// Create the sequence for hiding that can be overriden to get custom hide behavior.
	/// </summary>
	/// <returns>The Tween to use.</returns>
	protected virtual Tween DoHideTween() {
		return null;
	}
	/// <summary>
	/// Maintain a single submit handler.
	/// </summary>
	protected override void Initialize() {
		base.Initialize();
		// Starting inactive means the view appears only through ShowDialogueNode.
		this.gameObject.SetActive(false);

		// The submit handlers didn't seem to work properly in an inactive canvas.
		this.submitHandler = GlobalSubmitHandler.Create(this.RectTransform);
		// Only the first player's submit input advances dialogue.
		this.submitHandler.PlayerToPoll = Player.FromIndex(0);
		this.submitHandler.Submit.AddListener(this.ConfirmDialog);
	}

	protected override void LateInitialize() {
		base.LateInitialize();
		// These listeners are added once; calling LateInitialize again would play sounds and
		// complete prints twice.
		this.chatTextTyper.PrintCompleted.AddListener(this.HandleTextShowCompleted);
		this.chatTextTyper.CharacterPrinted.AddListener(this.HandleCharacterPrinted);
	}

	IEnumerator WaitThenAdvance(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		this.HandleResponseConfirmed(-1);
	}

	void StopOutstandingAutoConfirmTimer() {
		if (this.outstandingConfirmTimer != null) {
			this.StopCoroutine(this.outstandingConfirmTimer);
			this.outstandingConfirmTimer = null;
		}

		if (this.outstandingConfirmTween != null) {
			this.outstandingConfirmTween.Kill();
			this.outstandingConfirmTween = null;
		}
	}

	void HandleShowTweenComplete() {
		// StringToSpeak is assumed non-null here; ShowDialogueNode returns early for nodes without
		// it.
		string dialogueToShow = this.currentDialogueNode == null ? string.Empty : this.currentDialogueNode.StringToSpeak.GetFormattedString(this.stringParams);
		this.chatTextTyper.TypeText(dialogueToShow, this.desiredPrintDelay);
		this.currentShowTween = null;
	}

	void HandleHideTweenComplete() {
		this.gameObject.SetActive(false);
		this.currentHideTween = null;
	}

	/// <summary>
	/// Determines if this view was last told to allow global confirm.
	/// </summary>
	bool IsGlobalConfirmPollingEnabled() {
		// Polling state is the active flag of the submit handler's object, not a separate field.
		return this.submitHandler.gameObject.activeSelf;
	}

	void SetGlobalConfirmPollingEnabled(bool enabled) {
		this.submitHandler.gameObject.SetActive(enabled);
	}

	void Refresh() {
		this.chatTextTyper.GetComponent<TMPro.TextMeshProUGUI>().text = "";
		this.RefreshPageIndicator();
		this.RefreshResponseWidgets();
	}

	void RefreshPageIndicator() {
		if (this.pageIndicator == null) {
			return;
		}

		this.SetPageIndicatorVisible(false);

		// A leaf node shows the end sprite even if it also has responses; leaf is checked first.
		if (this.currentDialogueNode.IsLeafNode) {
			this.pageIndicator.sprite = this.endPageIndicatorSprite;
		} else if (this.currentDialogueNode.HasResponses) {
			// For dialog with player responses, we don't show the page indicator. pageIndicator.sprite can change,
			// of course, so we make sure it's null in this scenario for simple testing.
			this.pageIndicator.sprite = null;
		} else {
			this.pageIndicator.sprite = this.nextPageIndicatorSprite;
		}

		// Runs with a null sprite too in the responses case; the indicator stays hidden until text
		// completes.
		this.pageIndicator.SetNativeSize();
	}

	void RefreshResponseWidgets() {
		this.HideAllResponseWidgets();
		int widgetIndex = 0;
		// Responses beyond the widget count are dropped silently. The loop still counts them, but
		// no widget exists for them.
		foreach (var kvp in this.currentDialogueNode.GetResponses()) {
			if (widgetIndex < this.responseWidgets.Length) {
				DialogueNode.Response newResponse = kvp.Value;
				DialogueButton widget = this.responseWidgets[widgetIndex];
				widget.ResponseText = newResponse.Prompt.GetFormattedString();
				// Listeners accumulate unless cleared; HideAllResponseWidgets removes them first
				// on every refresh.
				widget.ButtonComponent.onClick.AddListener(() => {
					this.HandleResponseConfirmed(kvp.Key);
				});
			}

			widgetIndex++;
		}
	}

	/// <summary>
	/// Handles a response being confirmed.
	/// </summary>
	/// <param name="responseKey">Response key that was confirmed, or -1 if this was a plain confirmation
	/// with no actual response selection (intended to signal to some parent logic where to advance).</param>
	void HandleResponseConfirmed(int responseKey) {
		if (this.callbackOnConfirm != null) {
			this.callbackOnConfirm(responseKey);
		}
	}

	void HideAllResponseWidgets() {
		foreach (DialogueButton widget in this.responseWidgets) {
			widget.ButtonComponent.onClick.RemoveAllListeners();
			widget.Hide();
		}
	}

	private void HandleTextShowCompleted() {
		// Nodes with responses disable global submit so the player must pick a button instead of
		// advancing with -1.
		this.SetGlobalConfirmPollingEnabled(this.currentDialogueNode.HasResponses == false);
		this.SetPageIndicatorVisible(this.IsGlobalConfirmPollingEnabled() && this.currentDialogueNode.HasResponses == false);
		this.ShowValidResponseWidgets();
		this.SelectFirstResponse();
	}

	void HandleCharacterPrinted(string text) {
		if (this.textCharSFX != null) {
			Singleton<SoundManager>.Instance.PlaySound2D(this.textCharSFX);
		}
	}

	void ShowValidResponseWidgets() {
		Dictionary<int, DialogueNode.Response> currentResponses = this.currentDialogueNode.GetResponses();
		// Widgets are shown by position, matching the order in which RefreshResponseWidgets filled
		// them.
		for (int responseIndex = 0; responseIndex < currentResponses.Count; responseIndex++) {
			if (responseIndex < this.responseWidgets.Length) {
				this.responseWidgets[responseIndex].Show();
			}
		}
	}

	/// <summary>
	/// Selects the first valid response widget.
	/// </summary>
	void SelectFirstResponse() {
		if (this.responseWidgets.Length == 0) {
			return;
		}

		foreach (DialogueButton dialogWidget in this.responseWidgets) {
			// Only shown widgets are selectable, so this picks the first response that was
			// actually filled.
			if (dialogWidget.gameObject.activeInHierarchy) {
				dialogWidget.ButtonComponent.Select();
				break;
			}
		}
	}

	void ConfirmDialog() {
		// This ignores confirm cases during a Show/Hide animation.
		if (this.IgnoreConfirm)
			return;

		// The first confirm finishes typing instantly; only a second confirm advances.
		if (this.chatTextTyper.IsSkippable()) {
			this.chatTextTyper.Skip();
		} else {
			this.HandleResponseConfirmed(-1);
		}
	}

	void SetPageIndicatorVisible(bool visible) {
		if (this.pageIndicator == null) {
			return;
		}

		this.pageIndicator.gameObject.SetActive(visible);
	}
}
