using UnityEngine;

/// <summary>
/// Projectile for the Pea Shooter plant. Just extends the base Projectile class with some additional options.
/// </summary>
public class PeaShooterProjectile : Projectile
{
    #region Public Properties

    /// <summary>
    /// Not read in this class.
    /// </summary>
    public float ChargePercent { get; set; }

    #endregion Public Properties

    #region Callbacks
    #endregion Callbacks
}
