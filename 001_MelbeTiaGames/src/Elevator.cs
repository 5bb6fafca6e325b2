/*
 * Drives an elevator through a message-driven state machine with Down, MovingUp, Up and MovingDown
 * states, plus an initial state that picks Up or Down from IsInitiallyUp once initialization
 * completes. A positive UpTime or DownTime starts a timer, and when it fires the elevator moves to
 * the opposite moving state, so it cycles on its own. Moving states play an animation and settle
 * when it completes, or settle at once if no animation exists. Separately, optional up and down
 * triggers teleport a player through a PortalToPortal and send the matching move message.
 */
using System;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using StateMachineState = MelbeTiaGames.StateMachine.StateMachine.State;

public partial class Elevator : WorldObject
{
	/// <summary>
	/// These keys are used both to start timers and to recognise them in TimerCompleted handlers,
	/// so the two must stay identical.
	/// </summary>
	protected static class TimerIDs
	{
		public const string UpTime = "UpTime";
		public const string DownTime = "DownTime";
	}

	protected enum AnimID
	{
		Down,
		Up,
		MovingUp,
		MovingDown
	}

	protected class ElevatorStateMachine : StateMachine
	{
		[StateMachine.State.InitialState]
		protected class Initialize : StateMachine.State
		{
			/// <summary>
			/// The message is forwarded before the first state is chosen, so the base
			/// initialization handling runs first.
			/// </summary>
			private static void Handle (Instance instance, CommonMessages.InitializationCompleted msg)
			{
				StateNextHandler (instance, ref msg);
				var user = ((Elevator)instance.User);
				if (user.IsInitiallyUp)
                {
                    ChangeState<Up>(instance);
				}
				else
				{
					ChangeState<Down> (instance);
				}
			}
		}

		protected class Down : StateMachine.State
		{
			private static void Enter (Instance instance)
			{
				var user = ((Elevator)instance.User);
				user.IsUp = false;
				// A DownTime of zero or less starts no timer, so the elevator stays down until a
				// MoveUp or MoveUpImmediately message arrives.
				if (user.DownTime > 0)
				{
					user.Timers.StartTimer(TimerIDs.DownTime, user.DownTime);
				}

                user.PlayAnim(AnimID.Down);
			}

			private static void Handle (Instance instance, Elevator.Messages.MoveUp msg)
			{
				ChangeState<MovingUp> (instance);
			}

			private static void Handle (Instance instance, Elevator.Messages.MoveUpImmediately msg)
			{
				ChangeState<Up> (instance);
			}

			/// <summary>
			/// Every timer message is forwarded; only the DownTime timer also starts the rise.
			/// </summary>
			private static void Handle (Instance instance, CommonMessages.TimerCompleted msg)
			{
				var timerId = msg.TimerId;
				if (timerId == TimerIDs.DownTime)
				{
					StateNextHandler (instance, ref msg);
					ChangeState<MovingUp> (instance);
				}
				else
				{
					StateNextHandler (instance, ref msg);
				}
			}
		}

		protected class MovingUp : StateMachine.State
		{
			private static void Enter (Instance instance)
			{
				var user = ((Elevator)instance.User);
				// IsUp turns true as soon as the rise begins, not on arrival.
				user.IsUp = true;
				if (user.HasAnim(AnimID.MovingUp))
				{
					// HACK: Sloppy way to test if we have an animation
					user.PlayAnim (AnimID.MovingUp);
				}
				else
				{
					// No animation is defined, so go to next state right away
					ChangeState<Up>(instance);
				}
			}

			private static void Handle (Instance instance, CommonMessages.AnimationCompleted msg)
			{
				ChangeState<Up> (instance);
			}

			private static void Handle (Instance instance, Elevator.Messages.MoveDown msg)
			{
				ChangeState<MovingDown> (instance);
			}

			private static void Handle (Instance instance, Elevator.Messages.MoveUpImmediately msg)
			{
				ChangeState<Up> (instance);
			}

			private static void Handle (Instance instance, Elevator.Messages.LowerImmediately msg)
			{
				ChangeState<Down> (instance);
			}
		}

		protected class Up : StateMachine.State
		{
			private static void Enter (Instance instance)
			{
				var user = ((Elevator)instance.User);
				user.IsUp = true;
				user.PlayAnim(AnimID.Up);
				if (user.UpTime > 0)
				{
					user.Timers.StartTimer(TimerIDs.UpTime, user.UpTime);
				}
			}

			/// <summary>
			/// Stopping the UpTime timer here means an early MoveDown or LowerImmediately leaves no
			/// pending timer to fire later.
			/// </summary>
			private static void Exit (Instance instance)
			{
				var user = ((Elevator)instance.User);
				user.Timers.StopTimer(TimerIDs.UpTime);
			}

			private static void Handle (Instance instance, Elevator.Messages.MoveDown msg)
			{
				ChangeState<MovingDown> (instance);
			}

			private static void Handle (Instance instance, Elevator.Messages.LowerImmediately msg)
			{
				ChangeState<Down> (instance);
			}

			private static void Handle (Instance instance, CommonMessages.TimerCompleted msg)
			{
				var timerId = msg.TimerId;
				if (timerId == TimerIDs.UpTime)
				{
					StateNextHandler (instance, ref msg);
					ChangeState<MovingDown> (instance);
				}
				else
				{
					StateNextHandler (instance, ref msg);
				}
			}
		}

		protected class MovingDown : StateMachine.State
		{
			private static void Enter (Instance instance)
			{
				var user = ((Elevator)instance.User);
				// IsUp turns false as soon as the descent begins.
				user.IsUp = false;
				if (user.HasAnim(AnimID.MovingDown))
				{
					// HACK: Sloppy way to test if we have an animation
					user.PlayAnim (AnimID.MovingDown);
				}
				else
				{
					// No animation is defined, so go to next state right away
					ChangeState<Down>(instance);
				}
			}

			/// <summary>
			/// Any completed animation ends the descent; the message does not say which animation
			/// finished.
			/// </summary>
			private static void Handle (Instance instance, CommonMessages.AnimationCompleted msg)
			{
				ChangeState<Down> (instance);
			}

			private static void Handle (Instance instance, Elevator.Messages.MoveUp msg)
			{
				ChangeState<MovingUp> (instance);
			}

			private static void Handle (Instance instance, Elevator.Messages.MoveUpImmediately msg)
			{
				ChangeState<Up> (instance);
			}

			private static void Handle (Instance instance, Elevator.Messages.LowerImmediately msg)
			{
				ChangeState<Down> (instance);
			}
		}
	}
	
	[Header("Elevator Config")]
	[BackingFieldTooltip]
	[SerializeField] private bool isInitiallyUp;
	[SerializeField, BackingFieldTooltip] private float upTime;
	[SerializeField, BackingFieldTooltip] private float downTime;

	[SerializeField, Tooltip("Trigger to port the player until elevators work.")]
	private Trigger upTrigger;

	[SerializeField, Tooltip("Portal to transport the player until elevators work.")]
	private PortalToPortal upPortal;

	[SerializeField, Tooltip("Trigger to port the player down until elevators work.")]
	private Trigger downTrigger;

	[SerializeField, Tooltip("Portal to transport the player down until elevators work.")]
	private PortalToPortal downPortal;

	private bool isOpen = false;

	public bool IsInitiallyUp
	{
		get
		{
			return this.isInitiallyUp;
		}

		set
		{
			this.isInitiallyUp = value;
		}
	}

	public float UpTime
	{
		get
		{
			return this.upTime;
		}
	}

	public float DownTime
	{
		get
		{
			return this.downTime;
		}
	}

	public bool IsUp { get; private set; }

	/// <summary>
	/// Listeners are attached only for triggers assigned in the inspector.
	/// </summary>
	protected override void LateInitialize ()
	{
		base.LateInitialize ();

		if (this.upTrigger != null)
		{
			this.upTrigger.EnterEvent.AddListener(this.PortPlayerUp);
		}

		if (this.downTrigger != null)
		{
			this.downTrigger.EnterEvent.AddListener(this.PortPlayerDown);
		}
	}

	/// <summary>
	/// Ports the player before sending MoveUp. The catch treats an InvalidOperationException from
	/// GetExpectedComponent as a collision with a non-controller object, so nothing is ported or
	/// moved.
	/// </summary>
	private void PortPlayerUp(Collider2D playerCollider)
	{
		GameObject player = playerCollider.GetMasterGameObject();

		if (player == null)
		{
			return;
		}

        try
		{
            BaseController2D baseController = player.GetExpectedComponent<BaseController2D>();
            this.upPortal.PortUserToDestination(baseController);
            this.SendMsg(new Messages.MoveUp());
			
		}
        catch (InvalidOperationException)
		{
			// Collided with something that doesn't has the baseController, so don't do anything.
		}
	}

	/// <summary>
	/// Mirrors PortPlayerUp using the down portal and a MoveDown message.
	/// </summary>
	private void PortPlayerDown(Collider2D playerCollider)
	{
		GameObject player = playerCollider.GetMasterGameObject();

		if (player == null)
		{
			return;
		}

        try
		{
			BaseController2D baseController = player.GetExpectedComponent<BaseController2D>();
			this.downPortal.PortUserToDestination(baseController);
			this.SendMsg(new Messages.MoveDown());
		}
		catch (InvalidOperationException)
		{
			// Collided with something that doesn't has the baseController, so don't do anything.
		}

	}
}
