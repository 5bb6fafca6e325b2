/*
 * Makes a doodad that, when shaken, pushes the shaking object away from itself. Melee damage
 * becomes a Shake message carrying the attacker's world object, and the Active state's Shake
 * handler calls ImpulseVictim with that initiator before passing the message on. ImpulseVictim
 * acts only on objects with a BipedController2D. It snaps them to their node position and applies
 * a force along the line from this doodad to them, scaled by impulseAmount. It then spawns the
 * optional bounce FX.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// BounceMushroom
/// A mushroom (or flower) that bounces things.
/// </summary>
public class BounceMushroom : Doodad
{
	protected class BounceMushroomStateMachine : DoodadStateMachine
	{
		protected class Active : DoodadStateMachine.Active
		{
			private static void Handle(StateMachine.Instance instance, Messages.Shake msg)
			{
				var mushroom = instance.User as BounceMushroom;
				mushroom.ImpulseVictim(msg.Initiator);

				StateMachine.StateNextHandler(instance, ref msg);
			}

			private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
			{
				// Only melee hits cause a bounce; other damage methods just go on to the next
				// handler.
				if (msg.IncomingDamage.Info.Method == DamageInfo.DamageMethod.Melee)
				{
					var mushroom = instance.User as BounceMushroom;
					mushroom.SendMsg(new Doodad.Messages.Shake()
					{
						Initiator = msg.IncomingDamage.Owner.WorldObject
					});
				}

				StateMachine.StateNextHandler(instance, ref msg);
			}
		}
	}

	[Header("Bounce Mushroom")]
	[SerializeField, Tooltip("The amount of impulse to apply to things that touch this doodad.")]
	private float impulseAmount;

	[SerializeField, Tooltip("FX to spawn when this BounceMushroom bounces.")]
	private FX bounceFXPrefab;

	private void ImpulseVictim( WorldObject victim )
	{
		var controller = victim.GetComponent<BipedController2D>( );
		if ( controller != null )
		{
			// First snap it to its current Node's position.
			controller.SnapToPosition( victim.Root.TopDownPosition );

			// The direction is normalized in the XY plane, so the push strength is impulseAmount
			// at any distance; a victim 3 units due east gets a force of (impulseAmount, 0).
			var direction = ( victim.Root.TopDownPosition - this.Root.TopDownPosition ).GameSpaceXY.normalized;
			var impulseVector = direction * this.impulseAmount;
			controller.ApplyForce(impulseVector);

			if (bounceFXPrefab != null)
			{
				// The FX spawns at this doodad's FX0 node, not at the victim.
				var fxNode = this.Root.FindNodeByID(NodeID.FX0);
				WorldObject.Spawn2D<FX>(bounceFXPrefab, fxNode.TopDownPosition, -90);
			}
		}
	}
}
