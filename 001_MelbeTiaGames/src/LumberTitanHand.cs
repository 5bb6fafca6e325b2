/*
 * Drives one hand of a LumberTitan through a message-driven state machine. Part messages from the
 * titan switch it between starting up, idling, attacking and shutting down. Animation-completed
 * and timer messages then move it along within those states. An attack runs WarmUp, then Execute,
 * then Cooldown. The saw and log subclasses replace Execute with their own attack, each ending in
 * Cooldown. Cooldown brings the hand back to the home node recorded in LateInitialize and then
 * notifies listeners with AttackFinished.
 */
using CommonMessages;
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using UnityEngine;

public class LumberTitanHand : WorldObject {
	/// <summary>
	/// Seconds the hand flashes in WarmUp before the timer moves it to Execute, whether or not the
	/// warm-up animation has finished.
	/// </summary>
	private const float AttackWarnDuration = 1f;
	/// <summary>
	/// Seconds for the move home after the cooldown wait, used both for the lerp and for the timer
	/// that waits for it to end.
	/// </summary>
	private const float AttackCoolDownLerpDuration = 0.75f;

	#region Inspector Variables

	[Header("LumberTitan Hand")]
	[SerializeField, Tooltip("")] private FX smokeFXPrefab = null;

	#endregion // Inspector Variables

	public static class Notify {
		public struct AttackFinished {
			public LumberTitanHand Hand { get; set; }
		}
	}

	protected enum AnimID {
		ShutdownIdle,
		StartingUp,
		Idle,
		AttackWarmUp,
		Attacking,
		AttackCooldown,
		ShuttingDown
	}

	protected static class TimerIDs {
		public const string AttackWarmUpDurationComplete = "AttackWarmUpDurationComplete";
		public const string AttackCoolDownDurationComplete = "AttackCoolDownDurationComplete";
		public const string AttackCoolDownLerpDurationComplete = "AttackCoolDownLerpDurationComplete";
	}

	public WorldObject Target { get; set; }
	protected LumberTitan LumberTitan { get { return GetComponentInParent<LumberTitan>(); } }
	protected Node HomePosition { get; private set; }
	protected NodeAnimator NodeAnimator { get; private set; }
	/// <summary>
	/// Seconds Cooldown waits before heading home; at zero the return lerp starts as soon as that
	/// timer fires.
	/// </summary>
	protected virtual float AttackCooldownDuration { get { return 0f; } }

	/// <summary>
	/// Set by the ShutDown and StartUp handlers just before their state change, and read in the
	/// Enter of ShuttingDown and StartingUp to choose zero-length moves.
	/// </summary>
	private bool isShuttingDownImmediate;
	private bool isStartingUpImmediate;
	/// <summary>
	/// Null when no smoke is alive, which lets StartingUp spawn at most one and ShuttingDown
	/// release it.
	/// </summary>
	private FX smokeFX;

	protected override void Initialize() {
		base.Initialize();
		NodeAnimator = this.GetExpectedComponent<NodeAnimator>();
	}

	protected override void LateInitialize() {
		base.LateInitialize();
		// Records the node the hand is parented to at this point as its home; StartingUp and
		// Cooldown lerp back to its position.
		HomePosition = Root.Parent;
		SetTouchDamageEnabled(false);
		NodeAnimator.PlayAnim(0, 0f);
	}

	protected void SetTouchDamageEnabled(bool isEnabled) {
		// The pooled list goes back to ListPool once the loop is done, so it must not be kept past
		// this method.
		List<TouchDamageCollider> colliders = this.GetComponentsInChildrenPooled<TouchDamageCollider>(true);
		foreach (TouchDamageCollider collider in colliders) {
			collider.enabled = isEnabled;
		}
		ListPool.Free(colliders);
		SetCollisionEnabled(isEnabled);
	}

	protected class LumberTitanHandStateMachine : StateMachine {

		private static void Handle(Instance instance, LumberTitan.PartMessages.ShutDown msg) {
			((LumberTitanHand) instance.User).isShuttingDownImmediate = msg.IsImmediate;
			ChangeState<ShuttingDown>(instance);
		}

		private static void Handle(Instance instance, LumberTitan.PartMessages.StartUp msg) {
			((LumberTitanHand) instance.User).isStartingUpImmediate = msg.IsImmediate;
			ChangeState<StartingUp>(instance);
		}

		private static void Handle(Instance instance, LumberTitan.PartMessages.PerformAttack msg) {
			ChangeState<Attacking>(instance);
		}

		[State.InitialState]
		protected class Initialize : State { }

		protected class ShutdownIdle : State {

			private static void Enter(Instance instance) {
				LumberTitanHand hand = (LumberTitanHand) instance.User;
				if (hand.HasAnim((System.Enum) AnimID.ShutdownIdle)) {
					hand.PlayAnim(AnimID.ShutdownIdle);
				}
			}
		}

		protected class StartingUp : State {

			private static void Enter(Instance instance) {
				LumberTitanHand hand = (LumberTitanHand) instance.User;

				if (hand.HasAnim((System.Enum) AnimID.StartingUp)) {
					hand.PlayAnim(AnimID.StartingUp);
				}

				// Restarts node animation 0 from time zero, since ShuttingDown stopped the node
				// animator.
				hand.NodeAnimator.PlayAnim(0, 0f);

				TopDown2DVector homePosition = hand.HomePosition.TopDownPosition;
				float duration = hand.isStartingUpImmediate ? 0f : 0.25f;
				hand.BaseController2D.LerpToPosition(homePosition, duration, Ease.InOutSine);

				// Spawns only when a prefab is set and no effect is alive, so repeated start-ups
				// do not stack smoke.
				if (hand.smokeFXPrefab != null && hand.smokeFX == null) {
					Node fxNode = hand.Root.FindNodeByID(NodeID.FX0);
					hand.smokeFX = Spawn2D<FX>(hand.smokeFXPrefab, fxNode.TopDownPosition, -90f);
					hand.smokeFX.AttachTo(fxNode, false, false);
				}
			}

			private static void Handle(Instance instance, AnimationCompleted msg) {
				ChangeState<Idle>(instance);
			}

		}

		protected class Idle : State {

			private static void Enter(Instance instance) {
				((LumberTitanHand) instance.User).PlayAnim(AnimID.Idle);
			}
		}

		protected class Attacking : State {

			private static void Enter(Instance instance) {
				ChangeState<WarmUp>(instance);
			}

			protected class WarmUp : State {
				
				private static void Enter(Instance instance) {
					LumberTitanHand hand = (LumberTitanHand) instance.User;
					if (hand.HasAnim((System.Enum) AnimID.AttackWarmUp)) {
						hand.PlayAnim(AnimID.AttackWarmUp);
					}

					// The flash started here is stopped only in Exit, so it covers the whole
					// warm-up.
					hand.GetComponentInChildren<HitFlash>().Flash(-1f);

					hand.Timers.StartTimer(TimerIDs.AttackWarmUpDurationComplete, AttackWarnDuration);
				}

				private static void Exit(Instance instance) {
					((LumberTitanHand) instance.User).GetComponentInChildren<HitFlash>().StopFlashing();
				}

				/// <summary>
				/// If the warm-up animation ends before the 1 second timer, the Attacking animation
				/// starts early; Execute plays it again on entry.
				/// </summary>
				private static void Handle(Instance instance, AnimationCompleted msg) {
					LumberTitanHand hand = (LumberTitanHand) instance.User;
					if (hand.HasAnim((System.Enum) AnimID.Attacking)) {
						hand.PlayAnim(AnimID.Attacking);
					}
				}

				private static void Handle(Instance instance, TimerCompleted msg) {
					if (msg.TimerId == TimerIDs.AttackWarmUpDurationComplete) {
						ChangeState<Execute>(instance);
					} else {
						StateNextHandler(instance, ref msg);
					}
				}
			}

			/// <summary>
			/// Plays the Attacking animation; the saw and log subclasses replace this state and
			/// move to Cooldown when their attack ends.
			/// </summary>
			protected class Execute : State {

				private static void Enter(Instance instance) {
					LumberTitanHand hand = (LumberTitanHand) instance.User;
					if (hand.HasAnim((System.Enum) AnimID.Attacking)) {
						hand.PlayAnim(AnimID.Attacking);
					}
				}
			}

			protected class Cooldown : State {

				private static void Enter(Instance instance) {
					LumberTitanHand hand = (LumberTitanHand) instance.User;
					if (hand.HasAnim((System.Enum) AnimID.AttackCooldown)) {
						hand.PlayAnim(AnimID.AttackCooldown);
					}
					// The timer length comes from the AttackCooldownDuration override: 0 for the
					// base hand, 0.25 seconds for the saw.
					hand.Timers.StartTimer(TimerIDs.AttackCoolDownDurationComplete, hand.AttackCooldownDuration);
				}

				private static void Handle(Instance instance, AnimationCompleted msg) {
					((LumberTitanHand) instance.User).PlayAnim(AnimID.Idle);
				}

				private static void Handle(Instance instance, TimerCompleted msg) {
					if (msg.TimerId == TimerIDs.AttackCoolDownDurationComplete) {
						LumberTitanHand hand = (LumberTitanHand) instance.User;
						// This runs in two stages: after the cooldown wait the hand lerps home and
						// starts a matching timer, and when that timer ends it sends
						// AttackFinished and goes Idle. With the saw's 0.25 s cooldown, Idle comes
						// 1.0 s after entering Cooldown.
						hand.BaseController2D.LerpToPosition(hand.HomePosition.TopDownPosition, AttackCoolDownLerpDuration, Ease.InOutSine);
						hand.Timers.StartTimer(TimerIDs.AttackCoolDownLerpDurationComplete, AttackCoolDownLerpDuration);
					} else if (msg.TimerId == TimerIDs.AttackCoolDownLerpDurationComplete) {
						LumberTitanHand hand = (LumberTitanHand) instance.User;
						hand.NotificationListeners.SendMessageToAll(new Notify.AttackFinished() { Hand = hand });
						ChangeState<Idle>(instance);
					} else {
						StateNextHandler(instance, ref msg);
					}
				}
			}
		}

		protected class ShuttingDown : State {

			private static void Enter(Instance instance) {
				LumberTitanHand hand = (LumberTitanHand) instance.User;
				hand.NodeAnimator.StopAnim();

				LumberTitan lumberTitan = hand.GetComponentInParent<LumberTitan>();
				// Lerping at 0.3 gives the point 30% of the way from home toward the titan's root,
				// and its height is then halved. For example, a home height of 4 and a root height
				// of 0 give 2.8, which is halved to 1.4.
				TopDown2DVector ShutDownPosition = TopDown2DVector.Lerp(hand.HomePosition.TopDownPosition, lumberTitan.Root.TopDownPosition, 0.3f);
				ShutDownPosition.GameHeight *= 0.5f; // Move low to the ground while we shut down
				float duration = hand.isShuttingDownImmediate ? 0f : 0.35f;
				hand.BaseController2D.LerpToPosition(ShutDownPosition, duration, Ease.InOutSine);

				if (hand.smokeFX != null) {
					// Destroys the effect at once on an immediate shutdown, and drops the
					// reference so the next StartingUp spawns a new one.
					hand.smokeFX.SendMsg(new FX.Messages.Die() { DestroyImmediately = hand.isShuttingDownImmediate });
					hand.smokeFX = null;
				}

				// An immediate shutdown skips the animation and goes straight to ShutdownIdle;
				// otherwise ShutdownIdle follows the next AnimationCompleted.
				if (hand.isShuttingDownImmediate) {
					ChangeState<ShutdownIdle>(instance);
				} else {
					if (hand.HasAnim((System.Enum) AnimID.ShuttingDown)) {
						hand.PlayAnim(AnimID.ShuttingDown);
					}
				}
			}

			private static void Handle(Instance instance, AnimationCompleted msg) {
				ChangeState<ShutdownIdle>(instance);
			}
		}

	}
}
