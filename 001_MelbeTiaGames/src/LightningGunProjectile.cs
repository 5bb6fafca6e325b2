/*
 * Lightning gun projectile that carries a strength clamped to 0..1, a damage scale and a
 * perfect-shot flag. On a hit, a perfect shot swaps in perfectHitFX before the base hit handling
 * runs.
 */
using UnityEngine;

public class LightningGunProjectile : Projectile
{
    #region Public Properties

    public float Strength
    {
        get
        {
            return strength;
        }
        set
        {
            strength = Mathf.Clamp01(value);
        }
    }

    public float DamageScale { get; set; }

    public bool IsPerfectShot { get; set; }

    #endregion Public Properties

    #region Variables

    [Header("Lightning Gun Projectile")]
    [SerializeField]
    [Tooltip("My tooltip")]
    private FX perfectHitFX;

    private float strength; // Also acts as a scale value

    #endregion Variables

    #region Callbacks

    protected override void DoHit(Projectile.Messages.Hit hitMsg)
    {
        // Change hit FX first so when the projectile uses the perfectHitFX
        if (IsPerfectShot)
        {
            // Must happen before base.DoHit, which plays ProjectileFX.Hit.
            this.ProjectileFX.Hit = perfectHitFX;
        }

        base.DoHit(hitMsg);

        bool isHealthUser = false;

        if (hitMsg.EventArgs.HitGameObject != null)
        {
            isHealthUser = hitMsg.EventArgs.HitGameObject.GetComponent<HealthUser>() != null;
        }

        // Passes through objects that carry a HealthUser and stops on anything else.
        this.ProjectileController2D.FlagForPassThrough = isHealthUser;
    }

    #endregion Callbacks
}
