using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Talk event that sets the specified boolean in save game data.
/// </summary>
[CreateAssetMenu(menuName = "Talker/TalkEvents/SetSaveGameBool TalkEvent")]
public class SetSaveGameBoolTalkEvent : TalkEvent
{
	[SerializeField]
	[FormerlySerializedAs("saveGameKeyNEW")]
	private SaveGameKey saveGameKey;

	[SerializeField]
	private bool setTrue = true;

	public override void Execute()
	{
		// Writes to the lasting progression data, unlike SetTempBoolTalkEvent.
		ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.SetBool(this.saveGameKey, this.setTrue);
	}
}
