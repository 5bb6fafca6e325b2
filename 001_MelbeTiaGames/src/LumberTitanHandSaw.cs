/*
 * Replaces the hand's attack with a swipe. Execute turns on touch damage and picks node animation
 * 2 or 1 by where the target lies, then moves to Cooldown after that animation's playback
 * duration.
 */
using CommonMessages;
using MelbeTiaGames.StateMachine;

public class LumberTitanHandSaw : LumberTitanHand {
	/// <summary>
	/// This gives a 0.25 s wait before the 0.75 s return home.
	/// </summary>
	protected override float AttackCooldownDuration { get { return 0.25f; } }

	protected static class TimerIDs {
		public const string AttackDurationComplete = "AttackDurationComplete";
	}

	protected class LumberTitanHandSawStateMachine : LumberTitanHandStateMachine {

		protected class Attacking : LumberTitanHandStateMachine.Attacking {
			protected class Execute : LumberTitanHandStateMachine.Attacking.Execute {

				private static void Enter(Instance instance) {
					LumberTitanHandSaw handSaw = (LumberTitanHandSaw) instance.User;
					handSaw.SetTouchDamageEnabled(true);
					// Animation 2 is chosen when the target's game-space y exceeds the hand's. For
					// example, a target at y 3 and a hand at y 1 differ by 2, giving animation 2,
					// while equal y gives animation 1.
					int animID = (handSaw.Target.Root.TopDownPosition - handSaw.Root.TopDownPosition).GameSpaceXY.y > 0f ? 2 : 1;
					handSaw.NodeAnimator.PlayAnim(animID, 0f);
					handSaw.Timers.StartTimer(TimerIDs.AttackDurationComplete, handSaw.NodeAnimator.CurrentAnimPlaybackDuration);
				}

				private static void Exit(Instance instance) {
					LumberTitanHandSaw handSaw = (LumberTitanHandSaw) instance.User;
					// Touch damage is active only while Execute runs, and Exit puts the node
					// animator back on clip 0.
					handSaw.SetTouchDamageEnabled(false);
					handSaw.NodeAnimator.PlayAnim(0, 0f);
				}

				private static void Handle(Instance instance, TimerCompleted msg) {
					if (msg.TimerId == TimerIDs.AttackDurationComplete) {
						ChangeState<Cooldown>(instance);
					} else {
						StateNextHandler(instance, ref msg);
					}
				}
			}
		}
	}
}
