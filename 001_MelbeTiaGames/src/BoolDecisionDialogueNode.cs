/*
 * Dialogue node that speaks nothing, offers no responses and only branches: GetNextNodeForResponse
 * asks the subclass's ExecuteDecision about the spoken-node history and returns trueNode or
 * falseNode, ignoring the response index.
 */
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

public abstract class BoolDecisionDialogueNode : DialogueNode
{
	[Header("Bool Nodes")]
	[SerializeField]
	private DialogueNode trueNode;

	[SerializeField]
	private DialogueNode falseNode;

	public override GameStringInfo StringToSpeak
	{
		get
		{
			return null;
		}
	}

	public override bool IsLeafNode
	{
		get
		{
			// Returns true only when neither branch is set.
			return this.trueNode == null && this.falseNode == null;
		}
	}

	public override bool HasResponses
	{
		get
		{
			return false;
		}
	}

	public override bool IsTalkable
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// The decision is evaluated again on every call, and either branch may be null, in which case
	/// null is returned for that outcome.
	/// </summary>
	public override DialogueNode GetNextNodeForResponse(IList<DialogueNode> spokenNodes, int response = -1)
	{
		if (this.ExecuteDecision(spokenNodes))
		{
			return this.trueNode;
		}
		else
		{
			return this.falseNode;
		}
	}

	public override Dictionary<int, Response> GetResponses()
	{
		return new Dictionary<int, Response>();
	}

	protected abstract bool ExecuteDecision(IList<DialogueNode> spokenNodes);
}
