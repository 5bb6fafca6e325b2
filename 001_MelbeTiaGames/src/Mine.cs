/*
 * A Mine is a Doodad that waits out an unarmed period and then sets itself off in one or more
 * ways: after a delay, when a solid collider comes close, when it takes damage or dies, or when it
 * lands after some bounces. Each of these ways sends the same Messages.Trigger. Idle acts on it
 * only once the unarmed timer has run out, and then moves to Triggered. Triggered burns the fuse
 * while flickering between two animations, then goes to PreExplode and Explode. All timing goes
 * through Timers, keyed by the strings in TimerIDs.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public partial class Mine : Doodad, IDamageOwnerCarrier
{
	[Header("Mine")]
	[SerializeField]
	[Tooltip("The initial un-armed duration, during which the Mine can't be triggered.")]
	private float unarmedDuration;

	[Space]
	[SerializeField]
	[Tooltip("Flags whether or not the Mine is self-triggered after a certain amount of time has passed.")]
	private bool triggeredByTime;

	[SerializeField]
	[ConditionalShow("triggeredByTime")]
	[Tooltip("How much time should pass before the Mine triggers itself.")]
	private float triggerTime;

	[SerializeField]
	[Tooltip("Flags whether or not the Mine is triggered by something coming within its proximity.")]
	private bool triggeredByProximity;

	[SerializeField]
	[ConditionalShow("triggeredByProximity")]
	[Tooltip("The trigger Collider2D to determine the Mine's trigger proximity area.")]
	private Collider2D proximityCollider;

	[SerializeField]
	[Tooltip("Flags whether or not the Mine is triggered by taking damage.")]
	private bool triggeredByDamage;

	[SerializeField]
	[ConditionalShow("triggeredByDamage")]
	[Tooltip("Flags whether or not the Mine is triggered upon death (as opposed to any amount of damage).")]
	private bool onlyTriggerOnDeath;

	[SerializeField]
	[BackingFieldTooltip]
	private bool triggeredByLanding;

	[SerializeField]
	[ConditionalShow("triggeredByLanding")]
	[Tooltip("The number of times to bounce before coming to rest (land).")]
	private int numBouncesBeforeLanding;

	[Space]
	[SerializeField]
	[Tooltip("Once triggered, the amount of time to wait before blowing up.")]
	private float fuseTime;

	[SerializeField]
	[Tooltip("Flags whether or not the IdleTriggered anim should flicker with Idle anim.")]
	private bool flickerTriggeredAnim;

	[SerializeField]
	[Tooltip("The SoundEffect to play before this Mine explodes.")]
	private SoundEffect warningSFX;

	/// <summary>
	/// Counts HitGround events. With numBouncesBeforeLanding = 2, the first two ground hits are
	/// bounces and the third triggers the mine.
	/// </summary>
	private int numGroundLandings;
	private DamageOwner damageOwner;

	public DamageOwner DamageOwner
	{
		get
		{
			// When no owner has been assigned, each read builds a new DamageOwner around this mine
			// and does not store it.
			if (damageOwner == null)
			{
				return new DamageOwner(this);
			}

			return damageOwner;
		}

		set { damageOwner = value; }
	}

	public bool IsTriggeredByLanding
	{
		get { return triggeredByLanding; }
	}

	public int NumBouncesBeforeLanding
	{
		get { return numBouncesBeforeLanding; }
	}

	private bool IsArmed
	{
		// True once the unarmed timer, started in Active.Enter, has no time left. Until then,
		// every Trigger that reaches Idle is dropped, not queued.
		get { return Timers.GetTimeRemaining(TimerIDs.UnarmedDurationComplete) <= 0f; }
	}

	public static Mine Spawn(Mine minePrefab, TopDown2DVector spawnPosition, DamageOwner damageOwner, float faceHeading = 0f)
	{
		Mine mine = Spawn2D(minePrefab, spawnPosition, faceHeading);
		// The owner is set after Spawn2D returns. The proximity check then ignores colliders that
		// belong to this owner's WorldObject.
		mine.DamageOwner = damageOwner;
		return mine;
	}

	protected override void Initialize()
	{
		base.Initialize();
		// Checks the components needed by the enabled triggers before anything is wired, so a
		// misconfigured mine throws here.
		ValidateTriggerConditions();

		if (proximityCollider != null)
		{
			// The proximity area stays off until Idle.Enter turns it on, so nothing can set the
			// mine off before then.
			proximityCollider.enabled = false;
		}

		if (this.triggeredByLanding)
		{
			// Subscribes only when landing is a trigger. Other mines never count landings.
			GetComponent<BaseController2D>().HitGround += this.OnHitGround;
		}
	}

	/// <summary>
	/// Throws a MissingComponentException if any component is missing that is necessary for one of the Mine's trigger conditions.
	/// </summary>
	private void ValidateTriggerConditions()
	{
		// Because this method is called in Initialize, meaning Awake from subclasses hasn't been called yet,
		// We can't use properties of subclass as the data may not be ready yet (i.e. from the inspector).
		if (this.triggeredByProximity)
		{
			// Proximity triggering depends on this collider, and Idle.Enter enables it without a
			// null check.
			if (this.proximityCollider == null)
			{
				throw new MissingComponentException(
					string.Format("Mine [{0}] is set to trigger via proximity, but is missing a trigger Collider2D - please fix!", name));
			}

			// OnTriggerStay2D is only raised for trigger colliders, so a solid collider here would
			// never report proximity.
			if (!this.proximityCollider.isTrigger)
			{
				throw new MissingComponentException(
					string.Format("Mine [{0}] is set to trigger via proximity, but its proximity collider is not a Trigger - please fix!", name));
			}
		}

		if (this.triggeredByDamage)
		{
			// Damage triggering listens for Health.Notify.DamageReceived, which needs a HealthUser
			// on this object.
			if (this.GetComponent<HealthUser>() == null)
			{
				throw new MissingComponentException(
					string.Format("Mine [{0}] is set to trigger via damage, but it doesn't have a Health Component - please fix!", name));
			}
		}

		if (this.triggeredByLanding)
		{
			// Initialize subscribes to this controller's HitGround event, so it must exist.
			if (this.GetComponent<BaseController2D>() == null)
			{
				throw new MissingComponentException(
					string.Format("Mine [{0}] is set to trigger via BaseController2D landing, but it doesn't have a BaseController2D component - please fix!", name));
			}
		}
	}

	/// <summary>
	/// Unity calls this on every physics step while something overlaps, so Trigger can be sent many
	/// times. Idle drops it while unarmed, and Triggered ignores it.
	/// </summary>
	private void OnTriggerStay2D(Collider2D otherCollider)
	{
		if (this.triggeredByProximity)
		{
			// The collider is disabled before Idle and again once Triggered, which ends proximity
			// checks after the first trigger.
			if (!this.enabled || !proximityCollider.enabled)
			{
				return;
			}

			// Other trigger volumes, such as another mine's proximity area, do not set this mine
			// off.
			if (otherCollider.isTrigger)
			{
				return;
			}

			// Compares against the owner's WorldObject. With no owner set, that is this mine's own
			// object.
			if (otherCollider.GetMasterWorldObject() == this.DamageOwner.WorldObject)
			{
				// Ignore triggers from ourselves
				return;
			}

			this.SendMsg(new Messages.Trigger());
		}
	}

	private void OnHitGround(object sender, BaseController2D.HitGroundEventArgs e)
	{
		if (this.triggeredByLanding)
		{
			++this.numGroundLandings;
			if (this.numGroundLandings > this.numBouncesBeforeLanding)
			{
				BaseController2D baseController2D = this.GetComponent<BaseController2D>();

				/*
				 * We need to stop the damn thing from moving after being triggered, eh?
				 */
				this.BaseController2D.DesiredBase2d.Restitution = 0f;
				// Only a BipedController2D has a MoveScale to zero. Other controllers only lose
				// their restitution.
				if( baseController2D is BipedController2D ) ((BipedController2D)baseController2D).DesiredBiped2d.MoveScale = 0f;

				this.SendMsg(new Messages.Trigger());
			}
		}
	}

	protected class MineStateMachine : DoodadStateMachine
	{
		protected class Active : DoodadStateMachine.Active
		{
			private static void Enter(StateMachine.Instance instance)
			{
				Mine mine = (Mine)instance.User;
				// Starts the arming countdown as Active is entered. IsArmed reads this timer.
				mine.Timers.StartTimer(TimerIDs.UnarmedDurationComplete, mine.unarmedDuration);
			}

			protected class Idle : DoodadStateMachine.Active.Idle
			{
				private static void Enter(StateMachine.Instance instance)
				{
					Mine mine = (Mine)instance.User;
					if (mine.triggeredByProximity)
					{
						// Arms the proximity area only when Idle is entered.
						mine.proximityCollider.enabled = true;

						// Add a rigidbody since CharacterController's contact monitor might need one;
						// Must be kinematic since movement is handled by CharacterController
						if (mine.GetComponent<Rigidbody2D>() == null)
						{
							Rigidbody2D rigidbody2D = mine.gameObject.AddComponent<Rigidbody2D>();
							rigidbody2D.isKinematic = true;
							rigidbody2D.gravityScale = 0;
							rigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
							rigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
						}
					}

					if (mine.triggeredByTime)
					{
						// When this timer completes, the TimerCompleted handler below sends
						// Trigger.
						mine.Timers.StartTimer(TimerIDs.TriggerTimeComplete, mine.triggerTime);
					}
				}

				private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
				{
					if (msg.TimerId == TimerIDs.TriggerTimeComplete)
					{
						Mine mine = (Mine)instance.User;
						mine.SendMsg(new Messages.Trigger());
						return;
					}

					// Timers with other IDs pass on to the next handler.
					StateNextHandler(instance, ref msg);
				}

				private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
				{
					Mine mine = (Mine)instance.User;
					if (mine.triggeredByDamage)
					{
						// With onlyTriggerOnDeath set, damage that doesn't kill the mine is passed
						// on without triggering. A fatal hit triggers the mine and consumes the
						// message.
						if (mine.onlyTriggerOnDeath)
						{
							if (mine.IsDead)
							{
								mine.SendMsg(new Messages.Trigger());
								return;
							}
						}
						else
						{
							// For any-damage triggering, the damage message still goes on to the
							// next handler after Trigger is sent.
							mine.SendMsg(new Messages.Trigger());
						}
					}

					StateNextHandler(instance, ref msg);
				}

				private static void Handle(StateMachine.Instance instance, Messages.Trigger msg)
				{
					Mine mine = (Mine)instance.User;
					if (mine.IsArmed)
					{
						// Triggers while unarmed are ignored entirely. A later trigger is needed
						// once the mine is armed.
						ChangeState<MineStateMachine.Active.Idle.Triggered>(instance);
					}
				}

				protected class Triggered : StateMachine.State
				{
					private static void Enter(StateMachine.Instance instance)
					{
						Mine mine = (Mine)instance.User;
						if (mine.triggeredByProximity)
						{
							mine.proximityCollider.enabled = false;
						}

						// Triggered stays the parent state for the whole fuse. Fuse and sound
						// timers reach this handler through the flicker states' StateNextHandler
						// calls.
						mine.Timers.StartTimer(TimerIDs.FuseTimeComplete, mine.fuseTime);
						if (mine.warningSFX != null)
						{
							// The warning plays one second before the explosion. For example, a 3
							// s fuse plays the sound at 2 s.
							mine.Timers.StartTimer(TimerIDs.WarningSFXDelayComplete, mine.fuseTime - 1f);
						}
                        
						// Moves straight into the flicker loop. FlickerA and FlickerB swap on
						// TriggeredIdleComplete until FuseTimeComplete moves to PreExplode.
						ChangeState<FlickerA>(instance);
					}

					private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
					{
						if (msg.TimerId == TimerIDs.FuseTimeComplete)
						{
							ChangeState<PreExplode>(instance);
						}
						else if (msg.TimerId == TimerIDs.WarningSFXDelayComplete)
						{
							Mine mine = (Mine)instance.User;
							SoundManager.Instance.PlaySoundOn(mine.warningSFX, mine);
						}
						else
						{
							StateNextHandler(instance, ref msg);
						}
					}

					/// <summary>
					/// Swallows repeat triggers so they cannot restart the fuse.
					/// </summary>
					private static void Handle(StateMachine.Instance instance, Messages.Trigger msg)
					{
						// Already triggered, ignore
					}

					/// <summary>
					/// The flicker speeds up as the fuse burns. More than 2 s left gives 0.5 s per
					/// toggle, 1 to 2 s gives 0.25 s, and 1 s or less gives 0.125 s. For example, a
					/// 3 s fuse toggles every 0.5 s for its first second.
					/// </summary>
					private static float GetFuseToggleTime(StateMachine.Instance instance)
					{
						Mine mine = (Mine)instance.User;

						float fuseTimeRemaining = mine.Timers.GetTimeRemaining(TimerIDs.FuseTimeComplete);
						if (fuseTimeRemaining <= 1f)
						{
							return 0.125f;
						}

						if (fuseTimeRemaining <= 2f)
						{
							return 0.25f;
						}

						return 0.5f;
					}

					protected class FlickerA : StateMachine.State
					{
						private static void Enter(StateMachine.Instance instance)
						{
							Mine mine = (Mine)instance.User;
							if (mine.HasAnim(AnimID.IdleTriggered))
							{
								mine.PlayAnim(AnimID.IdleTriggered);
							}

							if (mine.flickerTriggeredAnim)
							{
								// Without flickerTriggeredAnim no toggle timer starts, so the mine
								// stays in FlickerA until the fuse ends.
								mine.Timers.StartTimer(TimerIDs.TriggeredIdleComplete, GetFuseToggleTime(instance));
							}
						}

						private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
						{
							if (msg.TimerId == TimerIDs.TriggeredIdleComplete)
							{
								ChangeState<FlickerB>(instance);
							}
							else
							{
								StateNextHandler(instance, ref msg);
							}
						}
					}

					protected class FlickerB : StateMachine.State
					{
						private static void Enter(StateMachine.Instance instance)
						{
							Mine mine = (Mine)instance.User;
							// Shows the plain idle loop as the other half of the flicker, then
							// schedules the swap back with the same shrinking interval.
							mine.PlayAnim(FX.AnimID.IdleLoop);
							mine.Timers.StartTimer(TimerIDs.TriggeredIdleComplete, GetFuseToggleTime(instance));
						}

						private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
						{
							if (msg.TimerId == TimerIDs.TriggeredIdleComplete)
							{
								ChangeState<FlickerA>(instance);
							}
							else
							{
								StateNextHandler(instance, ref msg);
							}
						}
					}
				}

				protected class PreExplode : StateMachine.State
				{
					private static void Enter(StateMachine.Instance instance)
					{
						Mine mine = (Mine)instance.User;

						// Without a PreExplode animation the mine explodes at once. Otherwise it
						// waits for AnimationCompleted.
						if (mine.HasAnim(AnimID.PreExplode))
						{
							mine.PlayAnim(AnimID.PreExplode);
						}
						else
						{
							ChangeState<Explode>(instance);
						}
					}

					private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
					{
						ChangeState<Explode>(instance);
					}
				}

				protected class Explode : StateMachine.State
				{
					private static void Enter(StateMachine.Instance instance)
					{
						Mine mine = (Mine)instance.User;
						// Explosion and removal are left to the FX Die handling.
						mine.SendMsg(new FX.Messages.Die());
					}
				}
			}
		}
	}

	/// <summary>
	/// Optional animations. Each is checked with HasAnim before it is played.
	/// </summary>
	protected enum AnimID
	{
		IdleTriggered,
		PreExplode
	}

	/// <summary>
	/// String keys into Timers, shared by all states. TriggeredIdleComplete is reused by both
	/// flicker states, and each restarts it on entry.
	/// </summary>
	protected static class TimerIDs
	{
		public const string UnarmedDurationComplete = "UnarmedDurationComplete";
		public const string TriggerTimeComplete = "TriggerTimeComplete";
		public const string FuseTimeComplete = "FuseTimeComplete";
		public const string TriggeredIdleComplete = "TriggeredIdleComplete";
		public const string WarningSFXDelayComplete = "WarningSFXDelayComplete";
	}
}
