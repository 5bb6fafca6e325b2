/*
 * An enemy fighter that, when its Attacking state receives a LaunchRocket message, spawns one
 * rocket and sets it homing on its AI target. The current facing blend picks both the spawn node
 * and the rocket's starting move direction. The four homing constants are passed unchanged to the
 * rocket.
 */
using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// Enemy with a rocket launcher that he points at you and fires.
/// </summary>
public class RocketLauncher : Fighter
{
    /// <summary>
    /// These are passed in order to SetHomingTarget as turn rate, height rate, delay and blend
    /// time.
    /// </summary>
    private const float RocketHomingDegreesPerSec = 90f;
    private const float RocketHomingHeightPerSec = 8f;
    private const float RocketHomingDelay = 0f;
    private const float RocketHomingBlendTime = 0.5f;

    [Header("Rocket Launcher")]
    [SerializeField, Tooltip("The prefab of the rocket to launch the attack.")]
    private Projectile rocketPrefab = null;

    [SerializeField, Tooltip("The node to spawn the rocket from during the attack, when facing right.")]
    private Node spawnNodeR = null;

    [SerializeField, Tooltip("The node to spawn the rocket from during the attack, when facing left.")]
    private Node spawnNodeL = null;

    /// <summary>
    /// Any facing other than Right uses the left node and the left direction.
    /// </summary>
    private Node RocketSpawnNode => this.CurrentFacingBlend == BlendDirection.Right ? this.spawnNodeR : this.spawnNodeL;

    private Vector2 RocketSpawnDirection => this.CurrentFacingBlend == BlendDirection.Right ? Vector2.right : Vector2.left;

    /// <summary>
    /// Only an AI-controlled launcher has a target; for any other launcher, null is passed as the
    /// homing target.
    /// </summary>
    private WorldObject CurrentTarget => this.IsAIControlled ? ((BrainAIFighter)this.Brain).CurrentTarget : null;

    protected override void Initialize()
    {
        base.Initialize();
    }

    /// <summary>
    /// Spawn the rocket projectile
    /// </summary>
    private void LaunchRocket()
    {
        // Launch the rocket
        Node spawnNode = this.RocketSpawnNode;

        // This starts from the prefab's own controller configuration and overrides only the move
        // direction, which is copied into the projectile configuration too.
        ProjectileController2D.Configuration controllerConfig = this.rocketPrefab.InitialControllerConfig;
        controllerConfig.MoveDirection = this.RocketSpawnDirection;

        Projectile.Configuration projectileConfig = new Projectile.Configuration()
        {
            DamageOwner = new DamageOwner(this),
            ControllerConfig = controllerConfig,
            MoveDirection = controllerConfig.MoveDirection,
        };

        // The rocket is spawned at the chosen node's top-down position.
        Projectile rocket = Projectile.Spawn(this.rocketPrefab, spawnNode.TopDownPosition, projectileConfig);

        // Have the rocket home in on the target
        rocket.SetHomingTarget(this.CurrentTarget, RocketHomingDegreesPerSec, RocketHomingHeightPerSec, RocketHomingDelay, RocketHomingBlendTime);
    }

    protected class RocketLauncherStateMachine : FighterStateMachine
    {
        protected class Attacking : FighterStateMachine.Attacking
        {
            /// <summary>
            /// The rocket fires only when this message arrives during Attacking; no other state
            /// here handles it.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, RocketLauncher.Messages.LaunchRocket msg)
            {
                RocketLauncher owner = (RocketLauncher)instance.User;
                owner.LaunchRocket();
            }
        }
    }
}
