/*
 * Tracks a point on a PathCreator path as a distance along it and moves that distance toward a
 * desired distance under one of two update rules. One is a speed-limited SmoothDamp ease; the
 * other is a leash that advances only while a client position stays close. Follow binds a path and
 * resets to Stopped, SetDestination and the looping methods set a target and enter Moving, and
 * Stop and StopImmediate end movement. On closed loops, distances are wrapped into one lap, the
 * target is shifted along with them, and destinations take the shorter way round. Follow must come
 * first, since the position methods read the bound path.
 */
using System.Diagnostics;
using UnityEngine;
using MelbeTiaGames.Tools;
using PathCreation;

/// <summary>
/// Represents a class that follows a path created from PathCreator. Seek a destination and the
/// destination is updated.
/// 
/// PathFollowers do not care about the Components on the GameObject. They simply update a ccalculated Vector3
/// that represents the current point in the path.
/// 
/// It is up to the client class to use the point in whatever way makes sense to that class, see InteractiveTrainHorde.
/// 
/// </summary>
public class PathFollower
{
    private PathCreator path = null;
    /// <summary>
    /// The current point as a length along the path. AdjustDistance wraps it into one lap on closed
    /// loops and clamps it to the ends otherwise.
    /// </summary>
    private float distance = 0f;
    /// <summary>
    /// The target distance can lie outside one lap, for example after ShortestArc or a looping
    /// call.
    /// </summary>
    private float desiredDistance = 0;

    /// <summary>
    /// This is SmoothDamp's running velocity. It is reset to 0 whenever movement stops immediately.
    /// </summary>
    private float velocity = 0f;
    private MovementState state = MovementState.Stopped;
    /// <summary>
    /// While this is true, completion checks are skipped, so the follower keeps moving toward its
    /// far target.
    /// </summary>
    private bool looping = false;

    public bool IsFollowing 
    {
        get { return this.path != null; }
    }

    public bool IsMoving 
    {
        // Stopping counts as moving so that the update keeps easing the follower to a halt.
        get { return this.state == MovementState.Moving || this.state == MovementState.Stopping; }
    }

    public bool MovementCompleted
    {
        get { return this.state == MovementState.Completed; }
    }

    public Vector3 CurrentPosition 
    {
        get { return this.path.path.GetPointAtDistance(this.distance, EndOfPathInstruction.Loop); } 
    }

    public Vector3 CurrentDirection
    {
        get
        {
            return this.path.path.GetDirectionAtDistance(this.distance, EndOfPathInstruction.Loop) *
                this.MovementDirection;
        }
    }

    public Vector3 DestinationPosition 
    {
        get { return this.path.path.GetPointAtDistance(this.desiredDistance, EndOfPathInstruction.Loop); } 
    }

    public Vector3 GetRelativePosition(float distance) 
    {
        // Returns the point the given distance behind the current one along the travel direction.
        // With no travel direction, it returns the current point. Open paths stop at their ends
        // instead of wrapping.
        return this.path.path.GetPointAtDistance(
            this.distance - (distance * this.MovementDirection),
            this.path.path.isClosedLoop ? EndOfPathInstruction.Loop : EndOfPathInstruction.Stop);
    }

    public Vector3 GetRelativeDirection(float distance) 
    {
        return this.path.path.GetDirectionAtDistance(
            this.distance - (distance * this.MovementDirection),
            this.path.path.isClosedLoop ? EndOfPathInstruction.Loop : EndOfPathInstruction.Stop) *
            this.MovementDirection;
    }

    private enum MovementState : sbyte
    {
        Stopped, Completed, Stopping, Moving
    }

    private float MovementDirection 
    {
        get 
        {
            // This is the sign of travel: +1 toward larger distances, -1 toward smaller ones, and
            // 0 when already at the target.
            if(this.desiredDistance == this.distance) 
            {
                return 0;
            }

            return (this.desiredDistance > this.distance) ? 1f : -1f;
        }
    }

    public void Follow(PathCreator path, float startingLocation) 
    {
        this.path = path;

        // startingLocation is a fraction of the path. For example, 0.25 on a 200-unit path starts
        // at 50.
        this.distance = startingLocation * path.path.length;
        this.StopImmediate(MovementState.Stopped);
    }

    public void Follow(PathCreator path, Vector3 currentPosition) 
    {
        this.path = path;

        this.distance = path.path.GetClosestDistanceAlongPath(currentPosition);
        this.StopImmediate(MovementState.Stopped);
    }

    public void StopFollowing() 
    {
        this.StopImmediate();
        this.path = null;
    }

    public void SetDestination(float destination)
    {
        var path = this.path.path;

        if (path.isClosedLoop)
        {
            // Both values are fractions here. For example, at 0.9 heading to 0.1, the destination
            // becomes 1.1: a 0.2 step forward across the seam rather than 0.8 back.
            ShortestArc(this.distance / path.length, ref destination);
        }

        // The fraction is converted to a distance. A result past one lap is brought back by
        // AdjustDistance during movement.
        this.StartMoving(false, destination * path.length);
    }

    public void SetDestination(Vector3 destination)
    {
        this.SetDestination(this.path.path.GetClosestTimeOnPath(destination));
    }

    public void LoopBackwards()
    {
        // A target ten lengths away, combined with looping mode, keeps the follower moving without
        // completing. On a closed loop, each wrap shifts the target along with the distance, so
        // the gap shrinks only by actual travel.
        this.StartMoving(true, -this.path.path.length * 10);
    }

    public void LoopForwards()
    {
        this.StartMoving(true, this.path.path.length * 10);
    }

    private void StartMoving(bool looping, float desiredDistance) 
    {
        this.desiredDistance = desiredDistance;
        this.looping = looping;
        this.state = MovementState.Moving;
    }

    public void Stop() 
    {
        // Unlike StopImmediate, this keeps the velocity. The smooth update eases it out and ends
        // in Stopped rather than Completed.
        this.state = MovementState.Stopping;
        this.desiredDistance = this.distance;
        this.looping = false;
    }

    public void StopImmediate() 
    {
        this.StopImmediate(MovementState.Stopped);
    }

    private void StopImmediate(MovementState state) 
    {
        // Snaps the target to the current point and zeroes the velocity, so the next move starts
        // from rest.
        this.looping = false;
        this.desiredDistance = this.distance;
        this.velocity = 0f;
        this.state = state;
    }

    public void UpdateMovement(float smoothTime, float maxSpeed, float deltaTime, float stopDistance)
    {
        // Stopped and Completed followers ignore updates.
        if (!this.IsMoving)
        {
            return;
        }

        if (this.state == MovementState.Stopping)
        {
            // Re-pinning the target to the current point every frame leaves only the leftover
            // velocity, which SmoothDamp decays.
            this.desiredDistance = this.distance;
        }

        float moved = Mathf.SmoothDamp(
            this.distance, this.desiredDistance, ref this.velocity, smoothTime, maxSpeed, deltaTime);
        // For example, on a closed 100-unit loop, a step to 102 wraps to 2, and the target is then
        // moved back by the same 100.
        this.distance = this.AdjustDistance(moved);

        // Shifts the target by the same whole laps that distance was wrapped by.
        if (this.path.path.isClosedLoop)
        {
            this.desiredDistance += this.distance - moved;
        }

        // Within stopDistance of the target, the point snaps onto it. A Stopping follower ends in
        // Stopped and a Moving one in Completed.
        if (!this.looping && Mathf.Abs(this.desiredDistance - this.distance) < stopDistance)
        {
            this.distance = this.desiredDistance;
            this.StopImmediate(this.state == MovementState.Stopping ? MovementState.Stopped : MovementState.Completed);
        }
    }

    /// <summary>
    /// In leash mode, the path point advances only while the client position is within
    /// targetDistance of it, and only by the remaining slack. This keeps the point at most
    /// targetDistance ahead of the client.
    /// </summary>
    public void UpdateMovement(Vector3 position, float targetDistance, float completionDistance)
    {
        if (!this.IsMoving)
        {
            return;
        }

        if (this.state == MovementState.Stopping)
        {
            // In this mode a stop request takes effect at once.
            this.StopImmediate();
            return;
        }

        float distanceToTarget = Vector3.Distance(position, this.CurrentPosition);

        if (distanceToTarget < targetDistance)
        {
            // For example, with targetDistance 5 and the client 3 away, the point moves up to 2
            // units toward the target and never past it.
            float moved = Mathf.MoveTowards(
                this.distance, this.desiredDistance, targetDistance - distanceToTarget);
            this.distance = this.AdjustDistance(moved);

            if (this.path.path.isClosedLoop)
            {
                this.desiredDistance += this.distance - moved;
            }
        }

        // Unlike the smooth update, there is no snap here: the point stays where it is and the
        // follower is marked Completed.
        if (!this.looping && Mathf.Abs(this.desiredDistance - this.distance) < completionDistance)
        {
            this.StopImmediate(MovementState.Completed);
        }
    }

    private float AdjustDistance(float distance) 
    {
        float length = this.path.path.length;

        if (this.path.path.isClosedLoop)
        {
            // Negative fractions are raised by whole laps first, because C#'s % keeps the sign.
            // For example, with length 100, -30 gives t = -0.3, plus 1 is 0.7, so 70. Likewise 250
            // gives 2.5 % 1 = 0.5, so 50.
            float t = distance / length;

            if (t < 0f)
            {
                t += Mathf.Ceil(-t);
            }

            t %= 1;

            return t * length;
        }

        // Open paths clamp to their ends.
        return Mathf.Clamp(distance, 0f, length);
    }

    /// <summary>
    /// Calls to this are dropped unless UNITY_EDITOR is defined. Blue marks the current point and
    /// red marks the destination.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void DrawDebugInfo()
    {
        DebugUtility.DrawCircle(this.CurrentPosition, 10, Color.blue, 40, 0.01f);
        DebugUtility.DrawCircle(this.DestinationPosition, 10, Color.red, 40, 0.01f);
    }

    /// <summary>
    /// Works in fractions of a lap. If the gap is more than half a lap either way, `to` moves by
    /// one lap so travel takes the shorter way. A gap of exactly 0.5 is left as it is.
    /// </summary>
    public static void ShortestArc(float from, ref float to)
    {
        float direction = to - from;

        if (direction > 0.5f)
        {
            to -= 1;
        }
        else if (direction < -0.5f)
        {
            to += 1;
        }
    }
}
