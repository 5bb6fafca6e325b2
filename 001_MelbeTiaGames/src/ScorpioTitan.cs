using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Desert boss that walks on separately spawned leg objects, sweeps a laser into a line of sand
/// blasts, fires paired homing rockets and slams its tail to make quicksand pits. Damage from
/// outside a narrow front arc is zeroed.
/// </summary>
public class ScorpioTitan : Boss
{
	private enum AttackAnimID
	{
		AttackPincer
	}

	#region Variables

	#region Inspector Variables

	[HeaderAttribute("ScorpioTitan")]
	[SerializeField]
	[NotNull]
	[Tooltip("Reference to the prefab for the ScorpioTitan's front legs.")]
	private ScorpioTitanLegs frontLegsPrefab;

	[SerializeField]
	[NotNull]
	[Tooltip("Reference to the prefab for the ScorpioTitan's back legs.")]
	private ScorpioTitanLegs backLegsPrefab;

	[SerializeField]
	[NotNull]
	[Tooltip("Reference to the prefab for the ScorpioTitan's tail chain.")]
	private ScorpioTitanTailChain tailChainPrefab;

	[SerializeField]
	[NotNull]
	[Tooltip("Reference to the prefab for the ScorpioTitan's front Pincers.")]
	private ScorpioTitanPincers pincersPrefab;

	[SerializeField]
	[NotNull]
	[Tooltip("Reference to the Trigger for detecting the Player's presence in front of the Pincers.")]
	private Trigger pincersDetectionTrigger;

	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private FXLaser laserFXPrefab;

	[SerializeField]
	[NotNull]
	[Tooltip("The prefab to spawn for spawning the line of sand blasts.")]
	private SpawnerTrapLineSequencer sandBlastSpawnerPrefab;

	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private Projectile homingProjectilePrefab;

	[SerializeField]
	[NotNull]
	[Tooltip("")]
	private DesertQuicksandPit quicksandPitPrefab;
	#endregion //Inspector Variables

	// Delay before homing projectiles begin follow the player
	private const float RocketHomingDelay = 0.5f;

	// Blend factor (0->1) where 1 means the rocket comes straight down, and 0 means
	// that it is aiming directly at the target
	private const float RocketHomingBlendTime = 0.5f;

	private List<ScorpioTitanLegs> legs;

	private ScorpioTitanTailChain tailChain;
	private FX tail;
	private ScorpioTitanBossEncounter cachedScorpioTitanBossEncounter;
	private bool isLegMoveLoopCompleteThisFrame;
	private bool isMoveStopQueued;
	private bool shouldFlipRocketSpawnNodes;
	private List<DesertQuicksandPit> spawnedQuicksandPits;
	private float quicksandPitRadius;
	#endregion //Variables

	#region Properties
	/// <summary>
	/// Gets the encounter.
	/// </summary>
	/// <value>The encounter.</value>
	public ScorpioTitanBossEncounter ScorpioTitanBossEncounter
	{
		get
		{
			return this.BossEncounter as ScorpioTitanBossEncounter;
		}
	}

	/// <summary>
	/// Gets the scorpio titan pincers.
	/// </summary>
	/// <value>The scorpio titan pincers.</value>
	public ScorpioTitanPincers Pincers { get; private set; }

	/// <summary>
	/// Gets a value indicating whether the player is at the pincers.
	/// </summary>
	/// <value><c>true</c> if this instance is player in pincer area; otherwise, <c>false</c>.</value>
	public bool IsPlayerInPincerArea { get; private set; }

	/// <summary>
	/// Gets the number of quicksand pits spawned by the tail.
	/// </summary>
	/// <value>Get the spawned quicksand pits.</value>
	public int NumSpawnedQuicksandPits
	{
		get
		{
			return this.spawnedQuicksandPits.Count;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the scorpion boss is allowed to spawn a quicksand pit.
	/// </summary>
	/// <value><c>true</c> if this instance is eligble to spawn a quicksand pit; otherwise, <c>false</c>.</value>
	public bool IsNumQuicksandPitsTooLow
	{
		get
		{
			const int MinQuicksandPits = 2;
			// Counts at or below the minimum, so this is true with 0, 1 or 2 live pits, e.g. 2
			// pits gives true and 3 gives false.
			return this.NumSpawnedQuicksandPits <= MinQuicksandPits;
		}
	}

	/// <summary>
	/// Gets the number of quicksand pits that can still be spawned.
	/// </summary>
	/// <value>The number quicksand pits missing.</value>
	public int NumQuicksandPitsMissing
	{
		get
		{
			const int MaxQuicksandPits = 5;
			// Not clamped, so it goes negative if more than five pits are alive at once.
			return MaxQuicksandPits - this.NumSpawnedQuicksandPits;
		}
	}

	private WorldObject CurrentTarget
	{
		get
		{
			// Always targets the first player, so other players are never chosen as laser, rocket
			// or pit targets.
			Player player = Player.FromIndex(0);
			return player.PlayerObject.GetExpectedComponent<WorldObject>();
		}
	}
	#endregion //Properties

	#region Methods

	#region CharacterBase
	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void CharacterBaseUpdate()
	{
		base.CharacterBaseUpdate();

		// Pruning comes before the legs update so the pit count reads only live pits during this
		// frame's state checks.
		this.PruneDeadQuicksandPits();
		this.UpdateLegs();
	}
	#endregion //CharacterBase

	#region WorldObject
	/// <summary>
	/// Called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	protected override void LateInitialize()
	{
		base.LateInitialize();

		// The trigger only tracks enter and exit, so the flag stays true if the player is
		// destroyed inside the area without an exit event.
		this.pincersDetectionTrigger.EnterEvent.AddListener((c) => {
			this.IsPlayerInPincerArea = true;
		});

		this.pincersDetectionTrigger.ExitEvent.AddListener((c) => {
			this.IsPlayerInPincerArea = false;
		});

		// Spawn Back Legs
		Node backLegsRoot = this.FindNodeByID(NodeID.Attach1);
		ScorpioTitanLegs backLegs = ScorpioTitanLegs.Spawn2D(this.backLegsPrefab, backLegsRoot.TopDownPosition, -90);
		backLegs.AttachTo(backLegsRoot);

		// Spawn Front Legs 
		Node frontLegsRoot = this.FindNodeByID(NodeID.Attach2);
		ScorpioTitanLegs frontLegs = ScorpioTitanLegs.Spawn2D(this.frontLegsPrefab, frontLegsRoot.TopDownPosition, -90);
		frontLegs.AttachTo(frontLegsRoot);

		this.legs = new List<ScorpioTitanLegs>();
		// The list order front then back must be kept, because code that walks the legs relies on
		// it.
		this.legs.Add(frontLegs); // Order Neccessary for BreakOff AttachementsToRootable
		this.legs.Add(backLegs);

		Node tailRoot = this.Root.FindNodeByID(NodeID.Attach0);
		this.tailChain = ScorpioTitanTailChain.Spawn2D(this.tailChainPrefab, tailRoot.TopDownPosition, -90);
		// worldPositionStays true keeps the spawn position while parenting, so the tail stays at
		// the Attach0 node.
		this.tailChain.transform.SetParent(tailRoot.transform, true);
		// The boss listens to the tail so QuicksandPoundFinished reaches the AttackBasic state.
		this.tailChain.NotificationListeners.AddListener(this);
		this.tailChain.ScorpioTitan = this;

		Node pincersRoot = this.Root;
		this.Pincers = ScorpioTitanPincers.Spawn2D(this.pincersPrefab, pincersRoot.TopDownPosition, -90);
		this.Pincers.transform.SetParent(pincersRoot.transform, true);
		this.Pincers.NotificationListeners.AddListener(this);

		// Created here, before any state can add pits; PruneDeadQuicksandPits and the count
		// properties need it to be non-null.
		this.spawnedQuicksandPits = new List<DesertQuicksandPit>();

		// Precalculate the radius of a pit so we don't have to recalculate it all the time
		this.quicksandPitRadius = this.CalculateQuicksandPitRadius();

		// Runs after all parts are spawned and parented, so their sprites glow along with the
		// body.
		this.RenderersToGlow.AddRange(this.GetComponentsInChildren<SpriteRenderer>());
	}

	/// <summary>
	/// Called when an attack has finished a single update, but has not finished.
	/// </summary>
	protected override void PerformPartialAttack(Attack attack, Enum attackType)
	{
		// Both branches start coroutines, so an attack update that repeats starts another laser or
		// rocket pair each time.
		if (attackType.Equals(AttackType.Ranged1))
		{
			this.PerformLaser();
		}
		else if (attackType.Equals(AttackType.Ranged2))
		{
			this.PerformRockets();
		}
	}
	#endregion //WorldObject

	#region Legs
	private void UpdateLegs()
	{
		foreach (ScorpioTitanLegs leg in this.legs)
		{
			// The heading is the same for every leg, so it can be worked out once before the loop.
			Heading newHeading = Vector2Utilities.GetHeadingFromDirection(this.BipedController.MoveDirection);
			leg.Root.FaceHeading = newHeading;
			leg.ResetAnimatorFacingParams();
		}
	}
	#endregion //Legs

	#region Evil Rain
	private void PerformLaser()
	{
		this.StartCoroutine(this.LaserCoroutine());
	}
	#endregion //Evil Rain

	#region Rockets
	private void PerformRockets()
	{
		this.StartCoroutine(this.RocketsCoroutine());
	}
	#endregion //Rockets

	#region NewToBeRefactored
	private IEnumerator LaserCoroutine()
	{
		Node laserSourceNode = this.Root.FindNodeByID(NodeID.FX0);
		TopDown2DVector startingEndPoint;
		TopDown2DVector endingEndPoint;
		// The ground line is fixed before the laser appears, so the sweep does not follow the
		// player once it has started.
		this.DetermineLaserGroundLine(laserSourceNode, out startingEndPoint, out endingEndPoint);

		FXLaser laserFX = FXLaser.Spawn2D(this.laserFXPrefab, laserSourceNode.TopDownPosition, -90);
		laserFX.AttachTo(laserSourceNode);
		laserFX.SetTarget(startingEndPoint);

		// Wait a bit before sweeping the line
		yield return new WaitForSeconds(0.4f);

		const float sweepDuration = 0.5f;
		float timeElapsed = 0f;

		// The loop waits before adding deltaTime, so the first frame aims exactly at the start
		// point and the last sampled fraction is below 1.
		while (timeElapsed < sweepDuration)
		{
			float portionComplete = timeElapsed / sweepDuration;

			// Use non-linear interpretation to show acceleration in beam, rather than linear
			const float timeCalculationExponent = 2f;
			// Squaring the fraction eases in, e.g. halfway in time (0.5) the beam has covered only
			// 0.25 of the line.
			Vector2 shotLocation = Vector2.Lerp(startingEndPoint.WorldSpaceVector, endingEndPoint.WorldSpaceVector, Mathf.Pow(portionComplete, timeCalculationExponent));
			laserFX.SetTarget(new TopDown2DVector(shotLocation));

			yield return null;
			timeElapsed += Time.deltaTime;
		}

		// The laser is removed before the sand blasts spawn, so the blasts start only after the
		// sweep ends.
		laserFX.SendMsg<FX.Messages.Die>();

		// Trigger waves of sand from one end to the other
		SpawnerTrapLineSequencer sandBlastSeqSpawner = SpawnerTrapLineSequencer.Spawn2D(this.sandBlastSpawnerPrefab, startingEndPoint, -90);
		// SpawnLine is the vector from start to end, so the blasts run in the same direction as
		// the beam swept.
		sandBlastSeqSpawner.SpawnLine = (endingEndPoint - startingEndPoint).GameSpaceXY;
		sandBlastSeqSpawner.DamageOwner = new DamageOwner(this);
	}

	private void DetermineLaserGroundLine(Node laserSourceNode, out TopDown2DVector startingEndPoint, out TopDown2DVector endingEndPoint)
	{
		const int MediumTilesInLineLength = 12;
		// Total line length is 12 tiles, split into 6 tiles on each side of the player.
		float blocksLength = Consts.TileSize.x * MediumTilesInLineLength;
		TopDown2DVector playerPos = this.CurrentTarget.Root.TopDownPosition;
		Vector2 lineStartConstruct = new Vector2(blocksLength / 2.0f, 0);

		// Rotate the line so it's only sweeping forward a little
		const int LaserSweepHalfAngle = 30;
		TopDown2DVector lineStart = new TopDown2DVector(lineStartConstruct);
		// Random.Range with int arguments excludes the maximum, so the angle is a whole number
		// from -30 to 29 degrees.
		lineStart.Rotate(UnityEngine.Random.Range(-LaserSweepHalfAngle, LaserSweepHalfAngle));

		// Default to equally distant along either side of the player
		TopDown2DVector endA = playerPos + lineStart;
		TopDown2DVector endB = playerPos - lineStart;
		HitMask upMask = this.sandBlastSpawnerPrefab.BlockHitMask;
		// Both rays start at the player and stop at half the line length, so each half is cut
		// short at the first blocking collider.
		RaycastHit2D hitA = RBPhysics2D.RayCast(playerPos.GameSpaceXY, lineStart.GameSpaceXY.normalized, lineStart.GameSpaceXY.magnitude, upMask.Mask);
		RaycastHit2D hitB = RBPhysics2D.RayCast(playerPos.GameSpaceXY, -lineStart.GameSpaceXY.normalized, lineStart.GameSpaceXY.magnitude, upMask.Mask);

		// Ray along either side and see if any of them have block
		if (hitA.collider != null)
		{
			// We hit an object, stop the dart trap here
			TopDown2DVector playerToHitVector = lineStart * (hitA.fraction - 0.00001f);

			// Move back a tiny friction to ensure we can actually spawn the trap here
			endA = playerPos + playerToHitVector;
		}

		if (hitB.collider != null)
		{
			// We hit an object, stop the dart trap here
			TopDown2DVector playerToHitVector = lineStart * (hitB.fraction - 0.00001f);

			// Move back a tiny friction to ensure we can actually spawn the trap here
			endB = playerPos - playerToHitVector;
		}

		// The end nearer the laser source becomes the start, so the beam begins on the near side
		// and sweeps away.
		if ((endA - laserSourceNode.TopDownPosition).WorldSpaceVector.sqrMagnitude < (endB - laserSourceNode.TopDownPosition).WorldSpaceVector.sqrMagnitude)
		{
			startingEndPoint = endA;
			endingEndPoint = endB;
		}
		else
		{
			startingEndPoint = endB;
			endingEndPoint = endA;
		}
	}

	private IEnumerator RocketsCoroutine()
	{
		// The side alternates from one volley to the next, so consecutive volleys open from
		// opposite sides.
		if (this.shouldFlipRocketSpawnNodes)
		{
			this.SpawnRightRocket();
		}
		else
		{
			this.SpawnLeftRocket();
		}

		// The gap between the two rockets equals the homing delay, so the second launches just as
		// the first begins to home.
		yield return new WaitForSeconds(RocketHomingDelay);

		if (this.shouldFlipRocketSpawnNodes)
		{
			this.SpawnLeftRocket();
		}
		else
		{
			this.SpawnRightRocket();
		}

		// The flag flips only after the coroutine finishes, so a volley that is stopped part way
		// keeps the same side next time.
		this.shouldFlipRocketSpawnNodes = !this.shouldFlipRocketSpawnNodes;
	}

	private void SpawnLeftRocket()
	{
		Node rocketSpawnNode = this.Root.FindNodeByID(NodeID.Proj0);
		ProjectileController2D.Configuration rocketConfig = this.homingProjectilePrefab.InitialControllerConfig;

		// Instead of moving forward, we are going straight down then homing in to the player
		rocketConfig.MoveDirection = Vector2.left;

		Projectile.Configuration rocketInfo = new Projectile.Configuration();
		rocketInfo.DamageOwner = new DamageOwner(this);
		rocketInfo.ControllerConfig = rocketConfig;
		rocketInfo.MoveDirection = rocketInfo.ControllerConfig.MoveDirection;

		Projectile spawnedProjectile = Projectile.Spawn(this.homingProjectilePrefab, rocketSpawnNode.TopDownPosition, rocketInfo);
		// Left and right rockets differ only in spawn node and start direction, and both home on
		// the same target.
		spawnedProjectile.SetHomingTarget(this.CurrentTarget, turningDegreesPerSec: 90.0f, heightChangePerSec: 8.0f, homingDelay: RocketHomingDelay, steerBlendTime: RocketHomingBlendTime);
	}

	private void SpawnRightRocket()
	{
		Node rocketSpawnNode = this.Root.FindNodeByID(NodeID.Proj1);
		ProjectileController2D.Configuration rocketConfig = this.homingProjectilePrefab.InitialControllerConfig;

		// Instead of moving forward, we are going straight down then homing in to the player
		rocketConfig.MoveDirection = Vector2.right;

		Projectile.Configuration rocketInfo = new Projectile.Configuration();
		rocketInfo.DamageOwner = new DamageOwner(this);
		rocketInfo.ControllerConfig = rocketConfig;
		rocketInfo.MoveDirection = rocketInfo.ControllerConfig.MoveDirection;

		Projectile spawnedProjectile = Projectile.Spawn(this.homingProjectilePrefab, rocketSpawnNode.TopDownPosition, rocketInfo);
		spawnedProjectile.SetHomingTarget(this.CurrentTarget, turningDegreesPerSec: 90.0f, heightChangePerSec: 8.0f, homingDelay: RocketHomingDelay, steerBlendTime: RocketHomingBlendTime);
	}

	private TopDown2DVector GetTailSlamDestination()
	{
		this.PruneDeadQuicksandPits();

		// We'll default to this.player being the best place to put it
		TopDown2DVector playerPos = this.CurrentTarget.Root.TopDownPosition;

		// Determine a random spot on the screen that's not currently near a spawned quicksand pit
		TopDown2DVector tentativePosition = playerPos;

		// Try a few times to find a good position for the Quicksand Pit, after that, deal with possible overlapping
		const int TriesToFindValidPosition = 10;
		for (int i = 0; i < TriesToFindValidPosition; ++i)
		{
			const int MinNumPitsForDifferentSpotCheck = 0;
			// A position is accepted only when no live pit is within three pit radii. With radius
			// 1, a pit 2.9 away blocks it and one 3.1 away does not.
			if (this.spawnedQuicksandPits.Where((p) => (tentativePosition - p.Root.TopDownPosition).GameSpaceVector.sqrMagnitude < MathfUtilities.Sqr(3f * this.quicksandPitRadius)).Count() <= MinNumPitsForDifferentSpotCheck)
			{
				return tentativePosition;
			}
			else
			{
				// Move the tentative position to another corner
				Rect spawnArea = this.ScorpioTitanBossEncounter.ScatteredBarrageArea;
				float halfX = spawnArea.width / 2.0f;
				float halfY = spawnArea.height / 2.0f;
				Vector2[] positions = new Vector2[]{ new Vector2(halfX, halfY), new Vector2(halfX, -halfY), new Vector2(-halfX, -halfY), new Vector2(-halfX, halfY) };
				int randomIndex = UnityEngine.Random.Range(0, positions.Length);
				Vector2 posDelta = positions[randomIndex];
				// Picks a random quadrant and then a random point inside it, between the area
				// centre and that corner.
				Vector2 alternatePos = spawnArea.center + new Vector2(posDelta.x * UnityEngine.Random.Range(0f, 1.0f), posDelta.y * UnityEngine.Random.Range(0f, 1.0f));
				tentativePosition = new TopDown2DVector(alternatePos);
			}
		}

		// After ten failed tries the pit falls back to the player's position, even if it overlaps
		// another pit.
		return playerPos;
	}

	private float CalculateQuicksandPitRadius()
	{
		// The radius is read from the prefab's unscaled collider values, including inactive
		// children, and is 0 if the prefab has none.
		List<CircleCollider2D> circleColliders = this.quicksandPitPrefab.GetComponentsInChildrenPooled<CircleCollider2D>(true);
		float maxRadius = 0.0f;
		foreach (CircleCollider2D cc in circleColliders)
		{
			if (cc.radius > maxRadius)
			{
				maxRadius = cc.radius;
			}
		}

		// The pooled list is handed back to the pool, so it must not be used after this.
		ListPool.Free(circleColliders);
		return maxRadius;
	}

	private void PruneDeadQuicksandPits()
	{
		for (int i = 0; i < this.spawnedQuicksandPits.Count; ++i)
		{
			DesertQuicksandPit pit = this.spawnedQuicksandPits[i];
			// Unity's overloaded null check finds destroyed pits. The index is stepped back so the
			// item moved into this slot is still checked.
			if (pit == null || pit.gameObject == null)
			{
				this.spawnedQuicksandPits.RemoveAt(i);
				i--;
			}
		}
	}
	#endregion //NewToBeRefactored
	#endregion //Methods

	protected class ScorpioTitanStateMachine : BossStateMachine
	{
		private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
		{
			// The rest of the chain handles the damage first, and the amount is changed only after
			// that.
			StateMachine.StateNextHandler(instance, ref msg);

			ScorpioTitan user = instance.User as ScorpioTitan;
			TopDown2DVector targetPos = user.CenterOfMassNode.TopDownPosition;

			TopDown2DVector incomingDamageVector = msg.IncomingDamage.Position - targetPos;
			// The angle is measured from straight down, which is taken as the boss's front. Damage
			// more than 30 degrees either side is blocked.
			float angleDelta = Vector2Utilities.GetDegreesBetweenVectorsCCW(Vector2.down, incomingDamageVector.GameSpaceXY);

			DebugUtility.DrawCircle(targetPos.WorldSpaceVector, 5f, Color.green, 40f, 1f);
			DebugUtility.DrawCircle(msg.IncomingDamage.Position.WorldSpaceVector, 5f, Color.cyan, 40f, 1f);

			// Too Far To the side (Left/Right)
			const float AngleMargin = 30.0f;
			if (Mathf.Abs(angleDelta) > AngleMargin)
			{
				// Blocked hits still arrive here, but with their amount set to zero.
				msg.IncomingDamage.Info.Amount = 0.0f;

				if (msg.IncomingDamage.Info.Method == DamageInfo.DamageMethod.Melee)
				{
					BipedController2D meleeAttacker = msg.IncomingDamage.Owner.WorldObject.GetComponent<BipedController2D>();
					if (meleeAttacker != null)
					{
						// Amount of push back edge against the player when hitting the ScorpioTitan
						const float shieldPushBackMultiplier = 2.0f;
						// The push uses the reverse of the hit direction at twice the hit force,
						// so a stronger swing pushes the attacker back further.
						meleeAttacker.ApplyForce(-msg.IncomingDamage.Direction.GameSpaceXY * msg.IncomingDamage.Force * shieldPushBackMultiplier);
					}
				}
			}
		}

		protected class BossIntro : BossStateMachine.BossIntro
		{
			private static void Enter(StateMachine.Instance instance)
			{
				ScorpioTitan user = instance.User as ScorpioTitan;
				user.PlayAnim(user.IdleAnimID);
			}

			private static void Handle(StateMachine.Instance instance, Boss.Messages.StartIntro msg)
			{
				StateMachine.ChangeState<Fighter.FighterStateMachine.Idle>(instance);
			}
		}

		protected class Moving : Fighter.FighterStateMachine.Moving
		{
			private static void Enter(StateMachine.Instance instance)
			{
				ScorpioTitan user = instance.User as ScorpioTitan;
				user.TimeSinces[TimeSince.MoveStarted] = 0.0f;
				// Moving is only a parent state, so it switches straight into WarmUp.
				StateMachine.ChangeState<ScorpioTitan.ScorpioTitanStateMachine.Moving.WarmUp>(instance);
			}

			private static void Exit(StateMachine.Instance instance)
			{
				ScorpioTitan user = instance.User as ScorpioTitan;

				foreach (ScorpioTitanLegs legs in user.legs)
				{
					legs.PlayAnim(ScorpioTitanLegs.AnimID.Idle);
				}
			}

			/// <summary>
			/// This empty handler replaces the base CheckChangeStates, so WarmUp and Stop cannot be
			/// interrupted by moving or attacking.
			/// </summary>
			private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
			{
				// Don't lerp over to attacking the player, just snap to a position since this guy moves so slow.
				// We don't have any unique Idle or Moving animations (Moving speed changes when attaching start/end attachments).
			}

			protected class WarmUp : StateMachine.State
			{
				private static void Enter(StateMachine.Instance instance)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;
					foreach (ScorpioTitanLegs legs in user.legs)
					{
						legs.PlayAnim(ScorpioTitanLegs.AnimID.MoveWarmUp);
					}
				}

				private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;
					const float MoveSpeedWarmUpPauseTime = 0.18f;

					// For some reason, if we don't have this warmup pause to make him still before moving, he jitters a little on the first frame of his move speed warmup.
					if (user.TimeSinces[TimeSince.MoveStarted] < MoveSpeedWarmUpPauseTime)
					{
						// Throttle is held at zero for the first 0.18 s after the move starts.
						user.WantsTo.MoveThrottle = 0.0f;
					}

					// Needed to get last InputState in FighterSM.Idle.Update()
					StateMachine.StateNextHandler(instance, ref msg);
				}

				private static void Handle(StateMachine.Instance instance, ScorpioTitanLegs.Notify.LegAnimationCompleted msg)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;
					if (user.WantsToMove())
					{
						// Transition to loop which ends only when we released the Moving Button, or started attacking.
						StateMachine.ChangeState<ScorpioTitan.ScorpioTitanStateMachine.Moving.Loop>(instance);
					}
					else
					{
						// No Move Button was pressed after the current animation finished, so we are no longer Moving
						StateMachine.ChangeState<ScorpioTitan.ScorpioTitanStateMachine.Moving.Stop>(instance);
					}
				}
			}

			protected class Loop : StateMachine.State
			{
				private static void Enter(StateMachine.Instance instance)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;
					foreach (ScorpioTitanLegs legs in user.legs)
					{
						legs.PlayAnim(ScorpioTitanLegs.AnimID.MoveLoop);
					}
					user.isLegMoveLoopCompleteThisFrame = false;
					user.isMoveStopQueued = false;
				}

				private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;

					// Stopping waits until a leg loop ends, so the legs never stop in the middle
					// of a stride.
					if (user.isMoveStopQueued || !user.WantsToMove())
					{
						if (user.isLegMoveLoopCompleteThisFrame)
						{
							// Stop moving, we already completed a loop so we can transition immediately to stop.
							StateMachine.ChangeState<ScorpioTitan.ScorpioTitanStateMachine.Moving.Stop>(instance);
						}
						else
						{
							// Stop moving after our move loop is completed, queue up a that we wish to stop.
							user.WantsTo.MoveThrottle = 1f;
							user.isMoveStopQueued = true;
						}
					}

					// The loop-complete flag lasts for one state check only, so it cannot carry
					// over to a later check.
					user.isLegMoveLoopCompleteThisFrame = false;

					// Only attacks that update over several frames may start while walking.
					if (user.WantsTo.Attack && user.GetAttackByType(user.WantsTo.AttackType).IsPartial)
					{
						Fighter.FighterStateMachine.CheckAttack(user.StateMachineInstance);
					}
				}

				private static void Handle(StateMachine.Instance instance, ScorpioTitanLegs.Notify.LegAnimationLoopCompleted msg)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;
					user.isLegMoveLoopCompleteThisFrame = true;
				}
			}

			protected class Stop : StateMachine.State
			{
				private static void Enter(StateMachine.Instance instance)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;
					user.PlayAnim(Character.AnimID.Idle);
					user.WantsTo.MoveThrottle = 0.0f;
					foreach (ScorpioTitanLegs legs in user.legs)
					{
						legs.PlayAnim(ScorpioTitanLegs.AnimID.MoveStop);
					}
				}

				private static void Handle(StateMachine.Instance instance, ScorpioTitanLegs.Notify.LegAnimationCompleted msg)
				{
					// Transition to idle or whatever we want to do now.
					StateMachine.ChangeState<Fighter.FighterStateMachine.AutoChangeState>(instance);
				}
			}
		}

		protected class Attacking : Fighter.FighterStateMachine.Attacking
		{
			protected class AttackBasic : Fighter.FighterStateMachine.Attacking.AttackBasic
			{
				private static void Enter(StateMachine.Instance instance)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;

					if (user.CurrentAttackType.Equals(AttackType.Special1))
					{
						// For the tail slam, the tail's finish notice ends the attack rather than
						// the body animation.
						user.tailChain.PerformQuicksandPound(user.GetTailSlamDestination(), user.quicksandPitPrefab);
					}
				}

				private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;

					if (user.CurrentAttackType.Equals(AttackType.Special1))
					{
						// Don't change states, wait for instead the Tail Animation to complete
					}
				}

				private static void Handle(StateMachine.Instance instance, ScorpioTitanTailChain.Notify.QuicksandPoundFinished msg)
				{
					ScorpioTitan user = instance.User as ScorpioTitan;

					// A null pit still leaves the attack, so a failed slam cannot keep the boss
					// stuck in this state.
					if (msg.spawnedPit != null)
					{
						user.spawnedQuicksandPits.Add(msg.spawnedPit);

						// Attract to the originating parent, not the DesertQuicksandPit's child, because we can't attract children, only Roots attract
						Controller2DAttractor attractor = msg.spawnedPit.GetExpectedComponentInChildren<Controller2DAttractor>(false);
						// The boss is excluded from its own pit's pull.
						attractor.AddIgnoredObject(user.BaseController2D);
					}

					StateMachine.ChangeState<Fighter.FighterStateMachine.AutoChangeState>(instance);
				}
			}
		}

		protected class Dying : BossStateMachine.Dying
		{
			private static void Enter(StateMachine.Instance instance)
			{
			}
		}
	}

	protected static class TimeSince
	{
		public const string MoveStarted = "MoveStarted";
	}
}
