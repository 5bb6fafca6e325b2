/*
 * Plays a fixed 5-second shrine door opening. At 0s the hero and, if present, the companion walk
 * to their nodes and then face down. At 1.5s a pendant effect is spawned on the attach node, which
 * rises 16 units over 1s. At 2.5s a rumble starts at the hero, at 3s the door gets an Unlock or
 * Open message, at 4s the companion may exclaim, and at 4.5s the node drops 16 units and the
 * effect is destroyed. Interactables can trigger it only while the door is neither locked nor
 * open.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A cinematic shown when a shrine door opens.
/// </summary>
public class ShrineDoorOpenCinematic : CinematicManager
{
	#region Vars
	[Header("Shrine Door Open Cinematic")]
	[NotNull] [SerializeField] private Node walkNode = null;
	[NotNull] [SerializeField] private Node companionWalkNode = null;
	[NotNull] [SerializeField] private Door doorToOpen = null;
	[NotNull] [SerializeField] private RumbleInfo doorRumble = null;
	[NotNull] [SerializeField] private FX pendantFX = null;
	[NotNull] [SerializeField] private Node pendantAttachNode = null;
    [SerializeField] private DialogueNode robotExclaimation = null;

	private RumbleSource spawnedRumble;
	private FX spawnedPendantFX;
	#endregion

    public override bool CanBePlayedByInteractable(CinematicInteractable cinematicInteractable)
    {
		if (!base.CanBePlayedByInteractable(cinematicInteractable))
        {
            return false;
        }

		// This check applies in addition to the base conditions; a locked or already open door
		// blocks the cinematic.
		return !this.doorToOpen.IsLocked && !this.doorToOpen.IsOpen;
	}

    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(5f);
        this.AddCinematicEvent(0, this.WalkHeroToDoor);
        this.AddCinematicEvent(1.5f, this.SpawnPendantFX);
        this.AddCinematicEvent(1.5f, this.TweenPendantUp);
        this.AddCinematicEvent(2.5f, this.DoRumble);
        this.AddCinematicEvent(3f, this.OpenDoor);
        this.AddCinematicEvent(4, this.ShoutRobot);
        this.AddCinematicEvent(4.5f, this.TweenPendantDown);
    }

    private void WalkHeroToDoor()
    {
        this.StartCoroutine(this.WalkHeroToDoorCoroutine());
        // The two walks run at the same time as separate coroutines, so neither one waits for the
        // other to arrive.
        this.StartCoroutine(this.WalkCompanionCoroutine());
    }

    private void SpawnPendantFX()
	{
		// The effect spawns at the prefab's own root position with a rotation of 270 - 360, which
		// is -90, and is then attached to pendantAttachNode.
		this.spawnedPendantFX = WorldObject.Spawn2D(this.pendantFX, this.pendantFX.Root.TopDownPosition, 270 - 360);
		this.spawnedPendantFX.AttachTo(this.pendantAttachNode, true, true);
		this.spawnedPendantFX.gameObject.SetActive(true);
	}

	private void TweenPendantUp()
	{
		// Relative move: with y = 100 this tweens to 116, and TweenPendantDown later brings it
		// back to 100. That only holds if this 1s tween has finished before the 4.5s event, which
		// the timeline allows.
		this.pendantAttachNode.transform.DOMoveY(this.pendantAttachNode.transform.position.y + 16, 1f);
	}

	private void TweenPendantDown()
	{
		Tween t = this.pendantAttachNode.transform.DOMoveY(this.pendantAttachNode.transform.position.y - 16, 0.5f);
		// The destroy relies on SpawnPendantFX having set spawnedPendantFX at 1.5s, before this
		// event runs at 4.5s.
		t.onComplete += () => Destroy(this.spawnedPendantFX.gameObject);
	}


	private IEnumerator WalkHeroToDoorCoroutine()
	{
		// Ticks once per frame until the helper reports arrival, then turns the hero to face down.
		while (!TickFighterMoveToDestination(this.ControlledHero, this.walkNode.TopDownPosition, 0.5f, 4f, 25f))
        {
            yield return null;
        }

        this.ControlledHero.WantsTo.FaceDirection = Vector2.down;
		yield return null;
	}

    private IEnumerator WalkCompanionCoroutine()
    {
		// The companion is optional; without one the coroutine finishes straight away.
		if (this.ControlledCompanion != null)
		{
			while (!TickFighterMoveToDestination(this.ControlledCompanion, this.companionWalkNode.TopDownPosition, 0.5f, 4f, 25f))
			{
				yield return null;
			}

			this.ControlledCompanion.WantsTo.FaceDirection = Vector2.down;
		}
		

		yield return null;
    }

    protected override void OnCinematicStarted()
	{
        base.OnCinematicStarted();
	}

	private void StopHeroWalking()
	{
		this.ControlledHero.WantsTo.MoveThrottle = 0;
	}

	private void OpenDoor()
	{
		// Sends Unlock to a locked door and Open to any other door.
		if (this.doorToOpen.IsLocked)
		{
			this.doorToOpen.SendMsg(new Door.Messages.Unlock());
        }
		else
        {
			this.doorToOpen.SendMsg(new Door.Messages.Open());
        }
	}

	private void DoRumble()
	{
		// The rumble is centred on the hero's position rather than the door's, and its handle is
		// stored in spawnedRumble.
		this.spawnedRumble = Singleton<RumbleManager>.Instance.StartRumble(this.ControlledHero.transform.position, this.doorRumble);
	}

    private void ShoutRobot()
    {
        // Both the companion and the exclamation node are optional; if either one is missing, no
        // line is spoken.
        if (this.ControlledCompanion != null && this.robotExclaimation != null)
        {
            this.ControlledCompanion.Talk(this.robotExclaimation, 2f, null);
        }
    }
}
