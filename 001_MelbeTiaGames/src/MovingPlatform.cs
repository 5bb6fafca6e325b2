using System;
using System.Collections.Generic;
using DG.Tweening;
using JetBrains.Annotations;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Platform that moves along a set of waypoints.
/// Waypoints can define either a complete circuit, or a series from A->B->A.
/// </summary>
[RequireComponent(typeof(PlatformController2D))]
public class MovingPlatform : Doodad
{
	[Header("Moving Platform")]
	[SerializeField]
	[Tooltip("")]
	private int startingWaypointIndex;
	
	[SerializeField]
	[Tooltip("")]
	private Direction startingDirection;

	[SerializeField]
	[Tooltip("")]
	private float circuitDuration;

	[SerializeField]
	[Tooltip("")]
	private bool isLooped;

	[SerializeField]
	[Tooltip("")]
	private bool isSmoothed;

	[SerializeField]
	[Tooltip("")]
	private bool isInitiallyPaused;

	[SerializeField]
	[Tooltip("")]
	private List<Node> waypoints;

	// Logic
	private int previousWaypointIndex;
	private int nextWaypointIndex;
	private Direction currentDirection;

	// If true, will pause after reaching next waypoint. 
	// Publicly settable, as doodad can set itself to pause, and some other object can unpause it.
	private bool wantsToPauseAtWaypoint;

	private PlatformController2D platformController2D;

	public void PauseAtWaypoint() { this.wantsToPauseAtWaypoint = true; }

	public void Unpause()
	{
		this.wantsToPauseAtWaypoint = false;

		// Start lerping if we're at a waypoint
		if (!this.platformController2D.IsLerping)
		{
			this.StartLerpToNextWaypoint();
		}
	}

	protected override void Initialize()
	{
		base.Initialize();

		this.platformController2D = this.GetExpectedComponent<PlatformController2D>();
		this.platformController2D.LerpFinished += this.OnLerpFinished;

		// Restart snaps to the start waypoint and starts moving unless paused; it needs the
		// controller and the LerpFinished hookup above to exist.
		this.Restart();
	}

	protected void Restart()
	{
		// An empty waypoint list leaves the platform where it is and idle.
		if (this.waypoints.Count > 0)
		{
			this.currentDirection = this.startingDirection;
			this.previousWaypointIndex = this.startingWaypointIndex;
			this.nextWaypointIndex = this.startingWaypointIndex;

			// Default to first waypoint
			TopDown2DVector initialPosition = this.waypoints[this.startingWaypointIndex].TopDownPosition;
			this.platformController2D.SnapToPosition(initialPosition);

			if (this.isInitiallyPaused)
			{
				this.PauseAtWaypoint();
			}

			// wantsToPauseAtWaypoint is never cleared here, so a pause requested before Restart
			// also holds.
			if (!this.wantsToPauseAtWaypoint)
			{
				this.StartLerpToNextWaypoint();
			}
		}
	}

	private void OnLerpFinished(object sender, BaseController2D.LerpFinishedEventArgs e)
	{
		// Wait until we reach the waypoint to determine whether or not to pause there
		if (!this.wantsToPauseAtWaypoint)
		{
			this.StartLerpToNextWaypoint();
		}
	}

	private void StartLerpToNextWaypoint()
	{
		this.previousWaypointIndex = this.nextWaypointIndex;
		int directionSign = this.currentDirection == Direction.Forward ? 1 : -1;
		// Direction sign: Forward is +1, Backward is -1.
		this.nextWaypointIndex = this.previousWaypointIndex + directionSign;

		if (!this.nextWaypointIndex.InRange(0, this.waypoints.Count - 1))
		{
			// Need to change waypoint
			if (this.isLooped)
			{
				// Wrap, continuing the same direction
				int wrappedWaypointIndex = MathfUtilities.Wrap(this.nextWaypointIndex, 0, this.waypoints.Count - 1);

				// Snap platform to the wrapped position; we need to do this to avoid lerping from the destination back around.
				this.platformController2D.SnapToPosition(this.waypoints[wrappedWaypointIndex].TopDownPosition);
				// After the snap, movement restarts from the wrapped waypoint, e.g. with 4
				// waypoints going forward, index 4 wraps to 0 and the next target becomes 1.
				this.previousWaypointIndex = wrappedWaypointIndex;

				// Recompute next waypoint index
				this.nextWaypointIndex = this.previousWaypointIndex + directionSign;
			}
			else
			{
				// Gotta turn around
				this.currentDirection = (Direction)((int)this.currentDirection + directionSign);

				// The next waypoint was invalid when the segment we were pursuing ended.
				// Now that we are going in the opposite direction, calculate the opposite of next index to get the actual next waypoint.
				this.nextWaypointIndex = this.previousWaypointIndex - directionSign;
			}
		}

		TopDown2DVector targetPosition = this.waypoints[this.nextWaypointIndex].TopDownPosition;
		float duration = this.GetDurationBetweenWaypoints(this.previousWaypointIndex, this.nextWaypointIndex);
		Ease ease = this.isSmoothed ? Ease.InOutSine : Ease.Linear;

		this.platformController2D.LerpToPosition(targetPosition, duration, ease);
	}

	/// <summary>
	///  Returns the amount of time that should elapse to move along
	///  one segment that traverses from waypoint to waypoint (including the final segment). 
	///  The segments are considered in the traversal of waypoints from start to end, inclusive,
	///  and in the order of their indexes in the array.
	/// </summary>
	/// <returns>The duration between two waypoints.</returns>
	/// <param name="from">From waypoint index.</param>
	/// <param name="to">To waypoint index.</param>
	/// <remarks>
	/// The distances between the waypoints in the list don't have to be equal,
	/// and as a result, the speed at which elapsed dictates the speed at which we change from one waypoint to another may vary.
	/// </remarks>
	private float GetDurationBetweenWaypoints(int from, int to)
	{
		if (this.waypoints == null || this.waypoints.Count <= 1)
		{
			return 0;
		}

		// Compute total distance
		float totalDistance = 0.0f;
		for (int wp = 1; wp < this.waypoints.Count; ++wp)
		{
			totalDistance += (this.waypoints[wp].Position - this.waypoints[wp - 1].Position).magnitude;
		}

		// When from equals to, the sign is 0 and the loop below is skipped, giving zero duration.
		int direction = (int)Mathf.Sign(to - from);
		float selectedDistance = 0.0f;

		// Starting at from, add segments until we reach 'to'.
		// This avoids incorrectly adding the last waypoint's distance to the first when selecting from 0 to Count.
		for (int i = from; i != to; i += direction)
		{
			selectedDistance += (this.waypoints[i + direction].Position - this.waypoints[i].Position).magnitude;
		}

		// Each segment gets a share of circuitDuration in proportion to its length: with segments
		// 3 and 1 and circuitDuration 8, the first takes 6 s. Zero total distance divides by zero.
		return this.circuitDuration * (selectedDistance / totalDistance);
	}

	private enum Direction
	{
		Forward,
		Backward,
	}

	protected class MovingPlatformStateMachine : DoodadStateMachine
	{
		protected class Initialize : DoodadStateMachine.Initialize
		{
			private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
			{
				StateNextHandler(instance, ref msg);
			}
		}
	}
}
