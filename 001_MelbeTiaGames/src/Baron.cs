/*
 * Runs the Baron boss. A nested state machine steps through its intro cutscene, teleports and
 * three-part attacks, while coroutines on the component spawn the warnings, lane lasers, bolts,
 * bullet-hell bursts and dive impacts. A PerformTeleport message stores a destination and exit
 * mode in fields, and the Teleport states read them as they step out, lerp and step back in.
 * Attack states choose their behaviour from CurrentAttackType and keep each coroutine's handle in
 * a per-attack field, which the CleanUp methods stop and null. An auto-attack loop builds random
 * batches of attacks that end in bullet hell, teleports between them and waits until the tracked
 * handles are all null.
 */
using DG.Tweening;
using PathCreation;
using MelbeTiaGames;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Baron : Boss
{
    #region StateMachine
    /// <summary>
    /// Specializes the generic boss machine by redeclaring nested states with the same names. The
    /// static Handle methods at the bottom of this class take the Baron's teleport messages at
    /// machine level.
    /// </summary>
    protected class BaronStateMachine : Boss.BossStateMachine
    {
        #region Intro
        /// <summary>
        /// Replaces the base intro. Its Enter only starts the looping look-up idle, and the
        /// StartIntro handler jumps straight to CapeRemoval instead of running the base intro.
        /// </summary>
        protected class BossIntro : Boss.BossStateMachine.BossIntro
        {
            // Don't want to play boss announce
            static new void Enter(StateMachine.Instance instance)
            {
                Baron baron = (Baron)instance.User;
                baron.PlayAnim(AnimID.IntroCineIdleUpLoop);
            }

            /// <summary>
            /// The turn-around cue moves into TurningAround, a state nested inside this intro.
            /// </summary>
            static new void Handle(StateMachine.Instance instance, Baron.Messages.PlayIntroCineTurnAround msg)
            {
                StateMachine.ChangeState<TurningAround>(instance);
            }

            // We need to shortcut since introRoutine isn't ours
            static new void Handle(StateMachine.Instance instance, Boss.Messages.StartIntro msg)
            {
                StateMachine.ChangeState<Baron.BaronStateMachine.BossIntro.CapeRemoval>(instance);
            }

            /// <summary>
            /// Plays the turn once, then switches to the looping idle when the turn animation
            /// completes. It has no transition of its own, so the loop runs until another message
            /// changes state.
            /// </summary>
            protected class TurningAround : StateMachine.State
            {
                static new void Enter(StateMachine.Instance instance)
                {
                    Baron baron = (Baron)instance.User;
                    baron.PlayAnim(AnimID.IntroCineTurn);
                }

                static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    Baron baron = (Baron)instance.User;
                    baron.PlayAnim(AnimID.IntroCineIdleLoop);
                }
            }

            // Kicked off by intro cutscene
            protected class CapeRemoval : StateMachine.State
            {
                static new void Enter(StateMachine.Instance instance)
                {
                    Baron baron = (Baron)instance.User;
                    baron.PlayAnim(AnimID.IntroCineEnd);
                }

                /// <summary>
                /// The brain is marked engaged before the machine drops to the fighter Idle state,
                /// so the AI takes over only after the cape animation has finished.
                /// </summary>
                static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    Baron baron = (Baron)instance.User;
                    baron.Brain.SendMsg(new BrainAIFighter.Messages.SetEngaged() { Engaged = true });
                    StateMachine.ChangeState<Fighter.FighterStateMachine.Idle>(instance);
                }
            }
        }
        #endregion

        #region Fighting general
        protected class Moving : Fighter.FighterStateMachine.Moving
        {
        }

        /// <summary>
        /// Parent of the three teleport phases. Enter makes the Baron invulnerable and turns off
        /// collision and shadow for the whole sequence, then goes straight to TeleportOut. Exit
        /// restores all three when the machine leaves Teleport.
        /// </summary>
        protected class Teleport : StateMachine.State
        {
            static new void Enter(StateMachine.Instance instance)
            {
                Baron baron = (Baron)instance.User;
                baron.HealthUser.SetInvulnerable(true);
                baron.SetCollisionEnabled(false);
                baron.SetShadowEnabled(false);

                StateMachine.ChangeState<TeleportOut>(instance);
            }

            static new void Exit(StateMachine.Instance instance)
            {
                Baron baron = (Baron)instance.User;
                baron.HealthUser.SetInvulnerable(false);
                baron.SetCollisionEnabled(true);
                baron.SetShadowEnabled(true);
            }


            /// <summary>
            /// The move does not start until the out animation has finished playing.
            /// </summary>
            protected class TeleportOut : StateMachine.State
            {
                static new void Enter(StateMachine.Instance instance)
                {
                    Baron baron = (Baron)instance.User;
                    baron.PlayAnim(AnimID.TeleportOut);
                }

                static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<TeleportMove>(instance);
                }
            }

            protected class TeleportMove : StateMachine.State
            {
                static new void Enter(StateMachine.Instance instance)
                {
                    Baron baron = (Baron)instance.User;

                    // Teleport by lerping
                    baron.BipedController.LerpToPosition(baron.currentTeleportDestination, 0.5f, Ease.InOutCubic);
                    // The timer length matches the lerp length of 0.5 s. Change both together, or
                    // TeleportIn would begin before or after the Baron reaches
                    // currentTeleportDestination.
                    baron.Timers.StartTimer(Baron.TimerIDs.TeleportLerpComplete, 0.5f);
                }

                static new void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if (msg.TimerId == Baron.TimerIDs.TeleportLerpComplete)
                    {
                        StateMachine.ChangeState<TeleportIn>(instance);
                    }
                    else
                    {
                        // Timers other than the lerp timer are forwarded to the next handler
                        // rather than being dropped here.
                        StateNextHandler(instance, ref msg);
                    }
                }
            }

            protected class TeleportIn : StateMachine.State
            {
                /// <summary>
                /// Shared finish for every exit mode. Listeners get TeleportCompleted while the
                /// machine is still in TeleportIn, and then AutoChangeState picks the next fighter
                /// state.
                /// </summary>
                static void ProcessTeleportInComplete(StateMachine.Instance instance)
                {
                    Baron baron = (Baron)instance.User;

                    // Signal completion
                    baron.NotificationListeners.SendMessageToAll(new Baron.Notify.TeleportCompleted());

                    StateMachine.ChangeState<Fighter.FighterStateMachine.AutoChangeState>(instance);
                }

                static new void Enter(StateMachine.Instance instance)
                {
                    Baron baron = (Baron)instance.User;
                    // The shadow comes back at the start of TeleportIn, ahead of Teleport's Exit,
                    // so it is visible during the in animation.
                    baron.SetShadowEnabled(true);

                    // Normal waits for the in animation and finishes in the AnimationCompleted
                    // handler below. CastWarmUp and AirDive finish at once inside Enter, with no
                    // animation played. For example, PerformTeleportForBulletHell uses AirDive, so
                    // the Baron arrives at the bullet-hell point and leaves TeleportIn within the
                    // same call.
                    if (baron.currentTeleportExitMode == TeleportExitMode.Normal)
                    {
                        baron.PlayAnim(AnimID.TeleportIn);
                    }

                    // Warmup enter for direct cast attack
                    if (baron.currentTeleportExitMode == TeleportExitMode.CastWarmUp)
                    {
                        ProcessTeleportInComplete(instance);
                        return;
                    }

                    // Skip "in" animation
                    if (baron.currentTeleportExitMode == TeleportExitMode.AirDive)
                    {
                        ProcessTeleportInComplete(instance);
                        return;
                    }
                }

                static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    ProcessTeleportInComplete(instance);
                }
            }
        }

        protected class Attacking : Fighter.FighterStateMachine.Attacking
        {
            protected class AttackBasic : Fighter.FighterStateMachine.Attacking.AttackBasic
            {
            }

            protected class ThreePartDash : Fighter.FighterStateMachine.Attacking.ThreePartDash
            {
                /// <summary>
                /// Runs however the dash attack is left and stops any attack coroutine still
                /// running. Each CleanUp call skips StopCoroutine when its handle is already null,
                /// so all five can be called whatever attack was in use.
                /// </summary>
                static new void Exit(StateMachine.Instance instance)
                {
                    Baron baron = (Baron)instance.User;
                    
                    baron.CleanUpInstaBolt();
                    baron.CleanUpBoltRain();
                    baron.CleanUpLasers();
                    baron.CleanUpBulletHell();
                    baron.CleanUpAirDive();
                }

                protected class WarmUp : Fighter.FighterStateMachine.Attacking.ThreePartDash.WarmUp
                {
                    static new void Enter(StateMachine.Instance instance)
                    {
                        Baron baron = (Baron)instance.User;

                        // The attack duration sets both the warm-up timer and, for InstaBolt, how
                        // long the warning tracks the target. With a duration of 0 or less no
                        // AttackComplete timer starts, so this class never moves to Execute by
                        // itself.
                        float duration = baron.GetCurrentAttackDuration();
                        if (duration > 0)
                        {
                            baron.Timers.StartTimer("AttackComplete", duration);
                        }

                        // Attack, by type...
                        if (baron.CurrentAttackType.Equals(AttackType.Ranged1)) //InstaBolt
                        {
                            baron.instaBoltCoroutine = baron.StartCoroutine(baron.PerformInstaBolt(duration));
                        }
                        if (baron.CurrentAttackType.Equals(AttackType.Ranged2)) // LightningRain
                        {
                            baron.rainBoltCoroutine = baron.StartCoroutine(baron.PerformBoltRain());
                        }
                        if (baron.CurrentAttackType.Equals(AttackType.Ranged3)) // Laser
                        {
                            baron.HandleInput_Lasers();
                        }
                        if (baron.CurrentAttackType.Equals(AttackType.Special1)) // AirDive
                        {
                            // For the air dive, the Baron is snapped onto its top-down position
                            // and gravity is disabled during warm-up. Exit turns gravity back on
                            // for every attack type, not only this one.
                            baron.SnapTo2D(baron.Root.TopDownPosition);
                            baron.BaseController2D.DesiredBase2d.IsGravityEnabled = false;
                        }
                    }

                    static new void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        // This literal must match the name passed to StartTimer in Enter.
                        if (msg.TimerId == "AttackComplete")
                        {
                            StateMachine.ChangeState<Execute>(instance);
                        }
                        else
                        {
                            StateNextHandler(instance, ref msg);
                        }
                    }

                    static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        Baron baron = (Baron)instance.User;
                        // The air dive keeps the base handling of animation completion. Every
                        // other attack switches to the looping cast warm-up animation when the
                        // current one ends.
                        if (baron.CurrentAttackType.Equals(AttackType.Special1))
                        {
                            StateNextHandler(instance, ref msg);
                            return;
                        }

                        baron.PlayAnim(AttackAnimID.CastWarmUpLoop);
                    }

                    static new void Exit(StateMachine.Instance instance)
                    {
                        Baron baron = (Baron)instance.User;
                        baron.BaseController2D.DesiredBase2d.IsGravityEnabled = true;
                    }
                }

                protected class Execute : Fighter.FighterStateMachine.Attacking.ThreePartDash.Execute
                {
                    static new void Enter(StateMachine.Instance instance)
                    {
                        Baron baron = (Baron)instance.User;

                        if (baron.CurrentAttackType.Equals(AttackType.Special1))
                        {
                            // The air dive descends linearly to the ground point below the root,
                            // taking the whole attack duration.
                            TopDown2DVector destPoint = baron.Root.GetGroundPointBelowNode();
                            baron.BipedController.LerpToPosition(destPoint, baron.GetCurrentAttackDuration(), Ease.Linear);
                        }

                        // Special2 spreads its bursts over the attack duration. With 5 s, each
                        // burst waits 1 s (see PerformBulletHellProjectiles).
                        if (baron.CurrentAttackType.Equals(AttackType.Special2))
                        {
                            baron.bulletHellCoroutine = baron.StartCoroutine(
                                baron.PerformBulletHellProjectiles(baron.GetCurrentAttackDuration()));
                        }
                    }

                    static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        Baron baron = (Baron)instance.User;
                        baron.PlayAnim(AttackAnimID.CastExecuteLoop);

                        // Allow Execute state to use timer to auto change state
                        StateNextHandler(instance, ref msg);
                    }

                    static new void Exit(StateMachine.Instance instance)
                    {
                    }
                }

                protected class Stop : Fighter.FighterStateMachine.Attacking.ThreePartDash.Stop
                {
                    static new void Enter(StateMachine.Instance instance)
                    {
                        Baron baron = (Baron)instance.User;

                        // The air-dive impacts spawn only once Stop is entered, after the descent
                        // in Execute. Storing the handle lets ThreePartDash's Exit cancel them.
                        if (baron.CurrentAttackType.Equals(AttackType.Special1))
                        {
                            baron.airDiveAOECoroutine = baron.StartCoroutine(baron.PerformAirDiveAOEs());
                        }
                    }
                }
            }
        }

        protected class Hit : Fighter.FighterStateMachine.Hit
        {
        }

        protected class Destroying : Character.CharacterStateMachine.Destroying
        {
            static new void Enter(StateMachine.Instance instance)
            {
            }
        }

        static void Handle(StateMachine.Instance instance, Baron.Messages.HACKStartAutoAttacking msg)
        {

        }

        /// <summary>
        /// Destination and exit mode go into fields before the state change, because TeleportMove
        /// and TeleportIn read them in their Enter methods. A later request overwrites both values.
        /// </summary>
        static void Handle(StateMachine.Instance instance, Baron.Messages.PerformTeleport msg)
        {
            Baron baron = (Baron)instance.User;
            baron.currentTeleportDestination = msg.Destination;
            baron.currentTeleportExitMode = msg.TeleportExitMode;
            StateMachine.ChangeState<Teleport>(instance);
        }

        /// <summary>
        /// Turns a cast teleport into a generic one aimed at GetTeleportDestination with a Normal
        /// exit, so the in animation plays.
        /// </summary>
        static void Handle(StateMachine.Instance instance, Baron.Messages.PerformTeleportForCast msg)
        {
            Baron baron = (Baron)instance.User;
            baron.SendMsg(new Baron.Messages.PerformTeleport()
            {
                Destination = baron.GetTeleportDestination(),
                TeleportExitMode = TeleportExitMode.Normal
            });
        }

        /// <summary>
        /// Aims at the bullet-hell point with the AirDive exit mode, so TeleportIn completes
        /// without playing its animation.
        /// </summary>
        static void Handle(StateMachine.Instance instance, Baron.Messages.PerformTeleportForBulletHell msg)
        {
            Baron baron = (Baron)instance.User;
            TopDown2DVector destination = baron.BaronBossEncounter.BulletHellPoint.Position;
            baron.SendMsg(new Baron.Messages.PerformTeleport()
            {
                Destination = destination,
                TeleportExitMode = TeleportExitMode.AirDive
            });
        }
        #endregion
    }
    #endregion

    #region Baron's props
        /// <summary>
        /// Prefabs spawned by the attack coroutines. laserWarningPrefab is used for horizontal
        /// lanes and laserWarningVerticalPrefab for vertical lanes.
        /// </summary>
        [Header("Baron")]
        [SerializeField]
        [NotNull,Tooltip("")]
        FX laserWarningPrefab = default;

        [SerializeField]
        [NotNull,Tooltip("")]
        FX laserWarningVerticalPrefab = default;

        [SerializeField]
        [NotNull,Tooltip("")]
        SoundEffect laser2DSFX = default;

        [SerializeField]
        [NotNull,Tooltip("")]
        FX instaBoltWarningPrefab = default;

        [SerializeField]
        [NotNull,Tooltip("")]
        FX boltRainWarningPrefab = default;

        [SerializeField]
        [NotNull,Tooltip("")]
        SoundEffect boltRain2DSFX = default;

        [SerializeField]
        [NotNull,Tooltip("")]
        FX airDiveSlamPrefab = default;

        /// <summary>
        /// Chooses, in both InitTeleportArea and GetTeleportDestination, between the encounter's
        /// teleport path and its rectangular area with attack points.
        /// </summary>
        [SerializeField]
        [Tooltip("")]
        bool useTeleportPath = default;

        /// <summary>
        /// When set, PerformLaneLasers moves every lane of the chosen orientation relative to the
        /// Baron before the warnings spawn.
        /// </summary>
        [SerializeField]
        [Tooltip("")]
        bool shiftLasersOverBaron = default;
    #endregion

    #region Variables
        #region Attacks
        /// <summary>
        /// Each bullet-hell volley reads this value and then toggles it, so volleys alternate:
        /// spiral first, then alternating.
        /// </summary>
        Baron.BulletHellSpreadMode nextBulletHellSpreadMode = BulletHellSpreadMode.Spiral; // Start with spiral
        #endregion

        #region Teleport
        Vector2 currentTeleportAreaCenter = default;
        /// <summary>
        /// Signed half-extents of the teleport area, one per quadrant, in the order (+,+), (+,-),
        /// (-,-), (-,+). Built in InitTeleportArea.
        /// </summary>
        Vector2[] currentTeleportAreaQuadrants = default;
        /// <summary>
        /// GetTeleportDestination advances this index by one on each path-based call, so successive
        /// teleports go around the quadrants.
        /// </summary>
        int lastQuadrantIndexUsed = default;
        TopDown2DVector currentTeleportDestination = default;
        Baron.TeleportExitMode currentTeleportExitMode = default;
        bool wantsToAutoAttack = default;
        #endregion

        #region Laser Lane
        /// <summary>
        /// World positions of the lanes, captured in InitLasers. Lane shifts are always applied
        /// from these saved values, so repeated shifts do not add up.
        /// </summary>
        Vector2[] originalLaserOffsetsHorizontal = default;
        Vector2[] originalLaserOffsetsVertical = default;
        #endregion

        #region Bullet Hell
        BaseSpawner bulletHellSpawner = default;
        /// <summary>
        /// Burst counter for the current volley: 1 to 4 while firing, reset to 0 in
        /// CleanUpBulletHell.
        /// </summary>
        int bulletHellBurstNum = default;
        #endregion

        #region Coroutines
        /// <summary>
        /// Per-attack coroutine handles. PerformAutoAttack polls five of them and does not start
        /// its next action until they are all null.
        /// </summary>
        Coroutine teleportCoroutine = default;
        Coroutine laserLaneCoroutine = default;
        Coroutine instaBoltCoroutine = default;
        Coroutine rainBoltCoroutine = default;
        Coroutine bulletHellCoroutine = default;
        Coroutine airDiveAOECoroutine = default;
        // Staging
        Coroutine autoAttackCoroutine = default;
        /// <summary>
        /// Queue of pending auto-attack actions. When it is empty, PerformAutoAttack builds a new
        /// batch.
        /// </summary>
        List<Action> autoAttacks = default;
        #endregion
    #endregion

    #region General Interfacing
    public BaronBossEncounter BaronBossEncounter
    {
        get
        {
            // The as cast gives null when the encounter is some other type. The attack and init
            // code dereferences this value, so the encounter must be a BaronBossEncounter.
            return BossEncounter as BaronBossEncounter;
        }
    }

    public int Stage
    {
        get
        {
            // The direct cast throws InvalidCastException if Brain is not a BrainAIBoreTitan.
            return ((BrainAIBoreTitan)Brain).Stage;
        }
    }

    public static partial class Messages
    {
        /// <summary>
        /// Carries the two values that the machine-level handler copies into
        /// currentTeleportDestination and currentTeleportExitMode.
        /// </summary>
        public struct PerformTeleport
        {
            public TopDown2DVector Destination;
            public Baron.TeleportExitMode TeleportExitMode;
        }
    }

    /// <summary>
    /// Selects how TeleportIn ends: Normal plays the in animation, and the other two modes finish
    /// at once.
    /// </summary>
    public enum TeleportExitMode
    {
        Normal,
        CastWarmUp,
        AirDive
    }

    public enum AnimID
    {
        // TRANSITION animations
        TransStart,
        TransIdleLoop,
        TransInsertGem,
        TransFlash,
        TransFadeAway,

        // CINEMATIC animations
        IntroCineIdleUpLoop,
        IntroCineDestroyTown,
        IntroCineTurn,
        IntroCineIdleLoop,
        IntroCineEnd,

        // ACTION animations
        TeleportOut,
        TeleportIn,
        TeleportInCast,
    }

    /// <summary>
    /// Each value is a distinct bit, so attacks can be combined; for example, LasersHorizontal |
    /// InstaBolt = 5.
    /// </summary>
    [Flags]
    public enum AttackID
    {
        None = 0,
        LasersHorizontal = 1 << 0,
        LasersVertical = 1 << 1,
        InstaBolt = 1 << 2,
        LightningRain = 1 << 3,
        BulletHell = 1 << 4,
    }

    enum AttackAnimID
    {
        CastWarmUpStart,
        CastWarmUpLoop,
        CastExecuteStart,
        CastExecuteLoop,
        CastEnd,
        AirDiveWarmUp,
        AirDiveLoop,
        AirDiveEnd,
    }

    private enum BulletHellSpreadMode
    {
        Alternating,
        Spiral,
    }
    #endregion

    WorldObject CurrentTarget
    {
        // Always the first player, looked up again on every read, so attacks aim at that player's
        // position at the moment of the call.
        get => Player.FromIndex(0).PlayerObject.GetExpectedComponent<WorldObject>();
    }

    #region Transition Charge Gem

    Color BaseColor
    {
        get
        {
            return new Color(1f, 0.5f, 0.5f, 0.5f);
        }
    }
    #endregion

    protected static class TimerIDs
    {
        /// <summary>
        /// Shared by TeleportMove's StartTimer call and its TimerCompleted check.
        /// </summary>
        public const string TeleportLerpComplete = "TeleportLerpComplete";
    }

    /// <summary>
    /// Stops any running teleport coroutine, then asks the machine for a teleport to a new
    /// destination with CastWarmUp, which skips the in animation.
    /// </summary>
    void HandleInput_Teleport()
    {
        // You can only do one thing at a time!
        // This replaces old coroutine in favor of new input
        if (teleportCoroutine != null)
        {
            StopCoroutine(teleportCoroutine);
        }
        this.SendMsg(new Baron.Messages.PerformTeleport()
        {
            Destination = GetTeleportDestination(),
            TeleportExitMode = TeleportExitMode.CastWarmUp
        });
    }
        
    void HandleInput_Lasers()
    {
        // You can only do one thing at a time!
        // This replaces old coroutine in favor of new input
        if (laserLaneCoroutine != null)
        {
            StopCoroutine(laserLaneCoroutine);
        }

        // Direction from the Baron to the target, rounded to a cardinal and normalized. A target
        // straight below gives Vector2.down and so horizontal lanes; any other rounded direction
        // selects vertical lanes.
        TopDown2DVector directionToTarget = CurrentTarget.Root.TopDownPosition - Root.TopDownPosition;
        Vector2 dirNormalizedToCardinals = directionToTarget.GameSpaceXY.RoundToCardinals().normalized;

        // In 2D, up/down uses horizontal lanes, anything else vertical lanes; No diagonals!
        if (dirNormalizedToCardinals == Vector2.up ||
            dirNormalizedToCardinals == Vector2.down)
        {
            PerformLaneLasersHorizontally();
        }
        else
        {
            PerformLaneLasersVertically();
        } 
    }

    void HandleInput_InstaBolt()
    {
        // You can only do one thing at a time!
        // This replaces old coroutine in favor of new input
        if (instaBoltCoroutine != null)
        {
            StopCoroutine(instaBoltCoroutine);
        }

        // A standalone InstaBolt warns for a fixed 1 s, while the WarmUp state passes the attack
        // duration instead.
        instaBoltCoroutine = StartCoroutine(PerformInstaBolt(1f));
    }

    void HandleInput_RainBolts()
    {
        // You can only do one thing at a time!
        // This replaces old coroutine in favor of new input
        if (rainBoltCoroutine != null)
        {
            StopCoroutine(rainBoltCoroutine);
        }
        rainBoltCoroutine = StartCoroutine(PerformBoltRain());
    }

    void HandleInput_BulletHell()
    {
        // You can only do one thing at a time!
        // This replaces old coroutine in favor of new input
        if (bulletHellCoroutine != null)
        {
            StopCoroutine(bulletHellCoroutine);
        }
        // PerformBulletHell teleports first and later replaces this handle with the projectile
        // coroutine.
        bulletHellCoroutine = StartCoroutine(PerformBulletHell());
    }

    #region Bosshood

    /// <summary>
    /// Teleports to the ground position of the bullet-hell point with a Normal exit, and also heals
    /// 1 health.
    /// </summary>
    public void TeleportToMiddleForCine()
    {
        this.SendMsg(new Baron.Messages.PerformTeleport()
        {
            Destination = BaronBossEncounter.BulletHellPoint.GroundPosition,
            TeleportExitMode = TeleportExitMode.Normal
        });
        HealthUser.Health.Heal(1);
    }
    #endregion

    #region Baron Init
    protected override void LateInitialize()
    {
        // Base initialization runs first. The bullet-hell spawner is then found among the
        // children, inactive ones included, and this component subscribes to its notifications.
        // Lane positions are captured here, before any lane shift can move them.
        base.LateInitialize();
        bulletHellSpawner = this.GetExpectedComponentInChildren<ProjectileSpawner>(true);
        bulletHellSpawner.NotificationListeners.AddListener(this);

        InitTeleportArea();
        InitLasers(BaronBossEncounter.LaserLanesHorizontal, BaronBossEncounter.LaserLanesVertical);
    }

    void InitTeleportArea()
    {
        Rect currentTeleportArea;
        if (useTeleportPath)
        {
            // Create rect from path
            VertexPath path = BaronBossEncounter.TeleportPath.path;
            // The path's bounds become a Rect built from the minimum corner and the size, dropping
            // z.
            currentTeleportArea = new Rect(path.bounds.min, path.bounds.size);
        }
        else
        {
            currentTeleportArea = BaronBossEncounter.TeleportationArea;
        }

        currentTeleportAreaCenter = currentTeleportArea.center;
        // Despite the names, these are half the width and height, so each quadrant vector reaches
        // from the center to a corner; a 100 × 60 area gives (±50, ±30).
        float quarterWidth = currentTeleportArea.width / 2.0f;
        float quarterHeight = currentTeleportArea.height / 2.0f;
        currentTeleportAreaQuadrants = new[]
        {
            new Vector2(quarterWidth, quarterHeight),
            new Vector2(quarterWidth, -quarterHeight),
            new Vector2(-quarterWidth, -quarterHeight),
            new Vector2(-quarterWidth, quarterHeight),
        };

        // Init random quadrant
        lastQuadrantIndexUsed = UnityEngine.Random.Range(0, currentTeleportAreaQuadrants.Length);
    }

    void InitLasers(GameObject[] horizontalLasers, GameObject[] verticalLasers)
    {
        // Save original laser positions
        originalLaserOffsetsHorizontal = new Vector2[horizontalLasers.Length];
        for (int i = 0; i < originalLaserOffsetsHorizontal.Length; i++)
        {
            originalLaserOffsetsHorizontal[i] = horizontalLasers[i].transform.position;
        }
        originalLaserOffsetsVertical = new Vector2[verticalLasers.Length];
        for (int i = 0; i < originalLaserOffsetsVertical.Length; i++)
        {
            originalLaserOffsetsVertical[i] = verticalLasers[i].transform.position;
        }
    }
    #endregion

    #region Teleport

    TopDown2DVector GetTeleportDestination()
    {
        // With a path, one axis of the quadrant vector is used in full and the other is scaled by
        // a random 0–1, so the candidate lies on an outer edge of the next quadrant; the closest
        // point on the path is returned. For example, center (0,0), quadrant (50,30), width kept
        // at 1 and random 0.4 give (50,12). Without a path, a random attack point is returned and
        // the quadrant index does not change.
        Vector2 destination = Vector2.zero;
        // Option to teleport to a "safe" random position on a path
        if (useTeleportPath)
        {
            float quadrantWidth = 0f;
            float quadrantHeight = 0f;
            float middle = 1f;
            float random = UnityEngine.Random.Range(0f,1f);

            // Invert 
            if (RandomUtilities.RandomChance(50))
            {
                quadrantWidth = middle;
                quadrantHeight = random;
            }
            else 
            {
                quadrantWidth = random;
                quadrantHeight = middle;
            }

            // Cycle positions
            int nextQuadrantIndex = (lastQuadrantIndexUsed + 1) % currentTeleportAreaQuadrants.Length;
            lastQuadrantIndexUsed = nextQuadrantIndex;

            // Adjust based on Rect's X and Y values (for example, a 500 * 500 square must adjust each axis by 250
            Vector2 quadrantAdjustment = currentTeleportAreaQuadrants[nextQuadrantIndex];
            Vector2 cached = currentTeleportAreaCenter +
                new Vector2(quadrantAdjustment.x * quadrantWidth, quadrantAdjustment.y * quadrantHeight);
            // Draws the pre-snap candidate point as a red debug circle.
            DebugUtility.DrawCircle(cached, 2f, Color.red, 40f, 2f);
            destination = BaronBossEncounter.TeleportPath.path.GetClosestPointOnPath(cached);
        }
        else 
        {
            // Pick a random attack point
            destination = BaronBossEncounter.AttackPoints.GetRandomElement().Position.WorldSpaceVector;
        }

        return new TopDown2DVector(destination);
    }
    #endregion

    #region Lasers
    void PerformLaneLasersVertically()
    {
        GameObject[] verticalLanes = BaronBossEncounter.LaserLanesVertical;
        laserLaneCoroutine = StartCoroutine(PerformLaneLasers(verticalLanes, isHorizontal: false));
    }

    void PerformLaneLasersHorizontally()
    {
        GameObject[] horizontalLanes = BaronBossEncounter.LaserLanesHorizontal;
        laserLaneCoroutine = StartCoroutine(PerformLaneLasers(horizontalLanes, isHorizontal: true));
    }

    IEnumerator PerformLaneLasers(GameObject[] lasers, bool isHorizontal)
    {
        // Move laser positions over Baron before targeting
        if (shiftLasersOverBaron)
        {
            // Get closest firelane
            GameObject closestLaser = GetClosestLaser(lasers);
            // The closest lane is found from its current transform, which a previous shift may
            // have moved. Its index is then used to read the saved original position.
            int matchedIndex = Array.IndexOf(lasers, closestLaser);

            // Adjust magnitude to morph firing
            var originals = isHorizontal ? originalLaserOffsetsHorizontal : originalLaserOffsetsVertical;
            Vector2 magnitudeToReposition = Vector2.zero;
            if (isHorizontal)
            {
                // The gap between the Baron's center of mass and that lane's original position,
                // shrunk 56 units toward zero, becomes the shift applied to every lane. A lane at
                // y 200 with the Baron at y 300 gives 100 − 56 = 44, and a gap of −100 gives −44.
                // Mathf.Sign returns 1 for 0, so a gap of exactly 0 gives −56.
                magnitudeToReposition.y = CenterOfMassNode.TopDownPosition.WorldSpaceVector.y - originals[matchedIndex].y;
                magnitudeToReposition.y -= 56f * Mathf.Sign(magnitudeToReposition.y);
            }
            else
            {
                magnitudeToReposition.x = CenterOfMassNode.TopDownPosition.WorldSpaceVector.x - originals[matchedIndex].x;
                magnitudeToReposition.x -= 56f * Mathf.Sign(magnitudeToReposition.x);
            }

            // Indexes lasers by originals.Length. The two arrays match in length as long as the
            // encounter's lane arrays keep the size they had when InitLasers ran.
            for (int i = 0; i < originals.Length; i++)
            {
                lasers[i].transform.position = originals[i] + magnitudeToReposition;
            }
        }
        
        // 1 - Warm Up
        foreach (GameObject laser in lasers)
        {
            FX prefabForOrientation = isHorizontal ? laserWarningPrefab : laserWarningVerticalPrefab;
            TopDown2DVector topDownLaserPosition = laser.GetComponent<WorldObject>().Root.TopDownPosition;
            // One warning per lane, all spawned in the same frame and facing −90 degrees.
            WorldObject.Spawn2D(prefabForOrientation, topDownLaserPosition, -90f);
        }

        // Lanes warn for 1 s before the sound plays, and the coroutine waits one more frame before
        // clearing its handle.
        yield return new WaitForSeconds(1.0f);

        // Fire laser(s)
        SoundManager.Instance.PlaySound2D(laser2DSFX);
           
        yield return null;

        // EXIT
        CleanUpLasers();
    }

    /// <summary>
    /// Linear scan by squared distance, which ranks lanes the same as true distance without a
    /// square root. Ties keep the earlier lane. An empty array returns null, which
    /// PerformLaneLasers cannot index, so at least one lane is required.
    /// </summary>
    GameObject GetClosestLaser(GameObject[] lasers)
    {
        (GameObject laser, float upstreamMagnitude) match = (null, float.MaxValue); 

        for (int i = 0; i < lasers.Length; i++)
        {
            GameObject cachedLaser = lasers[i];
            float magnitudeSquared = (cachedLaser.transform.position - CenterOfMassNode.TopDownPosition.WorldSpaceVector).sqrMagnitude;
            if (magnitudeSquared < match.upstreamMagnitude)
            {
                match.upstreamMagnitude = magnitudeSquared;
                match.laser = cachedLaser;
            }
        }
        
        return match.laser;
    }

    /// <summary>
    /// Called by the coroutine at its end and by ThreePartDash's Exit. Either way it nulls the
    /// handle, so the auto-attack loop no longer sees a laser running.
    /// </summary>
    void CleanUpLasers()
    {
        if (laserLaneCoroutine != null)
        {
            StopCoroutine(laserLaneCoroutine);
        }
        laserLaneCoroutine = null;
    }
    #endregion

    #region Orbs
    /// <summary>
    /// Spawns one warning at the target's current position and has it follow the target for
    /// warnDuration.
    /// </summary>
    IEnumerator PerformInstaBolt(float warnDuration)
    {
        // WARN with object
        WorldObject.Spawn2D<BaronInstaBoltWarning>(instaBoltWarningPrefab, CurrentTarget.Root.TopDownPosition, faceHeading: -90f).TrackTarget(CurrentTarget, warnDuration);

        // bolt is spawned by the warning object

        // EXIT
        CleanUpInstaBolt();
        yield break;
    }

    void CleanUpInstaBolt()
    {
        if (instaBoltCoroutine != null)
        {
            StopCoroutine(instaBoltCoroutine);
        }
        instaBoltCoroutine = null;
    }

    IEnumerator PerformBoltRain()
    {
        // Uses the attack point closest to the Baron, not to the target. The sound plays once,
        // then one warning spawns per stored position, 0.03 s apart; 10 positions take about 0.3
        // s.
        BaronAttackPoint closestpoint = BaronBossEncounter.GetClosestAttackPoint(this.Root.TopDownPosition);

        SoundManager.Instance.PlaySound2D(boltRain2DSFX);
        foreach(var pos in closestpoint.LightningRainPositions)
        {
            WorldObject.Spawn2D(boltRainWarningPrefab, pos, -90f);
            yield return new WaitForSeconds(0.03f);
        }

        // EXIT
        CleanUpBoltRain();
    }

    void CleanUpBoltRain()
    {
        if (rainBoltCoroutine != null)
        {
            StopCoroutine(rainBoltCoroutine);
        }
        rainBoltCoroutine = null;
    }
    #endregion

    #region Bullet Hell
    IEnumerator PerformBulletHell()
    {
        // 1 - Warm-up
        TopDown2DVector destination = BaronBossEncounter.BulletHellPoint.Position;
        this.SendMsg(new Messages.PerformTeleport()
        {
            Destination = destination,
            TeleportExitMode = TeleportExitMode.CastWarmUp
        });
        yield return new WaitForSeconds(.5f);

        GameObject warningObject = BaronBossEncounter.BulletHellWarning;
        warningObject.SetActive(true);
        warningObject.transform.position = destination.WorldSpaceVector;
        warningObject.transform.GetChild(0).localScale = Vector3.zero;
        warningObject.transform.GetChild(0).DOScale(Vector3.one, 0.5f); 

        yield return new WaitForSeconds(.5f);
        warningObject.SetActive(false);

        // 2 - Fire
        bulletHellCoroutine = StartCoroutine(PerformBulletHellProjectiles(5f));
    }

    /*
     *  Interfacing for Spawner's messages (to send next burst on delay...)
     */
    IEnumerator PerformBulletHellProjectiles(float totalDuration)
    {
        // Four bursts, then a final double wait, fill totalDuration in five equal parts. With 5 s,
        // bursts fire at 0, 1, 2 and 3 s and cleanup runs at 5 s.
        float timeBetweenSpawns = totalDuration / 5;

        // How much rotation should occur after each burst is spawned
        float rotationAmount = nextBulletHellSpreadMode == BulletHellSpreadMode.Alternating ? 22.5f : 11.25f;

        // Alternate spread mode
        if (nextBulletHellSpreadMode == BulletHellSpreadMode.Alternating)
        {
            nextBulletHellSpreadMode = BulletHellSpreadMode.Spiral;
        }
        else
        {
            nextBulletHellSpreadMode = BulletHellSpreadMode.Alternating;
        }

        // BURST 1
        bulletHellBurstNum = 1;
        // The heading resets to 0 at the start of every volley, so rotation does not carry over
        // between volleys.
        bulletHellSpawner.Root.LocalFaceHeading = 0;
        bulletHellSpawner.StartSpawning();
        yield return new WaitForSeconds(timeBetweenSpawns);

        // BURST 2
        bulletHellBurstNum++;
        bulletHellSpawner.Root.LocalFaceHeading += rotationAmount;
        bulletHellSpawner.StartSpawning();
        yield return new WaitForSeconds(timeBetweenSpawns);

        // BURST 3
        bulletHellBurstNum++;
        bulletHellSpawner.Root.LocalFaceHeading += rotationAmount;
        bulletHellSpawner.StartSpawning();
        yield return new WaitForSeconds(timeBetweenSpawns);

        // BURST 4
        bulletHellBurstNum++;
        bulletHellSpawner.Root.LocalFaceHeading += rotationAmount;
        bulletHellSpawner.StartSpawning();
        yield return new WaitForSeconds(timeBetweenSpawns * 2f);

        // EXIT
        CleanUpBulletHell();
    }

    void CleanUpBulletHell()
    {
        if (bulletHellCoroutine != null)
        {
            StopCoroutine(bulletHellCoroutine);
        }
        bulletHellCoroutine = null;
        // Also resets the burst counter, so the next volley counts from 1 again.
        bulletHellBurstNum = 0;
    }
    #endregion

    #region AirDive
    /// <summary>
    /// Slams at the bullet-hell point's ground position first, then 48 units to its north, south,
    /// east and west, 0.03 s apart. The last impact spawns at about 0.12 s.
    /// </summary>
    IEnumerator PerformAirDiveAOEs()
    {
        BaronBossEncounter.GetClosestAttackPoint(Root.TopDownPosition);
        var origin = BaronBossEncounter.BulletHellPoint.GroundPosition;
        var targets = new[]
        {
            origin,
            origin + TopDown2DVector.North * 48f,
            origin + TopDown2DVector.South * 48f,
            origin + TopDown2DVector.East * 48f,
            origin + TopDown2DVector.West * 48f,
        };
        foreach(var pos in targets)
        {
            WorldObject.Spawn2D(airDiveSlamPrefab, pos, -90f);
            yield return new WaitForSeconds(0.03f);
        }

        // EXIT
        CleanUpAirDive();
    }

    void CleanUpAirDive()
    {
        if (airDiveAOECoroutine != null)
        {
            StopCoroutine(airDiveAOECoroutine);
        }
        airDiveAOECoroutine = null;
    }
    #endregion

    #region Staging
    public void HACK_StopAllBaronCoroutines()
    {
        // Clearing wantsToAutoAttack ends PerformAutoAttack's loop, and each listed handle is then
        // stopped and nulled.
        wantsToAutoAttack = false;
        HACK_StopBaronCoroutine(ref teleportCoroutine);
        HACK_StopBaronCoroutine(ref laserLaneCoroutine);
        HACK_StopBaronCoroutine(ref instaBoltCoroutine);
        HACK_StopBaronCoroutine(ref rainBoltCoroutine);
        HACK_StopBaronCoroutine(ref bulletHellCoroutine);
        HACK_StopBaronCoroutine(ref autoAttackCoroutine);
    }

    /// <summary>
    /// The field is passed by ref, so nulling it clears the stored handle itself.
    /// </summary>
    void HACK_StopBaronCoroutine(ref Coroutine coroutine)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }
    #endregion

    #region AutoAttack
    IEnumerator PerformAutoAttack()
    {
        // Loops while wantsToAutoAttack is true. Each pass refills the batch if it is empty and
        // takes its first action; unless that action is the batch's last, it teleports and waits
        // 1.5 s, then runs the action and waits until none of the five tracked handles is set.
        if (autoAttacks == null)
        {
            autoAttacks = new List<Action>();
        }

        while (wantsToAutoAttack)
        {
            if (autoAttacks.Count <= 0)
            {
                // Refresh possible pool
                List<Action> masterList = new List<Action>()
                {
                    () => HandleInput_Lasers(),
                    () => HandleInput_RainBolts(),
                    () => HandleInput_InstaBolt()
                };

                // Choose intermediate actions
                int previousRuleIndex = -1;
                // Integer Random.Range excludes the maximum, so a batch gets 3, 4 or 5 middle
                // actions; with bullet hell added, it holds 4 to 6.
                int totalMiddleActions = UnityEngine.Random.Range(3, 6);
                for (int i = 0; i < totalMiddleActions; i++)
                {
                    int selectedActionRuleIndex = UnityEngine.Random.Range(0, masterList.Count);
                    if (selectedActionRuleIndex == previousRuleIndex)
                    {
                        // Get random amt between 1 and array length-1, add to previous index,
                        // modulo by array length to guarantee a non-reused, random action slot position
                        int randomSkipAmount = UnityEngine.Random.Range(0, masterList.Count-1) + 1;
                        selectedActionRuleIndex = (selectedActionRuleIndex + randomSkipAmount) % masterList.Count;
                    }

                    autoAttacks.Add(masterList[selectedActionRuleIndex]);
                    previousRuleIndex = selectedActionRuleIndex;
                }

                // Always finish with bullet hell
                autoAttacks.Add(() => HandleInput_BulletHell());
            }

            // Cache what to perform, then remove,
            // this tells next iteration a new random list is needed...
            Action attackFuncToPerform = autoAttacks[0]; 
            autoAttacks.RemoveAt(0);
            
            // Stage each action properly
            if (autoAttacks.Count > 0)
            {
                // Teleport
                this.SendMsg(new Messages.PerformTeleport()
                {
                    Destination = GetTeleportDestination(),
                    TeleportExitMode = TeleportExitMode.CastWarmUp
                });

                // The two waits, 0.5 s and then 1 s, put 1.5 s between the teleport request and
                // the attack.
                yield return new WaitForSeconds(.5f);

                yield return new WaitForSeconds(1.0f);
            }

            // Based on the chosen action, fire its appropriate method
            attackFuncToPerform();

            // Check each action coroutine slot....
            while (teleportCoroutine != null || 
                laserLaneCoroutine != null || 
                instaBoltCoroutine != null || 
                rainBoltCoroutine != null || 
                bulletHellCoroutine != null)
            {
                yield return null;
            }

            float delayBetweenActions = 0f;
            yield return new WaitForSeconds(delayBetweenActions);
        }
    }
    #endregion
    
}
