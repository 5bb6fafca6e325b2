/*
 * Makes a stationary fighter whose Attacking state answers the ShootProjectile message by calling
 * the virtual ShootProjectile. That method builds a projectile configuration from the fighter's
 * facing and spawns the projectile. Subclasses override it to change the projectile it returns.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A generic NPC that stays stationary and shoots projectiles.
/// </summary>
public partial class StandingRanged : Fighter
{
    [Header("Standing Ranged")]
    [SerializeField]
    [Tooltip("The Projectile to shoot when attacking.")]
    private Projectile projectileToShoot;

    [SerializeField]
    [Tooltip("The Node from which the projectile will spawn.")]
    private Node projectileSpawnNode;

    /// <summary>
    /// When set, the facing direction is rounded with RoundToOctants before the heading is
    /// computed.
    /// </summary>
    [SerializeField]
    [Tooltip("If flagged, the projectile will be locked to octant directions.")]
    private bool lockProjectileToOctants;

    protected class StandingRangedStateMachine : FighterStateMachine
    {
        protected class Attacking : FighterStateMachine.Attacking
        {
            private static void Handle(StateMachine.Instance instance, Messages.ShootProjectile msg)
            {
                var standingRanged = (StandingRanged)instance.User;
                standingRanged.ShootProjectile();
            }
        }
    }

    /// <summary>
    /// Returns null when no prefab is set or the brain has no current target. Overrides must check
    /// for null before using the result.
    /// </summary>
    protected virtual Projectile ShootProjectile()
    {
        var brainAi = (BrainAIFighter)this.Brain;
        if (this.projectileToShoot != null && brainAi.CurrentTarget != null)
        {
            var config = new Projectile.Configuration();
            // The shot follows the fighter's facing, not the target's position. The target only
            // decides whether the fighter shoots at all.
            config.MoveDirection = BipedController.DesiredBiped2d.FaceDirection;

            if (this.lockProjectileToOctants)
            {
                config.MoveDirection = config.MoveDirection.RoundToOctants();
            }

            // The heading is computed after any octant rounding, so the sprite matches the
            // direction the projectile actually moves.
            config.FaceHeading = Vector2Utilities.GetHeadingFromDirection(config.MoveDirection);
            config.DamageOwner = new DamageOwner(this);
            config.ControllerConfig = this.projectileToShoot.InitialControllerConfig;

            // With no spawn node set, the projectile starts at the root.
            Node spawnNode = this.projectileSpawnNode == null ? this.Root : this.projectileSpawnNode;

            return Projectile.Spawn(this.projectileToShoot, spawnNode.TopDownPosition, config);
        }

        return null;
    }
}
