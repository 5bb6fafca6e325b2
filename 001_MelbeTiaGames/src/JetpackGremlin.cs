using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

/// <summary>
/// Jetpack gremlin is a Hovering Fighter brawler that moves up and down with the player (well, he tries, but
/// sometimes he can't catch up to a jumping player).
/// </summary>
public partial class JetpackGremlin : HoveringFighter {
	[Header("Jetpack Gremlin")]
	[NotNull]
	[Tooltip("The projectile prefab to spawn when this Gremlin is dropping bombs.")]
	[SerializeField]
	private Projectile projectilePrefab;

	/// <summary>
	/// Non-null only while bombs are still to drop; IsAttacking reads this.
	/// </summary>
	private Coroutine bombDropCoroutine;
	private float originalMoveAccel;

	public float BombDropDuration { get { return 3.0f; } }
	public int NumBombsToDrop { get { return 4; } }
	public bool IsAttacking { get { return this.bombDropCoroutine != null; } }

	/// <summary>
	/// Cancels the bomb dropping that occurs during an attack. This is useful for taking
	/// respite in a different state to prevent bombs from being dropped while the 
	/// Gremlin is doing something else.
	/// </summary>
	public void CancelBombDropping()
	{
		if (this.bombDropCoroutine != null) {
			this.StopCoroutine(this.bombDropCoroutine);
			this.bombDropCoroutine = null;
		}
	}

	#region Attacking

	/// <summary>
	/// Performs the partial/active part of the attack.
	/// </summary>
	/// <param name="attack">Attack.</param>
	/// <param name="attackType">Attack type.</param>
	protected override void PerformPartialAttack (Attack attack, System.Enum attackType)
	{
		// Start coroutine to drop a number of bombs spread over the attack's duration
		this.bombDropCoroutine = this.StartCoroutine(this.BombCoroutineTEMP(this.NumBombsToDrop, this.BombDropDuration));
	}

	/// <summary>
	/// Coroutine to allow drop some bombs over time so the attack has duration.
	/// </summary>
	private IEnumerator BombCoroutineTEMP (int amount, float duration) {
		// Bombs are spaced evenly with the first one after a delay. 3 seconds over 4 bombs drops
		// one every 0.75 seconds, the last at 3 seconds.
		float dropDelay = duration / amount;
		for (int i = 0; i < amount; i++) {
			yield return new WaitForSeconds(dropDelay);
			this.SpawnBomb();
		}

		// Cleared on normal completion so IsAttacking turns false.
		this.bombDropCoroutine = null;
	}

	/// <summary>
	/// Creates a bomb from the prefab and drops it from the Gremlin's position.
	/// </summary>
	/// <returns>The bomb projectile that was spawned into the scene.</returns>
	private Projectile SpawnBomb () 
	{
		Node root = this.Root;
		Projectile.Configuration config = new Projectile.Configuration();
		// Set the Projectile's DamageOwner to ourselves so that it knows who it should apply damage to
		config.DamageOwner = new DamageOwner(this);
		config.ControllerConfig = this.projectilePrefab.InitialControllerConfig;
		config.MoveDirection = config.ControllerConfig.MoveDirection;

		// Spawns at the root's position, with the move direction taken from the prefab's own
		// controller config.
		return Projectile.Spawn(this.projectilePrefab, root.TopDownPosition, config, null);
	}
	#endregion

	private enum AnimID
	{
		TakeOff,
		Land,
		LandIdle
	}
		
	[Flags]
	protected enum GremlinHoverStates
	{
		/// <summary>
		/// Shares its bit with HoverStates.CustomState1, which Resting passes to
		/// SetActiveHoverState.
		/// </summary>
		Resting = 1 << 30,
	}

	protected new class JetpackGremlinStateMachine : HoveringFighterStateMachine
	{
		static void Handle (StateMachine.Instance instance, Messages.GoToRest msg)
		{
			StateMachine.ChangeState<Resting>(instance);
		}

		/// <summary>
		/// This JetpackGremlin is resting from an attack. Resting means it is grounded,
		/// and after some time on the ground it will take off back into the air to fend off
		/// players.
		/// </summary>
		protected class Resting : StateMachine.State
		{
			#region Event Handlers


			static void Enter (StateMachine.Instance instance)
			{
				JetpackGremlin user = (JetpackGremlin)instance.User;

				// Bring grounded gremlin to a stop before landing so he doesn't slide
				user.WantsTo.MoveThrottle = 0.0f;
				// Applies the zero throttle now, before the landing hover state takes effect, so
				// no leftover momentum carries into the landing.
				user.UpdateSpeed();

				user.SetActiveHoverState(HoverStates.CustomState1);
				// Resting is only a parent; it moves straight on to its Landing substate.
				StateMachine.ChangeState<Landing>(instance);
			}

			static void Exit (StateMachine.Instance instance)
			{
				JetpackGremlin user = (JetpackGremlin)instance.User;

				// Tell any interested parties in case they want to trigger another attack.
				user.NotificationListeners.SendMessageToAll(new Notify.FinishedResting());

				// Restore original MoveAcceleration
				user.BipedController.ConfigBiped2d.MoveAcceleration = user.originalMoveAccel;
			}
			#endregion

			protected class Landing : StateMachine.State
			{
				static void Enter (StateMachine.Instance instance)
				{
					JetpackGremlin user = (JetpackGremlin)instance.User;
					user.PlayAnim(JetpackGremlin.AnimID.Land);
				}

				static void Handle (StateMachine.Instance instance, CommonMessages.AnimationCompleted anim)
				{
					StateMachine.ChangeState<LandIdle>(instance);
				}
			}

			protected class LandIdle : StateMachine.State
			{
				static void Enter (StateMachine.Instance instance)
				{
					JetpackGremlin user = (JetpackGremlin)instance.User;
					user.PlayAnim(JetpackGremlin.AnimID.LandIdle);

					// Saved here for Resting.Exit to restore.
					user.originalMoveAccel = user.BipedController.ConfigBiped2d.MoveAcceleration;
					user.BipedController.ConfigBiped2d.MoveAcceleration = 18f;

					// Rests for 3 seconds before taking off.
					user.Timers.StartTimer (TimerIDs.RestDurationComplete, 3.0f);
				}
				static void Handle (StateMachine.Instance instance, CommonMessages.TimerCompleted timer)
				{
					if (timer.TimerId == TimerIDs.RestDurationComplete) {
						StateMachine.ChangeState<TakeOff>(instance);
						return;
					}

					// Message not handled, pass to next message handler
					StateMachine.StateNextHandler(instance, ref timer);
				}
			}

			protected class TakeOff : StateMachine.State
			{
				static void Enter (StateMachine.Instance instance)
				{
					JetpackGremlin user = (JetpackGremlin)instance.User;
					user.PlayAnim(JetpackGremlin.AnimID.TakeOff);
				}

				static void Handle (StateMachine.Instance instance, CommonMessages.AnimationCompleted anim)
				{
					// Leaving TakeOff for another state exits Resting, which restores acceleration
					// and sends FinishedResting.
					StateMachine.ChangeState<AutoChangeState>(instance);
				}
			}
		}

		protected new class Hit : HoveringFighter.HoveringFighterStateMachine.Hit
		{
			static void Enter (StateMachine.Instance instance)
			{
				JetpackGremlin user = (JetpackGremlin)instance.User;

				// Slow down buzz movement after being hit
				user.originalMoveAccel = user.BipedController.ConfigBiped2d.MoveAcceleration;
				user.BipedController.ConfigBiped2d.MoveAcceleration = 18f;
			}

			static void Exit (StateMachine.Instance instance)
			{
				JetpackGremlin user = (JetpackGremlin)instance.User;

				user.BipedController.ConfigBiped2d.MoveAcceleration = user.originalMoveAccel;
			}
		}
	}

	protected static class TimerIDs
	{
		public const string RestDurationComplete = "RestDurationComplete";
	}
}
