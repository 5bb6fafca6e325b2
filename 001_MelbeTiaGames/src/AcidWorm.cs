/*
 * Drives an acid-lobbing enemy's attack. Entering the Attacking state resets the remembered
 * destination to an infinity sentinel. Each LaunchAcidBlob message then aims at the brain's
 * current target, or at the last position aimed at during this attack. It solves a ballistic
 * trajectory from the shot spawn node and spawns a configured projectile, with an optional launch
 * sound.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Fighter enemy that lobs acid blobs.
/// </summary>
public partial class AcidWorm : Fighter
{
    /// <summary>
    /// The prefab of the acid blob to lob during the attack.
    /// </summary>
    [SerializeField]
    [Header("Acid Worm")]
    [Tooltip("The prefab of the acid blob to lob during the attack.")]
    private Projectile shotPrefab;

    /// <summary>
    /// The node to spawn the acid blob from during the attack.
    /// </summary>
    [SerializeField]
    [Tooltip("The node to spawn the acid blob from during the attack.")]
    private Node shotSpawnNode;

    /// <summary>
    /// The SoundEffect to play on the acid blob when it is launched.
    /// </summary>
    [SerializeField]
    [Tooltip("The SoundEffect to play on the acid blob when it is launched.")]
    private SoundEffect launchBombSFX = null;

    /// <summary>
    /// Last position a blob was aimed at; TopDown2DVector.Infinity means no aim has been recorded
    /// since the attack began.
    /// </summary>
    private TopDown2DVector attackDestination;

    protected class AcidWormStateMachine : FighterStateMachine
    {
        protected class Attacking : FighterStateMachine.Attacking
        {
            private static void Enter(MelbeTiaGames.StateMachine.StateMachine.Instance instance)
            {
                AcidWorm acidWorm = (AcidWorm)instance.User;
                // Resetting on each entry keeps a target from an earlier attack from being reused
                // once the brain loses its target.
                acidWorm.attackDestination = TopDown2DVector.Infinity;
            }

            private static void Handle(MelbeTiaGames.StateMachine.StateMachine.Instance instance, Messages.LaunchAcidBlob msg)
            {
                AcidWorm acidWorm = (AcidWorm)instance.User;
                BrainAIFighter brain = acidWorm.Brain as BrainAIFighter;
                // A live target refreshes the aim point. Without one, the shot reuses the previous
                // aim point from this attack, or is skipped if there has been none yet.
                if (brain.CurrentTarget != null)
                {
                    acidWorm.attackDestination = brain.CurrentTarget.Root.TopDownPosition;
                }
                else if (acidWorm.attackDestination.Equals(TopDown2DVector.Infinity))
                {
                    return;
                }

                TopDown2DVector destination = acidWorm.attackDestination;
                Projectile projectilePrefab = acidWorm.shotPrefab;
                TopDown2DVector spawnPosition = acidWorm.shotSpawnNode.TopDownPosition;

                // The arc uses the prefab's own gravity scale and speed, so the solved launch
                // velocity matches how the spawned projectile will actually move.
                Trajectory trajectory = new Trajectory(spawnPosition, destination, projectilePrefab.ProjectileController2D.ConfigBase2d.GravityScale);
                trajectory.CalculateTrajectoryForSpeed(projectilePrefab.InitialControllerConfig.Speed);
                // An invalid trajectory (the destination cannot be reached at that speed) silently
                // cancels this launch.
                if (!trajectory.IsValid)
                {
                    return;
                }

                ProjectileController2D.Configuration controllerConfig = projectilePrefab.InitialControllerConfig;
                // The high arc's launch velocity is split into horizontal ground speed (x) and
                // vertical speed (y) for the 2D controller.
                controllerConfig.SpeedXY = trajectory.HighArc.LaunchVelocity.x;
                controllerConfig.VerticalSpeed = trajectory.HighArc.LaunchVelocity.y;
                controllerConfig.MoveDirection = ((Vector2)trajectory.Direction).normalized;

                Projectile.Configuration projectileConfig = new Projectile.Configuration();
                projectileConfig.DamageOwner = new DamageOwner(acidWorm);
                projectileConfig.ControllerConfig = controllerConfig;
                projectileConfig.MoveDirection = projectileConfig.ControllerConfig.MoveDirection; // Using the controller's direction

                Projectile projectile = Projectile.Spawn(projectilePrefab, spawnPosition, projectileConfig);
                if (acidWorm.launchBombSFX != null)
                {
                    Singleton<SoundManager>.Instance.PlaySoundOn(acidWorm.launchBombSFX, projectile, NodeID.Root);
                }
            }
        }
    }
}
