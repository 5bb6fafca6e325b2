/*
 * Turns a flying blob into a ricochet shot when it takes damage. The Active state's DamageReceived
 * handler tints the sprite, raises gravity and searches a cone pointing away from the attacker for
 * the best-aligned living Badguys fighter. If one is found, TravelingToTarget launches a high arc
 * to it and starts a timer set to the flight time; when that timer fires, ExplodeOnRicochetTarget
 * damages the target on the attacker's behalf and kills the blob. With no target, the blob is
 * simply launched 100 units away from the attacker. While high off the ground, it passes over
 * objects it hits.
 */
using static FX.Messages;
using static Health.Notify;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Projectile for the BouncingGoop enemy projectile. 
/// </summary>
public class BouncingBlobProjectile : Projectile
{
    /// <summary>
    /// Timer key that TravelingToTarget.Enter starts and its TimerCompleted handler matches.
    /// </summary>
    protected static class TimerIDs
    {
        public const string TravelToTargetDurationComplete = "TravelToTargetDurationComplete";
    }

    /// <summary>
    /// Set by the Active DamageReceived handler; once non-null it is the only candidate
    /// CollectPossibleTargetsPooled offers, so a later hit can keep it or reset it to null but
    /// never switch to another fighter.
    /// </summary>
    public Node RicochetTarget { get; set; }

    /// <summary>
    /// Set when damage arrives during Bouncing, so Bouncing.Exit skips its upward boost; Exit
    /// clears it again.
    /// </summary>
    private bool isRicochetDuringBounce;
    /// <summary>
    /// Owner of the hit that started the ricochet, stored so the damage dealt in
    /// ExplodeOnRicochetTarget is credited to that attacker.
    /// </summary>
    private DamageOwner ricochetDamageOwner;

    [SerializeField]
    protected Color feedbackColor;

    protected class BouncingBlobProjectileStateMachine : Projectile.ProjectileStateMachine
    {
        protected class Active : Projectile.ProjectileStateMachine.Active
        {
            protected class TravelingToTarget : State
            {
                static void Enter(Instance instance)
                {
                    BouncingBlobProjectile userProjectile = (BouncingBlobProjectile)instance.User;
                    userProjectile.PlayAnim(FX.AnimID.IdleLoop);

                    // The DamageReceived handler changes to this state only after confirming
                    // RicochetTarget is non-null.
                    TopDown2DVector target = userProjectile.RicochetTarget.TopDownPosition;
                    float travelTime = userProjectile.TravelToPosition(target);
                    // The timer length equals the arc's flight time, so damage is applied when the
                    // blob should arrive rather than on contact.
                    userProjectile.Timers.StartTimer(TimerIDs.TravelToTargetDurationComplete, travelTime);

                    userProjectile.ProjectileController2D.HitMask = 0; // Don't hit anything on the way there
                }

                static void Handle(Instance instance, CommonMessages.TimerCompleted msg)
                {
                    // Timers other than the flight timer fall through to the parent state's
                    // handlers.
                    if (msg.TimerId == TimerIDs.TravelToTargetDurationComplete)
                    {
                        BouncingBlobProjectile userProjectile = (BouncingBlobProjectile)instance.User;
                        userProjectile.ExplodeOnRicochetTarget();
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }

            protected class Bouncing : Projectile.ProjectileStateMachine.Active.Bouncing
            {
                static void Handle(Instance instance, DamageReceived msg)
                {
                    BouncingBlobProjectile projectile = (BouncingBlobProjectile)instance.User;
                    // Flag the damage-caused exit first, then forward so Active's DamageReceived
                    // handler chooses the ricochet.
                    projectile.isRicochetDuringBounce = true;

                    StateMachine.StateNextHandler(instance, ref msg);
                }

                static void Exit(Instance instance)
                {
                    BouncingBlobProjectile userProjectile = (BouncingBlobProjectile)instance.User;

                    // On a damage-caused exit the ricochet launch has already set the velocity, so
                    // the 60 boost is skipped and the flag is reset for the next bounce.
                    if (userProjectile.isRicochetDuringBounce)
                    {
                        userProjectile.isRicochetDuringBounce = false;
                        return;
                    }

                    // Bounced, but not via damage...so just give it a boost and end the state.
                    userProjectile.ProjectileController2D.SetVerticalSpeed(60.0f);
                }
            }

            static void Handle(Instance instance, DamageReceived msg)
            {
                BouncingBlobProjectile bouncingBlobProj = (BouncingBlobProjectile)instance.User;

                // Tints the first child SpriteRenderer as visual feedback that the blob was hit.
                bouncingBlobProj.GetComponentInChildren<SpriteRenderer>().color = bouncingBlobProj.feedbackColor;

                // Gravity is raised before any launch below because TravelToPosition reads
                // DesiredBase2d.GravityScale; for example, a config scale of 2 gives 3 for the
                // ricochet arc.
                float ricochetGravityScale = bouncingBlobProj.BaseController2D.ConfigBase2d.GravityScale * 1.5f;
                bouncingBlobProj.ProjectileController2D.DesiredBase2d.GravityScale = ricochetGravityScale;

                // Half-angle of the search cone, giving a 45 degree cone in total around the
                // attacker-to-blob axis.
                float halfSpreadAngle = 22.5f;

                // Try to find a target in the ricochet cone
                bouncingBlobProj.RicochetTarget = bouncingBlobProj.FindBestRicochetTarget(
                    msg.ReceivedDamage.Owner.WorldObject.Root.TopDownPosition,
                    halfSpreadAngle);

                if (bouncingBlobProj.RicochetTarget != null)
                {
                    // Remembered only when a target exists, for use once the flight timer
                    // completes.
                    bouncingBlobProj.ricochetDamageOwner = msg.ReceivedDamage.Owner;
                    StateMachine.ChangeState<TravelingToTarget>(instance);
                    return;
                }

                // No target found → travel to a “far” point instead
                TopDown2DVector startPos = bouncingBlobProj.Root.TopDownPosition;
                TopDown2DVector attackerPos = msg.ReceivedDamage.Owner.WorldObject.Root.TopDownPosition;
                // Points from the attacker through the blob; with the attacker at (0,0) and the
                // blob at (10,0) this is (1,0), so the far target is (110,0).
                TopDown2DVector dir = (startPos - attackerPos).Normalized();

                float travelDistance = 100f;
                TopDown2DVector farTarget = startPos + dir * travelDistance;

                // The flight time is discarded and no timer starts, so this path only relaunches
                // the blob and stays in the current state.
                bouncingBlobProj.TravelToPosition(farTarget);
            }

            static void Handle(Instance instance, Projectile.Messages.Hit msg)
            {
                var projectile = (Projectile)instance.User;

                // If we're too high off the ground, allow the projectile to pass through IHealthUser's directly,
                // which will give the effect that the projectile is "flying over the enemy's head"
                float heightThresholdForPassThrough = 24.0f;

                // Needs both a hit object and a root world object above the 24 height threshold;
                // every other hit goes to the next handler.
                if (projectile.ProjectileController2D.HeightOffGround > heightThresholdForPassThrough &&
                    msg.EventArgs.HitGameObject != null &&
                    msg.EventArgs.HitGameObject.GetRootWorldObject() != null)
                {
                    projectile.ProjectileController2D.FlagForPassThrough = true;
                    // The coroutine removes the object from the pass-through list after the next
                    // physics step, so the blob can collide with it again later.
                    projectile.StartCoroutine(ClearFlagAfterFixedUpdate(projectile.ProjectileController2D, msg.EventArgs.HitGameObject));
                    return;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }

            static System.Collections.IEnumerator ClearFlagAfterFixedUpdate(ProjectileController2D projController, GameObject hitObject)
            {
                yield return new WaitForFixedUpdate();
                projController.RemoveObjectFromPassThroughList(hitObject);
            }
        }
    }

    /// <summary>
    /// Adds nothing beyond the base initialization.
    /// </summary>
    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    /// <summary>
    /// Returns the node of the attacker to travel to or null
    /// </summary>
    private Node FindBestRicochetTarget(TopDown2DVector attackerPosition, float halfSpreadAngle)
    {
        // Pooled list, returned to the pool before this method returns.
        List<Node> possibleTargets = CollectPossibleTargetsPooled();
        Node bestTarget = null;

        float minAngle = float.MaxValue;
        // The cone's apex is the attacker and its axis runs toward the blob. For example, with the
        // attacker at (0,0) and the blob at (10,0), a target at (20,5) is about 14 degrees off the
        // axis and qualifies, while one at (10,10) is 45 degrees off and is rejected.
        TopDown2DVector coneAxisHeading = (Root.TopDownPosition - attackerPosition).Normalized();
        for (int nodeIndex = 0; nodeIndex < possibleTargets.Count; nodeIndex++)
        {
            Node targetNode = possibleTargets[nodeIndex];

            TopDown2DVector headingToTarget = (targetNode.TopDownPosition - attackerPosition).Normalized();
            float angleWithHeading = Vector2.Angle(headingToTarget.GameSpaceXY, coneAxisHeading.GameSpaceXY);

            // The strict < keeps the first of equally aligned candidates; if none fall within the
            // cone, null is returned.
            if (angleWithHeading <= halfSpreadAngle &&
                angleWithHeading < minAngle)
            {
                minAngle = angleWithHeading;
                bestTarget = targetNode;
            }
        }

        ListPool.Free<Node>(possibleTargets);
        return bestTarget;
    }

    /// <summary>
    /// Returns pooled list of possible targets. Free when finished
    /// </summary>
    private List<Node> CollectPossibleTargetsPooled()
    {
        // Collect Fighters that are alive
        List<Node> possibleTargets = ListPool.Allocate<Node>();

        // With a target already chosen, only that target is tested against the new cone.
        if (RicochetTarget != null)
        {
            possibleTargets.Add(RicochetTarget);
        }
        else
        {
            // Otherwise every living fighter on Team.Badguys is a candidate, aimed at its
            // center-of-mass node; this fighter list is freed here, while the returned list is
            // freed by the caller.
            List<Fighter> allFighters = gameObject.scene.FindComponentsOfTypePooled<Fighter>();
            for (int fighterIndex = 0; fighterIndex < allFighters.Count; fighterIndex++)
            {
                Fighter loopFighter = allFighters[fighterIndex];
                if (loopFighter.TeamUser.Team != Team.Badguys)
                    continue;
                if (loopFighter.IsDead)
                    continue;

                possibleTargets.Add(loopFighter.CenterOfMassNode);
            }

            ListPool.Free<Fighter>(allFighters);
        }

        return possibleTargets;
    }

    /// <summary>
    /// Launches the projectile on a high arc toward the destination.
    /// </summary>
    /// <param name="destination">Destination.</param>
    /// <returns>Duration to take to travel</returns>
    private float TravelToPosition(TopDown2DVector destination)
    {
        TopDown2DVector currentPosition = Root.TopDownPosition;

        // Solves an arc from the current position to the destination under the already adjusted
        // gravity scale.
        Trajectory projTrajectory = new Trajectory(
            currentPosition,
            destination,
            ProjectileController2D.DesiredBase2d.GravityScale);

        // Do the high trajectory due to the more gradual incline/more visually appealing than bounding off
        float layer2Height = WorldPhysics.GetHeightForLayer(2f);

        // Arc high enough so that it would not collide with enemy towers
        float minArcHeight = Mathf.Max(destination.GameHeight, layer2Height);
        projTrajectory.CalculateTrajectoryForHeight(minArcHeight);
        if (projTrajectory.IsValid)
        {
            // LaunchVelocity.x is the horizontal speed along Direction; y is the initial vertical
            // speed.
            float travelSpeed = projTrajectory.HighArc.LaunchVelocity.x;
            float verticalSpeed = projTrajectory.HighArc.LaunchVelocity.y;
            TopDown2DVector travelDirection = projTrajectory.Direction;
            Vector2 travelDir = ((Vector2)travelDirection).normalized;

            ProjectileController2D.SetVelocityXY(travelDir, travelSpeed);
            ProjectileController2D.SetVerticalSpeed(verticalSpeed);

            return projTrajectory.HighArc.Time;
        }
        else
        {
            // When no valid arc exists, the velocity is left unchanged.
            return -1f; // Invalid duration
        }
    }

    /// <summary>
    /// Hits the ricochet target using bouncingBlobProj.RicochetTarget
    /// </summary>
    private void ExplodeOnRicochetTarget()
    {
        // Deal damage
        if (Damage != null)
        {
            // Damage goes to the HealthUser on the target node or one of its parents; a missing
            // target or component skips the damage.
            HealthUser healthUser = RicochetTarget != null ? RicochetTarget.GetComponentInParent<HealthUser>() : null;
            if (healthUser != null)
            {
                TopDown2DVector hitDirection = new TopDown2DVector(this.ProjectileController2D.MoveDirection);
                hitDirection.Normalize();
                TopDown2DVector hitPosition = this.Root.TopDownPosition;
                // Built from this projectile's Damage and credited to the stored ricochet attacker
                // rather than the blob's own owner.
                Damage damage = new Damage(this.Damage, hitPosition, hitDirection, ricochetDamageOwner);
                healthUser.Health.TakeDamage(damage);
            }
        }

        // Die is sent whether or not damage was dealt.
        this.SendMsg(new Die());
    }
}
