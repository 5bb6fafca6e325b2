/*
 * Silent dialogue node that, when its events run, completes the first quest in possibleQuests
 * whose saved status is InProgress or ActiveNotStarted, then leads on to nextNode. IsLeafNode and
 * HasResponses both read nextNode through GetNextNodeForResponse, so one is always the opposite of
 * the other.
 */
using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CompleteOneQuestInQuestLine : DialogueNode
{
	[SerializeField]
	[Tooltip("The next node after completingTheQuest. Null means this will end the dialogue.")]
	private DialogueNode nextNode;

	[Header("Asset References")]
	[SerializeField]
	[Tooltip("List of quests to check from")]
	private List<Quest> possibleQuests;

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
		// Base talk events run before any quest is completed.
		base.ExecuteEvents();
		var saveGameData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
		Quest inProgressOrReadyToCompleteQuest = null;
		// List order decides which quest is completed: with A (neither status), B (InProgress) and
		// C (ActiveNotStarted), only B is completed, and if none match nothing happens.
		foreach (var quest in this.possibleQuests)
		{
			if ((saveGameData.GetQuestProgress(quest) == QuestInstance.QuestStatus.InProgress) ||
				(saveGameData.GetQuestProgress(quest) == QuestInstance.QuestStatus.ActiveNotStarted))
			{
				inProgressOrReadyToCompleteQuest = quest;
				break;
			}
		}

		if (inProgressOrReadyToCompleteQuest != null)
		{
			inProgressOrReadyToCompleteQuest.CompleteQuest();
		}
	}
}
