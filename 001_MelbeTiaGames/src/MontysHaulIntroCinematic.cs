/*
 * Runs the intro for the Monty's Haul minigame from a timeline and Monty's dialogue callbacks. At
 * 1s the camera marker glides to Monty over 1s, and at 2s Monty begins the shout dialogue, which
 * never auto-advances. When the lights-on node closes, the room is lit, the crowd overlays are
 * hidden, the minigame music starts and both cannons shake in turn. The cinematic ends only when
 * the shout dialogue completes.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine;

/// <summary>
/// A cinematic shown at the beginning of the Monty's Haul minigame.
/// </summary>
public class MontysHaulIntroCinematic : CinematicManager
{
	#region Vars
	[Header("MontysHaul Cinematic")]
	[SerializeField] private MusicTrack montysHaulMusic;
	[SerializeField] private Room roomWithLights = null;
	[SerializeField] private Transform montyCameraTarget = null;
	[SerializeField] private Talker monty = null;
	[SerializeField] private DialogueNode montyShoutNode = null;
	[SerializeField] private DialogueNode lightsOnNode = null;
    [SerializeField] private GameObject crowdCutoutOverlayLeft = null;
    [SerializeField] private GameObject crowdCutoutOverlayRight = null;
	[SerializeField] private Doodad cannonLeft = null;
	[SerializeField] private Doodad cannonRight = null;
	#endregion

	/// <summary>
	/// Skipping applies only the lighting change, so the music and cannon shakes from
	/// HandleNodeAdvanced do not run on a skip.
	/// </summary>
	public override void Skip()
	{
		this.TurnOnLights();
	}

	protected override void SetupCinematicTimeline()
	{
        // A length of -1 is passed; the end comes from HandleShoutCompleted calling EndCinematic
        // after the dialogue finishes.
        this.SetDuration(-1f);
        this.AddCinematicEvent(1f, this.MoveCameraToMonty);
        this.AddCinematicEvent(2, this.ShoutMontyText);
    }

	protected override void OnCinematicStarted()
	{
        base.OnCinematicStarted();
	}

	private void MoveCameraToMonty()
	{
		base.CameraMarker.transform.DOMove(this.montyCameraTarget.position, 1f);
	}

	private void ShoutMontyText()
	{
        this.monty.Speak(this.montyShoutNode, this.HandleNodeAdvanced, this.HandleShoutCompleted, autoAdvanceTime: -1);
	}

    /// <summary>
    /// Runs on every node transition of the shout dialogue, but only the closing of lightsOnNode
    /// triggers the lights, music and cannons.
    /// </summary>
    private void HandleNodeAdvanced(DialogueNode nodeClosed, DialogueNode nodeSpoken, DialogueNode nextNode)
    {
        if (nodeClosed == this.lightsOnNode)
        {
            this.TurnOnLights();

            this.PlayMusic();

			// The left cannon shakes after a zero-second wait and the right one 0.25s later, which
			// staggers the two shots.
			this.StartCoroutine(this.WaitThenShakeDoodad(0, this.cannonLeft));
			this.StartCoroutine(this.WaitThenShakeDoodad(0.25f, this.cannonRight));
        }
    }

	private IEnumerator WaitThenShakeDoodad(float delay, Doodad doodad)
	{
		yield return new WaitForSeconds(delay);
		doodad.SendMsg(new Doodad.Messages.Shake());
	}

    private void TurnOnLights()
    {
        this.roomWithLights.SetLightness(1.0f);
        this.crowdCutoutOverlayLeft.SetActive(false);
        this.crowdCutoutOverlayRight.SetActive(false);
    }

    private void PlayMusic()
    {
		// The cast requires the current LevelManager singleton to be a MinigameLevelManager; any
		// other type throws InvalidCastException.
		MinigameLevelManager minigameLevelManager = (MinigameLevelManager)Singleton<LevelManager>.Instance;
		minigameLevelManager.StartMontysHaulMusic();
	}


	private void HandleShoutCompleted(DialogueNode nodeSpoken, DialogueNode nextNode)
	{
        this.EndCinematic();
	}
}
