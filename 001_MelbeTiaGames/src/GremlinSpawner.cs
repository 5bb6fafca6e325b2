/*
 * Spawns random characters from enemyPool at the Snap node on a repeating timer, capped by
 * maxGremlinsPresent. The SpawnDelayComplete timer starts in LateInitialize and restarts on every
 * completion. Below the cap, the machine enters SpawningGremlin, which plays the optional spawn
 * animation, spawns when a SpawnGremlin message arrives and returns to Idle when the animation
 * completes. Each spawned character reports its Dying notification back here to lower the count,
 * which is static and so shared by all GremlinSpawner instances.
 */
using UnityEngine;
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;

public partial class GremlinSpawner : Fighter
{
	#region StateMachines

	protected enum AnimID
	{
		SpawnGremlin,
	}

	protected class GremlinSpawnerStateMachine : Fighter.FighterStateMachine
	{
		#region SpawningGremlin

		protected class SpawningGremlin : StateMachine.State
		{
			private static void Enter(Instance instance)
			{
				GremlinSpawner spawner = (GremlinSpawner)instance.User;
				if (spawner.HasAnim(AnimID.SpawnGremlin))
				{
					spawner.PlayAnim(AnimID.SpawnGremlin);
				}
			}

			private static void Handle(Instance instance, CommonMessages.AnimationCompleted animCompleteMsg)
			{
				GremlinSpawner spawner = (GremlinSpawner)instance.User;
				instance.ChangeState<Fighter.FighterStateMachine.Idle>();
				instance.StateNextHandler(ref animCompleteMsg);
			}

			private static void Handle(Instance instance, Messages.SpawnGremlin msg)
			{
				GremlinSpawner spawner = (GremlinSpawner)instance.User;
				spawner.SpawnGremlin();
				instance.StateNextHandler(ref msg);
			}
		}

		#endregion SpawningGremlin

		private static void Handle(Instance instance, CommonMessages.TimerCompleted spawnMsg)
		{
			if (spawnMsg.TimerId == TimerIDs.SpawnDelayComplete)
			{
				GremlinSpawner spawner = (GremlinSpawner)instance.User;
				// Restarted before the cap check, so a spawn is attempted every spawnDelay whether
				// or not one happens this time.
				spawner.Timers.StartTimer(TimerIDs.SpawnDelayComplete, spawner.spawnDelay);

				if (!spawner.IsMaxedOut)
				{
					instance.ChangeState<SpawningGremlin>();
				}
			}
			instance.StateNextHandler(ref spawnMsg);
		}

		private static void Handle(Instance instance, Character.Notify.Dying msg)
		{
			GremlinSpawner spawner = (GremlinSpawner)instance.User;

			spawner.HandleCharacterDied(msg.Character);
			instance.StateNextHandler(ref msg);
		}
	}

	#endregion StateMachines

	protected static class TimerIDs
	{
		public const string SpawnDelayComplete = "SpawnDelayComplete";
	}

	[Header("Gremlin Spawner")]
	[SerializeField, Tooltip("The pool of Characters to spawn from.")]
	private List<Character> enemyPool = null;
	[SerializeField, Tooltip("Reference to an FX prefab to spawn when spawning a Character.")]
	private FX spawnFX = null;
	[SerializeField, Tooltip("When able to spawn (e.g. upon death of previous Character), how long to wait before doing so.")]
	protected float spawnDelay;
	[SerializeField, Range(0, 5), Tooltip("Max gremlins loose")]
	protected int maxGremlinsPresent;

	/// <summary>
	/// Example: with maxGremlinsPresent 2, counts 0 and 1 allow a spawn and 2 blocks it; a max of 0
	/// blocks every spawn.
	/// </summary>
	protected bool IsMaxedOut { get { return spawnedGremlinCounter >= maxGremlinsPresent; } }
	private static int spawnedGremlinCounter;

	private Node SpawnNode { get { return FindNodeByID(NodeID.Snap); } }
	
    public void AddCharacterToPool(Character character)
    {
        enemyPool.Add(character);
    }
        
	protected override void LateInitialize()
	{
		base.LateInitialize();
		QueueNextSpawn();
	}
		
	protected override void OnDying()
	{
		// Stopping the timer ends the spawn cycle once the spawner itself is dying.
		Timers.StopTimer(TimerIDs.SpawnDelayComplete);
	}

	private void QueueNextSpawn()
	{
		Timers.StartTimer(TimerIDs.SpawnDelayComplete, spawnDelay);
	}

	private void HandleCharacterDied(Character character)
	{
		if (character != null)
		{
			character.NotificationListeners.RemoveListener(this);
		}

		// Checked before the decrement, so a death at the cap restarts the delay; e.g. with max 2,
		// count 2 queues a spawn and then the count becomes 1.
		if (IsMaxedOut)
		{
			QueueNextSpawn();
		}

		--spawnedGremlinCounter;
	}

	private void SpawnGremlin()
	{
		// Rechecked here because the SpawnGremlin message is handled apart from the timer's cap
		// check.
		if (spawnedGremlinCounter >= maxGremlinsPresent)
		{
			return;
		}
		
		if (enemyPool != null && enemyPool.Count > 0)
		{
			Character randomGremlin = enemyPool.GetRandomElement();
			// In case one of the gremlins is null
			if (randomGremlin != null)
			{
				Character gremlin = WorldObject.Spawn2D<Character>(randomGremlin, SpawnNode.TopDownPosition, -90f);

				// Subscribe to the character dying notification
				gremlin.NotificationListeners.AddListener(this);

				StripLootFromGremlin(gremlin);

				// Counted only when a character actually spawns; a null pool entry uses up the
				// attempt without changing the count.
				++spawnedGremlinCounter;
				
				if (spawnFX != null)
				{
					WorldObject.Spawn2D<FX>(spawnFX, SpawnNode.TopDownPosition, -90f);
				}
			}
		}
	}

	private void FillNextSlotInListWithCharacter(List<Character> list, Character characterToFill)
	{
		if (list == null)
		{
			list = new List<Character>(maxGremlinsPresent);
		}

		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] == null)
			{
				list[i] = characterToFill;
				break;
			}
		}
	}

	private void StripLootFromGremlin(Character gremlin)
	{
		// Any LootDropper on the spawned character is disabled.
		LootDropper gremLootDropper = gremlin.GetComponent<LootDropper>();
		if (gremLootDropper != null)
		{
			gremLootDropper.enabled = false;
		}
	}
}
