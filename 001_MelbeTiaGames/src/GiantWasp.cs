/*
 * Overrides a hovering fighter's dash attack and hit states. While the dash executes, the wasp is
 * made unpushable and given maximum mass. The Stop phase lowers move acceleration to 15, starts a
 * recovery timer and switches to AutoChangeState when the timer fires; Hit also lowers
 * acceleration to 15. Each Enter saves the replaced value in a field that the matching Exit
 * restores, so those fields hold meaningful values only between an Enter and its Exit.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;
using MelbeTiaGames.Tools;

/// <summary>
/// Most of the main enemy stuff is in HoveringFighter/Fighter, but Giant Wasp doesn't
/// quite fit into that flow.
/// </summary>
public class GiantWasp : HoveringFighter
{
	#region StateMachines

	protected class GiantWaspStateMachine : HoveringFighter.HoveringFighterStateMachine
	{
		#region Attacking

		protected class Attacking : HoveringFighter.HoveringFighterStateMachine.Attacking
		{
			#region ThreePartDashAttacking

			protected class ThreePartDash : Fighter.FighterStateMachine.Attacking.ThreePartDash
			{
				#region Execute

				protected class Execute : Fighter.FighterStateMachine.Attacking.ThreePartDash.Execute
				{
					private static void Enter(Instance instance)
					{
						GiantWasp wasp = (GiantWasp)instance.User;
						wasp.SetActiveHoverState(HoveringFighter.HoverStates.Attacking);

						wasp.BipedController.IsPushable = false;
						// Saved from the controller's current mass before the desired mass is set
						// to float.MaxValue; Exit writes it back and makes the wasp pushable
						// again.
						wasp.massBeforeAttacking = wasp.BipedController.Mass;
						wasp.BipedController.DesiredBase2d.Mass = float.MaxValue;
					}

					private static void Exit(Instance instance)
					{
						GiantWasp wasp = (GiantWasp)instance.User;
						wasp.BipedController.IsPushable = true;
						wasp.BipedController.DesiredBase2d.Mass = wasp.massBeforeAttacking;
					}
				}

				#endregion Execute

				#region Stop

				protected class Stop : Fighter.FighterStateMachine.Attacking.ThreePartDash.Stop
				{
					private static void Enter(Instance instance)
					{
						GiantWasp wasp = (GiantWasp)instance.User;
						wasp.moveAccelBeforeEndOfAttack = wasp.BipedController.ConfigBiped2d.MoveAcceleration;
						wasp.BipedController.ConfigBiped2d.MoveAcceleration = 15;
						// The recovery length comes from postAttackRecoveryDuration, and the Stop
						// state holds until this timer completes.
						wasp.Timers.StartTimer(TimerIDs.PostAttackCooldownComplete, wasp.postAttackRecoveryDuration);
					}

					private static void Exit(Instance instance)
					{
						GiantWasp wasp = (GiantWasp)instance.User;
						wasp.BipedController.ConfigBiped2d.MoveAcceleration = wasp.moveAccelBeforeEndOfAttack;
					}

					/// <summary>
					/// Switches to the idle animation once the stop animation ends, while the state
					/// keeps waiting for the recovery timer.
					/// </summary>
					private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
					{
						GiantWasp wasp = (GiantWasp)instance.User;
						wasp.PlayAnim(Character.AnimID.Idle);
					}

					private static void Handle(Instance instance, CommonMessages.TimerCompleted msg)
					{
						// Other timer IDs are only forwarded; the post-attack timer also leaves
						// the dash for AutoChangeState before forwarding.
						if (msg.TimerId == TimerIDs.PostAttackCooldownComplete)
						{
							instance.ChangeState<Fighter.FighterStateMachine.AutoChangeState>();
						}
						instance.StateNextHandler(ref msg);
					}
				}

				#endregion Stop
			}

			#endregion ThreePartDashAttacking
		}

		#endregion Attacking

		#region Hit

		protected class Hit : HoveringFighter.HoveringFighterStateMachine.Hit
		{
			private static void Enter(Instance instance)
			{
				GiantWasp wasp = (GiantWasp)instance.User;
				wasp.moveAccelBeforeHit = wasp.BipedController.ConfigBiped2d.MoveAcceleration;
				wasp.BipedController.ConfigBiped2d.MoveAcceleration = 15;
			}

			private static void Exit(Instance instance)
			{
				GiantWasp wasp = (GiantWasp)instance.User;
				wasp.BipedController.ConfigBiped2d.MoveAcceleration = wasp.moveAccelBeforeHit;
			}
		}

		#endregion Hit
	}

	#endregion StateMachines

	private List<Collider2D> ignoredCharacterColliders = new List<Collider2D>();

	protected static class TimerIDs
	{
		public const string PostAttackCooldownComplete = "PostAttackCooldownComplete";
	}

	[Header("Giant Wasp")]
	[SerializeField, Tooltip("How long the GiantWasp should take to recover on the ground after attacking.")]
	private float postAttackRecoveryDuration;

	private float moveAccelBeforeEndOfAttack;
	private float massBeforeAttacking;
	private float moveAccelBeforeHit;

	/// <summary>
	/// Toggles physics collisions between the wasp's body colliders and every character's body
	/// colliders. Ignoring fills a cached list once; another ignore call while the list is
	/// non-empty returns early, so characters spawned in between are not included. Restoring walks
	/// the cached list and then clears it; called with false on an empty list it does nothing.
	/// </summary>
	private void SetCharacterCollisionIgnored(bool wantsToIgnore)
	{
		// Find all characters once, and store the collider, then
		// we can use that collider array to set ignoreCollision
		// calls.
		if (wantsToIgnore)
		{
			// If we already have the characters stored, just use the stored values
			if (ignoredCharacterColliders.Count > 0)
			{
				return;
			}
			
			var characters = gameObject.scene.FindComponentsOfType<Character>(true);
			foreach (Character character in characters)
			{
				ignoredCharacterColliders.AddRange(character.GetBodyColliders());
			}
		}

		Collider2D[] gwColliders = GetBodyColliders();
		foreach (Collider2D charCollider in ignoredCharacterColliders)
		{
			foreach (Collider2D gwCollider in gwColliders)
			{
				Physics2D.IgnoreCollision(gwCollider, charCollider, wantsToIgnore);
			}
		}

		// Clean up if we're done
		if (!wantsToIgnore)
		{
			ignoredCharacterColliders.Clear();
		}
	}
}
