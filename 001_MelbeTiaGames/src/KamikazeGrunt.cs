/*
 * A Fighter that blows itself up. Its dash attack spawns an explosion AOE when it reaches Stop,
 * then dies with immediate destruction once the Stop animation ends. Destroying spawns a second
 * explosion only when destruction is not immediate, so the dash does not explode twice. Lethal
 * damage launches the grunt along the hit direction. Moving and the start of the dash each play
 * their own voice sound.
 */
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

public class KamikazeGrunt : Fighter {
	[Header("Kamikaze Grunt")]
	[NotNull]
	[Tooltip("The prefab to use when spawning the Kamikaze Grunt's explosion.")]
	[SerializeField]
	private AOE explosionAOEPrefab;
	[Tooltip("The SoundEffect to randomly play while the Grunt is walking and idling.")]
	[SerializeField]
	private SoundEffect walkIdleVO;

	[Tooltip("The SoundEffect to play when the Kamikaze Grunt is triggered.")]
	[SerializeField]
	private SoundEffect explodeLaughVO;

	protected new class KamikazeGruntStateMachine : Fighter.FighterStateMachine
	{
		/// <summary>
		/// Character has received damage.
		/// </summary>
		static void Handle (StateMachine.Instance instance, Health.Notify.DamageReceived msg)
		{
			// Pass this message around as usual first
			StateMachine.StateNextHandler(instance, ref msg);

			// KamikazeGrunts Ka-boom on death, so make sure we keep moving the way we're dying
			KamikazeGrunt character = (KamikazeGrunt)instance.User;
			// Checked after the normal handling so that IsDead already reflects this hit.
			if (character.IsDead) {
				TopDown2DVector forward = msg.ReceivedDamage.Direction;
				// Pitch is flattened to 0 and then raised by 60. This keeps only the hit's
				// heading, with a fixed upward angle, for the 800-strength knockback.
				forward.ClampPitch(0, 0);
				forward.PitchUp(60);
				character.PerformFakeKnockback(800, forward);
			}
		}


		protected new class Moving : Fighter.FighterStateMachine.Moving
		{
			#region Event Handlers
			static void Enter (StateMachine.Instance instance)
			{
				KamikazeGrunt user = (KamikazeGrunt)instance.User;
				// Plays on every entry into Moving, attached to the root node.
				SoundManager.Instance.PlaySoundOn(user.walkIdleVO, user, NodeID.Root);
			}
			#endregion

		}

		/// <summary>
		/// Character is being destroyed.
		/// </summary>
		protected new class Destroying : Character.CharacterStateMachine.Destroying
		{
			#region Event Handlers
			static void Enter (StateMachine.Instance instance)
			{
				KamikazeGrunt user = (KamikazeGrunt)instance.User;

				// Unless this destruction was done immediately, trigger our explosion
				if (!user.IsDestroyingImmediately) {
					// This path explodes only for destructions not flagged immediate. The dash's
					// own death skips it.
					AOE.Spawn(user.explosionAOEPrefab, user.Root.TopDownPosition, new DamageOwner(user), -90);
				}
			}
			#endregion

		}

		/// <summary>
		/// State for letting the character attack.
		/// </summary>
		protected new class Attacking : Fighter.FighterStateMachine.Attacking
		{

			protected new class ThreePartDash : Fighter.FighterStateMachine.Attacking.ThreePartDash
			{

				#region Event Handlers
				static void Enter (StateMachine.Instance instance)
				{
					KamikazeGrunt user = (KamikazeGrunt)instance.User;
					SoundManager.Instance.PlaySoundAt(user.explodeLaughVO, user.Root.TopDownPosition);
				}


				#endregion

				protected new class Stop : Fighter.FighterStateMachine.Attacking.ThreePartDash.Stop
				{
					#region Event Handlers
					static void Enter (StateMachine.Instance instance)
					{
						KamikazeGrunt user = (KamikazeGrunt)instance.User;
						// The dash's explosion happens as soon as Stop is entered, before its
						// animation finishes.
						AOE.Spawn(user.explosionAOEPrefab, user.Root.TopDownPosition, new DamageOwner(user), -90);
					}

					/// <summary>
					/// Dying with DestroyImmediately makes Destroying skip its AOE, since Stop
					/// already exploded.
					/// </summary>
					static void Handle (StateMachine.Instance instance, CommonMessages.AnimationCompleted anim)
					{
						((KamikazeGrunt)instance.User).SendMsg(new Character.Messages.Die()
							{
								DestroyImmediately = true
							});
					}

					#endregion

				}
			}

		}

	}
}
