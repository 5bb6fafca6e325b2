using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// Leg set attached to a ScorpioTitan. It passes its animation events up to the boss state machine.
/// </summary>
public class ScorpioTitanLegs : WorldObject
{
	public enum AnimID
	{
		Idle,
		MoveWarmUp,
		MoveLoop,
		MoveStop,
	}

	protected ScorpioTitan ScorpioTitan
	{
		get
		{
			// Looks up the parent each time it is called, so the legs must stay parented under the
			// boss or this returns null.
			return this.GetComponentInParent<ScorpioTitan>();
		}
	}

	/// <summary>
	/// Called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
	}

	/// <summary>
	/// Called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	protected override void LateInitialize()
	{
		base.LateInitialize();
	}

	protected class ScorpioTitanLegsStateMachine : StateMachine
	{
		// Before entering Normal State, wait for initialization to complete
		[StateMachine.State.InitialState]
		protected class Initialize : StateMachine.State
		{
			private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
			{
				StateMachine.ChangeState<ScorpioTitanLegsStateMachine.Normal>(instance);
			}
		}

		protected class Normal : StateMachine.State
		{
			private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
			{
				ScorpioTitanLegs user = instance.User as ScorpioTitanLegs;
				// Each leg object reports separately, so with two leg sets the boss gets each
				// notice twice per animation.
				user.ScorpioTitan.SendMsg<ScorpioTitanLegs.Notify.LegAnimationCompleted>(new ScorpioTitanLegs.Notify.LegAnimationCompleted{ Legs = user });
			}

			private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationLoopCompleted msg)
			{
				ScorpioTitanLegs user = instance.User as ScorpioTitanLegs;
				user.ScorpioTitan.SendMsg<ScorpioTitanLegs.Notify.LegAnimationLoopCompleted>(new ScorpioTitanLegs.Notify.LegAnimationLoopCompleted{ Legs = user });
			}
		}
	}

	public static class Notify
	{
		public struct LegAnimationCompleted
		{
			public ScorpioTitanLegs Legs { get; set; }
		}

		public struct LegAnimationLoopCompleted
		{
			public ScorpioTitanLegs Legs { get; set; }
		}
	}
}
