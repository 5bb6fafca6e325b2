/*
 * Fires fireball barrages and runs the machine's start-up and shut-down cycle through a nested
 * state machine. Incoming messages go first to a static dispatcher shared by every instance, and
 * anything it doesn't handle falls through to the base class. A barrage method resets the previous
 * barrage, sets the shot count and picks a ShotConfig, then fires the first shot at once. Each
 * later shot comes from the LaunchFireball timer, whose completion routes back into
 * HandleShotTimer until the count runs out. StartUp and ShutDown messages set an "immediate" flag
 * before changing state, so each state's Enter can choose a zero-length move.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

// Controls the portion of Lumber Titan that the player walks up to/underneath and enters.
//
// This is the "core" of Lumber Titan instead of the main body, which is alive and moves with
// the background. This is unlike the other parts that attach to the body and move with it.
public class LumberTitanMachine : WorldObject
{
    /// <summary>
    /// Shared by every instance. SendMsg tries it first and only hands the message to the base
    /// class when Dispatch returns false.
    /// </summary>
    private static MelbeTiaGames.StateMachine.MessageDispatcher<LumberTitanMachine> dispatcher =
        new MelbeTiaGames.StateMachine.MessageDispatcher<LumberTitanMachine>();

    private enum AnimID
    {
        ShutdownIdle,
        StartingUp,
        Idle,
        ShuttingDown
    }

    protected static class TimerIDs
    {
        public const string LaunchFireball = "LaunchFireball";
    }

    private enum ShotBehaviorType
    {
        Scattered,
        Targeted
    }

    [System.Serializable]
    private class ShotConfig
    {
        [SerializeField]
        public ShotBehaviorType ShotBehaviorType;

        [SerializeField]
        public Projectile ProjectilePrefab;

        [SerializeField]
        public FX GroundWarningFXPrefab;

        [SerializeField]
        public float ShotDelay;
    }

    [Header("LumberTitan Machine")]
    [SerializeField]
    [Tooltip("")]
    private List<ShotConfig> shotConfigs;

    [SerializeField]
    [Tooltip("TEST: Whether or not we want this piece to move up/down using its NodeAnimator.")]
    private bool useNodeAnimator;

    [SerializeField]
    [Tooltip("TEST: The playback offset percent to use when playing its up/down movement Node animation.")]
    private float nodeAnimationOffsetPercent;

    /// <summary>
    /// Set by each Perform method and read by every shot: the config's type decides how positions
    /// are chosen, and its ShotDelay spaces the timer.
    /// </summary>
    private ShotConfig currentShotConfig;
    private int numShotsRemaining;

    /// <summary>
    /// Only the Scattered path reads these; the barrage centre plus one quadrant corner bounds each
    /// shot's landing area.
    /// </summary>
    private Vector2 currentBarrageCenter;
    private Vector2[] currentBarrageQuadrants;
    /// <summary>
    /// Index of the quadrant hit last; the next shot uses (index + 1) % 4.
    /// </summary>
    private int lastQuadrantIndexUsed;

    public WorldObject Target { get; set; }

    /// <summary>
    /// Looked up with GetComponentInParent on every access rather than cached.
    /// </summary>
    protected LumberTitan LumberTitan
    {
        get
        {
            return this.GetComponentInParent<LumberTitan>();
        }
    }

    protected Node HomePosition { get; private set; }

    protected NodeAnimator NodeAnimator { get; private set; }

    // We use this in our statemachine subclass to know if we're supposed to start/shut down Idle
    private bool isShuttingDownImmediate;
    private bool isStartingUpImmediate;

    public override void SendMsg<T>(T msg)
    {
        if (!LumberTitanMachine.dispatcher.Dispatch(this, msg))
        {
            base.SendMsg(msg);
        }
    }

    private void Handle(CommonMessages.TimerCompleted timerCompleted)
    {
        // Only LaunchFireball fires a shot; any other timer is just passed on.
        if (timerCompleted.TimerId == TimerIDs.LaunchFireball)
        {
            this.HandleShotTimer();
        }

        // Forward the timer to the statemachine so it can know what to do with the event.
        base.SendMsg(timerCompleted);
    }

    /// <summary>
    /// For a 10x6 area centred on (0,0), the corners are (5,3), (5,-3), (-5,-3) and (-5,3). Each
    /// shot lands somewhere between the centre and one corner, so successive shots rotate through
    /// the four quarters of the area.
    /// </summary>
    public void PerformScatteredFireballBarrage(Rect barrageArea, int numShots)
    {
        this.StopCurrentBarrage();

        this.currentBarrageCenter = barrageArea.center;

        // Calcaulte all four quadrant offset vectors for the barrage area
        var halfWidth = barrageArea.width / 2f;
        var halfHeight = barrageArea.height / 2f;
        this.currentBarrageQuadrants = new Vector2[]
        {
            new Vector2(halfWidth, halfHeight), // NE
            new Vector2(halfWidth, -halfHeight), // SE
            new Vector2(-halfWidth, -halfHeight), // SW
            new Vector2(-halfWidth, halfHeight) // NW
        };

        // The integer Random.Range excludes its upper bound, so this gives 0–3. HandleShotTimer
        // advances before firing, so the first shot lands one quadrant after this index: a start
        // of 3 sends the first shot to index 0 (NE).
        this.lastQuadrantIndexUsed = Random.Range(0, this.currentBarrageQuadrants.Length);

        this.numShotsRemaining = numShots;

        // Look up the appropriate ShotConfig for the fire type
        this.currentShotConfig = this.shotConfigs.Find((ShotConfig sc) => sc.ShotBehaviorType == ShotBehaviorType.Scattered);

        // Fires the first shot right away; the remaining shots come from the timer.
        this.HandleShotTimer();
    }

    public void PerformTargetedFireballBarrage(WorldObject target, int numShots)
    {
        this.StopCurrentBarrage();

        // Each shot reads the target's Root position when it fires, so later shots follow a moving
        // target.
        this.Target = target;

        this.numShotsRemaining = numShots;

        // Look up the appropriate ShotConfig for the fire type
        this.currentShotConfig = this.shotConfigs.Find((ShotConfig sc) => sc.ShotBehaviorType == ShotBehaviorType.Targeted);

        this.HandleShotTimer();
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Fetched here so LateInitialize and the StartingUp and ShuttingDown states can use it.
        this.NodeAnimator = this.GetExpectedComponent<NodeAnimator>();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // The parent of Root becomes the point the machine returns to whenever it starts up or
        // shuts down.
        this.HomePosition = this.Root.Parent;

        if (this.useNodeAnimator)
        {
            this.NodeAnimator.PlayAnim(0, this.nodeAnimationOffsetPercent);
        }
    }

    private void HandleShotTimer()
    {
        // With no shots left, a timer arrival does nothing.
        if (this.numShotsRemaining > 0)
        {
            TopDown2DVector launchPosition = TopDown2DVector.Zero;
            TopDown2DVector landingPosition = TopDown2DVector.Zero;

            // Targeted shots launch from the FX0 node.
            if (this.currentShotConfig.ShotBehaviorType == ShotBehaviorType.Targeted)
            {
                launchPosition = this.Root.FindNodeByID(NodeID.FX0).TopDownPosition;
                landingPosition = this.Target.Root.TopDownPosition;
            }

            if (this.currentShotConfig.ShotBehaviorType == ShotBehaviorType.Scattered)
            {
                // Move to the next quadrant we're going to shoot in (wrap around if necessary)
                var whichQuadrant = (this.lastQuadrantIndexUsed + 1) % this.currentBarrageQuadrants.Length;
                this.lastQuadrantIndexUsed = whichQuadrant;

                var zeroedQuadrant = this.currentBarrageQuadrants[whichQuadrant];
                // Each axis of the corner is scaled by its own random 0–1 factor. For corner
                // (5,-3) with factors 0.4 and 0.5, the shot lands at centre + (2, -1.5).
                Vector2 fireballLandingPosition = this.currentBarrageCenter +
                new Vector2(zeroedQuadrant.x * UnityEngine.Random.Range(0f, 1f),
                zeroedQuadrant.y * UnityEngine.Random.Range(0f, 1f));

                // Quadrants 0 (NE) and 2 (SW) launch from FX1, and quadrants 1 (SE) and 3 (NW)
                // launch from FX2.
                var shotSourceNodeID = MathfUtilities.IsEven(whichQuadrant) ? NodeID.FX1 : NodeID.FX2;

                launchPosition = this.Root.FindNodeByID(shotSourceNodeID).TopDownPosition;
                landingPosition = new TopDown2DVector(fireballLandingPosition);
            }

            // Shoot fireball at the appropriate target & target position
            var fireballPrefab = this.currentShotConfig.ProjectilePrefab;
            var trajectoryFireballSpeed = fireballPrefab.InitialControllerConfig.Speed;

            // The trajectory is solved for the prefab's own speed and gravity scale, so the arc
            // matches how the spawned projectile will move.
            var trajectory = new Trajectory(launchPosition, landingPosition, fireballPrefab.ProjectileController2D.ConfigBase2d.GravityScale);
            trajectory.CalculateTrajectoryForSpeed(trajectoryFireballSpeed);

            // Use functionality on Projectile Controller to setup a launch at gameobject position in the collection's direction.
            if (trajectory.IsValid)
            {
                var controllerConfig = fireballPrefab.InitialControllerConfig;
                // The high arc's launch velocity is split into horizontal speed (x) and vertical
                // speed (y), and its direction is normalised for movement.
                controllerConfig.SpeedXY = trajectory.HighArc.LaunchVelocity.x;
                controllerConfig.VerticalSpeed = trajectory.HighArc.LaunchVelocity.y;
                controllerConfig.MoveDirection = ((Vector2)trajectory.Direction).normalized;

                Projectile.Configuration config = new Projectile.Configuration();
                // Sets this machine as the projectile's damage owner.
                config.DamageOwner = new DamageOwner(this);
                config.ControllerConfig = controllerConfig;
                config.MoveDirection = config.ControllerConfig.MoveDirection;
                Projectile.Spawn(fireballPrefab, launchPosition, config);

                // Show a Ground Warning FX at the landing area, so the kid knows where it's aiming
                if (this.currentShotConfig.GroundWarningFXPrefab)
                {
                    Spawn2D<FX>(this.currentShotConfig.GroundWarningFXPrefab, landingPosition, -90f);
                }
            }

            // With numShots 3, shots fire at 0, ShotDelay and 2×ShotDelay. After the third shot
            // the count reaches 0, so no extra timer is started.
            this.numShotsRemaining--;
            if (this.numShotsRemaining > 0)
            {
                Timers.StartTimer(TimerIDs.LaunchFireball, this.currentShotConfig.ShotDelay);
            }
        }
    }

    /// <summary>
    /// Clears the target and the quadrant data so the next barrage starts from fresh values. The
    /// callers set the shot count and config right after this.
    /// </summary>
    private void StopCurrentBarrage()
    {
        this.Target = null;
        this.currentBarrageQuadrants = null;
    }

    protected class LumberTitanMachineStateMachine : MelbeTiaGames.StateMachine.StateMachine
    {
        /// <summary>
        /// This state has no Enter, so the machine stays here until a StartUp or ShutDown message
        /// arrives.
        /// </summary>
        [State.InitialState]
        protected class Initialize : State
        {
        }

        protected class ShutdownIdle : State
        {
            static void Enter(Instance instance)
            {
        	    var user = (instance.User as LumberTitanMachine);
        	    // The animation plays only when it exists, so a machine without one simply holds
        	    // its current pose.
        	    if (user.HasAnim(AnimID.ShutdownIdle))
                {
                    user.PlayAnim(AnimID.ShutdownIdle);
                }
            }
        }

        protected class StartingUp : State
        {
            static void Enter(Instance instance)
            {
                var user = (instance.User as LumberTitanMachine);

                if (user.HasAnim(AnimID.StartingUp))
                {
                    user.PlayAnim(AnimID.StartingUp);
                }

                // Restarts the up/down node animation with the configured playback offset;
                // ShuttingDown stops it.
                if (user.useNodeAnimator)
                {
                    user.NodeAnimator.PlayAnim(0, user.nodeAnimationOffsetPercent);
                }

                // First move back to our home position.
                var homePosition = user.HomePosition.TopDownPosition;
                // 0.25 s for a normal start-up; 0 moves the machine back to its home position at
                // once.
                var duration = user.isStartingUpImmediate ? 0f : 0.25f;
                user.BaseController2D.LerpToPosition(
                    homePosition,
                    duration,
                    DG.Tweening.Ease.InOutSine);

                // Collision is off while the machine is running. ShuttingDown turns it back on.
                user.SetCollisionEnabled(false);
            }

            /// <summary>
            /// Any animation completion in this state moves the machine to Idle.
            /// </summary>
            static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
            {
                // Once the animation completes, start up Idle again.
                ChangeState<Idle>(instance);
            }
        }

        protected class Idle : State
        {
            static void Enter(Instance instance)
            {
                var user = (instance.User as LumberTitanMachine);
                user.PlayAnim(AnimID.Idle);
            }
        }

        protected class ShuttingDown : State
        {
            static void Enter(Instance instance)
            {
                var user = (instance.User as LumberTitanMachine);

                if (user.useNodeAnimator)
                {
                    user.NodeAnimator.StopAnim();
                }

                // First move to our home position with shut down height.
                var homePosition = user.HomePosition.TopDownPosition;
                // The shut-down pose sits at the home position with height forced to 0, while
                // StartingUp keeps the home node's own height.
                homePosition.GameHeight = 0f;
                var duration = user.isShuttingDownImmediate ? 0f : 0.25f;
                user.BaseController2D.LerpToPosition(
                    homePosition,
                    duration,
                    DG.Tweening.Ease.InOutSine);

                user.SetCollisionEnabled(true);

                // An immediate shutdown goes straight to ShutdownIdle without playing the
                // ShuttingDown animation.
                if (user.isShuttingDownImmediate)
                {
                    ChangeState<ShutdownIdle>(instance);
                }
                else if (user.HasAnim(AnimID.ShuttingDown))
                {
                    user.PlayAnim(AnimID.ShuttingDown);
                }
            }

            static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
            {
                // Once the animation completes, go to our shutted down state.
                ChangeState<ShutdownIdle>(instance);
            }
        }

        /// <summary>
        /// Declared on the state machine itself, so ShutDown is handled in any state. The flag is
        /// stored before ChangeState so ShuttingDown's Enter can read it.
        /// </summary>
        private static void Handle(MelbeTiaGames.StateMachine.StateMachine.Instance instance, LumberTitan.PartMessages.ShutDown msg)
        {
            var user = (instance.User as LumberTitanMachine);
            user.isShuttingDownImmediate = msg.IsImmediate;
            ChangeState<ShuttingDown>(instance);
        }

        /// <summary>
        /// Works the same way for StartUp: the flag is stored before entering StartingUp.
        /// </summary>
        private static void Handle(MelbeTiaGames.StateMachine.StateMachine.Instance instance, LumberTitan.PartMessages.StartUp msg)
        {
            var user = (instance.User as LumberTitanMachine);
            user.isStartingUpImmediate = msg.IsImmediate;
            ChangeState<StartingUp>(instance);
        }
    }
}
