using System;
using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Controls the Baron boss.
/// </summary>
public partial class BaronFinal : Boss
{
	#region StateMachine Class

	protected class BaronFinalStateMachine : BossStateMachine
	{
		protected class BossIntro : BossStateMachine.BossIntro
		{
			private static new void Enter(StateMachine.Instance instance)
			{
				var user = (BaronFinal)instance.User;
				user.PlayAnim(Character.AnimID.Idle);
			}

			private static new void Handle(StateMachine.Instance instance, Boss.Messages.StartIntro msg)
			{
				StateMachine.ChangeState<Fighter.FighterStateMachine.Idle>(instance);
			}
		}

		protected class Moving : Fighter.FighterStateMachine.Moving
		{
			// Empty class for state continuity.
		}

		protected class Hit : Fighter.FighterStateMachine.Hit
		{
			// Empty class for state continuity.
		}

		protected class Destroying : Character.CharacterStateMachine.Destroying
		{
			private static new void Enter(StateMachine.Instance instance)
			{
			}
		}

		private static void Handle(StateMachine.Instance instance, Messages.HACKStartAutoAttacking msg)
		{
		}
	}

	#endregion

	#region enums

	private enum AttackAnimID
	{
		CastWarmUp,
		CastWarmUpLoop,
		CastExecute,
		CastExecuteLoop,
		CastEnd,

		AirDiveWarmUp,
		AirDiveLoop,
		AirDiveEnd
	}

	[System.Flags]
	public enum AttackID
	{
		None = 0,
		LasersHorizontal = 1 << 0,
		LasersVertical = 1 << 1,
		InstaBolt = 1 << 2,
		LightningRain = 1 << 3,
		BulletHell = 1 << 4
	}

	private enum BulletHellSpreadMode
	{
		Alternating,
		Spiral
	}

	#endregion

	#region Variables (Serializable)

	[Header("Baron Final")]
	[SerializeField, Tooltip(""), NotNull]
	private BaronFinalHand eastHand;
	[SerializeField, Tooltip(""), NotNull]
	private BaronFinalHand westHand;

	[SerializeField, Tooltip(""), NotNull]
	private FX laserWarningPrefab;
	[SerializeField, Tooltip(""), NotNull]
	private FX laserWarningVerticalPrefab;

	[SerializeField, Tooltip(""), NotNull]
	private FX instaBoltWarningPrefab;

	[SerializeField, Tooltip(""), NotNull]
	private FX boltRainWarningPrefab;

	[SerializeField, Tooltip(""), NotNull]
	private FX airDiveSlamPrefab;

	[SerializeField, Tooltip("")]
	private bool shiftLasersOverBaron;

	#endregion

	#region Variables (Private)

	private bool wantsToAutoAttack;

	private Vector2[] originalLaserOffsetsHorizontal;
	private Vector2[] originalLaserOffsetsVertical;

	private BaseSpawner bulletHellSpawner;
	private int bulletHellBurstNum;

	private Coroutine laserLaneCoroutine;
	private Coroutine instaBoltCoroutine;
	private Coroutine rainBoltCoroutine;
	private Coroutine bulletHellCoroutine;
	private Coroutine airDiveAOECoroutine;
	private Coroutine autoAttackCoroutine;
	private List<Action> autoAttacks;

	private BaronFinal.BulletHellSpreadMode nextBulletHellSpreadMode = BaronFinal.BulletHellSpreadMode.Spiral;    // First part of this boss deals with spiral spawning, so let's start there.

	private BaronFinalHand lastUsedHand;

	#endregion

	#region Properties (Public)

	public BaronFinalBossEncounter BaronFinalBossEncounter { get { return this.BossEncounter as BaronFinalBossEncounter; } }
	public int Stage { get { return ((BrainAIBoreTitan)Brain).Stage; } }

	#endregion

	#region Properties (Private)

	/// <summary>
	/// The sole servant of Baron is his eternal foe, the Player.
	/// </summary>
	private WorldObject CurrentTarget { get { return Player.FromIndex(0).PlayerObject.GetExpectedComponent<WorldObject>(); } }

	/// <summary>
	/// Alpha 0.5 gives a half-transparent tint.
	/// </summary>
	private Color BaseColor { get { return new Color(1.0f, 0.5f, 0.5f, 0.5f); } }
	#endregion

	#region Functions (Extensions from RBMonoBehaviour)

	protected override void LateInitialize()
	{
		base.LateInitialize();

		bulletHellSpawner = this.GetExpectedComponentInChildren<ProjectileSpawner>(true);
		bulletHellSpawner.NotificationListeners.AddListener(this);

		InitLasers(this.BaronFinalBossEncounter.LaserLanesHorizontal, this.BaronFinalBossEncounter.LaserLanesVertical);
	}

	#endregion 

	#region Functions (Extensions from Character)

	protected override void PerformPartialAttack(Attack attack, Enum attackType)
	{
		base.PerformPartialAttack(attack, attackType);
		if (attackType.Equals(AttackType.Ranged1))
		{
			this.instaBoltCoroutine = this.StartCoroutine(this.PerformInstaBolt(attack.AttackDuration));
		}
		else if (attackType.Equals(AttackType.Ranged2))
		{
			this.rainBoltCoroutine = this.StartCoroutine(this.PerformBoltRain());
		}
		else if (attackType.Equals(AttackType.Ranged3))
		{
			this.HandleInput_Lasers();
		}
		else if (attackType.Equals(AttackType.Special2))
		{
			this.bulletHellCoroutine = this.StartCoroutine(this.PerformBulletHellProjectiles(attack.AttackDuration));
		}
	}

	#endregion

	#region Functions (Input)

	private void HandleInput_Lasers()
	{
		if (this.laserLaneCoroutine != null)
		{
			StopCoroutine(this.laserLaneCoroutine);
		}

		// Get player position and use it to determine whether we lane up the horizontal lasers or the vertical lasers.
		TopDown2DVector playerPosition = CurrentTarget.Root.TopDownPosition;
		Vector2 toPlayer = (playerPosition - this.Root.TopDownPosition).GameSpaceXY;
		Vector2 toPlayerCardinal = toPlayer.RoundToCardinals().normalized;

		// A target mostly above or below fires the horizontal lanes, and any other direction fires
		// the vertical ones. This includes a zero vector, since it matches neither up nor down.
		if (toPlayerCardinal == Vector2.up || toPlayerCardinal == Vector2.down)
		{
			this.PerformLaneLasersHorizontally();
		}
		else
		{
			this.PerformLaneLasersVertically();
		}
	}

	private void HandleInput_InstaBolt()
	{
		if (this.instaBoltCoroutine != null)
		{
			// Stop the Character coroutine if it was already running. This will allow the attack to get interrupted.
			StopCoroutine(this.instaBoltCoroutine);
		}
		this.instaBoltCoroutine = this.StartCoroutine(this.PerformInstaBolt(1.0f));
	}

	private void HandleInput_RainBolts()
	{
		if (this.rainBoltCoroutine != null)
		{
			StopCoroutine(this.rainBoltCoroutine);
		}

		// Activates the "Pattern" method.
		this.rainBoltCoroutine = this.StartCoroutine(this.PerformBoltRain());
	}

	private void HandleInput_BulletHell()
	{
		if (this.bulletHellCoroutine != null)
		{
			StopCoroutine(this.bulletHellCoroutine);
		}
		this.bulletHellCoroutine = StartCoroutine(this.PerformBulletHell());
	}

	#endregion

	#region Functions (Private)

	private void InitLasers(GameObject[] horizontalLasers, GameObject[] verticalLasers)
	{
		originalLaserOffsetsHorizontal = new Vector2[horizontalLasers.Length];
		for (int i = 0; i < originalLaserOffsetsHorizontal.Length; i++)
		{
			// Stores world positions, not offsets. They become the base that PerformLaneLasers
			// shifts from every cast.
			originalLaserOffsetsHorizontal[i] = horizontalLasers[i].transform.position;
		}

		originalLaserOffsetsVertical = new Vector2[verticalLasers.Length];
		for (int i = 0; i < originalLaserOffsetsVertical.Length; i++)
		{
			originalLaserOffsetsVertical[i] = verticalLasers[i].transform.position;
		}
	}

	private void PerformLaneLasersVertically()
	{
		GameObject[] lasers = this.BaronFinalBossEncounter.LaserLanesVertical;
		laserLaneCoroutine = StartCoroutine(this.PerformLaneLasers(lasers, false));
	}
	
	private void PerformLaneLasersHorizontally()
	{
		GameObject[] lasers = this.BaronFinalBossEncounter.LaserLanesHorizontal;
		laserLaneCoroutine = StartCoroutine(this.PerformLaneLasers(lasers, true));
	}

	private IEnumerator PerformLaneLasers(GameObject[] lasers, bool isHorizontal)
	{
		// Offset the lasers, if necessary.
		if (this.shiftLasersOverBaron)
		{
			// Get the closest laser from a list of all of our chosen lasers, based on an axis (horizontal or vertical)
			GameObject closestLaser = this.GetClosestLaser(lasers);

			// Get the index of the closest laser from that list.
			int closestLaserIndex = Array.IndexOf(lasers, closestLaser);

			// Lasers are always placed from the positions cached at init, not from where they are
			// now, so repeated shifts never add up.
			Vector2[] originalLaserOffsets = isHorizontal ? originalLaserOffsetsHorizontal : originalLaserOffsetsVertical;

			// Get the offset from what would be the Baron's position to the closest border of the arena, and us it to shift the lasers!
			Vector2 offset = Vector2.zero;
			if (isHorizontal)
			{
				offset.y = CenterOfMassNode.TopDownPosition.WorldSpaceVector.y - originalLaserOffsets[closestLaserIndex].y;
				// Pulls the shift 56 units back toward the original lane. For example, a raw
				// offset of 100 becomes 44 and one of -100 becomes -44. A zero offset stays zero
				// because Mathf.Sign(0) is 1, which gives -56.
				offset.y -= 56f * Mathf.Sign(offset.y);
			}
			else
			{
				offset.x = CenterOfMassNode.TopDownPosition.WorldSpaceVector.x - originalLaserOffsets[closestLaserIndex].x;
				// Same pull-back as the horizontal case, applied on x.
				offset.x -= 56f * Mathf.Sign(offset.x);
			}

			// Loops over the cached array, so the lane array passed in must have the same length
			// and order as the one given to InitLasers.
			for (int i = 0; i < originalLaserOffsets.Length; i++)
			{
				GameObject laser = lasers[i];
				laser.transform.position = originalLaserOffsets[i] + offset;
			}
		}

		// Spawn a warning on each lane.
		foreach (var lane in lasers)
		{
			FX prefabToSpawn = isHorizontal ? laserWarningPrefab : laserWarningVerticalPrefab;

			TopDown2DVector laneCenter = lane.GetComponent<WorldObject>().Root.TopDownPosition;
			WorldObject.Spawn2D<FX>(prefabToSpawn, laneCenter, -90);
		}

		this.TellHandToCastMagic(1.0f);

		// Cleaning up Laser Coroutines is a little funky since we're using Animation Events to handle the collider destruction on each laser.
		yield return null;

		this.CleanUpLasers();
	}

	private GameObject GetClosestLaser(GameObject[] lasers)
	{
		// Returns null for an empty array. IndexOf then gives -1, which would break the offset
		// lookup.
		var closestLaser = (laser: (GameObject)null, distanceSq: float.MaxValue);
		for (int i = 0; i < lasers.Length; i++)
		{
			var weighedLaser = lasers[i];
			float distanceSq = (weighedLaser.transform.position - this.CenterOfMassNode.TopDownPosition.WorldSpaceVector).sqrMagnitude;
			if (distanceSq < closestLaser.distanceSq)
			{
				closestLaser.distanceSq = distanceSq;
				closestLaser.laser = weighedLaser;
			}
		}
		return closestLaser.laser;
	}

	private void CleanUpLasers()
	{
		if (this.laserLaneCoroutine != null)
		{
			StopCoroutine(this.laserLaneCoroutine);
		}
		this.laserLaneCoroutine = null;
	}

	private IEnumerator PerformInstaBolt(float warnDuration)
	{
		this.TellHandToCastMagic(1.0f);

		// Warning shows up at the player for a moment before spawning the damage.
		BaronInstaBoltWarning warning = WorldObject.Spawn2D<BaronInstaBoltWarning>(this.instaBoltWarningPrefab, this.CurrentTarget.Root.TopDownPosition, -90);
		warning.TrackTarget(this.CurrentTarget, warnDuration);

		// Clears the handle one frame later, once the caller has stored it, so the auto-attack wait
		// loop does not hang on an insta bolt. The warning object handles its own tracking for warnDuration.
		yield return null;
		this.CleanUpInstaBolt();
		yield break;
	}

	private void CleanUpInstaBolt()
	{
		if (this.instaBoltCoroutine != null)
		{
			// Make sure that we stop the coroutine so that it won't be running twice and will get messed up later.
			StopCoroutine(this.instaBoltCoroutine);
		}
		this.instaBoltCoroutine = null;
	}

	private IEnumerator PerformBoltRain()
	{
		this.TellHandToCastMagic(0.75f);

		// Spawn a warning at each lightning position of a random attack point.
		BaronAttackPoint randomPoint = this.BaronFinalBossEncounter.AttackPoints.GetRandomElement();
		var attackPointPositions = randomPoint.LightningRainPositions;
		foreach (var pos in attackPointPositions)
		{
			WorldObject.Spawn2D<FX>(this.boltRainWarningPrefab, pos, -90);
			// Warnings are staggered 0.03 seconds apart, farthest marker first, thanks to the
			// cached sort order.
			yield return new WaitForSeconds(0.03f);
		}

		this.CleanUpBoltRain();
	}

	private void CleanUpBoltRain()
	{
		if (this.rainBoltCoroutine != null)
		{
			// Make sure that we stop the coroutine so that it won't be running twice and will get messed up later.
			StopCoroutine(this.rainBoltCoroutine);
		}
		this.rainBoltCoroutine = null;
	}

	private IEnumerator PerformBulletHell()
	{
		TopDown2DVector destination = this.BaronFinalBossEncounter.BulletHellPoint.Position;

		yield return new WaitForSeconds(1);

		GameObject warningObject = this.BaronFinalBossEncounter.BulletHellWarning;

		warningObject.SetActive(true);
		warningObject.transform.position = destination.WorldSpaceVector;

		Transform spriteContainer = warningObject.transform.GetChild(0);
		spriteContainer.localScale = Vector3.zero;
		spriteContainer.DOScale(Vector3.one, 0.5f);

		yield return new WaitForSeconds(0.5f);

		warningObject.SetActive(false);

		// Overwrites the handle with the projectile coroutine, so the auto-attack loop keeps
		// waiting until the bursts finish. With 5 seconds, bursts come 1 second apart.
		this.bulletHellCoroutine = StartCoroutine(this.PerformBulletHellProjectiles(5));
	}

	private IEnumerator PerformBulletHellProjectiles(float totalDuration)
	{
		const int BULLET_HELL_NUM_SPAWNS = 5;

		float timeBetweenSpawns = totalDuration / BULLET_HELL_NUM_SPAWNS;
		// Spiral turns 11.25 degrees per burst, and Alternating turns 22.5 degrees. The mode flips
		// after every call, and the first call uses Spiral.
		float rotationAmount = this.nextBulletHellSpreadMode == BaronFinal.BulletHellSpreadMode.Alternating ? 22.5f : 11.25f;

		if (this.nextBulletHellSpreadMode == BaronFinal.BulletHellSpreadMode.Spiral)
		{
			this.nextBulletHellSpreadMode = BaronFinal.BulletHellSpreadMode.Alternating;
		}
		else
		{
			this.nextBulletHellSpreadMode = BaronFinal.BulletHellSpreadMode.Spiral;
		}

		this.bulletHellBurstNum = 1;
		// Heading is reset first, so every pattern starts at 0 degrees. Over four bursts, Spiral
		// reaches 33.75 degrees and Alternating reaches 67.5 degrees.
		this.bulletHellSpawner.Root.LocalFaceHeading = 0;
		this.bulletHellSpawner.StartSpawning();

		yield return new WaitForSeconds(timeBetweenSpawns);

		this.bulletHellBurstNum++;
		this.bulletHellSpawner.Root.LocalFaceHeading += rotationAmount;
		this.bulletHellSpawner.StartSpawning();

		yield return new WaitForSeconds(timeBetweenSpawns);

		this.bulletHellBurstNum++;
		this.bulletHellSpawner.Root.LocalFaceHeading += rotationAmount;
		this.bulletHellSpawner.StartSpawning();

		yield return new WaitForSeconds(timeBetweenSpawns);

		this.bulletHellBurstNum++;
		this.bulletHellSpawner.Root.LocalFaceHeading += rotationAmount;
		this.bulletHellSpawner.StartSpawning();

		// The final wait is doubled, so the whole run takes 5 intervals, which equals
		// totalDuration.
		yield return new WaitForSeconds(timeBetweenSpawns * 2);

		this.CleanUpBulletHell();
	}

	private void CleanUpBulletHell()
	{
		if (this.bulletHellCoroutine != null)
		{
			// Make sure that we stop the coroutine so that it won't be running twice and will get messed up later.
			StopCoroutine(this.bulletHellCoroutine);
		}
		this.bulletHellCoroutine = null;
		this.bulletHellBurstNum = 0;
	}

	private IEnumerator PerformAirDiveAOEs()
	{
		BaronAttackPoint randomPoint = this.BaronFinalBossEncounter.AttackPoints.GetRandomElement();
		// The slams centre on BulletHellPoint's ground position, not on randomPoint. The cross
		// spans 48 units in each cardinal direction.
		TopDown2DVector randomWorld = this.BaronFinalBossEncounter.BulletHellPoint.GroundPosition;
		var attackPointPositions = new TopDown2DVector[]
		{
			randomWorld,
			randomWorld + TopDown2DVector.North * 48f,
			randomWorld + TopDown2DVector.South * 48f,
			randomWorld + TopDown2DVector.East * 48f,
			randomWorld + TopDown2DVector.West * 48f,
		};

		foreach (var pos in attackPointPositions)
		{
			WorldObject.Spawn2D<FX>(this.airDiveSlamPrefab, pos, -90);
			yield return new WaitForSeconds(0.03f);
		}

		this.CleanUpAirDive();
	}

	private void CleanUpAirDive()
	{
		if (this.airDiveAOECoroutine != null)
		{
			// Make sure that we stop the coroutine so that it won't be running twice and will get messed up later.
			StopCoroutine(this.airDiveAOECoroutine);
		}
		this.airDiveAOECoroutine = null;
	}

	private IEnumerator PerformAutoAttack()
	{
		if (this.autoAttacks == null)
		{
			this.autoAttacks = new List<Action>();
		}

		while (this.wantsToAutoAttack)
		{
			// Refill
			if (this.autoAttacks.Count <= 0)
			{
				var attackPool = new List<Action>();

				attackPool.Add(() => this.HandleInput_Lasers());
				attackPool.Add(() => this.HandleInput_RainBolts());
				attackPool.Add(() => this.HandleInput_InstaBolt());

				int lastAttackIndex = -1;

				// Draws 3 to 5 attacks, because the upper bound of the int Random.Range is
				// exclusive.
				int repetitions = UnityEngine.Random.Range(3, 6);
				for (int i = repetitions; i > 0; i--)
				{
					int randIndex = UnityEngine.Random.Range(0, attackPool.Count);

					// Make sure we don't repeat an attack
					if (randIndex == lastAttackIndex)
					{
						// The offset is in the range 1 to Count-1, so the redrawn index always
						// differs from the last one.
						int randIndexOffset = UnityEngine.Random.Range(0, attackPool.Count - 1) + 1;
						randIndex = (randIndex + randIndexOffset) % attackPool.Count;
					}
					this.autoAttacks.Add(attackPool[randIndex]);
					lastAttackIndex = randIndex;
				}

				// Add the bullet hell at the end.
				this.autoAttacks.Add(() => this.HandleInput_BulletHell());
			}

			// Perform and remove the first attack
			Action attackFuncToPerform = this.autoAttacks[0];
			this.autoAttacks.RemoveAt(0);

			// Don't wait if this is the last attack.
			if (this.autoAttacks.Count > 0)
			{
				yield return new WaitForSeconds(1.5f);
			}

			attackFuncToPerform();

			// Wait for all attacks to complete. So we don't get double laser spawning.
			while (this.laserLaneCoroutine != null || this.instaBoltCoroutine != null || this.rainBoltCoroutine != null || this.bulletHellCoroutine != null)
			{
				yield return null; // We can wait a frame here, because anything in the attack function won't spiral out of control over another frame.
			}

			// Wait a little longer if the whole thing completely wrapped up.
			const float AUTO_ATTACK_END_DURATION = 3.0f;
			// This pause comes after every attack, not only at the end of a batch.
			yield return new WaitForSeconds(AUTO_ATTACK_END_DURATION);
		}
	}
	#endregion

	#region Functions (Public)

	public void HACK_StopAllBaronCoroutines()
	{
		this.wantsToAutoAttack = false;

		// Each handle is nulled after stopping, so the wait loop in PerformAutoAttack would not
		// hang on a stale handle.
		this.HACK_StopBaronCoroutine(ref this.laserLaneCoroutine);
		this.HACK_StopBaronCoroutine(ref this.instaBoltCoroutine);
		this.HACK_StopBaronCoroutine(ref this.rainBoltCoroutine);
		this.HACK_StopBaronCoroutine(ref this.bulletHellCoroutine);
		this.HACK_StopBaronCoroutine(ref this.autoAttackCoroutine);
	}

	private void HACK_StopBaronCoroutine(ref Coroutine coroutine)
	{
		if (coroutine != null)
		{
			StopCoroutine(coroutine);
			coroutine = null;
		}
	}

	#endregion

	#region Functions (Commands)

	private void TellHandToCastMagic(float warnDuration)
	{
		// Switch hands.
		BaronFinalHand handToUse = this.lastUsedHand == this.westHand ? this.eastHand : this.westHand;
		handToUse.SendMsg(new BaronFinalHand.Messages.PerformMagicCast { WarnDuration = warnDuration });

		// Track the hand we used so that we can switch it next time
		this.lastUsedHand = handToUse;
	}
	#endregion
}
