using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Talk event that sets the specified boolean in save game data's temp data.
/// </summary>
[CreateAssetMenu(menuName = "Talker/TalkEvents/SetTempBool TalkEvent")]
public class SetTempBoolTalkEvent : TalkEvent
{
	[SerializeField]
	[FormerlySerializedAs("saveGameKeyNEW")]
	private SaveGameKey saveGameKey;

	[SerializeField]
	private bool setTrue = true;

	public override void Execute()
	{
		// Writes to TempNPCTalkProgression, which TempBoolDecisionNode reads, not to
		// GenericProgression.
		ApplicationManager.Instance.CurrentSaveGameData.TempNPCTalkProgression.SetBool(this.saveGameKey, this.setTrue);
	}
}
