/*
 * A character that drifts along an optional idle path, pauses it while being talked to, and can be
 * tweened in a straight line to a point for a race. When that tween completes it raises
 * FinishedRacing. LateInitialize hooks the talk events, hands the scene's first FinishLineFX to
 * the race encounter and starts idle following. FixedUpdate toggles the body collider by the body
 * node's height and applies path movement.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using MelbeTiaGames.Tools;
using PathCreation;
using DG.Tweening;

public class JetpackRacer : Character {
	[Header("Jetpack Racer")]
	[SerializeField]
	private Collider2D bodyCollider;

    [SerializeField]
    [Tooltip("Path to follow while idle (not talking or racing)")]
    private PathCreator idlePath;

    [NotNull]
    [SerializeField]
    [Tooltip("Reference to the node we attach the body to in order to spoof hovering.")]
    private Node bodyAttachNode;

    [SerializeField]
    private bool shouldRace;

    [SerializeField]
    [ConditionalShow("shouldRace", true, true)]
    private JetpackRaceEncounter raceEncounter;

    private PathFollower idlePathFollower;
    /// <summary>
    /// Created lazily on first access, so callers never see null.
    /// </summary>
    private PathFollower IdlePathFollower {
        get {
            if (this.idlePathFollower == null) {
                idlePathFollower = new PathFollower();
            }
            return idlePathFollower;
        }
    }

    private bool isFollowingIdlePath;

    private Tween outstandingRaceTween;

    public event Action FinishedRacing;

    public void SetTalkingEnabled(bool enabled)
	{
        this.GetComponent<TalkInteractable>().SetInteractTriggerEnabled(enabled);
	}

	public void GoToRacingHeight()
	{
        this.GetComponent<NodeAnimator>().PlayAnim("RiseUp", 0f);
	}

    public void EndRacingHeight()
    {
        this.GetComponent<NodeAnimator>().PlayAnim("Lower", 0f);
    }

    public void RaceToPoint (TopDown2DVector point, float time)
    {
        // Since we don't want our BipedController to complain about us being under
        // control of animation, unparent ourselves.
        this.transform.SetParent(null, true);
        // Needed because FixedUpdate otherwise overwrites transform.position from the path
        // follower every physics step, fighting the tween.
        this.SetFollowingIdlePath(false);

        // We're controlling our own position, so animate it for racing.
        var tween = this.transform.DOMove(point.WorldSpaceVector, time, false).SetEase(Ease.Linear);
        // OnRaceComplete later removes itself from this tween and raises FinishedRacing.
        tween.onComplete += this.OnRaceComplete;
        this.outstandingRaceTween = tween;
    }

	protected override void LateInitialize ()
	{
        var talkInteractable = this.GetExpectedComponent<TalkInteractable>();
        talkInteractable.InteractUseBegun.AddListener(this.HandleTalkStarted);
        talkInteractable.InteractUseEnded.AddListener(this.HandleTalkStopped);

        if (this.shouldRace) {
            // Only the first finish line found is used. If there is none, the race encounter is
            // never set up.
            FinishLineFX[] lines = this.gameObject.scene.FindComponentsOfType<FinishLineFX>(true);
            if (lines != null && lines.Length > 0) {
                this.raceEncounter.SetupInstance(this, this.Root, lines[0]);
            }
        }

        this.SetFollowingIdlePath(true);
	}

	private void FixedUpdate () {
        // The collider is enabled only below a game height of 12. For example, at height 15 the
        // body collider is off.
        this.bodyCollider.enabled = bodyAttachNode.TopDownPosition.GameHeight < 12f;

        if (this.isFollowingIdlePath) {
            // While following, the position comes solely from the follower each physics step.
            this.IdlePathFollower.UpdateMovement(2.0f, 40.0f, Time.deltaTime, 8.0f);
            this.transform.position = this.IdlePathFollower.CurrentPosition;
        }
	}

    private void SetFollowingIdlePath (bool following) {
        // Without an idlePath the flag stays false. FixedUpdate then never moves the racer, and
        // talk start or stop changes nothing.
        if (this.idlePath != null) {
            this.isFollowingIdlePath = following;
            if (following) {
                // Following restarts from the current position, so the racer resumes from wherever
                // talking or racing left it.
                this.IdlePathFollower.Follow(this.idlePath, this.transform.position);
                this.IdlePathFollower.LoopForwards();
            } else {
                this.IdlePathFollower.StopFollowing();
            }
        }
    }

	private void HandleTalkStarted ()
	{
        this.SetFollowingIdlePath(false);
	}

    private void HandleTalkStopped ()
    {
        this.SetFollowingIdlePath(true);
    }

    void OnRaceComplete()
    {
        if (this.outstandingRaceTween != null) {
            this.outstandingRaceTween.onComplete -= this.OnRaceComplete;
        }

        // With no subscribers, completion only unhooks the handler.
        if (this.FinishedRacing != null) {
            this.FinishedRacing();
        }
	}
}
