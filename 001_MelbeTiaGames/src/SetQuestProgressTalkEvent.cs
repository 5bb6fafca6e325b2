/*
 * Dialogue event asset that writes its configured status for its quest into the current save game
 * when executed.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

[CreateAssetMenu(menuName = ("Talker/TalkEvents/SetQuestProgress TalkEvent"))]
public class SetQuestProgressTalkEvent : TalkEvent
{
	[SerializeField]
	private Quest quest;

	[SerializeField]
	[Tooltip("Note: DO NOT USE THIS for completing a quest. For that use a Complete Quest Node.")]
	private QuestInstance.QuestStatus questProgress = QuestInstance.QuestStatus.InProgress;

	public override void Execute()
	{
		// The save data is looked up when the event runs, so it affects whichever save is current
		// at that moment.
		ApplicationManager.Instance.CurrentSaveGameData.SetQuestProgress(this.quest, this.questProgress);
	}
}
