/*
 * Cycles through a set of dialogue nodes on the sibling Talker at random intervals. BeginShouting
 * starts a coroutine that waits two seconds, then speaks one line each time a randomly drawn wait
 * elapses. StopShouting, which also runs on disable, silences the Talker and ends every coroutine.
 */
using System.Collections;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Component that encapsulates shouting dialogue
/// </summary>
[RequireComponent(typeof(Talker))]
public sealed class PeriodicShouter : RBMonoBehaviour
{
	[SerializeField]
	[Tooltip("The various dialogue nodes to loop through.")]
	private SpeechDialogueNode[] dialogueNodes;

	[SerializeField]
	[Tooltip("Time to wait in between dialogue blurbs.")]
	private FloatBounds timeBetweenLines;

	private Talker talker;
	private Coroutine outstandingTalkCoroutine;

	private Talker Talker
	{
		get
		{
			if (this.talker == null)
			{
				this.talker = this.GetExpectedComponent<Talker>();
			}

			return this.talker;
		}
	}

	public void BeginShouting()
	{
		this.StartCoroutine(this.SpeakWhileAwaitingUsers());
	}

	public void StopShouting()
	{
		this.Talker.StopSpeaking();
		this.StopAllCoroutines();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		this.StopShouting();
	}

	/// <summary>
	/// Loop through the idle dialogue forever.
	/// </summary>
	/// <returns>Applicable Unity Object reference.</returns>
	private IEnumerator SpeakWhileAwaitingUsers()
	{
		// Wait, adding an initial delay
		yield return new WaitForSeconds(2.0f);

		float timeSinceLastSpokenLine = 0f;
		float waitTime = 0f;

		while (true)
		{
			// waitTime starts at 0, so the first line is spoken on the first frame after the
			// initial delay.
			if (timeSinceLastSpokenLine >= waitTime)
			{
				waitTime = this.timeBetweenLines.GetRandomValueWithinBounds();
				// The Talker gets half the drawn wait as its auto-advance time; for example, a 4 s
				// wait passes 2 s.
				this.SpeakNextLine(waitTime / 2f);

				timeSinceLastSpokenLine = 0;
			}

			timeSinceLastSpokenLine += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Starts at -1 so that the first node spoken is index 0. With three nodes the index runs 0, 1,
	/// 2, 0. StopShouting does not reset it.
	/// </summary>
	private int lastSpokenIndex = -1;
	private void SpeakNextLine(float timeToAutoAdvance)
	{
		if (this.dialogueNodes == null || this.dialogueNodes.Length == 0)
		{
			return;
		}

		// Get the next dialogue to speak by cycling through the list
		this.lastSpokenIndex = (this.lastSpokenIndex + 1) % this.dialogueNodes.Length;
		this.Talker.Speak(this.dialogueNodes[this.lastSpokenIndex], autoAdvanceTime: timeToAutoAdvance);
	}
}
