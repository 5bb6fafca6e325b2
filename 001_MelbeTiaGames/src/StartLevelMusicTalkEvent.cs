/*
 * Dialogue event asset that restarts the current room set's music through the level manager.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

[CreateAssetMenu(menuName = ("Talker/TalkEvents/StartLevelMusic TalkEvent"))]
public class StartLevelMusicTalkEvent : TalkEvent
{
	public override void Execute()
	{
		LevelManager.Instance.PlayCurrentRoomSetMusic();
	}
}
