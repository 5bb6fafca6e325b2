using DG.Tweening;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using TMPro;
using UnityEngine;

/// <summary>
/// Talk trigger opens a ChatBubble to communicate something to the user. This is done in 
/// response to an event like entering a trigger. 
/// </summary>
public class TalkTrigger : RBMonoBehaviour
{
	#region InspectorFields
	[SerializeField]
	[Tooltip("Key to check before shouting")]
	private SaveGameKey disableShoutKey;

	[SerializeField]
	[Tooltip("The Talker that will speak when triggered.")]
	private Talker talkerToSpeak;

	[SerializeField]
	[Tooltip("The dialogue node to speak when the trigger is entered")]
	private SpeechDialogueNode nodeToSpeak;

	[SerializeField]
	[Tooltip("The time to speak the node.")]
	private float timeToSpeak = 0f;
	#endregion
	/// <summary>
	/// Silent if disableShoutKey is set and true in the save data; an unset key never blocks it.
	/// nodeToSpeak is passed as the start node, with timeToSpeak as the auto-advance time and no
	/// callbacks.
	/// </summary>
	public void Talk()
	{
		if (this.disableShoutKey != null && ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.GetBool(this.disableShoutKey, false))
		{
			return;
		}

		this.talkerToSpeak.Speak(this.nodeToSpeak, null, null, null, this.timeToSpeak);
	}
}
