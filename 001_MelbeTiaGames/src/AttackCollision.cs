/*
 * Turns a trigger collider into a one-hit-per-target attack volume: while the component is
 * enabled, every overlapping collider is resolved to its master world object, optionally checked
 * for a clear line past terrain, and reported once through the Hit event. Objects already reported
 * are remembered in ignoreObjects until the component is disabled, so each enabled period counts
 * as a fresh attack. The reported hit point and normal are both worked out from the centres of the
 * two colliders.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class AttackCollision : RBMonoBehaviour
{
    [SerializeField]
    [Tooltip("Optional flag to require the hit has line of sight (casts against walls).")]
    private bool confirmSightToHit = false;

    private Collider2D cachedCollider2D;
    /// <summary>
    /// Allocated only when confirmSightToHit is set, and read only under that same flag; one slot
    /// is enough because any terrain contact blocks the hit.
    /// </summary>
    private RaycastHit2D[] lineOfSightHits;
    private List<WorldObject> ignoreObjects = new List<WorldObject>();

    public event EventHandler<HitEventArgs> Hit;

    public class HitEventArgs : EventArgs
    {
        /// <summary>
        /// AttackOriginator is the master world object of this attack's own collider, while
        /// HitObject is the master of the collider that was struck.
        /// </summary>
        public HitEventArgs(WorldObject attackOriginator, Collider2D hitCollider, WorldObject colliderMaster, Vector2 position, Vector2 normal)
        {
            this.AttackOriginator = attackOriginator;
            this.HitCollider = hitCollider;
            this.HitObject = colliderMaster;
            this.Position = position;
            this.Normal = normal;
        }

        public WorldObject AttackOriginator
        {
            get;
            set;
        }

        public WorldObject HitObject
        {
            get;
            set;
        }

        public Vector2 Position
        {
            get;
            set;
        }

        public Vector2 Normal
        {
            get;
            set;
        }

        public Collider2D HitCollider
        {
            get;
            set;
        }
    }

    public bool IsAttacking
    {
        get
        {
            return this.enabled;
        }
    }

    private Collider2D Collider2D
    {
        get
        {
            if (this.cachedCollider2D == null)
            {
                this.cachedCollider2D = this.GetComponent<Collider2D>();
            }

            return this.cachedCollider2D;
        }
    }

    protected override void Initialize()
    {
        base.Initialize();
        if (this.enabled)
        {
            // Starts disabled, so nothing is reported until the component is enabled again.
            this.enabled = false;
        }

        if (!this.Collider2D.isTrigger)
        {
            this.Collider2D.isTrigger = true;
        }

        int attackLayer = (int)Constants.Layers.Attack;
        if (this.Collider2D.gameObject.layer != attackLayer)
        {
            this.Collider2D.gameObject.layer = attackLayer;
        }

        if (this.confirmSightToHit)
        {
            this.lineOfSightHits = new RaycastHit2D[1];
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Forgets past targets so objects hit before can be reported again the next time the
        // component is enabled.
        this.ignoreObjects.Clear();
    }

    private void OnTriggerEnter2D(Collider2D hitCollider)
    {
        if (!this.IsAttacking)
        {
            return;
        }

        this.ReportHitIfNew(hitCollider);
    }

    private void OnTriggerStay2D(Collider2D hitCollider)
    {
        if (!this.IsAttacking)
        {
            return;
        }

        // Stay lets a target that was blocked by terrain on entry be reported once the line
        // clears; ignoreObjects keeps repeated calls from reporting it twice.
        this.ReportHitIfNew(hitCollider);
    }

    private void ReportHitIfNew(Collider2D hitCollider)
    {
        WorldObject hitObject = hitCollider.GetMasterWorldObject();

        if (this.ignoreObjects.Contains(hitObject))
        {
            return;
        }

        // For ranged weapons, we should confirm there's a direct line to the target
        if (this.confirmSightToHit && hitObject != null)
        {
            // We'll hit any terrain
            int layerMask = Prime31.UtilityKit.Constants.Layers.onlyIncluding((int)Constants.Layers.WorldTerrain, (int)Constants.Layers.PlatformTerrain);
            // Clears the buffer so a collider left from an earlier check cannot block this one.
            Array.Clear(this.lineOfSightHits, 0, this.lineOfSightHits.Length);
            RBPhysics2D.LineCastNonAlloc(this.transform.position, hitObject.transform.position, this.lineOfSightHits, layerMask);

            foreach (var hit in this.lineOfSightHits)
            {
                if (hit.collider != null)
                {
                    // If we encounter anything it's a world terrain, thus we can't hit.
                    return;
                }
            }
        }

        // A null master is stored too, so only the first collider without a master world object is
        // reported during an enabled period.
        this.ignoreObjects.Add(hitObject);
        this.OnHit(new HitEventArgs(this.Collider2D.GetMasterWorldObject(), hitCollider, hitObject, this.CalculateHitLocation(hitCollider), this.CalculateHitNormal(hitCollider)));
    }

    // Determines a more accurate "hit point" by raycasting from both the target
    // and the source of hit the other.
    private Vector2 CalculateHitLocation(Collider2D hitCollider)
    {
        Vector2 sourcePosition = (Vector2)this.transform.position + this.Collider2D.offset;
        Vector2 targetPosition = (Vector2)hitCollider.transform.position + hitCollider.offset;

        Vector2 targetCol = RBPhysics2D.RayCastToTargetCollider(sourcePosition, hitCollider).point;
        Vector2 sourceCol = RBPhysics2D.RayCastToTargetCollider(targetPosition, this.Collider2D).point;

        // Keeps whichever point lies closer to the target's centre. For example, with the target
        // at (0,0), targetCol at (1,0) and sourceCol at (0.5,0), the squared distances are 1 and
        // 0.25, so sourceCol is returned.
        if ((targetPosition - targetCol).sqrMagnitude < (targetPosition - sourceCol).sqrMagnitude)
        {
            return targetCol;
        }
        else
        {
            return sourceCol;
        }
    }

    private Vector2 CalculateHitNormal(Collider2D hitCollider)
    {
        Vector2 targetPosition = (Vector2)hitCollider.transform.position + hitCollider.offset;
        Vector2 sourcePosition = (Vector2)this.transform.position + this.Collider2D.offset;
        // This is not normalized and points from the target toward the source, so its length is
        // the distance between the two centres. For example, a source at (3,4) and a target at
        // (0,0) give (3,4), with a length of 5.
        Vector2 normal = sourcePosition - targetPosition;

        return normal;
    }

    private void OnHit(HitEventArgs args)
    {
        // The null check skips raising the event when there are no subscribers; the component
        // itself is passed as the sender.
        if (this.Hit != null)
        {
            this.Hit(this, args);
        }
    }

}
