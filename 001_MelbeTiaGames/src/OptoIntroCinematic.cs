/*
 * Plays Opto's crow's nest intro as three dialogue lines chained through completion callbacks.
 * Opto speaks at 0.5s. When that line finishes, the controlled companion interrupts after a 0.5s
 * pause. When the companion finishes, Opto speaks a final line that never auto-advances, and its
 * completion ends the cinematic. The door out of the crow's nest has its interact trigger turned
 * off when the cinematic starts and back on when it completes, and the hero is turned to face
 * down.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using System.Collections;

public class OptoIntroCinematic : CinematicManager
{
	#region Vars
	[Header("Opto Intro Cinematic")]
	[SerializeField] private Talker opto = null;
	[SerializeField] private DialogueNode rootOptoNode = null;
	[SerializeField] private DialogueNode robotInterruptNode = null;
	[SerializeField] private DialogueNode optoFinalNode = null;
	[NotNull (IgnorePrefab = true)] [SerializeField] [Tooltip("Door to exit the crow's nest which needs to be disabled before playing the cinematic.")] private DoorInteractable doorToLeaveCrowsNest = null;
	#endregion

	protected override void SetupCinematicTimeline()
	{
        // The length is open-ended (-1); HandleFinalNodeCompleted is what calls EndCinematic.
        this.SetDuration(-1f);
        this.AddCinematicEvent(0.5f, this.SpeakOptoLines); 
    }

	protected override void OnCinematicStarted()
	{
        base.OnCinematicStarted();
		// Turned off here and on again in OnCinematicComplete, so the hero cannot use this door
		// during the scene.
		this.doorToLeaveCrowsNest.SetInteractTriggerEnabled(false);
		this.ControlledHero.WantsTo.FaceDirection = Vector2.down;
    }

	protected override void OnCinematicComplete()
	{
        base.OnCinematicComplete();
		this.doorToLeaveCrowsNest.SetInteractTriggerEnabled(true);
	}

	private void SpeakOptoLines()
	{
        this.opto.Speak(this.rootOptoNode, null, this.HandleRootCompleted);
	}

	private void HandleRootCompleted(DialogueNode nodeSpoken, DialogueNode nextNode)
	{
		// Each handoff goes through a coroutine so there is a 0.5s pause between one speaker
		// finishing and the next one starting.
		this.StartCoroutine(this.WaitThenSpeakRobotLine());
	}

	private IEnumerator WaitThenSpeakRobotLine()
	{
		yield return new WaitForSeconds(0.5f);
		this.SpeakRobotLine();
	}

	private void SpeakRobotLine()
	{
		// The robot line is spoken by the companion under cinematic control, not by a serialized
		// Talker.
		this.ControlledCompanion.Talk(this.robotInterruptNode, -1f, this.HandleRobotCompleted);
	}

	private void HandleRobotCompleted(DialogueNode nodeSpoken, DialogueNode nextNode)
	{
		this.StartCoroutine(this.WaitThenSpeakFinalLine());
	}

	private IEnumerator WaitThenSpeakFinalLine()
	{
		yield return new WaitForSeconds(0.5f);
		this.SpeakFinalLine();
	}

	private void SpeakFinalLine()
	{
		this.opto.Speak(this.optoFinalNode, null, this.HandleFinalNodeCompleted, autoAdvanceTime: -1);
	}

	private void HandleFinalNodeCompleted(DialogueNode nodeSpoken, DialogueNode nextNode)
	{
        this.EndCinematic();
	}
}
