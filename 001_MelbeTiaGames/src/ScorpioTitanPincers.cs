/*
 * Runs a scorpio titan's pincer attack. LateInitialize finds a child Trigger and subscribes to its
 * EnterEvent, so anything that touches it is pushed down and damaged. A nested state machine moves
 * from Initialize to Idle, and from Idle to Attacking on PerformAttack. While attacking, messages
 * tween both pincers closed or open and switch the trigger's collider on or off. When the attack
 * animation completes, the machine returns to Idle, and Exit tells listeners through
 * AttackFinished whether the attack was interrupted.
 */
using System;
using CommonMessages;
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

// ScorpioTitanPincers
/// <summary>
/// ScorpioTitansPincers.
/// </summary>
public partial class ScorpioTitanPincers : WorldObject
{
    [Header("ScorpioTitan Pincers")]

    [SerializeField]
    [Tooltip("Reference to the left pincer collider.")]
    [NotNull]
    private Collider2D pincerColliderLeft;

    [SerializeField]
    [Tooltip("Reference to the right pincer collider.")]
    [NotNull]
    private Collider2D pincerColliderRight;

    [SerializeField]
    [Tooltip("Damage to deal when hit with the pincer attack.")]
    [NotNull]
    private DamageInfo pincerAttackDamage;

    /// <summary>
    /// Set in LateInitialize; the Attacking state switches this trigger's Collider2D on and off to
    /// decide when touching the pincers hurts.
    /// </summary>
    private Trigger pincerTouchTrigger;

    /// <summary>
    /// Cleared on entering Attacking and set only when the attack animation completes, so
    /// Attacking.Exit can tell a finished attack from an interrupted one.
    /// </summary>
    private bool hasFinishedAttacking;

    private enum AnimID
    {
        Idle,
        Move,
        Attack
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        pincerTouchTrigger = this.GetExpectedComponentInChildren<Trigger>(false);
        // Subscribing here means every EnterEvent raised by the trigger, in any state, reaches the
        // damage handler.
        pincerTouchTrigger.EnterEvent.AddListener(OnPincerAttackTouchedVictim);
    }

    /// <summary>
    /// Tweens the two pincer transforms' rotations rather than touching any collider's enabled
    /// flag; a later call simply starts new tweens toward its own end angles.
    /// </summary>
    private void SetScoopingCollisionEnabled(bool isEnabled)
    {
        // Both branches give 0.12 seconds, so opening and closing take the same time.
        float rotateDuration = isEnabled ? 0.12f : 0.12f;       
        // Disabled turns the left pincer to -60 degrees and the right one to +60 around z, a
        // mirrored opening; enabled returns both to zero.
        var endRot = isEnabled ? Vector3.zero : new Vector3(0, 0, -60);
        var endRot2 = isEnabled ? Vector3.zero : new Vector3(0, 0, 60);

        DOTween.To(
            () => pincerColliderLeft.transform.rotation,
            x => pincerColliderLeft.transform.rotation = x,
            endRot,
            rotateDuration);

        DOTween.To(
            () => pincerColliderRight.transform.rotation,
            x => pincerColliderRight.transform.rotation = x,
            endRot2,
            rotateDuration);
    }

    private void OnPincerAttackTouchedVictim(Collider2D victimCollider)
    {
        // Victims without a master WorldObject are ignored, as are victims missing a controller or
        // health component.
        WorldObject victim = victimCollider.GetMasterWorldObject();
        if (victim != null)
        {
            BipedController2D victimController = victim.GetComponent<BipedController2D>();
            if (victimController != null)
            {
                // The force is scaled by mass, so every victim gets the same downward change; a
                // mass of 2 gives a force of (0, -500).
                victimController.ApplyForce(Vector2.down * 250 * victimController.Mass);
            }

            HealthUser victimHealth = victim.GetComponent<HealthUser>();
            if (victimHealth != null)
            {
                var from = this.Root.TopDownPosition;
                var to = victim.Root.TopDownPosition;
                // Damage always points South, whatever the two positions are.
                TopDown2DVector dir = TopDown2DVector.South;
                dir.Normalize();

                // The hit is placed at the victim's root position and credits this object as the
                // owner.
                Damage damage = new Damage(this.pincerAttackDamage, to, dir, new DamageOwner(this), victimCollider);
                victimHealth.Health.TakeDamage(damage);
            }
        }
    }

    protected class ScorpioTitanPincersStateMachine : StateMachine
    {
        [State.InitialState]
        protected class Initialize : State
        {
            private static void Handle(Instance instance, InitializationCompleted msg)
            {
                // Leaves Initialize as soon as initialization completes, so Idle is the first
                // working state.
                ChangeState<Idle>(instance);
            }
        }

        protected class Idle : State
        {
            private static void Enter(Instance instance)
            {
                ScorpioTitanPincers scorpioPinacers = (ScorpioTitanPincers)instance.User;
                scorpioPinacers.PlayAnim(AnimID.Idle);
                // Every entry into Idle, including after an attack, tweens the pincers back to
                // their open angles.
                scorpioPinacers.SetScoopingCollisionEnabled(false);
            }

            // Message Reactions
            private static void Handle(Instance instance, Messages.PerformAttack msg)
            {
                ChangeState<Attacking>(instance);
            }
        }

        protected class Attacking : State
        {
            /// <summary>
            /// Looks up the Collider2D on the pincer trigger each time it is called, then switches
            /// it.
            /// </summary>
            private static void SetAttackCollisionEnabled(Instance instance, bool wantsToEnable)
            {
                ScorpioTitanPincers scorpioPinacers = (ScorpioTitanPincers)instance.User;
                Collider2D trigger = scorpioPinacers.pincerTouchTrigger.GetExpectedComponent<Collider2D>();
                trigger.enabled = wantsToEnable;
            }

            private static void Enter(Instance instance)
            {
                ScorpioTitanPincers scorpioPinacers = (ScorpioTitanPincers)instance.User;
                scorpioPinacers.PlayAnim(AnimID.Attack);
                // Reset on each entry, so a previous finished attack cannot hide an interruption.
                scorpioPinacers.hasFinishedAttacking = false;
            }

            private static void Exit(Instance instance)
            {
                ScorpioTitanPincers scorpioPinacers = (ScorpioTitanPincers)instance.User;
                // Cleanup runs only when the animation did not finish; a finished attack leaves
                // the pincers to Idle.Enter.
                if (!scorpioPinacers.hasFinishedAttacking)
                {
                    scorpioPinacers.SetScoopingCollisionEnabled(false);
                    SetAttackCollisionEnabled(instance, false);
                }

                // Sent on every exit, finished or not, so listeners always learn when the attack
                // ended.
                scorpioPinacers.NotificationListeners.SendMessageToAll(new Notify.AttackFinished()
                {
                    WasInterrupted = !scorpioPinacers.hasFinishedAttacking
                });
            }

            // Message Reactions
            private static void Handle(Instance instance, AnimationCompleted msg)
            {
                ScorpioTitanPincers scorpioPinacers = (ScorpioTitanPincers)instance.User;
                // Must be set before ChangeState, because Exit runs during the change and reads
                // this flag.
                scorpioPinacers.hasFinishedAttacking = true;
                ChangeState<Idle>(instance);
            }

            private static void Handle(Instance instance, Messages.EnableCollision msg)
            {
                ScorpioTitanPincers scorpioPinacers = (ScorpioTitanPincers)instance.User;
                scorpioPinacers.SetScoopingCollisionEnabled(true);
            }

            private static void Handle(Instance instance, Messages.DisableCollision msg)
            {
                ScorpioTitanPincers scorpioPinacers = (ScorpioTitanPincers)instance.User;
                scorpioPinacers.SetScoopingCollisionEnabled(false);
            }

            private static void Handle(Instance instance, Messages.EnableAttackCollision msg)
            {
                SetAttackCollisionEnabled(instance, true);
            }

            private static void Handle(Instance instance, Messages.DisableAttackCollision msg)
            {
                SetAttackCollisionEnabled(instance, false);
            }
        }
    }

    public static class Notify
    {
        /// <summary>
        /// Notification sent from Attacking.Exit; WasInterrupted is true when the state was left
        /// before the attack animation completed.
        /// </summary>
        public struct AttackFinished
        {
            public bool WasInterrupted
            {
                get;
                set;
            }
        }
    }
}
