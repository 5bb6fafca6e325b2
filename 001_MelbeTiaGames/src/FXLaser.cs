using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// FXLaser is an FX that represents a laser (of a plasma gun, for example)
/// </summary>
public class FXLaser : FX, IDamageOwnerCarrier
{
    // Since I can't just get infinity to work with layermasks, casting a ray from the transform
    // to 10,000 will suffice as an inifinte length
    private const float InternalMaxLength = 10000f;
    /// <summary>
    /// Upper bound on damage contacts per cast; hits beyond this many in one cast are dropped and
    /// take no damage that step.
    /// </summary>
    private const int MaxNumContactsToReport = 25;

    [SerializeField]
    [Tooltip("The FX prefab to spawn at the source point of this laser.")]
    private FX sourceFXPrefab;

    [SerializeField]
    [Tooltip("The FX prefab to spawn at the end point of this laser if not blocked.")]
    private FX endFXPrefab;

    [SerializeField]
    [Tooltip("The FX prefab to spawn at the end point of this laser if blocked.")]
    private FX endHitFXPrefab;

    [SerializeField]
    [Tooltip("The HitMask to use to limit the length (block) of this laser.")]
    private HitMask blockMask;

    [SerializeField]
    [Tooltip("The HitMask to use to deal damage from this laser.")]
    private HitMask damageMask;

    [SerializeField]
    [Tooltip("The damage to deal for objects hit with this laser (via the DamageMask).")]
    private DamageInfo damage;

    private Node nodeToTrack;
    private bool isTrackingANode;
    private TopDown2DVector desiredPosition;
    
    private TopDown2DVector actualEndPosition;
    private bool isBlocked;
    private RaycastHit2D[] damageHits;

    [Header("FX Laser")]
    [SerializeField]
    [Tooltip("The maximum length of this laser.")]
    [FormerlySerializedAs("length")]
    private float maxLength = float.PositiveInfinity;

    private DamageOwner damageOwner;

    /// <summary>
    /// Gets or sets the damage dealer.
    /// </summary>
    /// <value>The damage dealer.</value>
    public DamageOwner DamageOwner
    {
        get
        {
            // A null owner reads as DamageOwner.None, so Damage built from this laser never
            // carries a null owner.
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
    /// Gets the line renderer that represents this laser visually.
    /// </summary>
    /// <value>The line renderer.</value>
    protected LineRenderer LineRenderer
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the FX spawned at the source (position of this FX)
    /// </summary>
    protected FX SourceFX
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the FX spawned at the end of the laser (if not blocked)
    /// </summary>
    protected FX EndFX
    {
        get;
        private set;
    }

    private TopDown2DVector SourcePosition
    {
        get
        {
            return this.Root.TopDownPosition;
        }
    }

    private TopDown2DVector EndPosition
    {
        get
        {
            return this.actualEndPosition;
        }
    }

    /// <summary>
    /// Priority: a tracked node, then an explicit position, then straight ahead along
    /// FaceDirection. If the tracked node is destroyed, the end holds at its last computed position
    /// instead of snapping forward.
    /// </summary>
    private TopDown2DVector DesiredEndPosition
    {
        get
        {
            if (this.isTrackingANode)
            {
                if (this.nodeToTrack != null)
                {
                    return this.nodeToTrack.TopDownPosition;
                }
                else
                {
                    return this.actualEndPosition;
                }
            }
            else if (!this.desiredPosition.Equals(TopDown2DVector.Infinity))
            {
                return this.desiredPosition;
            }
            else
            {
                // No target set, so the desired position will just be our on our faceDirection at our length
                return this.SourcePosition + new TopDown2DVector(this.Root.FaceDirection) * this.DesiredLength;
            }
        }
    }

    public float DesiredLength
    {
        get
        {
            // The infinite default is swapped for a finite length so the cast and the end point
            // stay finite numbers.
            if (this.maxLength == float.PositiveInfinity)
            {
                // Use a very large length for our (transform's) internal length
                return InternalMaxLength;
            }
            else
            {
                return this.maxLength;
            }
        }
    }

    /// <summary>
    /// Gets the radius of the laser. Used for CircleCasting to detect BlockMask hits
    /// </summary>
    /// <value>The radius.</value>
    private float Radius
    {
        get
        {
            // Half the line width, so the casts sweep exactly the drawn thickness of the beam.
            return this.LineRenderer.widthMultiplier / 2f;
        }
    }

    /// <summary>
    /// Sets the laser to track a target node's TopDownPosition. We save the Node rather than position so the laser
    /// can update if the target moves while tracking.
    /// </summary>
    /// <param name="node">Node.</param>
    public void SetTarget(Node node)
    {
        // Clearing first keeps node tracking and a fixed position from both being set at once.
        this.ClearTarget();
        this.nodeToTrack = node;
        this.isTrackingANode = true;
    }

    /// <summary>
    /// Sets the target's positino.
    /// </summary>
    /// <param name="position">Position.</param>
    public void SetTarget(TopDown2DVector position)
    {
        this.ClearTarget();
        this.desiredPosition = position;
    }

    /// <summary>
    /// Removes any targeting information this FX was following.
    /// </summary>
    public void ClearTarget()
    {
        this.nodeToTrack = null;
        this.isTrackingANode = false;
        this.desiredPosition = TopDown2DVector.Infinity;
    }

    protected override void Initialize()
    {
        base.Initialize();
        // Found in inactive children too, so the laser works even if the renderer object starts
        // disabled.
        this.LineRenderer = this.GetExpectedComponentInChildren<LineRenderer>(true);
        this.damageHits = new RaycastHit2D[FXLaser.MaxNumContactsToReport];
        this.ClearTarget();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Positions are written in world space, so the renderer must not apply its own transform
        // on top.
        this.LineRenderer.useWorldSpace = true;

        if (this.sourceFXPrefab != null)
        {
            this.SourceFX = WorldObject.Spawn2D<FX>(this.sourceFXPrefab, this.SourcePosition);
            this.SourceFX.AttachTo(this.Root, false, false);
        }

        if (this.endFXPrefab != null)
        {
            // Spawned at the source; LateInitialize calls CalculateLaserPositions and LateUpdate
            // then snaps it to the real end.
            this.EndFX = WorldObject.Spawn2D<FX>(this.endFXPrefab, this.SourcePosition);
            this.EndFX.AttachTo(this.Root, false, false);
        }

        this.CalculateLaserPositions();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.StartCoroutine(this.PostFixedUpdate());
    }

    /// <summary>
    /// Runs once after each physics step, so casts see colliders at their post-physics positions.
    /// Damage is dealt every fixed step the beam touches a target.
    /// </summary>
    private IEnumerator PostFixedUpdate()
    {
        while (true)
        {
            yield return new WaitForFixedUpdate();
            // The end must be recomputed before the damage cast, which sweeps only up to
            // EndPosition and so respects blocking.
            this.CalculateLaserPositions();
            this.PerformDamageCast();
        }
    }

    private void LateUpdate()
    {
        this.UpdateLineRendererPositions();
    }

    private void CalculateLaserPositions()
    {
        // Without a block mask the beam always reaches its desired end.
        if (this.blockMask == null)
        {
            this.actualEndPosition = this.DesiredEndPosition;
            return;
        }
        TopDown2DVector diff = this.DesiredEndPosition - this.SourcePosition; // Doesn't need to be normalized

        // Cast from SourcePosition to this DesiredEndPosition seeing if the blockMask can be hit
        Vector2 direction = diff.WorldSpaceVector.normalized;
        float length = diff.WorldSpaceVector.magnitude;
        
        RaycastHit2D hitInfo = RBPhysics2D.CircleCast(this.SourcePosition.WorldSpaceVector, this.Radius, direction, length, this.blockMask.Mask);
        if (hitInfo.collider == null)
        {
            // No objects were hit, just cast out to the desired position
            this.actualEndPosition = this.DesiredEndPosition;
        }
        else
        {
            // Something was hit, so we'll stop our length and "drop" the ray to that plane
            var centroid = hitInfo.centroid;
            // The height is interpolated by the hit fraction. Example: source height 0, desired
            // end height 10, hit at fraction 0.3 gives an end height of 3.
            var heightDiff = this.DesiredEndPosition.GameHeight - this.SourcePosition.GameHeight;
            var vert = this.SourcePosition.GameHeight + heightDiff * hitInfo.fraction;
            this.actualEndPosition = new TopDown2DVector(centroid, vert);
        }
    }

    /// <summary>
    /// Performs the CircleCastNonAlloc from this laser's path, dealing damage to whatever is 
    /// hit by the laser on the damaging mask.
    /// </summary>
    private void PerformDamageCast()
    {
        // Both a damage definition and a damage mask are required; otherwise the laser is purely
        // visual.
        if (this.damage == null || this.damageMask == null)
        {
            return;
        }

        // Cast from SourcePosition to EndPosition looking for hits on the damageMask
        Vector2 sourcePosition = this.SourcePosition.WorldSpaceVector;
        Vector2 diff = (Vector2)this.EndPosition.WorldSpaceVector - sourcePosition;
        Vector2 direction = diff.normalized;
        int hits = RBPhysics2D.CircleCastNonAlloc(
            sourcePosition,
            this.Radius,
            direction,
            this.damageHits,
            diff.magnitude,
            this.damageMask.Mask);

        for (int i = 0; i < hits; ++i)
        {
            var hitInfo = this.damageHits[i];
            // Damage goes to the collider's master WorldObject, so a hit on a child collider still
            // reaches that object's HealthUser.
            var hit = MelbeTiaGames.Tools.Collider2DExtensions.GetMasterWorldObject(hitInfo.collider);
            if (hit != null)
            {
                var healthUser = hit.GetComponent<HealthUser>();
                if (healthUser != null)
                {
                    Damage damageInfo = new Damage(
                        this.damage,
                        new TopDown2DVector(hitInfo.point),
                        new TopDown2DVector(direction),
                        this.DamageOwner,
                        hitInfo.collider,
                        1f,
                        default(Vector2));

                    healthUser.Health.TakeDamage(damageInfo);
                }
            }
        }
    }

    private void UpdateLineRendererPositions()
    {
        this.LineRenderer.SetPosition(0, this.SourcePosition.WorldSpaceVector);
        this.LineRenderer.SetPosition(1, this.EndPosition.WorldSpaceVector);

        if (this.SourceFX != null)
        {
            this.SourceFX.SnapTo2D(this.SourcePosition);
        }

        if (this.EndFX != null)
        {
            this.EndFX.SnapTo2D(this.EndPosition);
        }
    }

    protected class FXLaserStateMachine : FXStateMachine
    {
        protected class Active : FXStateMachine.Active
        {
        }

        protected class Dying : FXStateMachine.Dying
        {
            /// <summary>
            /// The source and end FX are not destroyed along with the laser, so they are told to
            /// die here with the same immediacy as the laser.
            /// </summary>
            private static void Enter(StateMachine.Instance instance)
            {
                FXLaser fx = (FXLaser)instance.User;
                if (fx.SourceFX != null)
                {
                    fx.SourceFX.SendMsg(new FX.Messages.Die { DestroyImmediately = fx.IsDestroyingImmediately });
                }

                if (fx.EndFX != null)
                {
                    fx.EndFX.SendMsg(new FX.Messages.Die { DestroyImmediately = fx.IsDestroyingImmediately });
                }
            }
        }
    }
}
