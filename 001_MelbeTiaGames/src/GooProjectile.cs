using UnityEngine;

/// <summary>
/// Projectile for the Pea Puddle plant. Just extends the base Projectile class with some additional options.
/// </summary>
public class GooProjectile : Projectile
{
    #region Public Properties

    // If 1, goop will use all its AOEs, and if < 1 it will only spawn "runts" of all the AOEs
    // Strength also includes scale. If strength is 0.5, AOEs will be scaled by 0.5. If 0, projectile will be local scale 0.
    public float Strength
    {
        get
        {
            return strength;
        }
        set
        {
            // Clamped to 0..1, and the transform scale follows it, so 0.5 halves the projectile
            // and 0 hides it.
            strength = Mathf.Clamp01(value);
            transform.localScale = Vector3.one * strength;
        }
    }

    #endregion Public Properties

    #region Variables

    private float strength; // Also acts as a scale value

    #endregion Variables

    protected override void DoHit(Projectile.Messages.Hit hitMsg)
    {
        base.DoHit(hitMsg);

        bool isHealthUser = false;

        if (hitMsg.EventArgs.HitGameObject != null)
        {
            isHealthUser = hitMsg.EventArgs.HitGameObject.GetComponent<HealthUser>() != null;
        }

        // The shot keeps going through anything with a HealthUser and stops on other colliders.
        this.ProjectileController2D.FlagForPassThrough = isHealthUser;

        // From the second ground hit on, the bounce FX is cleared, so later bounces show only the
        // flash.
        if (NumGroundHits >= 2)
        {
            // Flash before AOE to give better visible feedback
            HitFlash hitFlash = GetComponentInChildren<HitFlash>();
            // Assumes a HitFlash on a child object; without one this throws.
            hitFlash.Flash(duration: 0.06f);

            ProjectileFX.GroundBounce = null;
        }
    }

    #region Protected / Private methods

    protected override FX SpawnChainedFX(FX chainedFX, Node spawnNode = null, FX.ChainedFX.AttachMode attachMode = ChainedFX.AttachMode.Detached, float faceHeading = -90)
    {
        FX fxInstance = base.SpawnChainedFX(chainedFX, spawnNode, attachMode, faceHeading: -90);

        // Scale size of FX
        if (fxInstance.GetType() == typeof(AOE))
        {
            ((AOE)fxInstance).Scale = this.Strength;
        }

        return fxInstance;
    }

    protected override Decal SpawnChainedDecal(Decal decal, TopDown2DVector spawnPosition)
    {
        Decal decalInstance = base.SpawnChainedDecal(decal, spawnPosition);
        // Multiplies the prefab's own scale, so strength 0.5 halves whatever size the decal
        // already had.
        decalInstance.transform.localScale *= this.Strength;
        return decalInstance;
    }

    #endregion Protected / Private methods

}
