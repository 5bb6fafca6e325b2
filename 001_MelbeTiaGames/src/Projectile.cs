/*
 * Defines an effect whose motion and collisions run through a ProjectileController2D; it counts
 * its hits and dies when a hit limit is reached. Spawn creates an instance, stores its controller
 * configuration and damage owner, and makes it hittable when a health config is set. Initialize
 * hooks the controller's Hit event, which HandleProjectileHit turns into a Hit message for the
 * nested state machine. On Active entry the controller is set up from InitialControllerConfig.
 * Idle steers toward a homing target and may start a bounce, and the Active Hit handler counts
 * hits, runs DoHit and moves to Dying or PitFall.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Prime31.UtilityKit;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

[RequireComponent(typeof(ProjectileController2D))]
public class Projectile : FX, IDamageOwnerCarrier
{
    [Serializable]
    public class EnumKeyedListProjectile : EnumKeyedList<Projectile>
    {
    }

    public static class Messages
    {
        /// <summary>
        /// Carries the controller's hit arguments into the state machine; HandleProjectileHit sends
        /// one for each controller Hit event, and both Idle and Active handle it.
        /// </summary>
        public struct Hit
        {
            public ProjectileController2D.HitEventArgs EventArgs { get; set; }
        }
    }

    [Serializable]
    public class Configuration
    {
        private DamageOwner damageOwner;
        /// <summary>
        /// Goes through the property setter, so a new configuration starts with DamageOwner.None
        /// rather than null.
        /// </summary>
        public Configuration()
        {
            DamageOwner = DamageOwner.None;
        }

        public ProjectileController2D.Configuration ControllerConfig { get; set; }
        public Vector2 MoveDirection { get; set; }
        public float FaceHeading { get; set; }

        public DamageOwner DamageOwner
        {
            get
            {
                return damageOwner;
            }
            set
            {
                // Null is turned into DamageOwner.None, so the getter never returns null.
                if (value == null)
                {
                    value = DamageOwner.None;
                }

                damageOwner = value;
            }
        }
    }

    [Serializable]
    public class ProjectileChainedFX
    {
        [SerializeField]
        [BackingFieldTooltip]
        private FX hit;

        [SerializeField]
        [BackingFieldTooltip]
        private FX trail;

        [SerializeField]
        [BackingFieldTooltip]
        private FX groundBounce;

        [SerializeField]
        [BackingFieldTooltip]
        private SoundEffect groundBounceSFX;

        [SerializeField]
        [BackingFieldTooltip]
        private Decal bounceDecal;

        [SerializeField]
        [BackingFieldTooltip]
        private FX fizzle;

        public FX Hit
        {
            get
            {
                return this.hit;
            }
            set
            {
                this.hit = value;
            }
        }

        public FX Trail
        {
            get
            {
                return this.trail;
            }
            set
            {
                this.trail = value;
            }
        }

        public FX GroundBounce
        {
            get
            {
                return this.groundBounce;
            }
            set
            {
                this.groundBounce = value;
            }
        }

        public SoundEffect GroundBounceSFX
        {
            get
            {
                return this.groundBounceSFX;
            }

            set
            {
                this.groundBounceSFX = value;
            }
        }

        public Decal BounceDecal
        {
            get
            {
                return this.bounceDecal;
            }

            set
            {
                this.bounceDecal = value;
            }
        }

        public FX Fizzle
        {
            get
            {
                return this.fizzle;
            }

            set
            {
                this.fizzle = value;
            }
        }
    }

    protected class ProjectileStateMachine : FXStateMachine
    {
        protected class Active : FXStateMachine.Active
        {
            protected class Spawning : FXStateMachine.Active.Spawning
            {
                /// <summary>
                /// Spawns the trail attached to the root with a -90 heading and keeps the instance
                /// in trailFXInstance so Dying can detach it.
                /// </summary>
                private static new void Enter(StateMachine.Instance instance)
                {
                    Projectile p = (Projectile)instance.User;

                    FX trailFx = p.ProjectileFX.Trail;
                    if (trailFx != null)
                    {
                        p.trailFXInstance = p.SpawnChainedFX(trailFx, p.Root, ChainedFX.AttachMode.Attached, -90.0f);
                    }
                }
            }

            protected class Idle : FXStateMachine.Active.Idle
            {
                /// <summary>
                /// A ground hit starts Bouncing only when a Bounce animation exists; the message is
                /// still forwarded afterwards rather than consumed here.
                /// </summary>
                private static void Handle(StateMachine.Instance instance, Projectile.Messages.Hit msg)
                {
                    Projectile p = (Projectile)instance.User;

                    bool canBounce = p.HasAnim(AnimID.Bounce) && msg.EventArgs.IsGroundHit;
                    if (canBounce)
                    {
                        StateMachine.ChangeState<Projectile.ProjectileStateMachine.Active.Bouncing>(instance);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    Projectile p = (Projectile)instance.User;

                    // Homing runs only once a target is set and homingDelay seconds have passed
                    // since the HomingTargetSet time, which SetHomingTarget resets to zero.
                    bool isBeingHomed = p.homingTarget != null && p.TimeSinces[Projectile.TimeSince.HomingTargetSet] >= p.homingDelay;
                    if (isBeingHomed)
                    {
                        // Both ends aim at a CenterOfMass node when the object has one, otherwise
                        // at its root.
                        Node targetNode = p.homingTarget.Root.HasNode(NodeID.CenterOfMass) ? p.homingTarget.FindNodeByID(NodeID.CenterOfMass) : p.homingTarget.Root;
                        Node projectileNode = p.Root.HasNode(NodeID.CenterOfMass) ? p.FindNodeByID(NodeID.CenterOfMass) : p.Root;

                        float degreesPerSecond = p.homingDegreesPerSec;
                        float heightPerSecond = p.homingHeightPerSec;
                        // Mathf.Lerp clamps its factor to 0..1, so the rates ramp up linearly over
                        // the blend time and then stay at full value. With a 0.5 s blend, 0.25 s
                        // after the delay the turn and height rates are at half.
                        if (p.homingSteerBlendTime > 0.0f)
                        {
                            float homingTimeElapsed = p.TimeSinces[Projectile.TimeSince.HomingTargetSet] - p.homingDelay;
                            degreesPerSecond = Mathf.Lerp(0.0f, degreesPerSecond, homingTimeElapsed / p.homingSteerBlendTime);
                            heightPerSecond = Mathf.Lerp(0.0f, heightPerSecond, homingTimeElapsed / p.homingSteerBlendTime);
                        }

                        // X/Y
                        Vector3 currentVelocityGameXZ = p.ProjectileController2D.Velocity;
                        Vector3 targetDirectionGameXZ = (targetNode.TopDownPosition - projectileNode.TopDownPosition).GameSpaceVector;
                        // Height is dropped from both vectors so the turn happens only in the
                        // ground plane; height is steered separately below.
                        currentVelocityGameXZ.z = 0.0f;
                        targetDirectionGameXZ.z = 0.0f;
                        // Turns the velocity direction toward the target by at most
                        // degreesPerSecond times the frame time, converted to radians, and keeps
                        // the current speed. At 180 degrees per second and 0.016 s per frame that
                        // is about 2.9 degrees.
                        Vector2 newVelocity = Vector3.RotateTowards(currentVelocityGameXZ.normalized, targetDirectionGameXZ.normalized,
                            degreesPerSecond * Time.deltaTime * Mathf.Deg2Rad, 0.0f) * currentVelocityGameXZ.magnitude;
                        p.ProjectileController2D.SetVelocityXY(newVelocity.normalized, newVelocity.magnitude);

                        // Z
                        float heightDelta = targetNode.TopDownPosition.GameHeight - projectileNode.TopDownPosition.GameHeight;
                        // Climbs or descends at the full rate unless the gap is under one fixed
                        // step's worth of movement, where it stops. At 2 units per second and a
                        // 0.02 s fixed step, gaps under 0.04 give zero vertical speed.
                        float verticalSpeed = Mathf.Abs(heightDelta) < (heightPerSecond * Time.fixedDeltaTime) ? 0.0f
                            : heightPerSecond * Mathf.Sign(heightDelta);
                        p.ProjectileController2D.SetVerticalSpeed(verticalSpeed);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            protected class Bouncing : StateMachine.State
            {
                /// <summary>
                /// Places the projectile at LastHitLocation and disables the controller for as long
                /// as the Bounce animation plays; Exit enables it again.
                /// </summary>
                private static void Enter(StateMachine.Instance instance)
                {
                    Projectile p = (Projectile)instance.User;
                    p.SnapTo2D(p.LastHitLocation);
                    p.ProjectileController2D.enabled = false;

                    p.PlayAnim(AnimID.Bounce);
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    Projectile p = (Projectile)instance.User;
                    p.ProjectileController2D.enabled = true;
                }

                /// <summary>
                /// When the Bounce animation ends the projectile returns to Idle, leaving this
                /// state so Exit turns the controller back on.
                /// </summary>
                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<Projectile.ProjectileStateMachine.Active.Idle>(instance);
                }
            }

            protected class PitFall : StateMachine.State
            {
                /// <summary>
                /// Falling into a pit either plays the PitFall animation or, without one, tweens
                /// the scale to zero. Either way vertical speed, gravity and planar velocity are
                /// zeroed, and the projectile slides one controller radius toward the surface
                /// object over 0.125 s.
                /// </summary>
                private static void Enter(StateMachine.Instance instance)
                {
                    Projectile p = (Projectile)instance.User;
                    if (p.HasAnim(AnimID.PitFall))
                    {
                        p.PlayAnim(AnimID.PitFall);
                    }
                    else
                    {
                        const float Duration = 0.667f;
                        DOTween.To(
                            () => { return p.transform.localScale; },
                            (x) => { p.transform.localScale = x; },
                            Vector3.zero,
                            Duration);
                        // The timer has the same length as the tween and replaces the
                        // AnimationCompleted message that the no-animation path never receives.
                        p.Timers.StartTimer(TimerIDs.PitFallNoAnimComplete, Duration);
                    }

                    p.ProjectileController2D.SetVerticalSpeed(0.0f);
                    p.ProjectileController2D.DesiredBase2d.GravityScale = 0.0f;
                    p.ProjectileController2D.SetVelocityXY(Vector2.zero, 0.0f);

                    GameObject surfaceObj = p.ProjectileController2D.OverrideSurfaceObject;
                    float height = p.Root.TopDownPosition.GameHeight;
                    // The direction is taken at the projectile's own height, so only the
                    // ground-plane offset to the surface object matters before normalizing.
                    TopDown2DVector dirTopDown = new TopDown2DVector(surfaceObj.transform.position, height) - p.Root.TopDownPosition;
                    dirTopDown.Normalize();
                    TopDown2DVector lerpPosition = p.Root.TopDownPosition + new TopDown2DVector(dirTopDown.GameSpaceXY * p.ProjectileController2D.Radius, 0.0f);
                    p.ProjectileController2D.LerpToPosition(lerpPosition, 0.125f, Ease.Linear);
                }

                /// <summary>
                /// Both endings, animation or timer, send Die with DestroyImmediately set.
                /// </summary>
                private static void OnPitFallFinished(StateMachine.Instance instance)
                {
                    Projectile p = (Projectile)instance.User;
                    p.SendMsg(new FX.Messages.Die() { DestroyImmediately = true });
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    OnPitFallFinished(instance);
                }

                /// <summary>
                /// Other timers, including the lifetime timer, are forwarded rather than handled
                /// here.
                /// </summary>
                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if (msg.TimerId == TimerIDs.PitFallNoAnimComplete)
                    {
                        OnPitFallFinished(instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }

            /// <summary>
            /// Configures the controller from InitialControllerConfig, which Spawn fills in;
            /// Initialize leaves the controller disabled until this point.
            /// </summary>
            private static void Enter(StateMachine.Instance instance)
            {
                Projectile p = (Projectile)instance.User;
                p.ProjectileController2D.Setup(p.InitialControllerConfig);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                // When the lifetime ends, the Fizzle effect is spawned at the root's position and
                // heading; the message is then forwarded so further handlers still see it.
                if (msg.TimerId == "LifetimeComplete")
                {
                    Projectile p = (Projectile)instance.User;
                    FX fizzleFx = p.ProjectileFX.Fizzle;
                    if (fizzleFx != null)
                    {
                        p.SpawnChainedFX(fizzleFx, p.Root.TopDownPosition, p.Root.FaceHeading);
                    }
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }

            /// <summary>
            /// Counts each hit, applies its effects and damage through DoHit, then checks the
            /// limits. The hit position is stored first in LastHitLocation, which Bouncing snaps
            /// to.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Projectile.Messages.Hit msg)
            {
                Projectile p = (Projectile)instance.User;

                p.LastHitLocation = msg.EventArgs.HitPosition2D;

                // Over a pit the hit neither counts nor runs DoHit; the projectile goes straight
                // to PitFall.
                if (p.ProjectileController2D.CurrentSurfaceID == SurfaceID.Pit)
                {
                    StateMachine.ChangeState<Projectile.ProjectileStateMachine.Active.PitFall>(instance);
                    return;
                }

                // Ground hits always raise numGroundHits, and they also raise numHits unless
                // ignoreGroundHitsAsHits is set; every other hit raises numHits only.
                if (msg.EventArgs.IsGroundHit)
                {
                    p.numGroundHits++;
                    if (!p.ignoreGroundHitsAsHits)
                    {
                        p.numHits++;
                    }
                }
                else
                {
                    p.numHits++;
                }

                p.DoHit(msg);

                // A negative limit disables its check. With MaxNumHits 3, the third counted hit
                // snaps the projectile to the hit point and starts Dying; the ground limit is
                // tested only when the hit limit did not trigger.
                if (p.numHits >= p.MaxNumHits && p.MaxNumHits >= 0)
                {
                    p.SnapTo2D(msg.EventArgs.HitPosition2D);
                    StateMachine.ChangeState<Projectile.ProjectileStateMachine.Dying>(instance);
                }
                else if (p.numGroundHits >= p.maxNumGroundHits && p.maxNumGroundHits >= 0)
                {
                    p.SnapTo2D(msg.EventArgs.HitPosition2D);
                    StateMachine.ChangeState<Projectile.ProjectileStateMachine.Dying>(instance);
                }
            }

            /// <summary>
            /// Moves to Dying only when this projectile is the victim, not on other objects'
            /// deaths.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Health.Notify.Died msg)
            {
                Projectile p = (Projectile)instance.User;

                if (msg.Victim == p)
                {
                    StateMachine.ChangeState<Projectile.ProjectileStateMachine.Dying>(instance);
                }
            }
        }

        protected class Dying : FXStateMachine.Dying
        {
            private static new void Enter(StateMachine.Instance instance)
            {
                Projectile p = (Projectile)instance.User;

                // An immediate destroy skips detaching the trail and disabling the controller.
                if (p.IsDestroyingImmediately)
                {
                    return;
                }

                if (p.trailFXInstance != null)
                {
                    p.trailFXInstance.Detach();
                }

                if (p.stopVelocityOnDeath)
                {
                    p.ProjectileController2D.enabled = false;
                }
            }
        }
    }

    protected enum AnimID
    {
        Bounce = 100,
        PitFall,
    }

    protected static class TimerIDs
    {
        public const string PitFallNoAnimComplete = "PitFallNoAnimComplete";
    }

    protected static class TimeSince
    {
        public const string HomingTargetSet = "HomingTargetSet";
    }

    private enum HitMaskSet
    {
        Default = 0,
        EnemyProjectile,
        PassThroughAll,
        Nothing
    }

    /// <summary>
    /// This layer is given in Initialize to the projectile object and to every object carrying one
    /// of its colliders.
    /// </summary>
    private const int ProjectileLayer = 14;

    [Header("Projectile")]
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("initialConfig")]
    [Tooltip("The starting values to be passed into the projectile controller. MoveDirection is only used when not supplied otherwise (mostly for placed projectiles).")]
    private ProjectileController2D.Configuration initialControllerConfig;

    /// <summary>
    /// Limit on counted hits; negative means no limit, and ResetParametersToDefault uses -1.
    /// </summary>
    [SerializeField]
    [BackingFieldTooltip]
    private int maxNumHits;

    /// <summary>
    /// Negative means no limit, as with maxNumHits.
    /// </summary>
    [SerializeField]
    [Tooltip("The maximum number of hits the projectile can make against the ground before dying.")]
    private int maxNumGroundHits;

    [SerializeField]
    [Tooltip("If checked, hits against the ground will not count towards the MaxNumHits limit.")]
    private bool ignoreGroundHitsAsHits;

    [SerializeField]
    [Tooltip("If checked, the projectile's velocity will be stopped upon dying")]
    private bool stopVelocityOnDeath;

    [SerializeField]
    [BackingFieldTooltip]
    private DamageInfo damage;

    [SerializeField]
    [Tooltip("Hit mask for the projectile to use for casting.")]
    private HitMaskSet hitMask;

    [SerializeField]
    [Tooltip("(Optional) If set, projectile will become attackable/hittable by other objects.")]
    private HealthConfig healthConfig;

    [SerializeField]
    [BackingFieldTooltip]
    private ProjectileChainedFX projectileFX;

    /// <summary>
    /// May be null; the DamageOwner getter substitutes DamageOwner.None.
    /// </summary>
    private DamageOwner damageOwner;

    private ProjectileController2D projectileController2D;

    /// <summary>
    /// Homing settings, all written by SetHomingTarget; a null homingTarget turns homing off in
    /// Idle.
    /// </summary>
    private WorldObject homingTarget;
    private float homingDegreesPerSec;
    private float homingHeightPerSec;
    private float homingDelay;
    private float homingSteerBlendTime;

    /// <summary>
    /// Counted hits compared with MaxNumHits; set to zero in Initialize.
    /// </summary>
    private int numHits;

    private int numGroundHits;

    private TopDown2DVector lastHitLocation;

    // Spawned trail FX instance
    private FX trailFXInstance;

    public ProjectileController2D.Configuration InitialControllerConfig
    {
        get
        {
            return this.initialControllerConfig;
        }

        private set
        {
            this.initialControllerConfig = value;
        }
    }

    public int MaxNumHits
    {
        get
        {
            return this.maxNumHits;
        }

        set
        {
            this.maxNumHits = value;
        }
    }

    public int MaxNumGroundHits
    {
        get
        {
            return this.maxNumGroundHits;
        }

        set
        {
            this.maxNumGroundHits = value;
        }
    }

    public DamageInfo Damage
    {
        get
        {
            return this.damage;
        }

        set
        {
            this.damage = value;
        }
    }

    public ProjectileChainedFX ProjectileFX
    {
        get
        {
            return this.projectileFX;
        }
    }

    /// <summary>
    /// Reads as DamageOwner.None when unset, so callers such as EnableAttackDetection can read Team
    /// without a null check.
    /// </summary>
    public DamageOwner DamageOwner
    {
        get
        {
            if (this.damageOwner == null)
            {
                return DamageOwner.None;
            }

            return this.damageOwner;
        }

        set
        {
            this.damageOwner = value;
        }
    }

    /// <summary>
    /// The component is looked up on first use and cached; RequireComponent on the class keeps it
    /// on the object.
    /// </summary>
    public ProjectileController2D ProjectileController2D
    {
        get
        {
            if (this.projectileController2D == null)
            {
                this.projectileController2D = this.gameObject.GetExpectedComponent<ProjectileController2D>();
            }

            return this.projectileController2D;
        }
    }

    protected int NumGroundHits
    {
        get
        {
            return numGroundHits;
        }
    }

    protected override bool ShouldFastForwardIdle
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Null until EnableAttackDetection creates it, which happens only for projectiles spawned with
    /// a healthConfig.
    /// </summary>
    protected HealthUser HealthUser { get; private set; }

    private TopDown2DVector LastHitLocation
    {
        get
        {
            return this.lastHitLocation;
        }

        set
        {
            this.lastHitLocation = value;
        }
    }

    /// <summary>
    /// Creates the projectile at initialPosition with the configured heading, then stores its
    /// controller config and owner. The controller config is applied later, when the Active state
    /// is entered.
    /// </summary>
    public static Projectile Spawn(Projectile prefab, TopDown2DVector initialPosition, Configuration initialConfiguration, GameObject originator = null)
    {
        Projectile newProjectile = WorldObject.Spawn2D<Projectile>(prefab, initialPosition, initialConfiguration.FaceHeading);

        // Every transform gathered from the originator's hierarchy is added to the controller's
        // ignore list so the projectile does not hit whatever fired it; the pooled list is
        // returned afterwards.
        if (originator != null)
        {
            ProjectileController2D projControl = newProjectile.ProjectileController2D;
            List<Transform> allChildren = ListPool.Allocate<Transform>();
            originator.transform.GetAllChildrenDepthFirstNoAlloc(allChildren);
            foreach (Transform t in allChildren)
            {
                projControl.AddIgnoreObject(t.gameObject);
            }

            ListPool.Free(allChildren);
        }

        // The stored config is ControllerConfig with its MoveDirection replaced by the
        // configuration's MoveDirection; the prefab's own initialControllerConfig is overwritten.
        ProjectileController2D.Configuration configCopy = initialConfiguration.ControllerConfig;
        configCopy.MoveDirection = initialConfiguration.MoveDirection;
        newProjectile.InitialControllerConfig = configCopy;
        // Set before EnableAttackDetection, which reads DamageOwner.Team for the TeamUser it may
        // add.
        newProjectile.DamageOwner = initialConfiguration.DamageOwner;

        if (newProjectile.healthConfig != null)
        {
            newProjectile.EnableAttackDetection();
        }

        return newProjectile;
    }

    /// <summary>
    /// Replaces any previous homing target and restarts the HomingTargetSet time, so the delay and
    /// the blend both count from this call; passing a null target stops homing.
    /// </summary>
    public void SetHomingTarget(WorldObject target, float turningDegreesPerSec, float heightChangePerSec, float homingDelay = 0.0f, float steerBlendTime = 0.0f)
    {
        homingTarget = target;
        homingDegreesPerSec = turningDegreesPerSec;
        homingHeightPerSec = heightChangePerSec;
        this.homingDelay = homingDelay;
        homingSteerBlendTime = steerBlendTime;

        // We only support one homing target at the same time, so assume that each call to this method starts a new one
        TimeSinces[TimeSince.HomingTargetSet] = 0.0f;
    }

    /// <summary>
    /// Restores the defaults: MoveDirection (1, 0) and both hit limits at -1, which means
    /// unlimited.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        ResetParametersToDefault();
    }

    /// <summary>
    /// Hooks the controller's Hit event, clears numHits, leaves the controller disabled until
    /// Active entry sets it up, moves the projectile and its collider objects onto ProjectileLayer,
    /// and applies the chosen hit mask.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        this.ProjectileController2D.Hit += this.HandleProjectileHit;

        this.numHits = 0;
        this.ProjectileController2D.enabled = false;

        this.gameObject.layer = Projectile.ProjectileLayer;

        // The list comes from GetComponentsInChildrenPooled and is freed right after the loop.
        List<Collider2D> colliders = this.GetComponentsInChildrenPooled<Collider2D>();
        foreach (Collider2D collider in colliders)
        {
            collider.gameObject.layer = Projectile.ProjectileLayer;
        }

        ListPool.Free(colliders);

        this.AssignHitMaskToProjectile();
    }

    /// <summary>
    /// Spawns the hit effect and, for ground hits, the ground bounce effect, sound and decal. It
    /// then applies damage when the hit object has a root WorldObject with a HealthUser; subclasses
    /// can extend this method.
    /// </summary>
    protected virtual void DoHit(Messages.Hit hitMsg)
    {
        FX hitFx = this.ProjectileFX.Hit;
        if (hitFx != null)
        {
            this.SpawnChainedFX(hitFx, hitMsg.EventArgs.HitPosition2D, this.Root.FaceHeading);
        }

        if (hitMsg.EventArgs.IsGroundHit)
        {
            FX groundFx = this.ProjectileFX.GroundBounce;
            if (groundFx != null)
            {
                // Ground effects use a fixed -90 heading instead of the projectile's.
                this.SpawnChainedFX(groundFx, hitMsg.EventArgs.HitPosition2D, -90);
            }

            SoundEffect groundBounceSfx = this.ProjectileFX.GroundBounceSFX;
            if (groundBounceSfx != null)
            {
                SoundManager.Instance.PlaySoundAt(groundBounceSfx, hitMsg.EventArgs.HitPosition2D);
            }

            Decal bounceDecal = this.ProjectileFX.BounceDecal;
            if (bounceDecal != null)
            {
                this.SpawnChainedDecal(bounceDecal, hitMsg.EventArgs.HitPosition2D);
            }
        }

        // No damage is dealt without a DamageInfo, a hit object, a root WorldObject or a
        // HealthUser on it.
        if (this.damage != null && hitMsg.EventArgs.HitGameObject != null)
        {
            WorldObject wo = hitMsg.EventArgs.HitGameObject.GetRootWorldObject();
            if (wo != null)
            {
                HealthUser hitUser = wo.GetComponent<HealthUser>();
                if (hitUser != null)
                {
                    // The damage direction is the controller's normalized MoveDirection at the
                    // moment of the hit.
                    TopDown2DVector normTopDown = new TopDown2DVector(this.ProjectileController2D.MoveDirection);
                    normTopDown.Normalize();

                    Damage d = new Damage(this.damage, hitMsg.EventArgs.HitPosition2D, normTopDown,
                        this.damageOwner, hitMsg.EventArgs.Collider, 1.0f, Vector2.zero);
                    hitUser.Health.TakeDamage(d);
                }
            }
        }
    }

    /// <summary>
    /// Overridable so subclasses can change how bounce decals are created.
    /// </summary>
    protected virtual Decal SpawnChainedDecal(Decal decal, TopDown2DVector spawnPosition)
    {
        return Decal.Spawn(decal, spawnPosition);
    }

    /// <summary>
    /// Bridges the controller's event to a state machine message so hits are processed by the
    /// current state.
    /// </summary>
    private void HandleProjectileHit(object sender, ProjectileController2D.HitEventArgs e)
    {
        this.SendMsg(new Projectile.Messages.Hit() { EventArgs = e });
    }

    private void ResetParametersToDefault()
    {
        this.initialControllerConfig = new ProjectileController2D.Configuration()
        {
            MoveDirection = new Vector2(1.0f, 0.0f),
        };
        this.MaxNumHits = -1;
        this.maxNumGroundHits = -1;
    }

    /// <summary>
    /// Builds the controller's HitMask from the hitMask choice. Each named case starts from the
    /// projectile hit mask, except Nothing, which masks every layer out.
    /// </summary>
    private void AssignHitMaskToProjectile()
    {
        LayerMask hitMask;
        switch (this.hitMask)
        {
            case HitMaskSet.Default:
                hitMask = Constants.Layers.HitMasks.Projectile;
                break;
            case HitMaskSet.EnemyProjectile:
                // Adds layer 22 and removes the world terrain and attack layers.
                hitMask = Constants.Layers.HitMasks.Projectile.SetLayer(22)
                    .UnSetLayer(Constants.Layers.WorldTerrain)
                    .UnSetLayer(Constants.Layers.Attack);
                break;
            case HitMaskSet.PassThroughAll:
                hitMask = Constants.Layers.HitMasks.Projectile.UnSetLayer(Constants.Layers.WorldTerrain)
                    .UnSetLayer((int)Layer.Environment)
                    .UnSetLayer(Constants.Layers.PlatformTerrain);
                break;
            case HitMaskSet.Nothing:
                hitMask = (LayerMask)0;
                break;
            default:
                // Only reached for a hitMask value outside the four named ones.
                throw new ArgumentOutOfRangeException(
                    string.Format("Unrecongized HitMaskSet [{0}] specified for Projectile [{1}]",
                        this.hitMask,
                        this.name));
        }

        this.ProjectileController2D.HitMask = hitMask;
    }

    private void EnableAttackDetection()
    {
        // The HealthUser check keeps repeated calls from adding a second health component and
        // detection object.
        if (this.HealthUser == null)
        {
            // This enables projectiles to detect being hit by other attacks
            this.HealthUser = HealthUser.CreateComponent(this, this.healthConfig);

            // A child object on the Attack layer, with a circle collider of the controller's
            // radius, gives other attacks something to hit.
            GameObject attackDetectionObj = new GameObject("AttackDetection");
            attackDetectionObj.transform.SetParent(this.transform, false);
            attackDetectionObj.layer = Constants.Layers.Attack;
            CircleCollider2D hitCircle = attackDetectionObj.AddComponent<CircleCollider2D>();
            hitCircle.radius = this.ProjectileController2D.Radius;

            // Create a team component too
            if (!this.gameObject.HasComponent<TeamUser>())
            {
                TeamUser tu = this.gameObject.AddComponent<TeamUser>();
                tu.Team = this.DamageOwner.Team;
            }
        }
    }
}
