/*
 * Makes a hopping enemy that, during its dash attack, flies to its target, rides on it with a buff
 * applied, and keeps buzzing around it until told to detach. The controller's HitGround and
 * LerpFinished events are turned into messages, and these drive both the endless hopping in Moving
 * and the lerp chain from Execute into Attached. ThreePartDash.Enter stores the victim,
 * Execute.Enter flies to it, and Attached.Enter registers with SandFleaVictimManager and applies
 * the buff. The victim fields are shared by these states, and Attached.Exit undoes everything its
 * Enter set up.
 */
using System;
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// An enemy that basically looks like a boss, but they're regular enemies!
/// <para>
/// Sand flea hops around the arena, and occasionally jumps onto its target, attaching to it and
/// applying a buff until it gets knocked off.
/// </para>
/// </summary>
public partial class SandFlea : Fighter
{
    /// <summary>
    /// Applied through the victim's BuffUser in Attached.Enter. A victim without a BuffUser gets no
    /// buff.
    /// </summary>
    [Header("Sand Flea")]
    [SerializeField]
    [Tooltip("The buff to apply to the victim when this SandFlea attaches to them.")]
    private BuffTemplate attachedBuff;

    /// <summary>
    /// Duration passed to LerpToNode when Execute flies the flea to the victim's center of mass.
    /// </summary>
    [SerializeField]
    [Tooltip("How long the attack-hop lerp should take.")]
    private float attackLerpDuration;

    /// <summary>
    /// Duration of each lerp between random offsets on the victim; every completion starts the next
    /// one.
    /// </summary>
    [SerializeField]
    [Tooltip("Once attached, how long the buzzing-around lerp should take.")]
    private float attachedLerpDuration;

    // These Fields are all only valid while the SandFlea is attached to the Victim.
    private WorldObject attachVictim;
    /// <summary>
    /// Buff instance returned by ApplyBuff, kept so Attached.Exit can end it. It stays null when
    /// the victim has no BuffUser.
    /// </summary>
    private Buff appliedBuff;
    private BuffUser victimBuffUser;
    /// <summary>
    /// Set true by PopOff just before leaving Attached and reset in Attached.Enter, so Exit
    /// launches the flea upward only when it was knocked off.
    /// </summary>
    private bool isGettingKnockedOff;

    private enum AnimID
    {
        Attached
    }

    /// <summary>
    /// Whether the fighter can attack and is allowed to do this action.
    /// </summary>
    /// <returns>True if the fighter can attack, else false.</returns>
    public override bool CanAttack()
    {
        // An airborne flea cannot start an attack, and since Moving keeps hopping, attacks begin
        // only in the grounded moments between hops.
        if (!this.BipedController.IsGrounded)
        {
            return false;
        }

        return base.CanAttack();
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // The handlers below re-send these controller events as messages, so the current state can
        // react to them.
        var controller = this.GetComponent<BaseController2D>();
        controller.HitGround += this.OnHitGround;
        controller.LerpFinished += this.OnLerpComplete;
    }

    /// <summary>
    /// Landing becomes a Messages.HitGround, which Moving uses to chain the next hop.
    /// </summary>
    private void OnHitGround(object sender, BaseController2D.HitGroundEventArgs e)
    {
        this.SendMsg(new Messages.HitGround()
        {
            EventArgs = e
        });
    }

    /// <summary>
    /// Lerp completion becomes Messages.LerpComplete, which moves Execute into Attached and makes
    /// Attached pick its next spot.
    /// </summary>
    private void OnLerpComplete(object sender, BaseController2D.LerpFinishedEventArgs e)
    {
        this.SendMsg(new Messages.LerpComplete()
        {
            EventArgs = e
        });
    }

    /// <summary>
    /// A static class for specifying custom messages for the Sand Flea.
    /// </summary>
    public static partial class Messages
    {
        public struct HitGround
        {
            public BaseController2D.HitGroundEventArgs EventArgs { get; set; }
        }

        public struct LerpComplete
        {
            public BaseController2D.LerpFinishedEventArgs EventArgs { get; set; }
        }
    }

    protected class SandFleaStateMachine : FighterStateMachine
    {
        protected class Moving : FighterStateMachine.Moving
        {
            /// <summary>
            /// Sets the vertical speed to 400 * 0.25 = 100, a quarter of the launch used when the
            /// flea is knocked off.
            /// </summary>
            private static void PerformHopImpulse(StateMachine.Instance instance)
            {
                var sandFlea = (SandFlea)instance.User;
                sandFlea.BipedController.SetVerticalSpeed(400f * 0.25f);
            }

            /// <summary>
            /// Hops only when grounded. A flea that enters Moving in mid-air waits for the
            /// HitGround handler instead.
            /// </summary>
            private static void Enter(StateMachine.Instance instance)
            {
                var sandFlea = (SandFlea)instance.User;
                if (sandFlea.BipedController.IsGrounded)
                {
                    PerformHopImpulse(instance);
                }
            }

            /// <summary>
            /// Every landing starts another hop, so the flea keeps bouncing as long as it stays in
            /// Moving.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Messages.HitGround msg)
            {
                PerformHopImpulse(instance);
            }
        }

        protected class Attacking : FighterStateMachine.Attacking
        {
            protected class ThreePartDash : FighterStateMachine.Attacking.ThreePartDash
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var sandFlea = (SandFlea)instance.User;
                    var brainAi = (BrainAIFighter)sandFlea.Brain;
                    // Stored at dash start so Execute and Attached all work on the same victim,
                    // whatever the brain targets later.
                    sandFlea.attachVictim = brainAi.CurrentTarget;
                }

                protected class Execute : FighterStateMachine.Attacking.ThreePartDash.Execute
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var sandFlea = (SandFlea)instance.User;
                        // The lerp ends at the victim's center of mass, and its LerpComplete
                        // message is what moves the flea into Attached.
                        sandFlea.BipedController.LerpToNode(sandFlea.attachVictim.CenterOfMassNode, sandFlea.attackLerpDuration, Ease.Linear);
                    }

                    private static void Handle(StateMachine.Instance instance, Messages.LerpComplete msg)
                    {
                        StateMachine.ChangeState<Attached>(instance);
                    }
                }

                protected class Attached : StateMachine.State
                {
                    private static void LerpToRandomSpotOnVictim(StateMachine.Instance instance)
                    {
                        var sandFlea = (SandFlea)instance.User;

                        // Offsets are drawn per axis. For example, picks of 3 and -5 send the flea
                        // to the center of mass shifted by (3, -5) in game space.
                        var xBounds = new IntBounds(-4, 4);
                        var yBounds = new IntBounds(-6, 6);
                        var randomGameSpaceOffset = new TopDown2DVector(
                            new Vector2(
                                xBounds.GetRandomValueWithinBounds(),
                                yBounds.GetRandomValueWithinBounds()));

                        sandFlea.BipedController.LerpToNode(
                            sandFlea.attachVictim.CenterOfMassNode,
                            randomGameSpaceOffset,
                            sandFlea.attachedLerpDuration,
                            Ease.Linear);
                    }

                    private static void PopOff(StateMachine.Instance instance)
                    {
                        var sandFlea = (SandFlea)instance.User;
                        sandFlea.isGettingKnockedOff = true;
                        // The flag is set before ChangeState because Exit runs during the change
                        // and reads it.
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }

                    private static void Enter(StateMachine.Instance instance)
                    {
                        var sandFlea = (SandFlea)instance.User;
                        // Registers with the victim's manager, which listens for the victim's dash
                        // and knockback notifications and sends DetachFromVictim.
                        SandFleaVictimManager.ApplySandFleaToVictim(sandFlea, sandFlea.attachVictim);

                        sandFlea.victimBuffUser = sandFlea.attachVictim.GetComponent<BuffUser>();
                        if (sandFlea.victimBuffUser != null)
                        {
                            sandFlea.appliedBuff = sandFlea.victimBuffUser.ApplyBuff(sandFlea.attachedBuff);
                        }

                        // Collision stays off while riding the victim and is turned back on in
                        // Exit.
                        sandFlea.SetCollisionEnabled(false);
                        sandFlea.isGettingKnockedOff = false;

                        // Starts the buzzing loop. Each LerpComplete handled below continues it.
                        LerpToRandomSpotOnVictim(instance);
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        var sandFlea = (SandFlea)instance.User;

                        sandFlea.SetCollisionEnabled(true);
                        // Snaps the controller to the root's current top-down position, so the
                        // flea resumes from where it stopped riding.
                        sandFlea.BipedController.SnapToPosition(sandFlea.Root.TopDownPosition);

                        if (sandFlea.isGettingKnockedOff)
                        {
                            // A knocked-off flea is launched at 400, four times the normal hop
                            // speed of 100. Leaving Attached any other way gives no launch.
                            sandFlea.BipedController.SetVerticalSpeed(400f);
                        }

                        if (sandFlea.appliedBuff != null)
                        {
                            sandFlea.appliedBuff.End();
                            sandFlea.appliedBuff = null;
                        }

                        // Unregisters before attachVictim is cleared. The manager destroys itself
                        // once its last flea is removed.
                        SandFleaVictimManager.RemoveSandFleaFromVictim(sandFlea, sandFlea.attachVictim);
                        sandFlea.attachVictim = null;
                    }

                    private static void Handle(StateMachine.Instance instance, Messages.LerpComplete msg)
                    {
                        // Picks a fresh random offset after each lerp, so the flea moves around
                        // the victim without end until it detaches.
                        LerpToRandomSpotOnVictim(instance);
                    }

                    private static void Handle(StateMachine.Instance instance, Messages.DetachFromVictim msg)
                    {
                        // Sent by SandFleaVictimManager when the victim dashes (one flea) or takes
                        // a knockback hit (all fleas).
                        PopOff(instance);
                    }
                }
            }
        }
    }
}
