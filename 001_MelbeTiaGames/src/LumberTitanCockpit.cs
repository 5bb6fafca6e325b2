/*
 * Runs the LumberTitan cockpit's animation, height and damage behaviour through a nested state
 * machine that reacts to messages. The ShutDown, StartUp, PlayAttackWarning and GetAngry handlers
 * store a flag on the cockpit and then switch state, and the state being entered reads that flag.
 * While Active, damage the cockpit receives is also applied to the parent LumberTitan's Health.
 * Shutting down lowers the cockpit to height zero, turns collision on and clears invulnerability,
 * and starting up lifts it back to the home node and reverses both. The walking animations follow
 * the titan's BipedController MoveScale and MoveDirection on every update.
 */
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using DG.Tweening;

/// <summary>
/// Central module on LumberTitan, showing vulnerable weakspot. Always is static, continues to be threat
/// even when the titan is offline (immobilized in shutdown).
/// </summary>
public partial class LumberTitanCockpit : Doodad
{
    /// <summary>
    /// When useNodeAnimator is set, node animation 0 starts at nodeAnimationOffsetPercent in
    /// LateInitialize and again on every start-up, and ShuttingDown stops it; when it is clear, the
    /// NodeAnimator is never driven here.
    /// </summary>
    [Header("LumberTitan Cockpit")]
    [SerializeField, Tooltip("TEST: Whether or not we want this piece to move up/down using its NodeAnimator.")]
    bool useNodeAnimator;
    [SerializeField, Tooltip("TEST: The playback offset percent to use when playing its up/down movement Node animation.")]
    float nodeAnimationOffsetPercent;

    /// <summary>
    /// The current LumberTitan using this as its Body.
    /// </summary>
    protected LumberTitan LumberTitan
    {
        get
        {
            // The titan is looked up on every access rather than cached, so the cockpit must sit
            // under a LumberTitan whenever a state reads this property.
            return this.GetComponentInParent<LumberTitan>();
        }
    }

    /// <summary>
    /// Normally, this will be the LumberTitan itself, but may optionally be a linked
    /// node that will always track the LumberTitan -- likely used to separate movement
    /// and attack logic from visual bobs.
    /// </summary>
    protected Node HomePosition
    {
        // Assigned once in LateInitialize from Root.Parent; StartingUp and ShuttingDown both take
        // their lerp destination from its TopDownPosition.
        get; private set;
    }

    /// <summary>
    /// Access NodeAnimator created during Initialize for convenience.
    /// </summary>
    protected NodeAnimator NodeAnimator
    {
        get; private set;
    }

    /// <summary>
    /// Animation IDs passed to PlayAnim and HasAnim; the start-up, shutdown and angry states check
    /// HasAnim before playing, while the move and attack-tell states play their clip
    /// unconditionally.
    /// </summary>
    enum AnimID
    {
        MoveWarmUp,
        MoveLoop,
        MoveStop,

        AttackTellRight,
        AttackTellLeft,

        ShutdownIdle,
        StartingUp,
        ShuttingDown,

        AngryNoGem,
        StartingUpNoGem,
    }

    /// <summary>
    /// Auto-run before first frame, before LateInitialize
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        // Fetched in Initialize so the NodeAnimator exists before LateInitialize and the states
        // play or stop it.
        this.NodeAnimator = ComponentExtensions.GetExpectedComponent<NodeAnimator>(this);
    }

    /// <summary>
    /// Auto-run before first frame, after Initialize
    /// </summary>
    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Must run before any state uses HomePosition, because StartingUp and ShuttingDown
        // dereference it on entry.
        this.HomePosition = this.Root.Parent;

        if (this.useNodeAnimator)
        {
            this.NodeAnimator.PlayAnim(0, this.nodeAnimationOffsetPercent);
        }
        // The cockpit starts with collision off and invulnerable, matching the powered-up pose;
        // only ShuttingDown turns this around.
        this.SetVulnerabilityMode(false);
    }

    void SetVulnerabilityMode(bool isVulnerable)
    {
        // Collision and invulnerability always switch together, one on exactly when the other is
        // off; for example, true gives collision on and invulnerable false.
        this.SetCollisionEnabled(isVulnerable);
        this.HealthUser.SetInvulnerable(!isVulnerable);
        // Invincible is set true in both modes, so only collision and invulnerability change with
        // isVulnerable.
        this.HealthUser.SetInvincible(true);
    }

    protected class LumberTitanCockpitStateMachine : Doodad.DoodadStateMachine
    {
        protected class Active : DoodadStateMachine.Active
        {
            static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
            {
                LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;
                // A hit on the cockpit is applied in full to the titan's own Health, so the
                // cockpit acts as a damage route into the titan.
                cockpit.LumberTitan.GetComponent<HealthUser>().Health.TakeDamage(msg.IncomingDamage);

                // The message is passed on after the titan has taken the damage, so the cockpit's
                // own handling still runs.
                StateMachine.StateNextHandler(instance, ref msg);
            }

            static void Handle(StateMachine.Instance instance, LumberTitan.PartMessages.ShutDown msg)
            {
                LumberTitanCockpit baseUser = (LumberTitanCockpit)instance.User;
                // The flag has to be written before ChangeState, because ShuttingDown.Enter reads
                // it straight away to pick the lerp time and whether to skip the animation.
                baseUser.isShuttingDownImmediate = msg.IsImmediate;

                StateMachine.ChangeState<ShuttingDown>(instance);
            }

            static void Handle(StateMachine.Instance instance, LumberTitan.PartMessages.StartUp msg)
            {
                LumberTitanCockpit baseUser = (LumberTitanCockpit)instance.User;
                // Same ordering as shutdown: StartingUp.Enter reads isStartingUpImmediate to
                // choose a lerp time of 0 or 0.25 seconds.
                baseUser.isStartingUpImmediate = msg.IsImmediate;

                StateMachine.ChangeState<StartingUp>(instance);
            }

            static void Handle(StateMachine.Instance instance, LumberTitanCockpit.Messages.PlayAttackWarning msg)
            {
                LumberTitanCockpit baseUser = (LumberTitanCockpit)instance.User;
                // AttackWarn.Enter picks AttackTellLeft when IsLeft is true and AttackTellRight
                // otherwise.
                baseUser.isAttackingLeft = msg.IsLeft;

                StateMachine.ChangeState<AttackWarn>(instance);
            }

            static void Handle(StateMachine.Instance instance, LumberTitanCockpit.Messages.GetAngry msg)
            {
                StateMachine.ChangeState<IdleAngry>(instance);
            }

            protected class IdleAngry : StateMachine.State
            {
                static void Enter(StateMachine.Instance instance)
                {
                    LumberTitanCockpit user = (LumberTitanCockpit)instance.User;
                    // If the AngryNoGem clip is missing, nothing plays and the state simply waits
                    // for StopBeingAngry.
                    if (user.HasAnim(AnimID.AngryNoGem))
                    {
                        user.PlayAnim(AnimID.AngryNoGem);
                    }
                }

                static void Handle(StateMachine.Instance instance, LumberTitanCockpit.Messages.StopBeingAngry msg)
                {
                    // Only StopBeingAngry leaves this state; it has no AnimationCompleted handler,
                    // so the angry clip finishing does not end it.
                    StateMachine.ChangeState<Idle>(instance);
                }
            }

            protected class ShutdownIdleAngry : StateMachine.State
            {
                static void Enter(StateMachine.Instance instance)
                {
                    LumberTitanCockpit user = (LumberTitanCockpit)instance.User;
                    // Reached after a non-immediate shutdown animation ends; it plays the
                    // ShutdownIdle clip when that clip exists.
                    if (user.HasAnim(AnimID.ShutdownIdle))
                    {
                        user.PlayAnim(AnimID.ShutdownIdle);
                    }
                }

                static void Handle(StateMachine.Instance instance, LumberTitanCockpit.Messages.StopBeingAngry msg)
                {
                    // Going back to Idle does not call SetVulnerabilityMode, so the cockpit stays
                    // in whatever vulnerability ShuttingDown left it.
                    StateMachine.ChangeState<Idle>(instance);
                }
            }

            protected class StartingUp : StateMachine.State
            {
                static void Enter(StateMachine.Instance instance)
                {
                    LumberTitanCockpit user = (LumberTitanCockpit)instance.User;
                    // During the titan's intro the no-gem start-up clip is used instead of the
                    // normal one.
                    AnimID animID = user.LumberTitan.IsPlayingIntro ? AnimID.StartingUpNoGem : AnimID.StartingUp;
                    if (user.HasAnim(animID))
                    {
                        user.PlayAnim(animID);
                    }

                    if (user.useNodeAnimator)
                    {
                        user.NodeAnimator.PlayAnim(0, user.nodeAnimationOffsetPercent);
                    }

                    var destination = user.HomePosition.TopDownPosition;
                    // An immediate start-up snaps to the home position with a lerp of 0 seconds;
                    // otherwise the move takes 0.25 seconds with InOutSine easing.
                    var moveTime = user.isStartingUpImmediate ? 0f : 0.25f;
                    user.BaseController2D.LerpToPosition(destination, moveTime, Ease.InOutSine);

                    user.SetVulnerabilityMode(false);

                    // Without a clip nothing was started, so the state moves on to Idle here
                    // instead of waiting in StartingUp for a completion.
                    if (!user.HasAnim(animID))
                    {
                        StateMachine.ChangeState<Idle>(instance);
                    }
                }

                /// <summary>
                /// Leaves for Idle on animation completion; if no start-up clip exists Enter goes
                /// to Idle directly.
                /// </summary>
                static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<Idle>(instance);
                }
            }

            protected class ShuttingDown : StateMachine.State
            {
                static void Enter(StateMachine.Instance instance)
                {
                    LumberTitanCockpit user = (LumberTitanCockpit)instance.User;

                    if (user.useNodeAnimator)
                    {
                        // The node bob stops so it does not fight the lerp down to the ground.
                        user.NodeAnimator.StopAnim();
                    }

                    var destination = user.HomePosition.TopDownPosition;
                    // Only the height is zeroed, so the cockpit drops straight down under its home
                    // XY position.
                    destination.GameHeight = 0;

                    var moveTime = user.isShuttingDownImmediate ? 0f : 0.25f;
                    user.BaseController2D.LerpToPosition(destination, moveTime, Ease.InOutSine);

                    // The cockpit becomes hittable before either branch below runs, so an
                    // immediate shutdown that jumps to Idle still leaves it vulnerable.
                    user.SetVulnerabilityMode(true);

                    // An immediate shutdown skips the ShuttingDown clip and ShutdownIdleAngry and
                    // goes straight to Idle.
                    if (user.isShuttingDownImmediate)
                    {
                        StateMachine.ChangeState<Idle>(instance);
                        return;
                    }

                    if (user.HasAnim(AnimID.ShuttingDown))
                    {
                        user.PlayAnim(AnimID.ShuttingDown);
                    }
                }

                static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // The end of the shutdown clip leads to ShutdownIdleAngry. If the ShuttingDown
                    // clip was missing, no clip was played and this handler has nothing to react
                    // to.
                    StateMachine.ChangeState<ShutdownIdleAngry>(instance);
                }
            }

            protected class Idle : DoodadStateMachine.Active.Idle
            {
                static void CheckMove(StateMachine.Instance instance)
                {
                    LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;
                    // Any positive MoveScale starts the walk cycle; for example, 0.3 switches to
                    // Moving, while 0 leaves the cockpit in Idle.
                    if (cockpit.LumberTitan.BipedController.MoveScale > 0f)
                    {
                        StateMachine.ChangeState<Moving>(instance);
                    }
                }

                static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    // The message is passed on first, and the move check comes after it on the
                    // same update.
                    StateMachine.StateNextHandler(instance, ref msg);
                    CheckMove(instance);
                }
            }

            protected class Moving : StateMachine.State
            {
                static void Enter(StateMachine.Instance instance)
                {
                    // Moving is only a parent state: entering it goes on at once to MoveWarmUp,
                    // and its Update and Exit handlers wrap the three move substates.
                    StateMachine.ChangeState<MoveWarmUp>(instance);
                }

                static void Exit(StateMachine.Instance instance)
                {
                    LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;
                    // On leaving the walk cycle the cockpit faces straight down and the animator
                    // facing parameters are reset to match.
                    cockpit.Root.FaceHeading = Vector2.down.GetHeadingFromDirection();
                    cockpit.ResetAnimatorFacingParams();
                }

                static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);

                    LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;

                    var moveDir = cockpit.LumberTitan.BipedController.MoveDirection;
                    // Each update the heading is taken from the titan's current MoveDirection, so
                    // the cockpit turns as the titan walks.
                    cockpit.Root.FaceHeading = moveDir.GetHeadingFromDirection();
                    cockpit.ResetAnimatorFacingParams();
                }

                protected class MoveWarmUp : StateMachine.State
                {
                    static void Enter(StateMachine.Instance instance)
                    {
                        LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;
                        cockpit.PlayAnim(AnimID.MoveWarmUp);
                    }

                    static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        // Warm-up runs once, then MoveLoop takes over when that clip completes.
                        StateMachine.ChangeState<MoveLoop>(instance);
                    }
                }

                protected class MoveLoop : StateMachine.State
                {
                    static void CheckIdle(StateMachine.Instance instance)
                    {
                        LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;
                        // The loop ends once MoveScale drops to 0 or below; MoveStop then plays
                        // its clip before returning to Idle.
                        if (cockpit.LumberTitan.BipedController.MoveScale <= 0)
                        {
                            StateMachine.ChangeState<MoveStop>(instance);
                        }
                    }

                    static void Enter(StateMachine.Instance instance)
                    {
                        LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;
                        cockpit.PlayAnim(AnimID.MoveLoop);
                    }

                    static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                        CheckIdle(instance);
                    }
                }

                protected class MoveStop : StateMachine.State
                {
                    static void Enter(StateMachine.Instance instance)
                    {
                        LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;
                        cockpit.PlayAnim(AnimID.MoveStop);
                    }

                    static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        StateMachine.ChangeState<Idle>(instance);
                    }
                }
            }

            protected class AttackWarn : StateMachine.State
            {
                static void Enter(StateMachine.Instance instance)
                {
                    LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;

                    // The side comes from isAttackingLeft, which the PlayAttackWarning handler
                    // wrote just before entering this state.
                    AnimID animID = cockpit.isAttackingLeft ? AnimID.AttackTellLeft : AnimID.AttackTellRight;
                    cockpit.PlayAnim(animID);
                }

                static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // When the warning clip completes, the cockpit returns to Idle.
                    StateMachine.ChangeState<Idle>(instance);
                }
            }
        }

        protected class Dying : DoodadStateMachine.Dying
        {
            static void Enter(StateMachine.Instance instance)
            {
                LumberTitanCockpit cockpit = (LumberTitanCockpit)instance.User;
                // The titan is told to die only when the cockpit itself is dead, so a Dying entry
                // without IsDead sends nothing to the titan.
                if (cockpit.IsDead)
                {
                    cockpit.LumberTitan.SendMsg(new Character.Messages.Die());
                }
            }

            static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
            }
        }
    }

    /// <summary>
    /// Hand-off flags: a message handler writes each one just before ChangeState, and the entered
    /// state's Enter reads it.
    /// </summary>
    private bool isShuttingDownImmediate;
    private bool isStartingUpImmediate;
    private bool isAttackingLeft;

    public static partial class Messages
    {
        public struct PlayAttackWarning
        {
            /// <summary>
            /// Read by the PlayAttackWarning handler and stored as isAttackingLeft.
            /// </summary>
            public bool IsLeft { get; set; }
        }
    }
}
