/*
 * Dialogue event asset that tells the music manager to stop music, passing 1f.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

[CreateAssetMenu(menuName = ("Talker/TalkEvents/StopMusic TalkEvent"))]
public class StopMusicTalkEvent : TalkEvent
{
	public override void Execute()
	{
		MusicManager.Instance.StopMusic(1f);
	}
}
