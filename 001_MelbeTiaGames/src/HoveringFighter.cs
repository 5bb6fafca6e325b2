using System;
using System.Linq;
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

/// <summary>
/// A Fighter that can hover over the ground.
/// </summary>
public abstract class HoveringFighter : Fighter {
	[Header("Hovering Fighter")]
	[Tooltip("The hovering configs for this Fighter.")]
	[SerializeField]
	private HoverStateConfig[] hoverStateConfigs;

	[Tooltip("Flags whether to keep hovering or not when this Fighter dies.")]
	[SerializeField]
	private bool stopHoveringOnDeath;

	private float desiredHeightSpeed; // The speed that the hovering should rise towards the DesiredHeight.
	private float desiredHeightOffGround; // The desired height we should reach above the ground.
	private float currentHeightSpeed; // The speed we are currently rising towards the DesiredHeight.
	private HoverStateConfig activeHoverState; // The current active state that we should be hovering in.

	public float DesiredHeight { get { return this.activeHoverState.HeightOffGround; } }

	/// <summary>
	/// Called during the final stage of a WorldObject's initialization just before starting its initial state.
	/// Inheriting types can override this to carry out their own special kind of initialization.
	/// </summary>
	protected override void LateInitialize () {
		base.LateInitialize();

		// Disable the gravity so we can manage our own vertical speed.
		this.BipedController.DesiredBase2d.IsGravityEnabled = false;

		// Height is driven from the fixed-step loop, alongside physics, instead of once per
		// rendered frame.
		FixedUpdateSender.CreateInstance(this.gameObject, this.UpdateFlyingHeight);
	}

	// Define some custom states that the HoveringFighter can enter for hovering purposes.
	[Flags]
	protected enum HoverStates
	{
		Idle = 0,
		Moving = 1 << 1,
		Attacking = 1 << 2,
		Dying = 1 << 3,
		/// <summary>
		/// Custom states use the high bits so subclasses can map their own states without clashing
		/// with Idle through Dying.
		/// </summary>
		CustomState1 = 1 << 30,
		CustomState2 = 1 << 29,
		CustomState3 = 1 << 28
	}

	protected void SetActiveHoverState (HoverStates hoverState) {
		// Matches by exact enum value, not by flag overlap; the first config listed for a state
		// wins.
		HoverStateConfig newHoverState = this.hoverStateConfigs.FirstOrDefault(s => s.HoverState == hoverState);
		// With no config for the state, the previous hover state stays active.
		if (newHoverState == null) {
			return;
		}

		this.activeHoverState = newHoverState;
	}

	/// <summary>
	/// Manages the height of the fighter based on whether it is floating in the 
	/// air or not.
	/// </summary>
	private void UpdateFlyingHeight () {
		// Knockback is left to gravity, which the HitKnockback state enables, so hovering must not
		// overwrite vertical speed here.
		if (this.CurrentHitReaction == DamageInfo.HitReaction.Knockback) {
			// No changes to vertical overrides when we're in knockback, otherwise we'll mess up
			// the Hit state.
			return;
		}

		// Null after death when stopHoveringOnDeath is set, so the fighter just falls.
		if (this.activeHoverState == null) {
			return;
		}
			
		// Positive when below the target height, negative when above; the sign sets the direction
		// of vertical speed.
		float heightDelta = this.activeHoverState.HeightOffGround- this.BipedController.HeightOffGround;
		float desiredHeightSpeed = this.activeHoverState.HeightSpeed * Mathf.Sign(heightDelta);

		// Slow down our rise speed towards our desired height. This gives the impression of rising up
		// and easing out when close to the desired height.
		float lerpT = Mathf.InverseLerp(0.0f, this.activeHoverState.HeightSpeedSlowDownThreshold, Mathf.Abs(heightDelta));
		// Speed scales linearly with distance inside the threshold. With threshold 8 and
		// HeightSpeed 10, a 4 unit gap gives speed 5, and gaps of 8 or more give the full 10.
		this.currentHeightSpeed = Mathf.Lerp(0, desiredHeightSpeed, lerpT);

		this.BipedController.SetVerticalSpeed(this.currentHeightSpeed);
	}

	[Serializable]
	private class HoverStateConfig {
		[Tooltip("The intended state that this config should apply to.")]
		[SerializeField]
		private HoverStates hoverState;

		public HoverStates HoverState { get { return this.hoverState; } }

		[Tooltip("The desired height above the ground that this HoveringFighter should achieve while this state is active.")]
		[SerializeField]
		private float heightOffGround;
		public float HeightOffGround { get { return this.heightOffGround; } }

		[Tooltip("The speed at which this HoveringFighter should reach its desired HeightOffGround.")]
		[SerializeField]
		private float heightSpeed;
		public float HeightSpeed { get { return this.heightSpeed; } }

		[Tooltip("How far away from this state's HeightOffGround should the HoveringFighter start to slow its HeightSpeed.")]
		[SerializeField]
		private float heightSpeedSlowDownThreshold = 8f;
		public float HeightSpeedSlowDownThreshold { get { return this.heightSpeedSlowDownThreshold; } }
	}

	protected class HoveringFighterStateMachine : Fighter.FighterStateMachine
	{
		/// <summary>
		/// Idle is the main state of a character.
		/// </summary>
		protected new class Idle : Fighter.FighterStateMachine.Idle
		{
			#region Event Handlers


			static void Enter (StateMachine.Instance instance)
			{
				HoveringFighter user = (HoveringFighter)instance.User;
				user.SetActiveHoverState(HoveringFighter.HoverStates.Idle);
			}
			#endregion

		}

		protected new class Moving : Fighter.FighterStateMachine.Moving
		{
			static void Enter (StateMachine.Instance instance)
			{
				HoveringFighter user = (HoveringFighter)instance.User;
				user.SetActiveHoverState(HoveringFighter.HoverStates.Moving);
			}
		}


		/// <summary>
		/// State for letting the character attack.
		/// </summary>
		protected new class Attacking : Fighter.FighterStateMachine.Attacking
		{
		}

		/// <summary>
		/// State for when the character is being hit by an attack.
		/// </summary>
		protected new class Hit : Fighter.FighterStateMachine.Hit
		{

			/// <summary>
			/// State for when the character is being knocked back by an attack.
			/// </summary>
			protected new class HitKnockback : Fighter.FighterStateMachine.Hit.HitKnockback
			{

				#region Event Handlers


				static void Enter (StateMachine.Instance instance)
				{
					HoveringFighter user = (HoveringFighter)instance.User;
					// Enable gravity while being knocked back. We disable it again on Exit.
					user.BipedController.DesiredBase2d.IsGravityEnabled = true;
				}

				static void Exit (StateMachine.Instance instance)
				{
					HoveringFighter user = (HoveringFighter)instance.User;
					// Disable the gravity since we're not in a hit state anymore.
					user.BipedController.DesiredBase2d.IsGravityEnabled = false;
				}
				#endregion

			}

		}


		/// <summary>
		/// Character is dying and plays death animation till it expires.
		/// </summary>
		protected new class Dying : Fighter.FighterStateMachine.Dying
		{
			#region Event Handlers


			static void Enter (StateMachine.Instance instance)
			{
				HoveringFighter user = (HoveringFighter)instance.User;

				// Clearing the hover state also stops UpdateFlyingHeight from setting vertical
				// speed, so gravity alone moves the body.
				if (user.stopHoveringOnDeath) {
					// Enable gravity so the Fighter falls to the ground.
					user.BipedController.DesiredBase2d.IsGravityEnabled = true;

					// Clear out the active hover state since we want the Fighter to really die now.
					user.activeHoverState = null;
				} else {
					// Manually enter the hover state for this.
					user.SetActiveHoverState(HoveringFighter.HoverStates.Dying);
				}
			}



			#endregion

		}
	}
}
