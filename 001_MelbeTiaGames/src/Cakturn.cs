/*
 * Makes a doodad that launches one projectile along the direction of a hit that kills it. The
 * Active state's DamageReceived handler first lets StateNextHandler process the message, then
 * checks IsDead. If the doodad is dead, it calls SpawnSpikeOrbInDirection with the hit's direction
 * and force. The launch speed is force divided by the projectile's mass. The pitch is raised
 * halfway toward vertical before the values go into a projectile configuration whose damage is
 * owned by this doodad.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Cakturn.
/// A "deadly" turnip that spawns spike orbs when killed.
/// </summary>
public class Cakturn : Doodad
{
    protected class CakturnStateMachine : DoodadStateMachine
    {
        protected class Active : DoodadStateMachine.Active
        {
            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {    
                StateMachine.StateNextHandler(instance, ref msg);
                
                var cakturn = instance.User as Cakturn;
                if (cakturn.IsDead)
                {
                    cakturn.SpawnSpikeOrbInDirection(msg.ReceivedDamage.Direction, msg.ReceivedDamage.Force);
                }
            }
        }
    }

	[Header("Cakturn")]
	[SerializeField, Tooltip("Reference to the Projectile prefab to spawn.")]
	private Projectile projectilePrefab;


	private void SpawnSpikeOrbInDirection(TopDown2DVector direction, float force)
	{
		if (projectilePrefab == null)
		{
			return;
		}
		
		var spawnNode = this.FindNodeByID( NodeID.Proj0 );
		// Speed follows force over mass: a force of 10 on a projectile of mass 2 gives a velocity
		// of length 5 along the hit direction.
		var velocity = direction * ( force / projectilePrefab.ProjectileController2D.ConfigBase2d.Mass );
		// Target pitch is halfway between the current pitch and 90: a flat hit at pitch 0 becomes
		// 45, and one at 30 becomes 60.
		float pitchAdjustment = Mathf.Lerp( velocity.Pitch, 90, 0.5f ); // Pitch it up a little
		// PitchUp takes a delta, so subtracting the current pitch turns the target angle into the
		// amount to rotate.
		velocity.PitchUp( pitchAdjustment - velocity.Pitch ); // Discard the lower pitch

		// Starts from the prefab's initial controller config, so settings not overwritten below
		// keep their authored values.
		var controllerConfig = projectilePrefab.InitialControllerConfig;
		controllerConfig.SpeedXY = velocity.GameSpaceXY.magnitude;
		controllerConfig.VerticalSpeed = velocity.GameSpaceVector.z;
		controllerConfig.MoveDirection = velocity.GameSpaceXY;

		var config = new Projectile.Configuration();
		// Damage from the spawned projectile is attributed to this doodad.
		config.DamageOwner = new DamageOwner( this );
		config.ControllerConfig = controllerConfig;
		config.MoveDirection = config.ControllerConfig.MoveDirection;

		Projectile.Spawn(this.projectilePrefab, spawnNode.TopDownPosition, config);
	}
}
