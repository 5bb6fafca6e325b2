/*
 * Runs a dialogue tree for one speaker. Speak stores the caller's callbacks, skips past
 * non-talkable nodes to a root and passes it to ExecuteDialogueNode, which marks the node being
 * left as spoken, shows the new node's text in a HUD view or hides the view for a textless node,
 * runs its events and reports progress. The view calls back through HandleDialogueNodeAdvance to
 * move on, and a textless node moves on after the hero's emote ends. A null next node hides the
 * view and fires the close callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// On a GameObject that can talk, adds context to manage dialogue trees.
/// </summary>
public class Talker : RBMonoBehaviour
{
	/// <summary>
	/// Default color for the dialogue box.
	/// This is the fallback if we didn't serialize a color, which we don't by default.
	/// </summary>
	private static readonly Color32 DefaultDialogueColor = new Color32(190, 197, 140, 255);

	#region Inspector

	[Header("Talker")]
	[SerializeField]
	[Tooltip("Flag the ChatBubble to use a zap arrow instead of a regular arrow.")]
	private bool useZapChatArrow;

	[SerializeField]
	[Tooltip("Override the ChatBubble's background color.")]
	private bool overrideChatColor;

	[SerializeField]
	[ConditionalShow("overrideChatColor", true)]
	[Tooltip("The ChatBubble's background color")]
	private Color32 chatBubbleColor = Color.white;

	[SerializeField]
	[Tooltip("The node the chat bubble will appear over")]
	private Node chatBubbleTarget;
	#endregion
 
	/// <summary>
	/// The node Speak resolved to, reported as the root to the close callback; it may be null if
	/// nothing talkable followed the start node.
	/// </summary>
	private DialogueNode rootNode;
	/// <summary>
	/// Talkable nodes this Talker has already shown; kept across Speak calls and passed to node
	/// lookups so branches can depend on what was said before.
	/// </summary>
	private List<DialogueNode> spokenNodes;

	private UnityAction<DialogueNode, DialogueNode, DialogueNode> callbackOnSpoken;
	private UnityAction<DialogueNode, DialogueNode> callbackOnClose;
	private Func<DialogueNode, object[]> callbackGetStringParams;

	public bool IsSpeaking
	{
		get
		{
			return this.InUseDialogueNodeView != null;
		}
	}

	public DialogueNode CurrentDialogNode
	{
		get
		{
			if (this.InUseDialogueNodeView == null)
			{
				return null;
			}

			return this.InUseDialogueNodeView.CurrentDialogueNode;
		}
	}

	public Color ChatBubbleColor
	{
		get
		{
			return this.chatBubbleColor;
		}

		// Assigning a color also turns the override on, so the next shown node uses it; reading
		// returns the stored field even while the override is off.
		set
		{
			this.overrideChatColor = true;
			this.chatBubbleColor = value;
		}
	}

	private DialogueNodeView InUseDialogueNodeView { get; set; }

	private Transform ChatBubbleTargetTransform
	{
		get
		{
			if (this.chatBubbleTarget == null)
			{
				return this.transform;
			}
			else
			{
				return this.chatBubbleTarget.transform;
			}
		}
	}

	private List<DialogueNode> SpokenNodes
	{
		get
		{
			if (this.spokenNodes == null)
			{
				this.spokenNodes = new List<DialogueNode>();
			}

			return this.spokenNodes;
		}
	}

	/// <summary>
	/// Replaces any callbacks from an earlier Speak. autoAdvanceTime only reaches the view for the
	/// first node; later nodes get 0 from ExecuteDialogueNode's default.
	/// </summary>
	public void Speak(DialogueNode dialogueNode, UnityAction<DialogueNode, DialogueNode, DialogueNode> callbackOnSpoken = null, UnityAction<DialogueNode, DialogueNode> callbackOnClose = null, Func<DialogueNode, object[]> callbackGetStringParams = null, float autoAdvanceTime = -1f)
	{
		this.callbackOnClose = callbackOnClose;
		this.callbackOnSpoken = callbackOnSpoken;
		this.callbackGetStringParams = callbackGetStringParams;

		// Find root node
		var rootNode = dialogueNode;
		// A non-talkable start is resolved against the spoken history; the result can be null,
		// which closes the dialogue at once.
		if (!rootNode.IsTalkable)
		{
			rootNode = GetNextNodeToExecute(this.SpokenNodes, dialogueNode);
		}

		this.rootNode = rootNode;
		this.ExecuteDialogueNode(rootNode, autoAdvanceTime);
	}

	public void StopSpeaking()
	{
		if (this.InUseDialogueNodeView != null)
		{
			this.InUseDialogueNodeView.Hide();
			this.InUseDialogueNodeView = null;
		}
	}

	[System.Diagnostics.Conditional("DEBUG_HACKS")]
	public void Debug_ClearSpokenNodes()
	{
		this.SpokenNodes.Clear();
	}

	/// <summary>
	/// Follows the chain from currentNode, passing the same response at each step, until a talkable
	/// node or null. Example: response 2 on A gives non-talkable B, B with 2 gives talkable C, so C
	/// is returned.
	/// </summary>
	private static DialogueNode GetNextNodeToExecute(IList<DialogueNode> previouslySpokenNodes, DialogueNode currentNode, int response = -1)
	{
		var nextNode = currentNode.GetNextNodeForResponse(previouslySpokenNodes, response);
		while (nextNode != null && !nextNode.IsTalkable)
		{
			nextNode = nextNode.GetNextNodeForResponse(previouslySpokenNodes, response);
		}

		return nextNode;
	}

	private IEnumerator WaitThenAdvance(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		this.AdvanceOrClose();
	}

	private IEnumerator WaitForHeroEmoteFinishedThenAdvance(DialogueNode nextNode)
	{
		// A little extra time so that it's not on the same frame when starting the emote state.
		yield return new WaitForSeconds(0.25f);

		// Polls once per frame; a missing player also ends the wait so the dialogue still moves
		// on.
		while (true)
		{
			// Emotes are spawned, so it's not in the global Hero table.
			var player = Player.FromIndex(0);

			if (player == null || !player.PlayerObject.GetComponent<Hero>().IsEmoting)
			{
				break;
			}

			yield return null;
		}

		// A little grace after the emote is finished before we do the next action
		yield return new WaitForSeconds(0.1f);

		// Unless another Speak ran meanwhile, the view was cleared when the textless node ran, so
		// a null nextNode closes with a null last node.
		this.ExecuteDialogueNode(nextNode);
	}

	private void HandleDialogueNodeAdvance(int response)
	{
		this.AdvanceOrClose(response);
	}

	private void AdvanceOrClose(int response = -1)
	{
		if (this.InUseDialogueNodeView == null)
		{
			return;
		}

		var nextNode = GetNextNodeToExecute(this.SpokenNodes, this.CurrentDialogNode, response);
		this.ExecuteDialogueNode(nextNode);
	}

	private void ExecuteDialogueNode(DialogueNode nodeToSpeak, float autoAdvanceTime = 0)
	{
		var closedNode = this.CurrentDialogNode;
		// The node leaving the view is recorded once; repeats are skipped.
		if (closedNode != null && closedNode.IsTalkable && !this.SpokenNodes.Contains(closedNode))
		{
			this.SpokenNodes.Add(closedNode);
		}

		if (nodeToSpeak == null)
		{
			this.StopSpeaking();
			this.OnDialogueNodeComplete(this.rootNode, closedNode);
		}
		else
		{
			if (nodeToSpeak.StringToSpeak != null)
			{
				this.PushDialogueNodeToView(nodeToSpeak, autoAdvanceTime);
			}
			else
			{
				// This node is indicating a non-speaking node, and is being used as a Synchronization Point
				this.StopSpeaking();
			}

			// Events run for textless nodes too, and also when no HUD was available to show the
			// text.
			nodeToSpeak.ExecuteEvents();

			// Looked up with the default response; callbackOnSpoken receives it and a textless
			// node continues to it, while shown nodes advance later with the player's response.
			var nextNode = nodeToSpeak.GetNextNodeForResponse(this.SpokenNodes);
			this.OnDialogueNodeSpoken(closedNode, nodeToSpeak, nextNode);

			if (nodeToSpeak.StringToSpeak == null)
			{
				this.StartCoroutine(
					this.WaitForHeroEmoteFinishedThenAdvance(nextNode));
			}
		}
	}

	private void PushDialogueNodeToView(DialogueNode dialogueNode, float autoAdvanceTime)
	{
		if (this.InUseDialogueNodeView == null)
		{
			var sparkliteHud = LevelManager.Instance.SpawnedHUD as MelbeTiaGames.Sparklite.UI.HUD;
			// Without a Sparklite HUD nothing can be shown: the close callback fires, no view is
			// kept, and ExecuteDialogueNode still runs the node's events.
			if (sparkliteHud == null)
			{
				if (this.callbackOnClose != null)
				{
					this.callbackOnClose(this.rootNode, dialogueNode);
				}

				return;
			}

			this.InUseDialogueNodeView = sparkliteHud.GetDialogueNodeView();
		}

		var view = this.InUseDialogueNodeView;
		view.ShowDialogueNode(dialogueNode, autoAdvanceTime, this.HandleDialogueNodeAdvance, this.callbackGetStringParams);
		view.SetPositionTarget(this.ChatBubbleTargetTransform);
		view.SetChatArrowStyle(this.useZapChatArrow);

		var colorToUse = this.overrideChatColor ? this.chatBubbleColor : DefaultDialogueColor;
		view.SetColor(colorToUse);
	}

	private void OnDialogueNodeSpoken(DialogueNode closedNode, DialogueNode nodeToSpeak, DialogueNode nextNode)
	{
		if (this.callbackOnSpoken != null)
		{
			this.callbackOnSpoken(closedNode, nodeToSpeak, nextNode);
		}
	}

	private void OnDialogueNodeComplete(DialogueNode rootNode, DialogueNode lastSpokenNode)
	{
		if (this.callbackOnClose != null)
		{
			this.callbackOnClose(rootNode, lastSpokenNode);
		}
	}
}
