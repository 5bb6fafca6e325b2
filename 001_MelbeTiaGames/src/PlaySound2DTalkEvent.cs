/*
 * Dialogue event asset that, when executed, asks the global sound manager to play its configured
 * sound effect in 2D.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

[CreateAssetMenu(menuName = ("Talker/TalkEvents/PlaySound2D TalkEvent"))]
public class PlaySound2DTalkEvent : TalkEvent
{
	[SerializeField]
	[Tooltip("The sound effect to play")]
	private SoundEffect soundToPlay;

	public override void Execute()
	{
		SoundManager.Instance.PlaySound2D(this.soundToPlay);
	}
}
