/*
 * Builds the titan's body from separately spawned parts (machine, cockpit, two hands and four
 * feet) and drives them. Initialize spawns and attaches each part and registers the titan as its
 * notification listener. LateInitialize then stops the hands colliding with the feet, and OnEnable
 * starts a looping coroutine that offers one foot a step every half second. The attack helpers aim
 * the hands at player 0 and set up the foot swings. The isShutDown flag, set by the state machine,
 * pauses the stepping loop, and IntroSequence staggers the part start-ups while IsPlayingIntro is
 * true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

public partial class LumberTitan
{
	//-------------------------------------------------------------------------
	private LumberTitanBossEncounter cachedLumberTitanBossEncounter;
	
	/// <summary>
	/// Yields null when BossEncounter is not a LumberTitanBossEncounter, so the Special1 barrage
	/// needs this encounter type.
	/// </summary>
	public LumberTitanBossEncounter LumberTitanBossEncounter
	{
		get
		{
			return this.BossEncounter as LumberTitanBossEncounter;
		}
	}

	/// <summary>
	/// True from the start of IntroSequence until its last step, about 7.3 seconds later (0.15 +
	/// 0.25 + 0.2 + 0.7 + 2.75 + 3.25).
	/// </summary>
	public bool IsPlayingIntro { get; private set; }

	//-------------------------------------------------------------------------
	private LumberTitanCockpit cockpit;
	private LumberTitanMachine machine;
	private LumberTitanHandLog poundHand;
	private LumberTitanHandSaw sawHand;

	/// <summary>
	/// Keyed by FootSlot. FeetStepSequence casts 0..Count-1 to FootSlot, so the keys must be
	/// exactly the enum's four values.
	/// </summary>
	private Dictionary<FootSlot, LumberTitanFoot> feet;

	/// <summary>
	/// Handle to the running FeetStepSequence. While it is non-null, OnEnable won't start a second
	/// loop, and Dying uses it to stop the loop.
	/// </summary>
	private Coroutine feetStepCoroutine;

	/// <summary>
	/// When set, this foot alone is stepped on each tick until its TakeStepIfNeeded reports done,
	/// and then the normal rotation resumes.
	/// </summary>
	private LumberTitanFoot requiredFootToStepFirst;

	/// <summary>
	/// Set by the StartingUp and ShutDownSequence states. While it is true, the stepping loop waits
	/// a frame at a time without advancing its index.
	/// </summary>
	private bool isShutDown;
	/// <summary>
	/// Copied from the ShutDown message just before entering ShutDownSequence, whose Enter reads it
	/// along with shutDownDuration.
	/// </summary>
	private bool isShuttingDownImmediately;

	/// <summary>
	/// A negative value makes ShutDownSequence start no restart timer.
	/// </summary>
	private float shutDownDuration;

	/// <summary>
	/// Set when an enrage arrives during shutdown; AutoChangeState clears it and switches to
	/// Enraging.
	/// </summary>
	private bool isEnrageQueued;
	
	//-------------------------------------------------------------------------	
	private WorldObject CurrentTarget
	{
		get
		{
			// Always the object of player index 0, whatever its distance.
			return Player.FromIndex(0).PlayerObject.GetExpectedComponent<WorldObject>(); 
		}
	}
	
	//-------------------------------------------------------------------------
	protected override void Initialize()
	{
		base.Initialize();

		// Each body part is spawned at its attach node's position rotated -90 degrees and
		// reparented with its world position kept. It also gets the titan as listener, so its
		// notifications reach the state machine handlers.
		Node attachNode0 = Root.FindNodeByID(NodeID.Attach0);
		this.machine = LumberTitanMachine.Spawn2D<LumberTitanMachine>
		(
			this.machinePrefab, 
			attachNode0.TopDownPosition, 
			-90.0f
		);
		
		this.machine.transform.SetParent(attachNode0.transform, true);
		this.machine.NotificationListeners.AddListener(this);

		Node attackNode7 = Root.FindNodeByID(NodeID.Attach7); 
		this.cockpit = LumberTitanCockpit.Spawn2D<LumberTitanCockpit>
		(
			this.cockpitPrefab, 
			attackNode7.TopDownPosition, 
			-90.0f
		);
		
		this.cockpit.transform.SetParent(attackNode7.transform, true);
		this.cockpit.NotificationListeners.AddListener(this);

		Node attachNode2 = Root.FindNodeByID(NodeID.Attach2);
		this.poundHand = LumberTitanHandLog.Spawn2D<LumberTitanHandLog>
		(
			this.poundHandPrefab,
			attachNode2.TopDownPosition,
			-90.0f
		);
		
		this.poundHand.transform.SetParent(attachNode2.transform, true);
		this.poundHand.NotificationListeners.AddListener(this);
		
		Node attachNode1 = Root.FindNodeByID(NodeID.Attach1);
		this.sawHand = LumberTitanHandSaw.Spawn2D<LumberTitanHandSaw>
		(
			this.sawHandPrefab, 
			attachNode1.TopDownPosition, 
			-90.0f
		);
		
		this.sawHand.transform.SetParent(attachNode1.transform, true);
		this.sawHand.NotificationListeners.AddListener(this);
		
		// The front prefab is used for the two Down slots and the back prefab for the two Up
		// slots. Insertion order DownRight, DownLeft, UpLeft, UpRight matches the FootSlot values
		// 0 to 3.
		this.feet = new Dictionary<FootSlot, LumberTitanFoot>();
		this.feet[FootSlot.DownRight] = SpawnFoot(this.footPrefabFront, Root.FindNodeByID(NodeID.Attach3));
		this.feet[FootSlot.DownLeft] = SpawnFoot(this.footPrefabFront, Root.FindNodeByID(NodeID.Attach4));
		this.feet[FootSlot.UpLeft] = SpawnFoot(this.footPrefabBack, Root.FindNodeByID(NodeID.Attach5));
		this.feet[FootSlot.UpRight] = SpawnFoot(this.footPrefabBack, Root.FindNodeByID(NodeID.Attach6));

		// Only the four body parts are added to the glow list; the feet are not.
		RenderersToGlow.Add(this.machine.Animator.GetComponent<SpriteRenderer>());
		RenderersToGlow.Add(this.cockpit.Animator.GetComponent<SpriteRenderer>());
		RenderersToGlow.Add(this.poundHand.Animator.GetComponent<SpriteRenderer>());
		RenderersToGlow.Add(this.sawHand.Animator.GetComponent<SpriteRenderer>());
	}

	protected override void LateInitialize()
	{
		// Runs after Initialize so all feet exist. Both hands are set to ignore collisions with
		// every foot before base.LateInitialize runs.
		foreach (KeyValuePair<FootSlot, LumberTitanFoot> kvp in this.feet)
		{
			this.sawHand.SetCollisionIgnoredAgainstWorldObject(kvp.Value, true);
			this.poundHand.SetCollisionIgnoredAgainstWorldObject(kvp.Value, true);
		}
		
		base.LateInitialize();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		// Skipped if a loop is already tracked, so re-enabling does not stack sequences.
		if (this.feetStepCoroutine == null)
		{
			this.feetStepCoroutine = StartCoroutine(FeetStepSequence());
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		// Only clears the handle, so the next OnEnable starts a fresh sequence.
		this.feetStepCoroutine = null;
	}

	protected override void PerformPartialAttack(Attack attack, Enum attackType)
	{
		// Only Special1 and Special2 act here. Special1 drops 20 fireballs over the encounter's
		// scattered-barrage area, and Special2 fires 7 at the current target.
		if (attackType.Equals(AttackType.Special1))
		{
			this.machine.PerformScatteredFireballBarrage(this.LumberTitanBossEncounter.ScatteredBarrageArea, 20);
		}
		else if (attackType.Equals(AttackType.Special2))
		{
			this.machine.PerformTargetedFireballBarrage(this.CurrentTarget, 7);
		}
	}

	private LumberTitanFoot SpawnFoot(LumberTitanFoot footPrefab, Node attachNode)
	{
		LumberTitanFoot foot = LumberTitanFoot.Spawn2D<LumberTitanFoot>
		(
			footPrefab, 
			attachNode.TopDownPosition, 
			-90.0f
		);
		// The foot is parented to the attach node's grandparent rather than to the node itself,
		// and is given the node as NodeToTrack instead.
		foot.transform.SetParent(attachNode.transform.parent.parent, true);
		foot.NotificationListeners.AddListener(this);
		
		foot.NodeToTrack = attachNode;

		return foot;
	}

	private void SpawnFootAOE(LumberTitanFoot foot)
	{
		TopDown2DVector position = foot.Root.TopDownPosition;
		// The AOE is placed at the foot root's position and credits its damage to the titan.
		AOE.Spawn(this.footAOEPrefab, position, new DamageOwner(this), -90.0f);
	}

	private void PerformSwing()
	{
		this.sawHand.Target = this.CurrentTarget;
		this.sawHand.SendMsg(new PartMessages.PerformAttack());

		// Feet swing in the dictionary's enumeration order, each starting 0.15 later than the one
		// before. With four feet the offsets are 0, 0.15, 0.3 and 0.45, and each swing gets the
		// same 0.5 argument.
		const float timeBetweenFootSteps = 0.15f;
		
		float timeOffset = 0.0f;
		foreach (KeyValuePair<FootSlot, LumberTitanFoot> footKvp in this.feet)
		{
			footKvp.Value.PerformSawSwing
			(
				timeOffset, 
				0.5f,
				GetSawRotationForFootSlot(footKvp.Key)
			);

			timeOffset += timeBetweenFootSteps;
		}
	}

	/// <summary>
	/// One diagonal angle in degrees per slot: DownRight -45, DownLeft -135, UpLeft 135, UpRight
	/// 45. Any other value gets 0.
	/// </summary>
	private float GetSawRotationForFootSlot(FootSlot slotID)
	{
		switch (slotID)
		{
			case FootSlot.DownRight:
			{
				return -45.0f;
			}
			
			case FootSlot.DownLeft:
			{
				return -135.0f;
			}
			
			case FootSlot.UpLeft:
			{
				return 135.0f;
			}
			
			case FootSlot.UpRight:
			{
				return 45.0f;
			}
			
			default:
			{
				return 0.0f;
			}
		}
	}
	
	private void PerformPound()
	{
		this.poundHand.Target = this.CurrentTarget;
		// The hand is armed for five pounds before the attack message is sent.
		this.poundHand.NumPoundsRemaining = 5;
		this.poundHand.SendMsg(new PartMessages.PerformAttack());
	}

	private IEnumerator FeetStepSequence()
	{
		// If feet is still null, the coroutine ends at once and stepping does not start for this
		// enable.
		if (this.feet != null)
		{
			int footToStepIndex = 0;
			int footCount = this.feet.Count;
			while (true)
			{
				if (this.isShutDown)
				{
					yield return null;
				}
				else
				{
					if (this.requiredFootToStepFirst != null)
					{
						bool doneStepping = this.requiredFootToStepFirst.TakeStepIfNeeded();
						if (doneStepping)
						{
							this.requiredFootToStepFirst = null;
						}
					}
					else
					{
						// Round robin: indexes 0, 1, 2, 3 give DownRight, DownLeft, UpLeft,
						// UpRight and then wrap by modulo. With the 0.5 s wait per tick, each foot
						// is offered a step every 2 s.
						this.feet[(FootSlot)footToStepIndex].TakeStepIfNeeded();
						footToStepIndex = (footToStepIndex + 1) % footCount;
					}

					yield return new WaitForSeconds(FootStepSequenceDelay);
				}
			}
		}
	}

	private IEnumerator IntroSequence()
	{
		this.IsPlayingIntro = true;
		this.machine.SendMsg(new PartMessages.StartUp());
		const float deactivationWaitTime = 0.15f;
		yield return new WaitForSeconds(deactivationWaitTime);
		this.cockpit.SendMsg(new PartMessages.StartUp());
		
		const float cockpitWaitTime = 0.25f;
		yield return new WaitForSeconds(cockpitWaitTime);
		this.poundHand.SendMsg(new PartMessages.StartUp());
		
		const float handLogsWaitTime = 0.2f;
		yield return new WaitForSeconds(handLogsWaitTime);
		this.sawHand.SendMsg(new PartMessages.StartUp());
		
		const float sawHandWaitTime = 0.7f;
		yield return new WaitForSeconds(sawHandWaitTime);
		// Melee1 is a hand attack that is not the left one, so AttackBasic shows a cockpit warning
		// and swings the saw 0.75 s later.
		this.SendMsg(new Fighter.Messages.PerformAttack { AttackType = AttackType.Melee1 });
		
		const float bigHandAnimTime = 2.75f;
		yield return new WaitForSeconds(bigHandAnimTime);
		this.cockpit.SendMsg(new LumberTitanCockpit.Messages.GetAngry());
		
		const float angerWait = 3.25f;
		yield return new WaitForSeconds(angerWait);
		this.cockpit.SendMsg(new LumberTitanCockpit.Messages.StopBeingAngry());
		this.IsPlayingIntro = false;
	}
}
