/*
 * Turns the Brute's three-part dash attack into a jump onto its AI target. Execute's Enter saves
 * move speed and acceleration, turns off collision, solves a high-arc trajectory to the target and
 * launches along it. It falls back to Idle when there is no target or no valid arc. While
 * airborne, incoming damage is zeroed and each update checks for landing, which moves the state to
 * Stop. Exit turns collision back on and restores the saved movement values; the KnockedBack
 * time-since entry serves as the jump timer.
 */
using PathCreation;
using MelbeTiaGames.StateMachine;
using UnityEngine;

public class Brute : Fighter
{
    // Cache these values to restore them after a dash attack
    private float preJumpMoveSpeed = 0;
    private float preJumpMoveAccel = 0;

    protected class BruteStateMachine : Fighter.FighterStateMachine
    {
        protected class Attacking : Fighter.FighterStateMachine.Attacking
        {
            protected class ThreePartDash : Fighter.FighterStateMachine.Attacking.ThreePartDash
            {
                /// <summary>
                /// Warm-up keeps the Fighter base behaviour unchanged.
                /// </summary>
                protected class WarmUp : Fighter.FighterStateMachine.Attacking.ThreePartDash.WarmUp
                {
                    /* Inherit default behavior. */
                }

                protected class Execute : Fighter.FighterStateMachine.Attacking.ThreePartDash.Execute
                {
                    /// <summary>
                    /// Seconds after launch before a ground contact counts as landing.
                    /// </summary>
                    private const float MinimumJumpDuration = 0.1f;

                    private static bool HasUserLandedFromJump(Brute brute)
                    {
                        // Enter resets the KnockedBack timer to 0 at launch, so ground contact in
                        // the first 0.1 s is ignored. The brute can still touch ground in the
                        // frames right after takeoff, and without this check it would switch to
                        // Stop at once.
                        return brute.TimeSinces["KnockedBack"] > MinimumJumpDuration && brute.BipedController.IsTouchingGround;
                    }

                    private static void Enter(StateMachine.Instance instance)
                    {
                        Brute thisBrute = instance.User as Brute;
                        BipedController2D biped = thisBrute.BipedController;

                        // The speed and acceleration are saved before anything can end the jump,
                        // so Exit restores them on the early-return paths too.
                        thisBrute.preJumpMoveSpeed = biped.ConfigBiped2d.MoveSpeed;
                        thisBrute.preJumpMoveAccel = biped.ConfigBiped2d.MoveAcceleration;

                        // Ignore damage
                        thisBrute.SetCollisionEnabled(false);

                        // With no target there is nothing to jump at, so the attack ends in Idle.
                        WorldObject target = (thisBrute.Brain as BrainAIFighter).CurrentTarget;
                        if (target == null)
                        {
                            ChangeState<Fighter.FighterStateMachine.Idle>(instance);
                            return;
                        }

                        // Calculate the jump trajectory
                        TopDown2DVector src = thisBrute.Root.TopDownPosition;
                        TopDown2DVector dest = target.Root.TopDownPosition;
                        // Uses the brute's own gravity scale, so the solved arc matches how its
                        // controller pulls it down.
                        Trajectory trajectory = new Trajectory(src, dest, biped.GravityScale);
                        trajectory.CalculateTrajectoryForHeight(48f); // Prefer high arc
                        if (trajectory.IsValid == false)
                        {
                            // Invalid trajectory
                            ChangeState<Fighter.FighterStateMachine.Idle>(instance);
                            return;
                        }

                        // Launch
                        float launchHeight = trajectory.HighArc.LaunchVelocity.y;
                        float launchSpeed = trajectory.HighArc.LaunchVelocity.x;
                        // Vertical speed comes from the high arc's y and ground speed from its x,
                        // along the normalized direction.
                        biped.SetVerticalSpeed(launchHeight);
                        biped.ConfigBiped2d.MoveSpeed = launchSpeed;
                        biped.ConfigBiped2d.MoveAcceleration = float.MaxValue; // Instantaneous move speed (lock into velocity immedatiely)
                        biped.DesiredBiped2d.MoveScale = 1;
                        biped.DesiredBiped2d.MoveDirection = ((Vector2)trajectory.Direction).normalized;

                        // Starts the jump timer checked by HasUserLandedFromJump.
                        thisBrute.TimeSinces["KnockedBack"] = 0;
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        Brute thisBrute = instance.User as Brute;

                        // Undoes everything Enter changed: collision, move speed and acceleration.
                        thisBrute.SetCollisionEnabled(true);
                        thisBrute.BipedController.ConfigBiped2d.MoveSpeed = thisBrute.preJumpMoveSpeed;
                        thisBrute.BipedController.ConfigBiped2d.MoveAcceleration = thisBrute.preJumpMoveAccel;
                    }

                    private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
                    {
                        // Ignore damage
                        StateNextHandler(instance, ref msg);
                        // Set after the base handlers run, so the amount ends at 0 whatever they
                        // did.
                        msg.IncomingDamage.Info.Amount = 0;
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                    {
                        // On landing the update is not forwarded; the state changes to Stop and
                        // returns.
                        if (HasUserLandedFromJump(instance.User as Brute))
                        {
                            ChangeState<Brute.BruteStateMachine.Attacking.ThreePartDash.Stop>(instance);
                            return;
                        }

                        StateNextHandler(instance, ref msg);
                    }
                }

                protected class Stop : Fighter.FighterStateMachine.Attacking.ThreePartDash.Stop
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        // Inherit default state machine behavior.  Transition into Stop immediately on landing.
                    }
                }
            }
        }
    }
}
