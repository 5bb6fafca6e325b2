using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// DialogueNode that marks an Quest as complete when speaking.
/// </summary>
public class CompleteQuestNode : DialogueNode
{
	#region Inspector
	[SerializeField]
	private Quest questToComplete;

	[SerializeField]
	[Tooltip("The next node after completingTheQuest. Null means this will end the dialogue.")]
	private DialogueNode nextNode;

	#endregion

	public override GameStringInfo StringToSpeak
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// True when no nextNode is set, so this node ends the dialogue.
	/// </summary>
	public override bool IsLeafNode
	{
		get
		{
			return this.GetNextNodeForResponse(null) == null;
		}
	}

	public override bool HasResponses
	{
		get
		{
			return this.GetNextNodeForResponse(null) != null;
		}
	}

	public override bool IsTalkable
	{
		get
		{
			return true;
		}
	}

	public override DialogueNode GetNextNodeForResponse(IList<DialogueNode> spokenNodes, int response = -1)
	{
		return this.nextNode;
	}

	public override Dictionary<int, Response> GetResponses()
	{
		return new Dictionary<int, Response>();
	}

	public override void ExecuteEvents()
	{
		base.ExecuteEvents();
		// A missing quest reference does nothing, but talk events from the base call have already
		// run.
		if (this.questToComplete != null)
		{
			this.questToComplete.CompleteQuest();
		}
	}
}
