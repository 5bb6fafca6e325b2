/*
 * Drives a fighter whose sprites bob while idle or moving and whose attack spawns a ring of frost
 * blasts. Idle and Moving play a looping tween built in Initialize and pause it on exit, and
 * damage reactions are cleared before the damage message is passed on. During Attacking,
 * LockTargetPosition records the brain's last known target position and marks it with a warning
 * decal. HandleFistSlamImpact then spawns a SpawnerTrapCircleSequencer at the golem or, with
 * spawnAtTargetHACK, at that recorded position, using numAttackRingsSpawned, which is reset on
 * each entry to Attacking.
 */
using UnityEngine;
using DG.Tweening;

public partial class FrostGolem : Fighter
{
	#region StateMachines

	protected class FrostGolemStateMachine : Fighter.FighterStateMachine
	{
		/// <summary>
		/// Clears the hit reaction on every incoming damage message this machine handles, then
		/// forwards the modified message to the next handler.
		/// </summary>
		private static void Handle(Instance instance, Health.Notify.ReceivingDamage msg)
		{
			msg.IncomingDamage.Info.Reaction = DamageInfo.HitReaction.None;
			instance.StateNextHandler(ref msg);
		}

		#region Idle

		protected class Idle : Fighter.FighterStateMachine.Idle
		{
			/// <summary>
			/// Resumes the paused bobbing sequence; Exit pauses it again, and Moving does the same,
			/// so the bob runs while in either state.
			/// </summary>
			private static void Enter(Instance instance)
			{
				FrostGolem golem = (FrostGolem)instance.User;
				golem.StartBobbingTween();
			}

			private static void Exit(Instance instance)
			{
				FrostGolem golem = (FrostGolem)instance.User;
				golem.StopBobbingTween();
			}
		}

		#endregion Idle

		#region Moving

		protected class Moving : Fighter.FighterStateMachine.Moving
		{
			private static void Enter(Instance instance)
			{
				FrostGolem golem = (FrostGolem)instance.User;
				golem.StartBobbingTween();
			}

			private static void Exit(Instance instance)
			{
				FrostGolem golem = (FrostGolem)instance.User;
				golem.StopBobbingTween();
			}
		}

		#endregion Moving

		#region Attacking

		protected class Attacking : Fighter.FighterStateMachine.Attacking
		{
			private static void Enter(Instance instance)
			{
				FrostGolem frostGolem = (FrostGolem)instance.User;
				// Reset on each attack so the first fist-slam impact of the attack takes the
				// first-ring path.
				frostGolem.numAttackRingsSpawned = 0;
			}

			private static void Handle(Instance instance, Messages.LockTargetPosition msg)
			{
				FrostGolem frostGolem = (FrostGolem)instance.User;
				BrainAIFighter brainAIFighter = (BrainAIFighter) frostGolem.Brain;
                // Stored for HandleFistSlamImpact, which uses it only when spawnAtTargetHACK is
                // set.
                frostGolem.attackDestination = brainAIFighter.LastKnownTargetPosition;
                
                if (frostGolem.frostBlastWarningDecal != null)
                {
                    Decal.Spawn(frostGolem.frostBlastWarningDecal, frostGolem.attackDestination);
                }
			}

			private static void Handle(Instance instance, Messages.HandleFistSlamImpact msg)
			{
				FrostGolem frostGolem = (FrostGolem)instance.User;

                // After the first ring the counter is 1, so this and every later impact in the
                // same attack return without spawning or incrementing.
                if (frostGolem.numAttackRingsSpawned == 1)
                {
                    return;
                }
                
                TopDown2DVector destination = frostGolem.Root.TopDownPosition;

                // With spawnAtTargetHACK the ring is centred on the locked target position, and an
                // extra spawner with a single spawn at radius 0.1 is placed at that point.
                if (frostGolem.spawnAtTargetHACK)
                {
                    BrainAIFighter brainAiFighter = (BrainAIFighter) frostGolem.Brain;
                    destination = frostGolem.attackDestination;

                    // First time through spawn the single origin spawner
                    SpawnerTrapCircleSequencer s = WorldObject.Spawn2D<SpawnerTrapCircleSequencer>(frostGolem.frostBlastSpawnerPrefab, destination, -90f);
                    s.DamageOwner = new DamageOwner(frostGolem);
                    s.NumSpawns = 1;
                    s.SpawnRadius = 0.1f;
                }

				SpawnerTrapCircleSequencer spawner = WorldObject.Spawn2D<SpawnerTrapCircleSequencer>(frostGolem.frostBlastSpawnerPrefab, destination, -90f);
				spawner.DamageOwner = new DamageOwner(frostGolem);

				if (frostGolem.numAttackRingsSpawned > 0)
				{
					// Second and later times through, double the radius of the spawned ring and the number of projectiles in it
					spawner.SpawnRadius *= 2;
					spawner.NumSpawns *= 2;
				}

                // The first ring at the target overrides the prefab's radius with 20.
                if (frostGolem.numAttackRingsSpawned == 0 && frostGolem.spawnAtTargetHACK)
                {
                    spawner.SpawnRadius = 20;
                }

				++frostGolem.numAttackRingsSpawned;
			}
		}

		#endregion Attacking
	}

    #endregion StateMachines

	private Sequence bobbingTweenSequence;

	[Header("Frost Golem")]
	[SerializeField, Tooltip("The prefab to spawn at the frost blast location before it spawns.")]
	private Decal frostBlastWarningDecal = null;
	[SerializeField, Tooltip("The prefab to spawn for spawning the circle of frost blasts.")]
	private SpawnerTrapCircleSequencer frostBlastSpawnerPrefab = null;
	[SerializeField, Tooltip("The NodeID to spawn the FrostBlastSpawnerPrefab from when facing right.")]
	private NodeID sandBlastSpawnerNodeIDRight;
	[SerializeField, Tooltip("The NodeID to spawn the FrostBlastSpawnerPrefab from when facing left.")]
	private NodeID sandBlastSpawnerNodeIDLeft;
    [SerializeField]
    private bool spawnAtTargetHACK;

	private int numAttackRingsSpawned = 0;
    private TopDown2DVector attackDestination;

	protected override void Initialize()
	{
		base.Initialize();
		
		Transform spritesTransform = GetSpritesContainer().transform;
		float bobMovementUnits = 4;
		float originalY = spritesTransform.localPosition.y;

		// Create the tween sequence for making the heart-monitor-like bobbing while idling and moving
		Tween up = spritesTransform.DOLocalMoveY(originalY + bobMovementUnits, 1, false);
		Tween down = spritesTransform.DOLocalMoveY(originalY, 1, false);

		bobbingTweenSequence = DOTween.Sequence();
		bobbingTweenSequence.Append(up);
		bobbingTweenSequence.Append(down);
		// A loop count of -1 repeats forever; pausing right away leaves the sequence idle until a
		// state plays it.
		bobbingTweenSequence.SetLoops(-1);
		
		bobbingTweenSequence.Pause();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Killing and nulling the sequence makes later StartBobbingTween and StopBobbingTween
		// calls do nothing.
		if (bobbingTweenSequence != null)
		{
			bobbingTweenSequence.Kill();
			bobbingTweenSequence = null;
		}
	}

	private void StartBobbingTween()
	{
		if (bobbingTweenSequence != null)
		{
			bobbingTweenSequence.Play();
		}
	}

	private void StopBobbingTween()
	{
		if (bobbingTweenSequence != null)
		{
			bobbingTweenSequence.Pause();
		}
	}
}
