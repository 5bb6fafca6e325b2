using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Put beside a body collider, hurts whatever touches it on behalf of the collider's master
/// WorldObject while enabled.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class TouchDamageCollider : MonoBehaviour, IDamageOwnerCarrier
{
    [SerializeField]
    [Tooltip("The damage dealt to what touches this collider.")]
    private DamageInfo damageInfo;

    private DamageOwner damageOwner;

    /// <summary>
    /// Gets or sets the owner of the damage. Until one is set, it is the collider's master
    /// WorldObject.
    /// </summary>
    public DamageOwner DamageOwner
    {
        get
        {
            if (this.damageOwner == null)
            {
                this.damageOwner = new DamageOwner(this.GetComponent<Collider2D>().GetMasterWorldObject());
            }

            return this.damageOwner;
        }

        set
        {
            this.damageOwner = value;
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        this.TryDamage(collision.collider);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        this.TryDamage(other);
    }

    /// <summary>
    /// The victim is pushed away from the owner. The engine also calls the contact messages of a
    /// disabled component, so the enabled flag is checked here.
    /// </summary>
    private void TryDamage(Collider2D other)
    {
        if (!this.enabled || this.damageInfo == null)
        {
            return;
        }

        WorldObject victim = other.GetMasterWorldObject();
        HealthUser victimHealthUser = victim != null ? victim.GetComponent<HealthUser>() : null;
        if (victimHealthUser == null)
        {
            return;
        }

        DamageOwner owner = this.DamageOwner;
        TopDown2DVector victimPosition = victim.Root.TopDownPosition;
        TopDown2DVector direction = owner.WorldObject != null ? (victimPosition - owner.WorldObject.Root.TopDownPosition).Normalized() : TopDown2DVector.Zero;
        victimHealthUser.Health.TakeDamage(new Damage(this.damageInfo, victimPosition, direction, owner, other));
    }
}
