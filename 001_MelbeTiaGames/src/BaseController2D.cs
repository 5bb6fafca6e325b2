/*
 * Drives a top-down 2D object that keeps a game height on top of a height map. It tracks ground
 * height and height off ground, integrates gravity and bounces on the vertical axis, lerps or
 * snaps to positions, rides platforms and attractors, and reports surface changes. Each physics
 * step has two phases. FixedUpdate commits the DesiredBase values, advances timers and the motion
 * curve, then either steps a lerp or calls the subclass hook FixedControllerUpdate. After the
 * engine's physics step, the PostPhysicsMoveCallback coroutine applies platform and attractor
 * moves, corrects height for the ground below, integrates the fall, refreshes the surface and
 * calls PostPhysicsMove.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Root, GroundPosition and every height, surface and overlap query read positions from this Node.
/// </summary>
[RequireComponent(typeof(Node))]
public class BaseController2D : RBMonoBehaviour
{
    #region Nested Classes

    /// <summary>
    /// Inspector-authored starting values. Initialize copies gravity, restitution and mass into
    /// DesiredBase2d and UpdateEveryFrame into the live flag, while ClampHeight is read from here
    /// on every fall step. The fields have getters only, so runtime code cannot change them through
    /// this struct.
    /// </summary>
    [System.Serializable]
    public struct Configuration
    {
        [SerializeField]
        [Tooltip("Flag this Controller to refresh height collider every frame")]
        private bool updateEveryFrame;

        [SerializeField]
        [Range(0f, 10f)]
        [Tooltip("GravityScale is the amount of gravity to apply per frame. Gravity affects how quickly the object falls to reachthe GroundHeight.")]
        private float gravityScale;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("The percentage of speed that is maintained after a bounce. 0.0f means it will stop, 1.0f means the object will fully reflect.")]
        private float restitution;

        /// <summary>
        /// UpdateFall zeroes HeightOffGround when it is at or below this value and vertical speed
        /// is approximately zero, but only while the object is not hovering.
        /// </summary>
        [SerializeField]
        [Tooltip("The height above ground at which this Controller will snap to the ground and be considered 'grounded'.")]
        private float clampHeight;

        /// <summary>
        /// Becomes the Rigidbody2D mass while the object is pushable, and is the divisor in
        /// SetVerticalForce.
        /// </summary>
        [SerializeField]
        [Tooltip("The gameplay mass of the controlled object (used for applying forces).")]
        private float mass;

        [SerializeField]
        [Tooltip("Flags whether or not this object should be pushable by other physics objects.")]
        private bool isPushable;

        public bool UpdateEveryFrame
        {
            get { return this.updateEveryFrame; }
        }

        public float GravityScale
        {
            get { return this.gravityScale; }
        }

        public float Restitution
        {
            get { return restitution; }
        }

        public float ClampHeight
        {
            get { return this.clampHeight; }
        }

        public float Mass
        {
            get { return this.mass; }
        }

        public bool IsPushable
        {
            get { return this.isPushable; }
        }
    }
    
    /// <summary>
    /// Staging values that CommitDesiredValues copies into the live gravity, restitution and mass
    /// at the start of each fixed step, so a write takes effect on the next FixedUpdate rather than
    /// at once. The constructor defaults (gravity on, scale 1, no bounce, mass 4) last only until
    /// Initialize overwrites them from the configuration.
    /// </summary>
    public class DesiredBase
    {
        private bool isGravityEnabled;
        private float gravityScale;
        private float restitution;
        private float mass;

        public DesiredBase()
        {
            this.isGravityEnabled = true;
            this.gravityScale = 1f;
            this.restitution = 0f;
            this.mass = 4f;
        }

        public bool IsGravityEnabled
        {
            get { return this.isGravityEnabled; }
            set { this.isGravityEnabled = value; }
        }

        public float GravityScale
        {
            get { return this.gravityScale; }
            set { this.gravityScale = value; }
        }

        public float Restitution
        {
            get { return this.restitution; }
            set { this.restitution = value; }
        }

        public float Mass
        {
            get { return this.mass; }
            set { this.mass = value; }
        }
    }

    /// <summary>
    /// HitPosition2D carries the position reported by the height-map cast that detected the
    /// landing.
    /// </summary>
    public class HitGroundEventArgs : System.EventArgs
    {
        public TopDown2DVector HitPosition2D
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Raised with both IDs only when UpdateSurface finds a different surface than before.
    /// </summary>
    public class SurfaceChangedEventArgs : System.EventArgs
    {
        public SurfaceID OldSurfaceID
        {
            get;
            set;
        }

        public SurfaceID NewSurfaceID
        {
            get;
            set;
        }
    }

    public class LerpFinishedEventArgs : System.EventArgs
    {
    }

    /// <summary>
    /// Key into the TimeSinceSet. The Grounded timer advances by the fixed delta each FixedUpdate
    /// and is reset when a landing or a finished lerp leaves the object grounded.
    /// </summary>
    protected static class TimeSince
    {
        public const string Grounded = "Grounded";
    }

    #endregion Nested Classes

    #region Constants

    public const float CollisionZoneYOffset = 1000f;
    /// <summary>
    /// Capacity of both overlap buffers; Physics2D.OverlapPointNonAlloc writes at most this many
    /// colliders, so further overlaps at the same point go unreported.
    /// </summary>
    private const int MaxNumContactsToReport = 25;

    #endregion Constants

    #region Serialized Fields

    [Header("Base Controller")]
    [SerializeField]
    private Configuration configBase2d;

    /// <summary>
    /// Kept normalized by the MoveDirection setter; Initialize starts it as Vector2.down.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    [Tooltip("MoveDirection is used to separate movement direction from facing. ReadOnly since it should be initialized by the script that owns this controller.")]
    private Vector2 moveDirection;

    /// <summary>
    /// Runtime values mirrored in the inspector. UpdateEveryFrame is set from the configuration in
    /// Initialize, and gravity, restitution and mass below are overwritten by CommitDesiredValues
    /// at every fixed step.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    [Tooltip("Flag this Controller to refresh height collider every frame")]
    private bool updateEveryFrame;

    [ReadOnly]
    [SerializeField]
    [Range(0f, 10f)]
    [Tooltip("GravityScale is the amount of gravity to apply per frame. Gravity affects how quickly the object falls to reachthe GroundHeight.")]
    private float gravityScale;

    [ReadOnly]
    [SerializeField]
    [Range(0f, 1f)]
    [Tooltip("The percentage of speed that is maintained after a bounce. 0.0f means it will stop, 1.0f means the object will fully reflect.")]
    private float restitution;

    [ReadOnly]
    [SerializeField]
    [Tooltip("The gameplay mass of the controlled object (used for applying forces).")]
    private float mass;

    [ReadOnly]
    [SerializeField]
    [Tooltip("Flags whether or not this object should be pushable by other physics objects.")]
    private bool isPushable = true;

    /// <summary>
    /// Transform that holds the collider. SnapTransformToPosition lowers it from its initial local
    /// offset in proportion to HeightOffGround, so the collider stays near ground level while the
    /// object rises. Reset fills it automatically.
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the transform that stores the controller's collider to use while grounded.")]
    private Transform physicsTransform;

    #endregion Serialized Fields

    #region Private/Protected Fields

    private Node root;
    private Rigidbody2D rigidBody2d;
    private Coroutine postPhysicsMoveCoroutine;
    /// <summary>
    /// Created in Initialize, so TimeSinceGrounded can only be read after that.
    /// </summary>
    private TimeSinceSet timeSinces;
    /// <summary>
    /// Platform ridden during the current post-physics pass; cleared at the start of each
    /// UpdateInheritedMovement.
    /// </summary>
    private GameObject inheritedMovementObject;
    /// <summary>
    /// Reused result buffers, allocated once in Initialize so overlap queries do not allocate each
    /// step.
    /// </summary>
    private Collider2D[] platformOverlapResults;
    private Collider2D[] attractorOverlapResults;

    /// <summary>
    /// Node position at the end of the previous FixedUpdate; CalculateHeightForFrame compares
    /// against it to choose the pop-out direction.
    /// </summary>
    private TopDown2DVector positionLastFixedUpdate;

    private DesiredBase desiredBase2d = new DesiredBase();
    private bool isGravityEnabled;
    /// <summary>
    /// Set by every SnapToPosition. LateInitialize snaps to the ground only when nothing has
    /// snapped the object yet.
    /// </summary>
    private bool isHeightInitialized;
    /// <summary>
    /// TotalHeight is groundHeight plus heightOffGround; height sampling rewrites the first, while
    /// the fall code mostly changes the second.
    /// </summary>
    private float groundHeight;
    private float heightOffGround;

    private bool isLerping;
    private TopDown2DVector lerpStartPosition;
    /// <summary>
    /// Set to Infinity when following a node; UpdateLerping replaces it with the node's position on
    /// every step.
    /// </summary>
    private TopDown2DVector lerpEndPosition;
    private TopDown2DVector lerpEndPositionOffset;
    private Node lerpEndNode;
    private float lerpDuration;
    private float lerpTime;
    private Ease lerpEasing;
    /// <summary>
    /// Kinematic state at lerp start. UpdateLerping forces the body kinematic during the lerp and
    /// clears that only if it was not kinematic before.
    /// </summary>
    private bool wasKinematicBeforeLerpHACK;

    private SurfaceID currentSurfaceID;
    private GameObject overrideSurfaceObject;

    /// <summary>
    /// Local offset of the physics transform captured in Initialize before any snap; the
    /// height-based collider offset is measured from it.
    /// </summary>
    private Vector2 physicsTransformInitialOffset;
    /// <summary>
    /// Vertical speed. UpdateFall keeps integrating while this is above zero, even when the object
    /// is touching the ground.
    /// </summary>
    private float speedZInYUnits;
    /// <summary>
    /// TotalHeight captured at the start of each post-physics pass. UpdateFall moves the transform
    /// by the difference from it, and a wall pop-out adds its z offset so that shift is not applied
    /// twice.
    /// </summary>
    private float heightBeforeZSpeedCalculations;

    private Curve motionCurve;
    /// <summary>
    /// Normalized curve time, recomputed each FixedUpdate from elapsed time and duration.
    /// </summary>
    private float motionCurveT;
    /// <summary>
    /// Advances every FixedUpdate, even when no curve is playing.
    /// </summary>
    private float motionCurveElapsedTime;
    private float motionCurveDuration;
    private bool isMotionCurveLooping;
    private bool isMotionCurveForced;
    private bool isMotionCurveIgnoringAccel;

    #endregion Private/Protected Fields

    #region Events

    public event System.EventHandler<HitGroundEventArgs> HitGround;

    public event System.EventHandler<SurfaceChangedEventArgs> SurfaceChanged;

    public event System.EventHandler<LerpFinishedEventArgs> LerpFinished;

    #endregion Events

    #region Properties

    // ConfigBase2d will be used for runtime modifications by buffs.
    public Configuration ConfigBase2d
    {
        get
        {
            // Configuration is a struct, so this returns a copy and assigning through it cannot
            // change the stored configuration.
            return this.configBase2d;
        }
    }

    public DesiredBase DesiredBase2d
    {
        get
        {
            return this.desiredBase2d;
        }
    }

    /// <summary>
    /// Only vertical speed is reported, placed in z. CalculateHeightForFrame reads this for its
    /// landing estimate, so an override changes that estimate.
    /// </summary>
    public virtual Vector3 Velocity
    {
        get
        {
            return new Vector3(0f, 0f, speedZInYUnits);
        }
    }

    public TopDown2DVector GroundPosition
    {
        get
        {
            return this.Root.GetGroundPointBelowNode();
        }
    }

    public float TotalHeight
    {
        get
        {
            return this.GroundHeight + this.HeightOffGround;
        }
    }

    /// <summary>
    /// Reads zero whenever gravity is disabled, which also makes IsHovering true; the setter stores
    /// the scale without touching the enabled flag.
    /// </summary>
    public float GravityScale
    {
        get
        {
            if (!this.isGravityEnabled)
            {
                return 0f;
            }

            return this.gravityScale;
        }

        protected set
        {
            this.gravityScale = value;
        }
    }

    public bool IsPushable
    {
        get
        {
            return this.isPushable;
        }

        // A non-pushable object gets float.MaxValue as its Rigidbody2D mass so pushes barely move
        // it; setting pushable again restores Mass. Before AddRigidBody2d runs, only the flag
        // changes.
        set
        {
            this.isPushable = value;

            if (this.rigidBody2d != null)
            {
                this.rigidBody2d.mass = value ? this.Mass : float.MaxValue;
            }
        }
    }

    public float Mass
    {
        get
        {
            return this.mass;
        }

        // Forwards to the Rigidbody2D only while pushable, so a mass change keeps the
        // float.MaxValue that IsPushable set.
        protected set
        {
            this.mass = value;

            if ((this.rigidBody2d != null) && this.IsPushable)
            {
                this.rigidBody2d.mass = value;
            }
        }
    }

    public float Restitution
    {
        get
        {
            return this.restitution;
        }
        protected set
        {
            this.restitution = value;
        }
    }

    public float GroundHeight
    {
        get
        {
            return this.groundHeight;
        }

        private set
        {
            this.groundHeight = value;
        }
    }

    public float HeightOffGround
    {
        get
        {
            return heightOffGround;
        }
        private set
        {
            this.heightOffGround = value;
        }
    }

    public bool IsTouchingGround
    {
        get
        {
            return Mathf.Approximately(this.HeightOffGround, 0f);
        }
    }

    /// <summary>
    /// Zero gravity or an active lerp counts as hovering. Hovering excludes both IsGrounded and
    /// IsFalling, so at most one of them is true and both are false while hovering.
    /// </summary>
    public bool IsHovering
    {
        get
        {
            return Mathf.Approximately(GravityScale, 0f) || isLerping;
        }
    }

    public bool IsGrounded
    {
        get
        {
            return !this.IsHovering && this.IsTouchingGround;
        }
    }

    public bool IsFalling
    {
        get
        {
            return !this.IsHovering && !this.IsTouchingGround;
        }
    }

    public bool IsLerping
    {
        get
        {
            return this.isLerping;
        }
    }

    public float TimeSinceGrounded
    {
        get
        {
            return this.timeSinces[TimeSince.Grounded];
        }
    }

    public GameObject InheritedMovementObject
    {
        get { return this.inheritedMovementObject; }
    }

    public Vector2 MoveDirection
    {
        get { return this.moveDirection; }
        // Non-unit input is normalized. Unity's Normalize turns a near-zero vector into zero, so a
        // zero direction stays zero.
        protected set
        {
            if (!value.IsNormalized())
            {
                value.Normalize();
            }

            this.moveDirection = value;
        }
    }

    public Node Root
    {
        get
        {
            // Looked up once and cached; later calls reuse the same Node.
            if (this.root == null)
            {
                this.root = this.GetExpectedComponent<Node>();
            }

            return this.root;
        }
    }

    public Transform PhysicsTransform
    {
        get
        {
            return this.physicsTransform;
        }
    }

    public SurfaceID CurrentSurfaceID
    {
        get
        {
            return this.currentSurfaceID;
        }
    }

    public GameObject OverrideSurfaceObject
    {
        get
        {
            return this.overrideSurfaceObject;
        }
    }

    /// <summary>
    /// When true, CalculateHeightForFrame and UpdateFall return at once, so height values and
    /// vertical speed stop changing and UpdateFall also skips its transform adjustment.
    /// </summary>
    public bool IgnoreHeight
    {
        get;
        set;
    }

    public bool UpdateEveryFrame
    {
        get { return this.updateEveryFrame; }
        set { this.updateEveryFrame = value; }
    }

    /// <summary>
    /// Initialize sets this to 1. This class never reads it.
    /// </summary>
    public float AttractorInfluenceScale
    {
        get;
        set;
    }

    protected Rigidbody2D RigidBody2d
    {
        get
        {
            return this.rigidBody2d;
        }
    }

    protected TimeSinceSet TimeSinces
    {
        get
        {
            return this.timeSinces;
        }
    }

    protected Curve MotionCurve
    {
        get
        {
            return this.motionCurve;
        }
    }

    protected bool IsMotionCurveForced
    {
        get
        {
            return this.isMotionCurveForced;
        }
    }

    protected bool IsMotionCurveIgnoringAccel
    {
        get
        {
            return this.isMotionCurveIgnoringAccel;
        }
    }

    #endregion Properties

    #region Callbacks

    public void SetVerticalSpeed(float speed)
    {
        // Overwrites the vertical speed instead of adding to it.
        this.speedZInYUnits = speed;
    }

    public void SetVerticalForce(float magnitude)
    {
        // Treats the magnitude as an impulse: with mass 4, a magnitude of 10 gives a vertical
        // speed of 2.5. A mass of zero gives an infinite speed, or NaN when the magnitude is also
        // zero.
        this.speedZInYUnits = magnitude / this.Mass;
    }

    /// <summary>
    /// Samples the ground height at the target and keeps the remainder of the target's game height
    /// as height off ground, clamped at zero. For example, a game height of 3 over ground at 5
    /// gives height off ground 0. Vertical speed is cleared, then the transform, collider and
    /// surface update through SnapTransformToPosition.
    /// </summary>
    public virtual void SnapToPosition(TopDown2DVector position)
    {
        this.isHeightInitialized = true;
        this.GroundHeight = WorldPhysics.GetHeightAtPosition(position);
        this.HeightOffGround = Mathf.Max(position.GameHeight - this.GroundHeight, 0f);
        this.speedZInYUnits = 0f;
        this.SnapTransformToPosition(position.WorldSpaceVector);
    }

    /// <summary>
    /// Only records lerp state. UpdateLerping moves the object on later fixed steps and replaces
    /// FixedControllerUpdate until the lerp ends. Calling again restarts from the current transform
    /// position.
    /// </summary>
    public void LerpToPosition(TopDown2DVector position, float time, Ease easing = Ease.Linear)
    {
        this.isLerping = true;
        this.lerpStartPosition = new TopDown2DVector(this.transform.position);
        this.lerpEndPosition = position;
        this.lerpEndPositionOffset = TopDown2DVector.Zero;
        this.lerpEndNode = null;
        this.lerpDuration = time;
        this.lerpTime = 0f;
        this.lerpEasing = easing;
        this.wasKinematicBeforeLerpHACK = (this.rigidBody2d != null) && this.rigidBody2d.isKinematic;
    }

    public void LerpToNode(Node node, float time, Ease easing = Ease.Linear)
    {
        this.LerpToNode(node, TopDown2DVector.Zero, time, easing);
    }

    /// <summary>
    /// The end point tracks the node each step, with the fixed offset added on top.
    /// </summary>
    public void LerpToNode(Node node, TopDown2DVector offset, float time, Ease easing = Ease.Linear)
    {
        this.isLerping = true;
        this.lerpStartPosition = new TopDown2DVector(this.transform.position);
        this.lerpEndPosition = TopDown2DVector.Infinity;
        this.lerpEndPositionOffset = offset;
        this.lerpEndNode = node;
        this.lerpDuration = time;
        this.lerpTime = 0f;
        this.lerpEasing = easing;
        this.wasKinematicBeforeLerpHACK = (this.rigidBody2d != null) && this.rigidBody2d.isKinematic;
    }

    /// <summary>
    /// A curve of any other length is ignored silently, and the current curve keeps playing. The
    /// duration rescales the one-second curve: with duration 2, T reaches 0.5 after one second.
    /// </summary>
    public void PlayMotionCurve(Curve motionCurve, float curveDuration, bool isLooping, bool isForced, bool isAccelIgnored)
    {
        // Motion curves must be exactly 1s long.
        if (motionCurve.Length != 1f)
        {
            return;
        }

        this.motionCurve = motionCurve;
        this.motionCurveElapsedTime = 0f;
        this.motionCurveDuration = curveDuration;
        this.isMotionCurveLooping = isLooping;
        this.isMotionCurveForced = isForced;
        this.isMotionCurveIgnoringAccel = isAccelIgnored;
    }

    /// <summary>
    /// Looping, forced and accel flags keep their values. A null MotionCurve is the stopped state,
    /// and GetCurrentMotionCurveValue requires a curve to be playing.
    /// </summary>
    public void StopMotionCurve()
    {
        this.motionCurve = null;
        this.motionCurveElapsedTime = 0f;
        this.motionCurveDuration = 0f;
    }

    /// <summary>
    /// Writes the backing field directly and leaves the transform and vertical speed unchanged.
    /// </summary>
    public void HackZeroSetHeightOffGroundToZero(float desiredGroundHeight)
    {
        this.GroundHeight = desiredGroundHeight;
        this.heightOffGround = 0f;
    }

    #endregion Callbacks

    #region Engine Callbacks

    protected override void Initialize()
    {
        base.Initialize();

        // Captured before any snap, because SnapTransformToPosition offsets the collider relative
        // to this value.
        if (this.PhysicsTransform != null)
        {
            this.physicsTransformInitialOffset = this.PhysicsTransform.transform.localPosition;
        }

        // The Rigidbody2D is created first, so the mass writes in CommitDesiredValues below reach
        // it.
        this.AddRigidBody2d();
        this.timeSinces = new TimeSinceSet();
        this.platformOverlapResults = new Collider2D[MaxNumContactsToReport];
        this.attractorOverlapResults = new Collider2D[MaxNumContactsToReport];

        // Seeds the staging values from configuration and commits them immediately, so the live
        // values are valid before the first FixedUpdate.
        this.DesiredBase2d.IsGravityEnabled = true;
        this.DesiredBase2d.GravityScale = this.configBase2d.GravityScale;
        this.DesiredBase2d.Restitution = this.configBase2d.Restitution;
        this.DesiredBase2d.Mass = this.configBase2d.Mass;

        this.CommitDesiredValues();
        this.UpdateEveryFrame = this.configBase2d.UpdateEveryFrame;

        this.MoveDirection = Vector2.down;

        this.AttractorInfluenceScale = 1f;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // This late initialize is to address subclasses that want to run their
        // initialization in Start() instead. We still want the config file to laod,
        // but we'll run additional initializations in LateInitialize.

        // Finally initialize height based on snapping to the ground.
        if (!this.isHeightInitialized)
        {
            // Snaps at the current transform position, so its game height decides the starting
            // height off ground.
            TopDown2DVector startingPoint = new TopDown2DVector(this.transform.position);
            this.SnapToPosition(startingPoint);
        }

        this.UpdateCollisionLayer();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The guard prevents a second coroutine on re-enable; OnDisable stops and clears it so the
        // next enable starts a fresh one.
        if (this.postPhysicsMoveCoroutine == null)
        {
            this.postPhysicsMoveCoroutine = this.StartCoroutine(this.PostPhysicsMoveCallback());
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (this.postPhysicsMoveCoroutine != null)
        {
            this.StopCoroutine(this.postPhysicsMoveCoroutine);
            this.postPhysicsMoveCoroutine = null;
        }
    }

    /// <summary>
    /// FixedUpdate can NOT be used by subclasses for driving its gameplay. It is only to
    /// be used for driving non-essential visual-only gameplay, that does not affect surface
    /// or attackability. For movement and other core gameplay, use FixedControllerUpdate.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        // With UpdateEveryFrame false, nothing below runs: no timer update, no DesiredBase commit
        // and no lerp or controller step.
        if (this.UpdateEveryFrame)
        {
            timeSinces.Update(Time.fixedDeltaTime);
            this.CommitDesiredValues();
            // T is computed before elapsed time advances, so the first step after PlayMotionCurve
            // sees T = 0.
            this.UpdateMotionCurveT();

            // An active lerp replaces FixedControllerUpdate completely for that step.
            if (this.isLerping)
            {
                this.UpdateLerping();
            }
            else
            {
                this.FixedControllerUpdate();
            }

            this.positionLastFixedUpdate = this.Root.TopDownPosition;
        }
    }

    protected virtual void FixedControllerUpdate()
    {
    }

    protected virtual void UpdateLerping()
    {
        // Time accumulates before the check, so a duration of zero or less finishes on the first
        // step.
        this.lerpTime += Time.fixedDeltaTime;

        if (this.lerpEndNode != null)
        {
            this.lerpEndPosition = this.lerpEndNode.TopDownPosition;
        }

        if (this.lerpTime >= this.lerpDuration)
        {
            this.isLerping = false;
            // The final snap clears vertical speed and re-samples ground height at the end point.
            this.SnapToPosition(this.lerpEndPosition + this.lerpEndPositionOffset);

            // A body that was already kinematic when the lerp started stays kinematic.
            if ((this.rigidBody2d != null) && !this.wasKinematicBeforeLerpHACK)
            {
                this.rigidBody2d.isKinematic = false;
            }

            // Rest Time Since Grounded so that we don't auto-snap down the next frame.
            if (this.IsGrounded)
            {
                this.timeSinces[TimeSince.Grounded] = 0f;
            }

            this.OnLerpFinished(new LerpFinishedEventArgs());
        }
        // Is still lerping
        else
        {
            // During lerping, set our rigidbody to kinematic so that we don't get extra push-out
            // impulses when other kinematic objects collide with this (esp. when we use lerp to do
            // things like bounce down onto the player and knock them into the air).
            if (this.rigidBody2d != null)
            {
                this.rigidBody2d.isKinematic = true;
            }

            // EaseManager.Evaluate maps elapsed time over duration through the chosen DOTween
            // ease; with Linear, 0.25 s of a 1 s lerp gives 0.25. LerpUnclamped lets overshooting
            // eases pass beyond the end point.
            float easedT = EaseManager.Evaluate(this.lerpEasing, null, this.lerpTime, this.lerpDuration, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod);
            Vector3 newPosition = Vector3.LerpUnclamped(this.lerpStartPosition.WorldSpaceVector, (this.lerpEndPosition + this.lerpEndPositionOffset).WorldSpaceVector, easedT);
            // Each step's snap also zeroes vertical speed, so no fall builds up during a lerp.
            this.SnapToPosition(new TopDown2DVector(newPosition));
        }
    }

    /// <summary>
    /// Used by child classes to enable post-physics fall, push, and many other things.
    /// Inherently tied to FixedUpdate.
    /// </summary>
    protected virtual void PostPhysicsMove()
    {
    }

    protected virtual void OnHitGround(HitGroundEventArgs args)
    {
        // The timer resets only if the object is grounded after the bounce math, so an object
        // still rising from a bounce keeps counting.
        if (this.IsGrounded)
        {
            this.timeSinces[TimeSince.Grounded] = 0f;
        }

        if (this.HitGround != null)
        {
            this.HitGround(this, args);
        }
    }

    protected virtual void OnSurfaceChanged(SurfaceChangedEventArgs args)
    {
        if (this.SurfaceChanged != null)
        {
            this.SurfaceChanged(this, args);
        }
    }

    protected virtual void OnLerpFinished(LerpFinishedEventArgs args)
    {
        if (this.LerpFinished != null)
        {
            this.LerpFinished(this, args);
        }
    }

    #endregion Engine Callbacks

    #region Private Methods

    protected void SnapTransformToPosition(Vector3 position)
    {
        this.transform.position = position;

        // Position Collider Separately for collision buffer
        if (this.physicsTransform != this.transform)
        {
            float yOffset = this.HeightOffGround * 0.91845f;
            Vector2 physicsTransformOffset = this.physicsTransformInitialOffset;
            physicsTransformOffset.y -= yOffset;
            this.physicsTransform.localPosition = physicsTransformOffset;
        }

        // The surface is refreshed only after start, so snaps during initialization raise no
        // SurfaceChanged.
        if (this.HasStarted)
        {
            this.UpdateSurface();
        }
    }

    /// <summary>
    /// Gets the value of the current motion curve at the current time.
    /// Useful for scaling height offset or other parameters during curves.
    /// </summary>
    protected float GetCurrentMotionCurveValue()
    {
        // Requires a playing curve. For a non-looping curve, motionCurveT passes 1 once the
        // duration has elapsed.
        return this.MotionCurve.Data.Evaluate(this.motionCurveT);
    }

    #endregion Private Methods

    #region Monobehaviors

    protected override void Reset()
    {
        base.Reset();

        // Get Inside Collider for Physics transform
        Collider2D physicsCollider = this.GetComponentInChildren<Collider2D>();

        if (physicsCollider != null)
        {
            // GetComponentInChildren also checks this object itself, so a collider here makes
            // physicsTransform this transform.
            this.physicsTransform = physicsCollider.transform;
        }

        if (this.physicsTransform == null)
        {
            this.physicsTransform = this.transform;
        }
    }

    protected virtual void OnDrawGizmosSelected()
    {
        this.DrawMyCollider();
    }

    #endregion Monobehaviors

    #region Coroutines

    /// <summary>
    /// UpdateEveryFrame is read once, when the coroutine starts. If it is false then, the coroutine
    /// ends at once and stays stopped until the component is disabled and re-enabled. If it is
    /// true, the loop keeps running even after the flag is later cleared.
    /// </summary>
    private IEnumerator PostPhysicsMoveCallback()
    {
        var waitForFixedUpdate = new WaitForFixedUpdate();

        if (this.UpdateEveryFrame)
        {
            while (true)
            {
                // WaitForFixedUpdate resumes after the physics step, so everything below sees the
                // results of this step's FixedUpdate and collision resolution.
                yield return waitForFixedUpdate;
                // Platform and attractor moves come first, so the height sample below uses the
                // moved position.
                this.UpdateInheritedMovement();

                // Captured before the height correction and fall, so UpdateFall can move the
                // transform by the net change in TotalHeight.
                this.heightBeforeZSpeedCalculations = this.TotalHeight;

                UpdateCollisionLayer();
                this.CalculateHeightForFrame();

                // A lerp positions the object directly in UpdateLerping, so the fall is skipped.
                if (!this.isLerping)
                {
                    this.UpdateFall();
                }

                this.UpdateSurface();
                this.PostPhysicsMove();
            }
        }
    }

    #endregion Coroutines

    /// <summary>
    /// Goes through the property setters, so Mass also reaches the Rigidbody2D while pushable.
    /// </summary>
    private void CommitDesiredValues()
    {
        this.isGravityEnabled = desiredBase2d.IsGravityEnabled;
        this.GravityScale = desiredBase2d.GravityScale;
        this.Restitution = desiredBase2d.Restitution;
        this.Mass = desiredBase2d.Mass;
    }

    private void AddRigidBody2d()
    {
        // Since all physics controllers must have a collider within their hierarchy,
        // they must also have a rigidbody.
        if (this.GetComponentInChildren<Collider2D>() != null)
        {
            if (!this.gameObject.HasComponent<Rigidbody2D>())
            {
                this.rigidBody2d = this.gameObject.AddComponent<Rigidbody2D>();
            }
            else
            {
                this.rigidBody2d = this.gameObject.GetExpectedComponent<Rigidbody2D>();
            }

            // The body is kinematic with zero engine gravity, so Unity never moves it vertically;
            // vertical motion is simulated as game height instead.
            RigidBody2d.isKinematic = true;
            // Mass is set before IsPushable, so a non-pushable body ends with float.MaxValue
            // rather than the configured mass.
            this.Mass = this.configBase2d.Mass;
            this.IsPushable = this.configBase2d.IsPushable;
            RigidBody2d.gravityScale = 0f;
            RigidBody2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            RigidBody2d.constraints = RigidbodyConstraints2D.FreezeRotation;
        }
    }

    private void UpdateCollisionLayer()
    {
    }

    private Vector3 ConvertGameSpacePositionToColliderSpace(Vector3 gameSpacePosition)
    {
        // Everything exists in a single 2D plane for physics.
        return gameSpacePosition;
    }

    private Vector3 ConvertColliderSpacePositionToGameSpace(Vector3 colliderSpacePosition)
    {
        // Everything exists in a single 2D plane for physics.
        return colliderSpacePosition;
    }

    private Vector3 GetCollisionZoneOffsetForZ(float z)
    {
        // Everything exists in a single 2D plane for physics.
        return Vector3.zero;
    }

    /// <summary>
    /// This function is primarily used to check/fix height changes caused by stepping up a height map.
    /// The logic for other fall calculations can be found in UpdateFall
    /// </summary>
    private void CalculateHeightForFrame()
    {
        if (this.IgnoreHeight)
        {
            return;
        }

        // Samples the height map at the node's current position.
        float heightAtPosition = WorldPhysics.GetHeightAtPosition(this.Root.TopDownPosition);
        float zOffset = 0f;
        TopDown2DVector wallPopOutDelta = TopDown2DVector.Zero;

        // If we've hit a wall, bump us up until we aren't hitting the wall. This will reset our height calculations.
        while (Mathf.Approximately(heightAtPosition, -160f))
        {
            Vector2 frameMotionDirection = Vector2.up;

            // If we have moved since last frame, check our directionality of motion. Otherwise, just pick a direction.
            if (this.Root.TopDownPosition != this.positionLastFixedUpdate)
            {
                frameMotionDirection = (this.Root.TopDownPosition - this.positionLastFixedUpdate).GameSpaceXY;

                if (frameMotionDirection.y > 0f)
                {
                    frameMotionDirection = Vector2.up;
                }
                else
                {
                    frameMotionDirection = Vector2.down;
                }
            }
            else
            {
                frameMotionDirection = Vector2.up;
            }

            wallPopOutDelta += new TopDown2DVector(frameMotionDirection * 1f);
            heightAtPosition = WorldPhysics.GetHeightAtPosition(this.Root.TopDownPosition + wallPopOutDelta);
        }

        if (wallPopOutDelta != TopDown2DVector.Zero)
        {
            TopDown2DVector poppedOutPosition = this.Root.TopDownPosition + wallPopOutDelta;
            // Game height shifts opposite to the y step by a fixed factor; a 2 unit upward pop-out
            // lowers game height by about 2.18.
            zOffset = -(wallPopOutDelta.GameSpaceXY.y * 1.0887909f);
            poppedOutPosition.GameHeight += zOffset;

            // Re-aim the vertical speed so that the object still lands where it would have landed.
            if (!Mathf.Approximately(this.speedZInYUnits, 0f))
            {
                float firstRoot;
                float secondRoot;
                // Solves (g/2)t² + v·t − (popped-out ground height − current game height) = 0 for
                // the landing time. The first root is used when it is non-negative, otherwise the
                // second.
                MathfUtilities.QuadraticEquation(Consts.CurrentGravityInYUnits / 2f, this.speedZInYUnits, -(heightAtPosition - this.Root.TopDownPosition.GameHeight), out firstRoot, out secondRoot);
                float timeToLand = firstRoot >= 0f ? firstRoot : secondRoot;

                // Casting Velocity to Vector2 drops its z, so only planar velocity counts here; in
                // this class that part is zero, making the landing point the current position.
                Vector2 landingDisplacement = (Vector2)this.Velocity * timeToLand;
                TopDown2DVector landingPosition = this.Root.TopDownPosition + new TopDown2DVector(landingDisplacement);
                landingPosition.GameHeight = heightAtPosition;

                // Rebuilds the trajectory from the popped-out position to the estimated landing
                // point at the current launch angle. The new vertical speed is used only when the
                // solution is valid and not NaN; otherwise the old speed stays.
                Trajectory trajectory = new Trajectory(poppedOutPosition, landingPosition, this.GravityScale);
                trajectory.CalculateTrajectoryForAngle(Mathf.Asin(this.Velocity.normalized.z) * Mathf.Rad2Deg);

                if (trajectory.IsValid && !float.IsNaN(trajectory.LaunchSpeed))
                {
                    this.speedZInYUnits = trajectory.HighArc.LaunchVelocity.y;
                }
            }

            this.SnapTransformToPosition(poppedOutPosition.WorldSpaceVector);
            // The pop-out already changed the transform's game height, so the baseline moves with
            // it and UpdateFall does not apply the shift again.
            this.heightBeforeZSpeedCalculations += zOffset;
        }

        // Ground change is applied to HeightOffGround with the opposite sign, so stepping across
        // the height map keeps TotalHeight; ground rising from 2 to 3 turns height off ground 1
        // into 0. zOffset is removed first, so TotalHeight changes only by the pop-out shift. A
        // rise above the object can leave HeightOffGround negative.
        float absGroundHeight = heightAtPosition - zOffset;
        float heightChange = absGroundHeight - this.GroundHeight;

        this.HeightOffGround += -heightChange;
        this.GroundHeight = heightAtPosition;
    }

    private void UpdateFall()
    {
        if (this.IgnoreHeight)
        {
            return;
        }

        // HACK
        // Sets HeightOffGround to 0 if it is negative and the object is not flung upwards.
        // This prevents objects from flailing downwards when both HeightOffGround and GroundHeight
        // are set to below the new ground.
        if ((this.HeightOffGround < 0f) && Mathf.Approximately(this.speedZInYUnits, 0f))
        {
            this.HeightOffGround = 0f;
        }

        // Snap to ground if low enough already. Subclasses can alter this with ClampHeight.
        if (!this.IsHovering)
        {
            if (this.HeightOffGround <= this.ConfigBase2d.ClampHeight && Mathf.Approximately(this.speedZInYUnits, 0f))
            {
                this.HeightOffGround = 0f;
            }
        }

        // Integration runs while airborne or moving up; a grounded object at rest skips it.
        if (!this.IsTouchingGround || this.speedZInYUnits > 0f)
        {
            // Uses the average of the old and new speed over the step. Starting at speed 0 with a
            // gravity term g over a 0.02 s step gives a new speed of 0.02g and a displacement of
            // 0.0002g before scaling.
            var newSpeedZ = this.speedZInYUnits + this.GravityScale * Consts.CurrentGravityInYUnits * Time.fixedDeltaTime;
            var averageSpeedZ = (newSpeedZ + this.speedZInYUnits) * 0.5f * Time.fixedDeltaTime;
            averageSpeedZ *= 1.0887909f;

            // Find how far off the ground we can go this frame and if we hit the ground. The HeightMapCast will take into account both speed and gravity direction.
            HeightMapCastHit floorHit = WorldPhysics.ZCastAtGamePoint(this.Root.TopDownPosition, averageSpeedZ);

            // Fraction is the part of the cast travelled before contact.
            if (floorHit.IsHit)
            {
                // Hit
                float totalHeightMovedThisFrame = averageSpeedZ * floorHit.Fraction * 0.91845f;

                // This calculation determines how far off the ground we were when we hit. We can then use remaining time (this frame) to determine how much of the rest of the time should be spent falling after the bounce.
                // A^2 + B*C*A + D = 0
                // A = t, B = velocityZ, C = -1, D = totalHeightMovedThisFrame * 2 * gravity
                // NOTE: Care is taken to ensure that it works for a downward bounce as well
                float currentSpeedZ = speedZInYUnits; // Before unity modified it
                // Gravity is read from GravityScale, so it is zero while gravity is disabled. In
                // that state the speed is constant, so the time before the hit follows the cast fraction.
                float gravity = this.GravityScale * Consts.CurrentGravityInYUnits;
                // v² + 2g·h gives the speed at impact, signed like the pre-step speed. Mathf.Sign
                // returns 1 for zero, so a start at rest counts as upward.
                float squareRoot = Mathf.Sqrt(currentSpeedZ * currentSpeedZ + 2 * gravity * totalHeightMovedThisFrame) * Mathf.Sign(currentSpeedZ);
                // With gravity, (impact speed − start speed) / g is the time from the start of the
                // step to contact.
                float timeBeforeHit = Mathf.Approximately(gravity, 0f) ? floorHit.Fraction * Time.fixedDeltaTime : (squareRoot - currentSpeedZ) / gravity;
                // Reverses the impact speed scaled by restitution; an impact speed of −4 with
                // restitution 0.5 rebounds at 2.
                float bounceVelocityZ = squareRoot * -this.restitution;

                // Zero restitution or a negligible impact speed leaves the object resting on the
                // ground.
                if (Mathf.Approximately(bounceVelocityZ, 0f))
                {
                    this.HeightOffGround = 0f;
                    this.speedZInYUnits = 0f;
                }
                else
                {
                    // New values for the frame after bounce
                    float timeAfterHit = Time.fixedDeltaTime - timeBeforeHit;
                    // The rest of the step is spent on the rebound under gravity, and its
                    // displacement becomes the new height off ground.
                    float newSpeedZAfterHit = bounceVelocityZ + gravity * timeAfterHit; // Taking into account gravity direction for downward bounce
                    float averageSpeedZAfterHit = (bounceVelocityZ + newSpeedZAfterHit) / 2 * timeAfterHit;
                    this.HeightOffGround = averageSpeedZAfterHit * 1.0887909f;

                    this.speedZInYUnits = newSpeedZAfterHit;
                }

                // UpdateSurface queries only when touching the ground, so height is zeroed briefly
                // to read the landing surface, then the post-bounce height is put back.
                float heightBeforeHitUpdateSurface = this.HeightOffGround;
                this.HeightOffGround = 0f;
                this.UpdateSurface();

                // Restore previous height after updating surface
                this.HeightOffGround = heightBeforeHitUpdateSurface;

                // Hit Ground!
                var args = new HitGroundEventArgs();
                args.HitPosition2D = floorHit.Position2D;
                // Raised on every cast hit, including each bounce.
                this.OnHitGround(args);
            }
            else
            {
                // Complete Displacement (unless something disrupts it)
                this.HeightOffGround += averageSpeedZ;

                this.speedZInYUnits = newSpeedZ;
            }
        }

        // Moves the transform by this pass's net TotalHeight change, which covers both the
        // height-map correction and the fall.
        float heightChange = this.TotalHeight - this.heightBeforeZSpeedCalculations;
        this.AdjustTransformByHeight(heightChange);
    }

    private void UpdateSurface()
    {
        SurfaceID oldID = this.currentSurfaceID;
        // Cleared first, so it stays null whenever the object is off the ground.
        this.overrideSurfaceObject = null;

        // Any height off ground resets the surface to Default; SurfaceManager is asked only when
        // touching the ground.
        if (this.IsTouchingGround)
        {
            this.QuerySurfaceAtGround();
        }
        else
        {
            this.currentSurfaceID = SurfaceID.Default;
        }

        // Fires only when the ID changes, so repeated calls on the same surface stay silent.
        if (this.currentSurfaceID != oldID)
        {
            var args = new SurfaceChangedEventArgs();
            args.OldSurfaceID = oldID;
            args.NewSurfaceID = this.currentSurfaceID;
            this.OnSurfaceChanged(args);
        }
    }

    private void QuerySurfaceAtGround()
    {
        // SurfaceManager writes the override object straight into the field through the out
        // parameter.
        this.currentSurfaceID = SurfaceManager.Instance.GetSurfaceBelowPosition(this.Root.TopDownPosition, out this.overrideSurfaceObject);
    }

    private void UpdateInheritedMovement()
    {
        this.inheritedMovementObject = null;

        // Check if the player is riding a platform
        if (this.IsGrounded)
        {
            // Since we aren't using actual collider shapes, we can just do an overlap point.
            PlatformController2D platformController = this.HACKGetPlatformIfAny();

            if (platformController != null)
            {
                this.inheritedMovementObject = platformController.gameObject;
                // Move Our Position by Displacement
                TopDown2DVector newPosition = this.Root.TopDownPosition + platformController.MostRecentDisplacement;
                this.SnapTransformToPosition(newPosition.WorldSpaceVector);
            }
        }


        // Attractor Influence is calculated regardless of grounded.
        List<Controller2DAttractor> attractors = this.GetOverlappingAttractors();

        // Evaluate Attractor Influence     
        foreach (var attractor in attractors)
        {
            // Each attractor's displacement is applied in turn, so later attractors compute from
            // the position left by earlier ones.
            TopDown2DVector attractorDisplacement = attractor.CalculateAttractionFor(this, Time.fixedDeltaTime);
            TopDown2DVector newPosition = this.Root.TopDownPosition + attractorDisplacement;
            this.SnapTransformToPosition(newPosition.WorldSpaceVector);
        }

        // The list came from ListPool and goes back here, so it must not be kept past this point.
        ListPool.Free(attractors);
    }

    private PlatformController2D HACKGetPlatformIfAny()
    {
        // Platforms don't ride other platforms, which avoids recursion between platform calculations.
        if (this is PlatformController2D)
        {
            return null;
        }

        {
            // Point query under the node using a fixed layer mask; the first trigger whose master
            // object has another PlatformController2D wins, in the order Physics2D reports.
            int overlappingColliderCount = Physics2D.OverlapPointNonAlloc(this.Root.TopDownPosition.WorldSpaceVector, this.platformOverlapResults, 285217025);

            for (int resultIndex = 0; resultIndex < overlappingColliderCount; resultIndex++)
            {
                Collider2D physicsCollider = this.platformOverlapResults[resultIndex];

                // All in/out border triggers are set as triggers, so point checking for triggers automatically ignores
                // all non-trigger colliders to do the physics space without verbose matrix config.
                if (physicsCollider.isTrigger)
                {
                    PlatformController2D platformController = physicsCollider.GetMasterGameObject().GetComponent<PlatformController2D>();
                    if (platformController != null && platformController != this)
                    {
                        return platformController;
                    }
                }
            }
        }

        return null;
    }

    private List<Controller2DAttractor> GetOverlappingAttractors()
    {
        // Same point query and mask as the platform check, filled into its own buffer.
        int overlappingColliderCount = Physics2D.OverlapPointNonAlloc(this.Root.TopDownPosition.WorldSpaceVector, this.attractorOverlapResults, 285217025);

        // Pooled list; the caller must return it with ListPool.Free.
        var results = ListPool.Allocate<Controller2DAttractor>();

        for (int resultIndex = 0; resultIndex < overlappingColliderCount; resultIndex++)
        {
            Collider2D physicsCollider = this.attractorOverlapResults[resultIndex];

            // All in/out border triggers are set as triggers, so point checking for triggers automatically ignores
            // all non-trigger colliders to do the physics space without verbose matrix config.
            if (physicsCollider.isTrigger)
            {
                var masterGameObject = physicsCollider.GetMasterGameObject();

                // Since test script might use this physics world!
                if (masterGameObject != this.gameObject)
                {
                    var attractor = masterGameObject.GetComponent<Controller2DAttractor>();

                    if (attractor != null)
                    {
                        results.Add(attractor);
                    }
                }
            }
        }

        return results;
    }

    private void AdjustTransformByHeight(float heightChange)
    {
        // Apply height to ground
        float yPosition = this.transform.position.y + heightChange * 0.91845f;
        float xPosition = this.transform.position.x;
        TopDown2DVector newPosition = new TopDown2DVector(new Vector2(xPosition, yPosition), this.TotalHeight);
        this.SnapTransformToPosition(newPosition.WorldSpaceVector);
    }

    private void UpdateMotionCurveT()
    {
        if (this.isMotionCurveLooping)
        {
            // Looping wraps with %: 2.5 s elapsed over a 2 s duration gives T = 0.25. The
            // non-looping branch keeps growing past 1.
            this.motionCurveT = (this.motionCurveElapsedTime / this.motionCurveDuration) % 1f;
        }
        else
        {
            this.motionCurveT = this.motionCurveElapsedTime / this.motionCurveDuration;
        }

        this.motionCurveElapsedTime += Time.fixedDeltaTime;
    }

    private void DrawMyCollider()
    {
        Collider2D search = this.GetComponentInChildren<Collider2D>();

        if (search != null)
        {
            // GetCollisionZoneOffsetForZ returns zero, so the collider is drawn where it is.
            Vector3 offset = -this.GetCollisionZoneOffsetForZ(-this.transform.position.z);
            search.DebugDrawWithOffset(Color.red, offset);
        }
    }
}
