using UnityEngine;

/// <summary>
/// One hit: a copy of the <see cref="DamageInfo"/> that handlers may change while the hit is
/// processed, where it lands, which way it pushes and who dealt it.
/// </summary>
public class Damage
{
    private readonly float forceScale;

    /// <summary>
    /// The info is copied, so changes made to this hit never reach the asset or other hits.
    /// </summary>
    /// <param name="damageInfo">The kind of damage.</param>
    /// <param name="position">Where the hit lands.</param>
    /// <param name="knockbackVector">The direction of the push.</param>
    /// <param name="damageOwner">Who dealt it; null counts as <see cref="DamageOwner.None"/>.</param>
    /// <param name="sourceObject">The collider that was hit, if any.</param>
    /// <param name="forceScale">Scales the info's default force.</param>
    /// <param name="positionOffset">Moves the landing point in the ground plane.</param>
    public Damage(
        DamageInfo damageInfo,
        TopDown2DVector position,
        TopDown2DVector knockbackVector = default,
        DamageOwner damageOwner = null,
        Collider2D sourceObject = null,
        float forceScale = 1f,
        Vector2 positionOffset = default)
    {
        this.Info = Object.Instantiate(damageInfo);
        this.Position = position + new TopDown2DVector(positionOffset);
        this.Direction = knockbackVector;
        this.Owner = damageOwner ?? DamageOwner.None;
        this.HitCollider = sourceObject;
        this.forceScale = forceScale;
    }

    public DamageInfo Info { get; private set; }

    public TopDown2DVector Position { get; private set; }

    public TopDown2DVector Direction { get; private set; }

    public DamageOwner Owner { get; private set; }

    public Collider2D HitCollider { get; private set; }

    /// <summary>
    /// Gets the push of the hit, read from the info each time so changes to it count.
    /// </summary>
    public float Force
    {
        get { return this.Info.DefaultForce * this.forceScale; }
    }

    /// <summary>
    /// Gets or sets whether the victim refuses this hit. Set while the victim hears
    /// <see cref="Health.Notify.ReceivingDamage"/>.
    /// </summary>
    public bool IsDenied { get; set; }
}
