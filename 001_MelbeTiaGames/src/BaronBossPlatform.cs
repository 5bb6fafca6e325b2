using System;
using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using MelbeTiaGames.StateMachine;

/// <summary>
/// Arena controller that spawns a fixed count of red-tinted enemies from the mini seal switch
/// positions, turns the seal on once all of them have died, and plays the laser cinematic when the
/// seal switch is stepped on.
/// </summary>
public class BaronBossPlatform : RBMonoBehaviour, IMessageReceiver {
	// State Machine Stuff ==========================================

	// Pooled Messaging Dispatcher
	private static MessageDispatcher<BaronBossPlatform> dispatcher = new MessageDispatcher<BaronBossPlatform>();

	public bool IsSealSteppedInto { get; private set; }

	//====================== Unity Settings =====================================
	// The seal is the glowing blue square in the middle with a circle above.
	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private VaultSeal vaultSeal = null;
	public VaultSeal VaultSeal { get { return vaultSeal; } }

	// The seal switch is the switch that reads as off if Baron in is steppping on it. When turned on,
	//the round beams of the seal will retract and leave just the switch for Tex to jump on.
	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private StepSwitch vaultSealStepSwitch = null;

	// The seal's laser is just the main laser; it needs a cinematic wrapped around it to handle the interactions that
	// happen when it is destroyed, such as eliminating remaining enemies.
	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private CinematicManager vaultSealLaserCinematic = null;

	// These are the switches that need to be activated with switches to touch the seal switch.
	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private OnOffSwitch[] miniSealSwitches = null;

	// The reward for this platform
	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private DoorInteractable leftDoor = null;
	public DoorInteractable LeftDoor { get { return leftDoor; } }
	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private DoorInteractable rightDoor = null;
	public DoorInteractable RightDoor { get { return rightDoor; } }

	[SerializeField]
	[Tooltip("Reference to an FX prefab to spawn when spawning a Character.")]
	private FX spawnFX = null;

	// Spawn Settings ===============================================

	[SerializeField]
	[Tooltip("")]
	private Fighter[] spawnPool = null;
	[SerializeField]
	[Tooltip("")]
	private int numSpawnsPerWave = 5;
	[SerializeField]
	[Tooltip("")]
	private float delayBetweenWaves = 10;

	// Manage Stuff ===============================================

	private Coroutine spawnerCoroutine = null;

	// Variables for the wave spawning ============================
	private int numSpawned = 0;
	private int lastSpawnIndex = -1;
	private List<Fighter> spawnedEnemies = null;

	// Callbacks =========================================
	public Action OnPlatformSealSteppedInto { get; set; }

	// Functions =========================================
	public void SendMsg<T>(T msg) where T : struct {
		dispatcher.Dispatch<T>(this, msg);
	}

	public void CleanUpForPlatformVictory() {
		if (spawnerCoroutine != null) {
			StopCoroutine(spawnerCoroutine);
			spawnerCoroutine = null;
		}

		// Each Die message can land in Handle(Dying), which removes from this same list, so the
		// loop walks backwards; Clear afterwards empties whatever is left.
		for (int i = spawnedEnemies.Count - 1; i >= 0; --i) {
			Character character = spawnedEnemies[i];
			character.SendMsg<Character.Messages.Die>(new Character.Messages.Die());
		}
        spawnedEnemies.Clear();
	}

	public void KillLaser() {
		vaultSeal.KillLaser(false);
	}

	// Unity Funcs ================================================
	protected override void Initialize() {
		base.Initialize();
		spawnedEnemies = new List<Fighter>();
		gameObject.SetActive(true);
	}

	protected override void LateInitialize() {
		base.LateInitialize();

		vaultSealStepSwitch.TurnOnEvent.AddListener(HandleSealSwitchSteppedInto);
		vaultSealStepSwitch.SetPressureDetectEnabled(false);

		// start mini switches off.
		foreach (OnOffSwitch switchy in miniSealSwitches) {
			switchy.gameObject.SetActive(false);
		}
	}

	protected override void OnEnable() {
		base.OnEnable();
		// Stops any running spawner so that repeated enable calls never leave two coroutines
		// adding enemies at once.
		if (spawnerCoroutine != null) {
			StopCoroutine(spawnerCoroutine);
			spawnerCoroutine = null;
		}
		spawnerCoroutine = StartCoroutine(StartSpawningSingleWave());

		// Re-enabling after the seal was already stepped on skips the cinematic and jumps the
		// laser straight to its beam-up state.
		if (IsSealSteppedInto) {
			ActivateSealLaser(true);
		}
	}

	// Cinematic Handlers ==================================================
	private void HandleSealSwitchSteppedInto() {
		IsSealSteppedInto = true;
		ActivateSealLaser();
	}

	private void ActivateSealLaser(bool isImmediate = false) {
		if (isImmediate) {
			if (!vaultSeal.IsOn)
				vaultSeal.SendMsg(new OnOffSwitch.Messages.TurnOn());
			vaultSeal.FastForwardLaser(VaultSealLaserFX.AnimSequence.VaultBeamUp);
		} else {
			// Stops spawning and kills the remaining enemies before the cinematic starts, so no
			// enemy outlives the platform victory.
			CleanUpForPlatformVictory();
			vaultSealLaserCinematic.StartCinematic();
		}
	}

    private IEnumerator StartSpawningWaves() {
		yield return new WaitForSeconds(2);
		while (true) {
			if (numSpawned >= numSpawnsPerWave) {
				yield return new WaitForSeconds(delayBetweenWaves);
				numSpawned = 0;
			}

			// remove any enemies that died or were destroyed
			for (int i = 0; i < spawnedEnemies.Count; ++i) {
				if (spawnedEnemies[i] == null || spawnedEnemies[i].IsDead) {
					spawnedEnemies.RemoveAt(i);
					--i;
				}
			}
			int numCurSpawned = spawnedEnemies.Count;
			float time = 0;
			if (numCurSpawned < 2) {
				time = 1;
				SpawnEnemy(spawnPool.GetRandomElement());
			} else if (numCurSpawned < 3) {
				time = 2;
				SpawnEnemy(spawnPool.GetRandomElement());
			} else if (numCurSpawned < 6) {
				time = 5;
				SpawnEnemy(spawnPool.GetRandomElement());
			} else {
				time = 8;
				// do nothing until one dies.
			}

			yield return new WaitForSeconds(time);
		}
	}

	private IEnumerator StartSpawningSingleWave() {
		yield return new WaitForSeconds(2);
		while (true) {
			// Ends for good once numSpawnsPerWave enemies have spawned; numSpawned is never reset
			// on this path, so enabling again spawns nothing more.
			if (numSpawned >= numSpawnsPerWave) {
				yield break;
			}

			int numCurSpawned = spawnedEnemies.Count;
			float time = 0;
			// Pacing by live count: under 2 alive waits 1s, 2 waits 2s, 3 to 5 waits 5s, 6 or more
			// spawns nothing and rechecks after 8s.
			if (numCurSpawned < 2) {
				time = 1;
				SpawnEnemy(spawnPool.GetRandomElement());
			} else if (numCurSpawned < 3) {
				time = 2;
				SpawnEnemy(spawnPool.GetRandomElement());
			} else if (numCurSpawned < 6) {
				time = 5;
				SpawnEnemy(spawnPool.GetRandomElement());
			} else {
				time = 8;
				// do nothing until one dies.
			}

			yield return new WaitForSeconds(time);
		}
	}

	private void SpawnEnemy(Fighter enemyPrefab) {
		// Round-robin over the mini switches: starting from -1, the first spawn uses index 0 and
		// then wraps around. An empty array makes the modulo throw.
		int nextSpawner = (lastSpawnIndex + 1) % miniSealSwitches.Length;
		OnOffSwitch spawner = miniSealSwitches[nextSpawner];
		Fighter fighter = WorldObject.Spawn2D<Fighter>(enemyPrefab, spawner.Root.TopDownPosition, -90f);
		// Registers the platform as a listener so the fighter's Dying notification reaches Handle
		// below.
		fighter.NotificationListeners.AddListener(this);
		spawnedEnemies.Add(fighter);
		fighter.transform.SetParent(transform, true);
		lastSpawnIndex = nextSpawner;
		List<SpriteRenderer> spriteRenderers = fighter.GetSpritesContainer().GetComponentsInChildrenPooled<SpriteRenderer>(true);
		foreach (var sprite in spriteRenderers) {
			sprite.color = Color.red;
		}
		// The list comes from a pool and must be returned; the sprites must not be used after this
		// call.
		ListPool.Free(spriteRenderers);

		LootDropper loot = fighter.GetComponent<LootDropper>();
		if (loot != null) {
			// Removes the loot component so enemies spawned here drop nothing.
			Destroy(loot);
		}

		if (spawnFX != null) {
			WorldObject.Spawn2D<FX>(spawnFX, fighter.Root.TopDownPosition, -90f);
		}

		++numSpawned;
	}

	private void OnMiniSwitchTurnedOn(OnOffSwitch turnedOnSwitch) {
		foreach (var switchy in miniSealSwitches) {
			// The seal turns on only once every mini switch reads on; one that is still off exits
			// early.
			if (!switchy.IsOn)
				return;
		}
		vaultSeal.SendMsg(new OnOffSwitch.Messages.TurnOn());
		vaultSealStepSwitch.SetPressureDetectEnabled(true);
	}

	// Message Handlers ==============================================

    private void Handle(Character.Notify.Dying msg) {
		Fighter character = msg.Character as Fighter;
		if (character != null) {
			if (spawnedEnemies.Contains(character))
				spawnedEnemies.Remove(character);

			// check if all the enemies are dead
			if (spawnedEnemies.Count <= 0 && numSpawned >= numSpawnsPerWave) {
				vaultSeal.SendMsg(new OnOffSwitch.Messages.TurnOn());
				vaultSealStepSwitch.SetPressureDetectEnabled(true);
			}
		}
    }
}
