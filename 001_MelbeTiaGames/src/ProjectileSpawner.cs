using MelbeTiaGames.Tools;
using UnityEngine;

public class ProjectileSpawner : PatternSpawner<Projectile>
{
    /// <summary>
    /// Gets or sets the object that's firing this gun's projectiles.
    /// </summary>
    /// <value>
    /// The object that's firing this gun's projectiles.
    /// </value>
    /// <remarks>
    /// The Originator is the object that actually created the projectile,
    /// and is different from the DamageOwner. When it is not set, the
    /// DamageOwner's world object is used as the originator.
    /// </remarks>
    public GameObject Origiator
    {
        get;
        set;
    }

    /// <summary>
    /// Builds a fresh configuration for each shot, so values rolled from the ranges differ from
    /// shot to shot.
    /// </summary>
    protected override Projectile SpawnAndConfigureShotIndex(int index)
    {
        Projectile ammo = this.Ammo[index];
        ProjectileController2D.Configuration projectileControllerConfig = new ProjectileController2D.Configuration();

        // If we have patterns in the spawner for speed, vertical speed, and rotationSpeed, those will override the ammo's defaults.
        // If we don't, use values from the ammo itself.
        projectileControllerConfig.RotationSpeed = this.RotationSpeedMinMax != FloatBounds.NaN
            ? this.RotationSpeedMinMax.GetRandomValueWithinBounds()
            : ammo.InitialControllerConfig.RotationSpeed;
        // A bounds equal to FloatBounds.NaN means no range is set, so the ammo's own value is
        // used; any other bounds, even a zero-width one, overrides it.
        projectileControllerConfig.SpeedXY = this.SpeedXYMinMax != FloatBounds.NaN
            ? this.SpeedXYMinMax.GetRandomValueWithinBounds()
            : ammo.InitialControllerConfig.SpeedXY;
        projectileControllerConfig.VerticalSpeed = this.SpeedZMinMax != FloatBounds.NaN
            ? this.SpeedZMinMax.GetRandomValueWithinBounds()
            : ammo.InitialControllerConfig.VerticalSpeed;

        // Setup the Projectile configuration for this shot
        Projectile.Configuration projectileConfig = new Projectile.Configuration();
        // The pattern angle is relative to the spawner root's facing, so turning the root turns
        // the whole volley.
        float projectileLocalFaceHeading = this.ShotPattern.Get(index) + this.Root.LocalFaceHeading;
        Vector2 projectileHeading = Vector2Utilities.GetDirectionFromHeading(projectileLocalFaceHeading);
        projectileConfig.MoveDirection = projectileHeading;
        projectileConfig.FaceHeading = projectileLocalFaceHeading;
        projectileConfig.DamageOwner = this.DamageOwner;
        projectileConfig.ControllerConfig = projectileControllerConfig;

        // Origiator takes precedence; the damage owner's world object is only a fallback, and the
        // originator stays null when neither is available.
        GameObject realOriginator = this.Origiator;

        if (realOriginator == null && this.DamageOwner != null && this.DamageOwner.WorldObject != null)
        {
            realOriginator = this.DamageOwner.WorldObject.gameObject;
        }

        return Projectile.Spawn(ammo, this.Root.TopDownPosition, projectileConfig, realOriginator);
    }
}
