/*
 * Makes a flying Fighter hover at a target height. The Idle, Moving and Dying states each set a
 * target height-off-ground and a climb speed. The shared Update handler then steers vertical speed
 * toward that target on every update, easing off as the gap closes, and switches collision from
 * the current height. Damage messages are reshaped so a knockback becomes a flinch and a dead bird
 * gets no reaction. The Hit state swaps in a fixed move acceleration and restores the saved one on
 * exit.
 */
using PathCreation;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine;

public class Bird : Fighter
{
    [Header("Bird")]

    [SerializeField]
    [Tooltip("The height-off-ground that this Bird should fly to when idle.")]
    private float idleHeightOffGround = 0f;

    [SerializeField]
    [Tooltip("The height-off-ground that this Bird should fly to when moving.")]
    private float moveHeightOffGround = 0f;

    [SerializeField]
    [Tooltip("The speed at which to change height when idle.")]
    private float idleHeightSpeed = 0f;

    [SerializeField]
    [Tooltip("The speed at which to change height when moving.")]
    private float moveHeightSpeed = 0f;


    /// <summary>
    /// Target climb speed and height-off-ground, written by the Idle, Moving and Dying Enter
    /// methods and read by the Update handler every update; both stay at zero until a state sets
    /// them.
    /// </summary>
    private float desiredHeightSpeed = 0f;
    private float desiredHeightOffGround = 0f;
    private float currentHeightSpeed = 0f;
    /// <summary>
    /// MoveAcceleration saved on entering Hit, so Exit can put it back after the temporary value of
    /// 15.
    /// </summary>
    private float moveAccelBeforeHit = 0f;


    protected class BirdStateMachine : Fighter.FighterStateMachine
    {
        private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
        {
            Bird bird = instance.User as Bird;

            // Speed scales with the gap: InverseLerp clamps t to 0..1, so a gap of 8 or more gets
            // full speed and smaller gaps slow linearly. E.g. desired 20, current 16, speed 30:
            // diff 4, t 0.5, vertical speed +15; at current 28 it is -30. At diff 0, t is 0, so
            // speed is 0 even though Sign returns 1.
            float heightDiff = bird.desiredHeightOffGround - bird.BipedController.HeightOffGround;
            float newHeightSpeed = bird.desiredHeightSpeed * Mathf.Sign(heightDiff);
            float t = Mathf.InverseLerp(0, 8f, Mathf.Abs(heightDiff));
            bird.currentHeightSpeed = Mathf.Lerp(0f, newHeightSpeed, t);

            bird.BipedController.SetVerticalSpeed(bird.currentHeightSpeed);

            // The current height, zero and the layer-1 height from WorldPhysics go to
            // IsWithinTolerance, and its result switches the bird's collision, so collision
            // follows height every update.
            bool shouldCollideWWorldLayer = MathfUtilities.IsWithinTolerance(bird.BipedController.HeightOffGround, 0, WorldPhysics.GetHeightForLayer(1));
            bird.SetCollisionEnabled(shouldCollideWWorldLayer);

            // Forwarded last, so base handlers run after this update's height and collision
            // changes.
            StateNextHandler(instance, ref msg);
        }

        // When hit, a knockback is turned into a flinch.
        private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
        {
            // Forwarded first, so base handlers still see the Knockback and the swap to Flinch is
            // the final reaction.
            StateNextHandler(instance, ref msg);
            if (msg.IncomingDamage.Info.Reaction == DamageInfo.HitReaction.Knockback)
            {
                msg.IncomingDamage.Info.Reaction = DamageInfo.HitReaction.Flinch;
            }
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
        {
            Bird bird = instance.User as Bird;
            if (bird.IsDead)
            {
                // Don't have the Hurtbox/Hitboxes knockback a dead bird!
                msg.ReceivedDamage.Info.Reaction = DamageInfo.HitReaction.None;
            }

            // Forwarded after the reaction is cleared, so later handlers see None for a dead bird.
            StateNextHandler(instance, ref msg);
        }

        protected class Initialize : Character.CharacterStateMachine.Initialize
        {
            private static void Enter(StateMachine.Instance instance)
            {
                // Makes the first Collider2D found on the bird or its children a trigger.
                Collider2D birdCollider = (instance.User as Bird).GetComponentInChildren<Collider2D>();
                birdCollider.isTrigger = true;
            }
        }

        protected class Idle : Fighter.FighterStateMachine.Idle
        {
            private static void Enter(StateMachine.Instance instance)
            {
                Bird bird = instance.User as Bird;
                // Only sets targets; the Update handler does the actual moving toward them.
                bird.desiredHeightSpeed = bird.idleHeightSpeed;
                bird.desiredHeightOffGround = bird.idleHeightOffGround;
            }
        }

        protected class Moving : Fighter.FighterStateMachine.Moving
        {
            private static void Enter(StateMachine.Instance instance)
            {
                Bird bird = instance.User as Bird;
                bird.desiredHeightSpeed = bird.moveHeightSpeed;
                bird.desiredHeightOffGround = bird.moveHeightOffGround;
            }
        }

        protected class Hit : Fighter.FighterStateMachine.Hit
        {
            private static void Enter(StateMachine.Instance instance)
            {
                Bird bird = (instance.User as Bird);
                bird.moveAccelBeforeHit = bird.BipedController.ConfigBiped2d.MoveAcceleration;
                // Fixed acceleration while hit; Exit restores the value saved just above.
                bird.BipedController.ConfigBiped2d.MoveAcceleration = 15.0f;
            }

            private static void Exit(StateMachine.Instance instance)
            {
                Bird bird = (instance.User as Bird);
                bird.BipedController.ConfigBiped2d.MoveAcceleration = bird.moveAccelBeforeHit;
            }
        }

        protected class Dying : Fighter.FighterStateMachine.Dying
        {
            private static void Enter(StateMachine.Instance instance)
            {
                Bird bird = instance.User as Bird;
                // Aims for the ground at speed 50; the Update handler slows the descent once
                // within 8 units of height zero.
                bird.desiredHeightSpeed = 50f;
                bird.desiredHeightOffGround = 0f;

                // Disable the damage collider
                bird.GetComponentInChildren<TouchDamageCollider>().enabled = false;
            }

        }

    }
}
