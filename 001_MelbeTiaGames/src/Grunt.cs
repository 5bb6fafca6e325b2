/*
 * A fighter that, each time it enters the Moving state, plays its walkIdleVO sound effect on its
 * Root node through the SoundManager singleton.
 */
using UnityEngine;

using MelbeTiaGames.Tools;

public class Grunt : Fighter
{
	#region StateMachines

	protected enum AttackAnimID
	{
		MeleeAttack,
	}

	protected class GruntStateMachine : Fighter.FighterStateMachine
	{
		#region Moving

		protected class Moving : Fighter.FighterStateMachine.Moving
		{
			private static void Enter(Instance instance)
			{
				Grunt grunt = (Grunt)instance.User;

				Singleton<SoundManager>.Instance.PlaySoundOn(grunt.walkIdleVO, grunt, NodeID.Root);
			}
		}

		#endregion Moving
	}

	#endregion StateMachines

	[Header("Grunt")]
	[SerializeField, Tooltip("The SoundEffect to randomly play while the Grunt is walking and idling.")]
	private SoundEffect walkIdleVO = null;
}
