/*
 * Drives one hand of the Baron through a magic cast with a nested state machine. A
 * PerformMagicCast message in Active stores the warning length and enters MagicCast, which passes
 * straight to Warn. Warn starts a timer for that length and plays a start animation, then a
 * looping one. When the timer completes, Snap plays its animation, spawns the snap effect and
 * returns to Idle once the animation ends. The snap effect is mirrored to match the hand's own
 * horizontal flip.
 */
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Controls a hand of the final Baron boss.
/// </summary>
public class BaronFinalHand : FX
{
	#region StateMachine Class

	protected class BaronFinalHandStateMachine : FXStateMachine
	{
		protected class Active : FXStateMachine.Active
		{
			private static void Handle(StateMachine.Instance instance, Messages.PerformMagicCast msg)
			{
				var user = (BaronFinalHand)instance.User;
				// The states are static methods with no data of their own, so the length is kept
				// on the hand for Warn to read on entry.
				user.currentWarnDuration = msg.WarnDuration;

				StateMachine.ChangeState<MagicCast>(instance);
			}

			protected class Idle : FXStateMachine.Active.Idle
			{
				// Empty
			}

			protected class MagicCast : StateMachine.State
			{
				private static void Enter(StateMachine.Instance instance)
				{
					StateMachine.ChangeState<Warn>(instance);
				}

				protected class Warn : StateMachine.State
				{
					private static void Enter(StateMachine.Instance instance)
					{
						var user = (BaronFinalHand)instance.User;

						// The timer, not the animations, sets how long the warning lasts;
						// TellHandToCastMagic(0.75f) gives a 0.75 second warning.
						user.Timers.StartTimer(TimerIDs.WarnComplete, user.currentWarnDuration);

						StateMachine.ChangeState<WarnStart>(instance);
					}

					private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
					{
						// The message's timer ID is not checked here; any timer completion while
						// warning moves to Snap.
						StateMachine.ChangeState<Snap>(instance);
					}

					protected class WarnStart : StateMachine.State
					{
						private static void Enter(StateMachine.Instance instance)
						{
							var user = (BaronFinalHand)instance.User;

							user.PlayAnim(AnimID.WarnStart);
						}

						private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
						{
							// The start animation plays once, and the loop then holds until the
							// warning timer ends.
							StateMachine.ChangeState<WarnLoop>(instance);
						}
					}

					protected class WarnLoop : StateMachine.State
					{
						private static void Enter(StateMachine.Instance instance)
						{
							var user = (BaronFinalHand)instance.User;

							user.PlayAnim(AnimID.WarnLoop);
						}
					}
				}

				protected class Snap : StateMachine.State
				{
					private static void Enter(StateMachine.Instance instance)
					{
						var user = (BaronFinalHand)instance.User;
						user.PlayAnim(AnimID.Snap);
						user.SpawnSnapFX();
					}
					
					private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
					{
						// Returning to Idle lets Active accept the next PerformMagicCast.
						StateMachine.ChangeState<Idle>(instance);
					}
				}
			}
		}
	}

	#endregion

	#region enums

	private enum AnimID
	{
		WarnStart,
		WarnLoop,
		Snap
	}
	#endregion

	#region Variables (Serializable)

	[Header("BaronFinal Hand")]
	[SerializeField, Tooltip(""), NotNull]
	private FX snapFXPrefab;
	[SerializeField, Tooltip(""), NotNull]
	private Node snapFXNode;

	#endregion

	#region Variables (Private)

	private float currentWarnDuration;

	#endregion

	#region Functions (Extensions from RBMonoBehaviour)

	protected override void Initialize()
	{
		base.Initialize();
	}

	protected override void LateInitialize()
	{
		base.LateInitialize();
	}

	#endregion

	#region Functions (Private)

	private void SpawnSnapFX()
	{
		FX snapFx = WorldObject.Spawn2D<FX>(this.snapFXPrefab, this.snapFXNode.TopDownPosition, -90);

		// Flip our Snap FX based on our own sprite's flip state.
		bool isFlippedX = this.GetSpritesContainer().GetComponentInChildren<SpriteRenderer>(true).flipX;
		// Only a flipped hand needs changes, since the effect's sprites default to unflipped.
		if (isFlippedX)
		{
			var spriteRenderers = snapFx.GetSpritesContainer().GetComponentsInChildrenPooled<SpriteRenderer>(true);
			foreach (var renderer in spriteRenderers)
			{
				renderer.flipX = true;
			}
			ListPool.Free(spriteRenderers);

			// Mirrors the effect about the hand's x; a node 10 units right of the root moves the
			// effect by -20, landing 10 units left.
			float offset = this.snapFXNode.TopDownPosition.WorldSpaceVector.x - this.Root.TopDownPosition.WorldSpaceVector.x;
			TopDown2DVector moveOffset = new TopDown2DVector(new Vector3(-offset * 2f, 0f, 0f));
			snapFx.SnapTo2D(snapFx.Root.TopDownPosition + moveOffset);
		}
	}

	#endregion

	#region Messages

	public static class Messages
	{
		public struct PerformMagicCast
		{
			public float WarnDuration;
		}
	}
	#endregion

	#region  Constants

	protected static class TimerIDs
	{
		public const string WarnComplete = "WarnComplete";
	}
	#endregion
}
