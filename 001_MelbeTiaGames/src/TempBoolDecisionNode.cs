using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// A decision node that checks if the player has taken an action as a chat bubble before.
/// Uses a one-line implementation to act like an if, but could be expanded upon
/// later by using a List of bool checks with AND/OR connections.
/// </summary>
[CreateAssetMenu(menuName = ("Chat/DialogueNodes/TempBoolDecisionNode"))]
public class TempBoolDecisionNode : BoolDecisionDialogueNode
{
	[Header("Temp Bool Decision")]
	[SerializeField]
	[FormerlySerializedAs("saveGameKeyNEW")]
	private SaveGameKey saveGameKey;

	/// <summary>
	/// A key that was never set counts as false.
	/// </summary>
	protected override bool ExecuteDecision(IList<DialogueNode> spokenNodes)
	{
		return ApplicationManager.Instance.CurrentSaveGameData.TempNPCTalkProgression.GetBool(this.saveGameKey, false);
	}
}
