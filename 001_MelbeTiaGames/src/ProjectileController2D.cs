using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Projectile controller that allows a projectile to find new trajectories against walls. The object
/// moves its Transform.
/// </summary>
public class ProjectileController2D : BaseController2D
{
    [HeaderAttribute("Projectile Controller")]
    [SerializeField]
    [Tooltip("The speed in pix/s that the projectile should move in its desired moveDirection.")]
    [ReadOnly]
    private float speedXY;

    [SerializeField]
    [Tooltip("Specifies how the heading of the projectile will behave.")]
    [ReadOnly]
    private FaceHeadingControlMode faceHeadingMode;

    [SerializeField]
    [Tooltip("The speed of the projectile's rotation (faceHeading) in degrees per second.")]
    [ReadOnly]
    private float rotationSpeed;

    [SerializeField]
    [BackingFieldTooltip]
    private float range = Mathf.Infinity;

    [SerializeField]
    [BackingFieldTooltip]
    private float radius;

    [SerializeField]
    [BackingFieldTooltip]
    private LayerMask hitMask;

    private float totalDistanceTraveled;
    private List<GameObject> passedThroughObjects;
    private List<GameObject> ignoredGameObjects;

    // Minimuing the allocation costs
    private static RaycastHit2D[] cachedHits = new RaycastHit2D[12];

    public event EventHandler<HitEventArgs> Hit;

    public event EventHandler<ReachedMaxRangeEventArgs> ReachedMaxRange;

    public enum FaceHeadingControlMode
    {
        ExternalControl,
        FaceMoveDirection,
        AutoRotate
    }

    public bool FlagForPassThrough { get; set; }

    public LayerMask HitMask
    {
        get
        {
            return this.hitMask;
        }

        set
        {
            this.hitMask = value;
        }
    }

    public float Radius
    {
        get
        {
            return this.radius;
        }

        set
        {
            this.radius = value;
        }
    }

    public override Vector3 Velocity
    {
        get
        {
            var velocityXY = this.MoveDirection * this.speedXY;
            return new Vector3(velocityXY.x, velocityXY.y, base.Velocity.z);
        }
    }

    public float Range
    {
        get
        {
            return this.range;
        }

        set
        {
            this.range = value;
        }
    }

    public FaceHeadingControlMode FaceHeadingMode
    {
        get
        {
            return this.faceHeadingMode;
        }

        set
        {
            this.faceHeadingMode = value;
        }
    }

    public float RotationSpeed
    {
        get
        {
            return this.rotationSpeed;
        }

        set
        {
            this.rotationSpeed = value;
        }
    }

    private float ScaledRadius
    {
        get
        {
            var projTransform = this.transform;
            var projectileScale = Mathf.Max(
                Mathf.Abs(projTransform.localScale.x),
                Mathf.Abs(projTransform.localScale.y));
            return projectileScale * this.Radius;
        }
    }

    /// <summary>
    /// Configure the ProjectileController to use the specified stats and behaviors.
    /// </summary>
    /// <param name="configuration">Configuration profile.</param>
    public void Setup(Configuration configuration)
    {
        this.SetVelocityXY(configuration.MoveDirection, configuration.SpeedXY);
        this.SetVerticalSpeed(configuration.VerticalSpeed);
        this.RotationSpeed = configuration.RotationSpeed;
        this.FaceHeadingMode = configuration.FaceHeadingMode;
        this.enabled = !configuration.IsInitiallyDisabled;
    }

    public void SetVelocityXY(Vector2 moveDirection, float speed)
    {
        this.MoveDirection = moveDirection;
        this.speedXY = speed;
    }

    /// <summary>
    /// Adds an object that will be completely ignored in the Projectile's movement.
    /// </summary>
    /// <param name="ignoreObject">Ignore object.</param>
    public void AddIgnoreObject(GameObject ignoreObject)
    {
        this.ignoredGameObjects.Add(ignoreObject);
    }

    /// <summary>
    /// Removes an object from each colliders passable list, letting them collide with it.
    /// </summary>
    /// <param name="gameObject">Game object to remove.</param>
    public void RemoveObjectFromPassThroughList(GameObject gameObject)
    {
        if (this.passedThroughObjects.Contains(gameObject))
        {
            this.passedThroughObjects.Remove(gameObject);
        }
    }

    protected override void Initialize()
    {
        base.Initialize();
        this.totalDistanceTraveled = 0.0f;
        this.passedThroughObjects = new List<GameObject>();
        this.ignoredGameObjects = new List<GameObject>();

        this.HitGround += new EventHandler<HitGroundEventArgs>(this.HandleHitGround);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        this.FixInvalidSetup();
    }

    protected override void Reset()
    {
        base.Reset();

        this.UpdateEveryFrame = true;
        this.range = Mathf.Infinity;
        this.speedXY = 0;
    }

    protected override void FixedControllerUpdate()
    {
        switch (this.FaceHeadingMode)
        {
            case FaceHeadingControlMode.AutoRotate:
                this.Root.FaceHeading = this.Root.UnroundedFaceHeading + (this.RotationSpeed * Time.fixedDeltaTime);
                break;
            case FaceHeadingControlMode.FaceMoveDirection:
                this.Root.FaceHeading = this.MoveDirection.GetHeadingFromDirection();
                break;
            case FaceHeadingControlMode.ExternalControl:
                break;
        }

        // A positive Radius switches to a circle cast so the projectile's width counts; zero or
        // less uses a thin ray. ScaledRadius is still passed but the ray cast ignores it.
        CastMethod castMethodInUse = this.Radius > 0f ? this.CircleCastAlongTrajectory : this.RayCastAlongTrajectory;

        // Loop through and continue casting along the trajectory until we've covered the entire trajectory. This may
        // require multiple casts in the event that we hit a wall and reflect, and there's more trajectory left to consume.
        float distanceRemaining = this.CalculateDistanceRemainingThisUpdate();
        Vector2 rayStart = this.PhysicsTransform.position;

        // Using a for with a max iterations opposed to a forever while loop. Inifinite loops scare me :)
        for (int i = 0; i < 25; ++i)
        {
            // Stops once the step's distance is used, the projectile has stopped, or a hit handler
            // disabled this controller.
            if (distanceRemaining <= 0f || Mathf.Approximately(this.speedXY, 0f) || !this.enabled)
            {
                break;
            }
            // Reset before each cast so a Hit handler must set it again for every object it wants
            // passed through.
            this.FlagForPassThrough = false;

            Vector2 castDirection = this.MoveDirection;
            int castHits = castMethodInUse(rayStart, this.ScaledRadius, castDirection, cachedHits, distanceRemaining, this.HitMask);

            var hit = new RaycastHit2D();
            if (castHits > 0)
            {
                hit = this.GetFirstUnignoredHit(cachedHits);

                // No need to hold on to contents.
                for (int j = 0; j < castHits; ++j)
                {
                    // The cast array is static and shared by all projectiles; clearing used
                    // entries stops stale hits from this cast being read by the next
                    // GetFirstUnignoredHit, which scans the whole array.
                    cachedHits[j] = new RaycastHit2D();
                }
            }

            // The direction we'll go is determined by whether we're passing through a specific object. If so, we
            // just continue in the current direction.
            float collisionDirectionMultiplier = 0.01f; // Don't travel inside walls
            float castMagnitude;
            Vector2 moveAmount;
            // A default RaycastHit2D means no cast hit or every hit was a trigger, ignored or
            // already passed through.
            if (hit != new RaycastHit2D())
            {
                GameObject hitGameObject = hit.collider.GetMasterGameObject();
                var eventArgs = new HitEventArgs
                {
                    Normal = hit.normal,
                    Collider = hit.collider,
                    HitPosition2D = TopDown2DVector.FromGameSpace(hit.point, this.HeightOffGround),
                    HitGameObject = hitGameObject
                };
                // Handlers run before the bounce is decided, because they set FlagForPassThrough
                // and may disable the controller.
                this.OnHit(eventArgs);

                if (!this.FlagForPassThrough)
                {
                    this.MoveDirection = Vector2.Reflect(this.MoveDirection, hit.normal);
                }
                else
                {
                    collisionDirectionMultiplier *= -1;

                    // Add this object to the list of objects that this projectile should not collide with anymore.
                    this.passedThroughObjects.Add(hitGameObject);
                }

                // A NaN speed would make every later distance NaN, so it is zeroed, which ends the
                // loop.
                this.speedXY *= this.Restitution;
                if (float.IsNaN(this.speedXY))
                {
                    this.speedXY = 0f;
                }

                var distanceBeforeHit = hit.distance;
                moveAmount = castDirection * distanceBeforeHit;
                castMagnitude = distanceBeforeHit;

                // Reduce the distance to cast next time, since we're moving part of the way by the hit distance here. This
                // accounts also for restitution by multiplying by the restitution.
                distanceRemaining -= distanceBeforeHit;
                // Only the distance left after the hit is scaled. Example: 10 remaining, hit at 4,
                // Restitution 0.5 gives (10 - 4) * 0.5 - 0.01 = 2.99.
                distanceRemaining *= this.Restitution;
                distanceRemaining -= collisionDirectionMultiplier;

                // Make sure we don't divide by zero below, if restitution was 1, and remainingDistance is 0.
                if (distanceRemaining >= Mathf.Abs(collisionDirectionMultiplier))
                {
                    moveAmount += this.MoveDirection * collisionDirectionMultiplier;
                    castMagnitude += collisionDirectionMultiplier;
                }

                // Cast again from the new position and direction until we're done.
                rayStart += moveAmount;
            }
            else
            {
                castMagnitude = distanceRemaining;
                moveAmount = castDirection * castMagnitude;
                distanceRemaining = 0f;
            }

            // A Hit or range handler may have disabled the controller mid-step; the position is
            // then left where it was.
            if (this.enabled)
            {
                this.transform.position += (Vector3)(moveAmount);
            }

            // Add to the total distance travelled. If we reached our range limit, then invoke the event.
            this.totalDistanceTraveled += castMagnitude;
            // Raised on every pass once range is reached, not once;
            // CalculateDistanceRemainingThisUpdate returns zero or less afterwards, so later steps
            // stop moving.
            if (this.totalDistanceTraveled >= this.Range)
            {
                this.OnReachedMaxRange(new ReachedMaxRangeEventArgs());
            }
        }
    }

    /// <summary>
    /// Invokez the hit events, both locally and for subclasses.
    /// </summary>
    /// <param name="args">Event args for hit.</param>
    protected virtual void OnHit(HitEventArgs args)
    {
        if (this.Hit != null)
        {
            this.Hit(this, args);
        }
    }

    /// <summary>
    /// Invokez the range reached events, both locally and for subclasses.
    /// </summary>
    /// <param name="args">Event args.</param>
    protected virtual void OnReachedMaxRange(ReachedMaxRangeEventArgs args)
    {
        if (this.ReachedMaxRange != null)
        {
            this.ReachedMaxRange(this, args);
        }
    }

    protected override void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Vector2 directionToDraw = this.MoveDirection != Vector2.zero ? this.MoveDirection : Vector2.down;
        Gizmos.matrix = Matrix4x4.TRS(
            this.transform.position,
            Quaternion.LookRotation(directionToDraw),
            this.transform.lossyScale);
        if (this.Radius > 0)
        {
            Gizmos.DrawWireSphere(Vector3.zero, this.Radius);
        }
        else
        {
            Gizmos.DrawWireCube(Vector3.zero, Vector3.one * 5f);
        }

        Gizmos.matrix = Matrix4x4.identity;

        float lineLength = 10f;
        Gizmos.DrawLine(this.transform.position, this.transform.position + (((Vector3)this.MoveDirection) * lineLength));
    }

    /// <summary>
    /// Ground hits reuse the Hit event with a +Z normal and null collider, which is exactly what
    /// HitEventArgs.IsGroundHit checks.
    /// </summary>
    private void HandleHitGround(object sender, HitGroundEventArgs e)
    {
        var eventArgs = new HitEventArgs
        {
            Normal = new Vector3(0f, 0f, 1f),
            Collider = null,
            HitPosition2D = e.HitPosition2D,
            HitGameObject = null
        };
        this.OnHit(eventArgs);
    }

    private void OnValidate()
    {
        this.FixInvalidSetup();
    }

    /// <summary>
    /// Fixs any invalid inspector setup. Call this in OnValidate AND LateInitialize as a fail safe since OnValidate is 
    /// called before UnityEngine.Physics is initialized.
    /// </summary>
    private void FixInvalidSetup()
    {
        bool isDynamic2D = this.ConfigBase2d.UpdateEveryFrame;

        // Speed X AND range are infinite
        if (this.speedXY == Mathf.Infinity && this.range == Mathf.Infinity)
        {
            this.speedXY = 0;
        }

        // Projectile is infinite speed (no display) but restitution isn't 1, then we'd never bounce.
        if (this.speedXY == Mathf.Infinity && this.Restitution < 1f && this.Restitution > 0f)
        {
            this.DesiredBase2d.Restitution = 1f;
            this.Restitution = 1f;
        }

        if (this.PhysicsTransform != null)
        {
            bool isPhysicsChildOfSelf = false;
            var checkTransform = this.PhysicsTransform;
            while (checkTransform != null)
            {
                if (checkTransform == this.transform)
                {
                    isPhysicsChildOfSelf = true;
                    break;
                }

                checkTransform = checkTransform.parent;
            }
        }
    }

    private float CalculateDistanceRemainingThisUpdate()
    {
        // Clamped to what is left of Range, so the projectile never travels past it. Example:
        // speed 100, fixedDeltaTime 0.02, 1 left of range gives 1 rather than 2.
        float distance = this.speedXY * Time.fixedDeltaTime;
        distance = Mathf.Min(this.Range - this.totalDistanceTraveled, distance);
        return distance;
    }

    /// <summary>
    /// Shoot along a ray into the scene a defined distance from this projectile.
    /// </summary>
    /// <returns>Number of objects hit.</returns>
    /// <param name="position">Origin.</param>
    /// <param name="radius">Radius (not used).</param>
    /// <param name="direction">Direction.</param>
    /// <param name="results">Ray hit results.</param>
    /// <param name="length">Length.</param>
    /// <param name="hitmask">Layer Mask.</param>
    private int RayCastAlongTrajectory(Vector2 position, float radius, Vector2 direction, RaycastHit2D[] results, float length, LayerMask hitmask)
    {
        return RBPhysics2D.RayCastNonAlloc(position, direction, results, length, (int)hitmask, Mathf.NegativeInfinity, Mathf.Infinity);
    }

    /// <summary>
    /// Circle cast along this projectile's movement path.
    /// </summary>
    /// <returns>Number of objects hit.</returns>
    /// <param name="position">Origin.</param>
    /// <param name="radius">Radius.</param>
    /// <param name="direction">Direction.</param>
    /// <param name="results">Ray/hit results.</param>
    /// <param name="length">Length.</param>
    /// <param name="hitmask">Hit Mask.</param>
    private int CircleCastAlongTrajectory(Vector2 position, float radius, Vector2 direction, RaycastHit2D[] results, float length, LayerMask hitmask)
    {
        return RBPhysics2D.CircleCastNonAlloc(position, radius, direction, results, length, (int)hitmask, true, Mathf.NegativeInfinity, Mathf.Infinity);
    }

    /// <summary>
    /// Gets the first hit of a Unignored object (not in the passedthrough list) in the collection.
    /// </summary>
    /// <returns>The first hit unignored hit, or default if no such hit was found.</returns>
    /// <param name="hits">Hits from the cast.</param>
    private RaycastHit2D GetFirstUnignoredHit(RaycastHit2D[] hits)
    {
        var firstUnignoredHit = new RaycastHit2D();
        // Hits come in cast order, so the first that passes the filters is the nearest usable one.
        // Triggers never stop the projectile.
        foreach (var hit in hits)
        {
            if (hit != new RaycastHit2D() && !hit.collider.isTrigger)
            {
                GameObject hitGameObject = hit.collider.GetMasterGameObject();
                if (!this.passedThroughObjects.Contains(hitGameObject) && !this.ignoredGameObjects.Contains(hitGameObject))
                {
                    // A zero distance means the cast began inside the collider; the hit is still
                    // returned.
                    if (hit.distance <= 0f)
                    {
                        string.Format(
                            "ProjectileController [{0}] found an embedded hit (0 distance) against object [{1}]. This may need to be handled better, but for now we just warn and report the hit.We tried throwing it out but I think when an object moved INTO the projectile it caused embedding.",
                            this.name,
                            hit.collider.gameObject.transform.GetFullPath());
                    }

                    firstUnignoredHit = hit;
                    break;
                }
            }
        }

        return firstUnignoredHit;
    }

    private delegate int CastMethod(
        Vector2 position,
        float radius,
        Vector2 direction,
        RaycastHit2D[] results,
        float length,
        LayerMask hitmask);

    /// <summary>
    /// Configuration profile for a ProjectileController2D. This can be used to quickly setup a projectile
    /// without needing components being setup in singular or collections of GameObjects.
    /// </summary>
    [Serializable]
    public struct Configuration
    {
        // Data
        [SerializeField]
        [BackingFieldTooltip]
        private bool initiallyDisabled;

        [SerializeField]
        [BackingFieldTooltip]
        private Vector2 moveDirection;

        [SerializeField]
        [BackingFieldTooltip]
        private float speedXY;

        [SerializeField]
        [BackingFieldTooltip]
        private float verticalSpeed;

        [SerializeField]
        [BackingFieldTooltip]
        private FaceHeadingControlMode faceHeadingMode;

        [SerializeField]
        [BackingFieldTooltip]
        [ConditionalShow("faceHeadingMode", true, new int[] { (int)FaceHeadingControlMode.AutoRotate })]
        private float rotationSpeed;

        // Setup
        public bool IsInitiallyDisabled
        {
            get
            {
                return this.initiallyDisabled;
            }

            set
            {
                this.initiallyDisabled = value;
            }
        }

        public Vector2 MoveDirection
        {
            get
            {
                return this.moveDirection;
            }

            set
            {
                this.moveDirection = value;
            }
        }

        public float SpeedXY
        {
            get
            {
                return this.speedXY;
            }

            set
            {
                this.speedXY = value;
            }
        }

        public float VerticalSpeed
        {
            get
            {
                return this.verticalSpeed;
            }

            set
            {
                this.verticalSpeed = value;
            }
        }

        public float Speed
        {
            get
            {
                // Length of the combined planar and vertical velocity, e.g. 3 and 4 give 5.
                return Mathf.Sqrt((this.SpeedXY * this.SpeedXY) + (this.VerticalSpeed * this.VerticalSpeed));
            }
        }

        public float RotationSpeed
        {
            get
            {
                return this.rotationSpeed;
            }

            set
            {
                this.rotationSpeed = value;
            }
        }

        public FaceHeadingControlMode FaceHeadingMode
        {
            get
            {
                return this.faceHeadingMode;
            }

            set
            {
                this.faceHeadingMode = value;
            }
        }
    }

    public class HitEventArgs : EventArgs
    {
        public Vector3 Normal { get; set; }

        public Collider2D Collider { get; set; }

        public TopDown2DVector HitPosition2D { get; set; }

        public GameObject HitGameObject { get; set; }

        public bool IsGroundHit
        {
            get
            {
                // Only ground hits from HandleHitGround have a forward normal with no collider.
                return this.Normal == Vector3.forward && this.Collider == null;
            }
        }
    }

    public class ReachedMaxRangeEventArgs : EventArgs
    {
        // Just a placeholder until we need more data for this event
    }
}
