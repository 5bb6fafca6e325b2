/*
 * Replaces the hand's attack with a series of pounds while node animation is paused. Each pound
 * lifts the log above the target's current position, waits, drops it to the floor, spawns an AOE
 * there and waits again. This repeats until NumPoundsRemaining reaches zero and Cooldown takes
 * over. Each step starts a timer, and the Execute TimerCompleted handler maps that timer's name to
 * the next step.
 */
using CommonMessages;
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using UnityEngine;

public class LumberTitanHandLog : LumberTitanHand {
	/// <summary>
	/// One pound takes 0.25 + 0.25 + 0.1 + 0.35 = 0.95 seconds, so three pounds keep the hand in
	/// Execute for about 2.85 seconds.
	/// </summary>
	private const float AttackLerpAboveTargetDuration = 0.25f;
	private const float AttackWaitAboveTargetDuration = 0.25f;
	private const float AttackLerpToFloorDuration = 0.1f;
	private const float AttackWaitOnFloorDuration = 0.35f;

	#region Inspector Variables

	[Header("LumberTitan Hand Log")]
	[SerializeField, Tooltip("")] private AOE aoePrefab = null;

	#endregion // Inspector Variables

	/// <summary>
	/// Hides the base TimerIDs, so the name TimerIDs inside this class's states refers to these
	/// four pound timers.
	/// </summary>
	protected static class TimerIDs {
		public const string AttackLerpAboveTargetComplete = "AttackLerpAboveTargetComplete";
		public const string AttackWaitAboveTargetComplete = "AttackWaitAboveTargetComplete";
		public const string AttackLerpToFloorComplete = "AttackLerpToFloorComplete";
		public const string AttackWaitOnFloorComplete = "AttackWaitOnFloorComplete";
	}

	private enum PoundAnimID {
		PoundDown,
		PoundLand,
		PoundLiftUp,
	}

	/// <summary>
	/// Each pound decrements this, and a value of zero or less on entering Execute goes straight to
	/// Cooldown.
	/// </summary>
	public int NumPoundsRemaining { get; set; }

	/// <summary>
	/// True only during the first pound of an attack, so that pound skips the lift-up animation.
	/// </summary>
	private bool isPerformingFirstPoundOfAttack;
	private TopDown2DVector aboveTargetAttackPosition;
	private TopDown2DVector targetFloorAttackPosition;

	protected class LumberTitanHandLogStateMachine : LumberTitanHandStateMachine {

		protected class Attacking : LumberTitanHandStateMachine.Attacking {

			protected class Execute : LumberTitanHandStateMachine.Attacking.Execute {

				private static void TryStartPoundSequence(Instance instance) {
					LumberTitanHandLog handLog = (LumberTitanHandLog) instance.User;
					// For example, with NumPoundsRemaining at 2 the hand pounds (1 left), pounds
					// again (0 left), then moves to Cooldown.
					if (handLog.NumPoundsRemaining > 0) {
						handLog.NumPoundsRemaining--;
						LerpToAboveTarget(instance);
					} else {
						ChangeState<Cooldown>(instance);
					}
				}

				private static void LerpToAboveTarget(Instance instance) {
					LumberTitanHandLog handLog = (LumberTitanHandLog) instance.User;
					float duration = AttackLerpAboveTargetDuration;
					// The target is sampled once per pound here, and the floor position reuses
					// this point, so a target moving during the wait above does not shift the
					// landing.
					handLog.aboveTargetAttackPosition = handLog.Target.Root.TopDownPosition;
					handLog.aboveTargetAttackPosition.GameHeight = WorldPhysics.GetHeightForLayer(5);
					handLog.BaseController2D.LerpToPosition(handLog.aboveTargetAttackPosition, duration, Ease.InOutSine);
					handLog.Timers.StartTimer(TimerIDs.AttackLerpAboveTargetComplete, duration);

					// On the first pound we should already be in the process of pounding
					if (!handLog.isPerformingFirstPoundOfAttack) {
						handLog.PlayAnim(PoundAnimID.PoundLiftUp);
					}
				}

				private static void WaitAboveTarget(Instance instance) {
					LumberTitanHandLog handLog = (LumberTitanHandLog) instance.User;
					float duration = AttackWaitAboveTargetDuration;
					handLog.Timers.StartTimer(TimerIDs.AttackWaitAboveTargetComplete, duration);
				}

				private static void LerpToFloor(Instance instance) {
					LumberTitanHandLog handLog = (LumberTitanHandLog) instance.User;
					float duration = AttackLerpToFloorDuration;
					handLog.targetFloorAttackPosition = handLog.aboveTargetAttackPosition;
					handLog.targetFloorAttackPosition.GameHeight = WorldPhysics.GetHeightForLayer(0);
					handLog.BaseController2D.LerpToPosition(handLog.targetFloorAttackPosition, duration, Ease.Linear);
					handLog.Timers.StartTimer(TimerIDs.AttackLerpToFloorComplete, duration);
					handLog.PlayAnim(PoundAnimID.PoundDown);
				}

				private static void WaitOnFloor(Instance instance) {
					LumberTitanHandLog handLog = (LumberTitanHandLog) instance.User;

					// The AOE lands at the stored floor point, with this hand given as its
					// DamageOwner.
					AOE.Spawn(	handLog.aoePrefab,
								handLog.targetFloorAttackPosition,
								new DamageOwner(handLog),
								-90f);

					handLog.Timers.StartTimer(TimerIDs.AttackWaitOnFloorComplete, AttackWaitOnFloorDuration);
					handLog.PlayAnim(PoundAnimID.PoundLand);
				}

				private static void Enter(Instance instance) {
					LumberTitanHandLog handLog = (LumberTitanHandLog) instance.User;
					// Node animation stays paused for the whole sequence until Exit resumes it.
					handLog.NodeAnimator.PauseAnimPlayback();
					handLog.isPerformingFirstPoundOfAttack = true;
					TryStartPoundSequence(instance);
				}

				private static void Exit(Instance instance) {
					((LumberTitanHandLog) instance.User).NodeAnimator.ResumeAnimPlayback();
				}

				private static void Handle(Instance instance, TimerCompleted msg) {
					switch (msg.TimerId) {
						case TimerIDs.AttackLerpAboveTargetComplete:
							WaitAboveTarget(instance);
							break;
						case TimerIDs.AttackWaitAboveTargetComplete:
							LerpToFloor(instance);
							break;
						case TimerIDs.AttackLerpToFloorComplete:
							WaitOnFloor(instance);
							break;
						case TimerIDs.AttackWaitOnFloorComplete:
							LumberTitanHandLog handLog = (LumberTitanHandLog) instance.User;
							handLog.isPerformingFirstPoundOfAttack = false;
							TryStartPoundSequence(instance);
							break;
						default:
							StateNextHandler(instance, ref msg);
							break;
					}
				}
			}
		}
	}
}
