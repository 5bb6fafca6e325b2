/*
 * Declares the titan's part prefabs, its state machine, its messages and its timer keys. The intro
 * state shuts each body part down at once and runs the intro coroutine on StartIntro. Hand attacks
 * flash a cockpit warning, wait 0.75 s on a timer, then pound or swing, and return to
 * AutoChangeState when a hand reports AttackFinished. When every foot is dead, the titan sends
 * itself a 7 s ShutDown; its timer leads to StartingUp, which revives the feet and restarts the
 * parts, and 0.5 s later AutoChangeState resumes, diverting to Enraging if an enrage arrived
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public partial class LumberTitan : Boss
{
	//-------------------------------------------------------------------------
	private const float FootStepSequenceDelay = 0.5f;

	//-------------------------------------------------------------------------
	[Header("LumberTitan")]
	
	[NotNull, SerializeField]
	[Tooltip("")]
	private LumberTitanCockpit cockpitPrefab;
	
	[NotNull, SerializeField]
	[Tooltip("")]
	private LumberTitanMachine machinePrefab;
	
	[NotNull, SerializeField]
	[Tooltip("")]
	private LumberTitanHandSaw sawHandPrefab;
	
	[NotNull, SerializeField]
	[Tooltip("")]
	private LumberTitanHandLog poundHandPrefab;
	
	/// <summary>
	/// Used for the DownRight and DownLeft feet; footPrefabBack is used for the two Up slots.
	/// </summary>
	[NotNull, SerializeField]
	[Tooltip("")]
	private LumberTitanFoot footPrefabFront;
	
	[NotNull, SerializeField]
	[Tooltip("")]
	private LumberTitanFoot footPrefabBack;
	
	/// <summary>
	/// Spawned at a foot's root each time that foot reports landing.
	/// </summary>
	[NotNull, SerializeField]
	[Tooltip("")]
	private AOE footAOEPrefab;

	/// <summary>
	/// Played on the titan when StartingUp exits.
	/// </summary>
	[Space]
	[NotNull, SerializeField]
	[Tooltip("")]
	private SoundEffect engineSFX;
	
	//-------------------------------------------------------------------------
	private enum FootSlot
	{
		/// <summary>
		/// The values 0 to 3 double as the round-robin step index, so reordering them changes the
		/// stepping order.
		/// </summary>
		DownRight,
		DownLeft,
		UpLeft,
		UpRight
	}
	
	protected class LumberTitanStateMachine : Boss.BossStateMachine
	{
		protected class StartingUp : StateMachine.State
		{
		    private static void Enter(StateMachine.Instance instance)
		    {
			    LumberTitan lumberTitan = instance.User as LumberTitan;
			    // isShutDown stays true through start-up, so the feet keep still until Exit clears
			    // it.
			    lumberTitan.isShutDown = true;
			    lumberTitan.StopSpeed();

			    lumberTitan.machine.SendMsg(new PartMessages.StartUp());
			    lumberTitan.cockpit.SendMsg(new PartMessages.StartUp());
			    lumberTitan.poundHand.SendMsg(new PartMessages.StartUp());
			    lumberTitan.sawHand.SendMsg(new PartMessages.StartUp());

			    foreach (KeyValuePair<FootSlot, LumberTitanFoot> kvp in lumberTitan.feet)
			    {
				    // Every foot is revived, since this state follows a shutdown.
				    kvp.Value.SendMsg(new Doodad.Messages.Revive());
			    }
			    
			    const float length = 0.5f;
			    // When this 0.5 s timer completes, the state moves to AutoChangeState.
			    lumberTitan.Timers.StartTimer(LumberTitan.TimerIDs.StartUpDurationComplete, length);
		    }
		    
		    private static void Exit(StateMachine.Instance instance)
		    {
			    LumberTitan lumberTitan = instance.User as LumberTitan;
			    SoundManager.Instance.PlaySoundOn(lumberTitan.engineSFX, lumberTitan);
			    lumberTitan.isShutDown = false;
		    }
		    
		    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
		    {
			    LumberTitan lumberTitan = instance.User as LumberTitan;
			    
			    if (msg.TimerId == LumberTitan.TimerIDs.StartUpDurationComplete)
			    {
				    StateMachine.ChangeState<AutoChangeState>(instance);
				    return;
			    }

			    // Timers other than StartUpDurationComplete are passed on to the next handler.
			    StateMachine.StateNextHandler(instance, ref msg);
		    }
		}
		
		protected class ShutDownSequence : StateMachine.State
		{
			private static void Enter(StateMachine.Instance instance)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
				lumberTitan.isShutDown = true;
				lumberTitan.StopSpeed();

				// Read from the field set by the machine-level ShutDown handler just before this
				// state was entered.
				bool isShutDownImmediate = lumberTitan.isShuttingDownImmediately;
				
				lumberTitan.machine.SendMsg(new PartMessages.ShutDown { IsImmediate = isShutDownImmediate });
				lumberTitan.cockpit.SendMsg(new PartMessages.ShutDown { IsImmediate = isShutDownImmediate });
				lumberTitan.poundHand.SendMsg(new PartMessages.ShutDown { IsImmediate = isShutDownImmediate });
				lumberTitan.sawHand.SendMsg(new PartMessages.ShutDown { IsImmediate = isShutDownImmediate });

				float shutDownDuration = lumberTitan.shutDownDuration;
				// A negative duration starts no timer, so the titan stays shut down until a
				// StartUp or Enrage message arrives.
				if (shutDownDuration >= 0.0f)
				{
					lumberTitan.Timers.StartTimer(LumberTitan.TimerIDs.ShutDownDurationComplete, shutDownDuration);
				}
			}
			
			private static void Exit(StateMachine.Instance instance)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
				lumberTitan.isShutDown = false;
			}

			private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
				
				if (msg.TimerId == LumberTitan.TimerIDs.ShutDownDurationComplete)
				{
					// Restarts by messaging itself; the message lands in the StartUp handler
					// below.
					lumberTitan.SendMsg(new Messages.StartUp());
					return;
				}

				StateMachine.StateNextHandler(instance, ref msg);
			}

			private static void Handle(StateMachine.Instance instance, Messages.StartUp msg)
			{
				StateMachine.ChangeState<StartingUp>(instance);
			}
			
			private static void Handle(StateMachine.Instance instance, Boss.Messages.Enrage msg)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
				// An enrage during shutdown is remembered and start-up begins at once.
				// AutoChangeState applies the enrage after StartingUp ends.
				lumberTitan.isEnrageQueued = true;
				StateMachine.ChangeState<StartingUp>(instance);
			}
		}
		
	    protected class AutoChangeState : Fighter.FighterStateMachine.AutoChangeState
	    {
		    private static void Enter(StateMachine.Instance instance)
		    {
			    LumberTitan lumberTitan = instance.User as LumberTitan;

			    // Only a queued enrage is acted on here; otherwise this Enter does nothing more.
			    if (lumberTitan.isEnrageQueued)
			    {
				    lumberTitan.isEnrageQueued = false;
				    
				    lumberTitan.IsAutoChangingToInvoluntaryState = true;
				    StateMachine.ChangeState<Enraging>(instance);
				    return;
			    }
		    }
	    }
		
		protected class Attacking : Fighter.FighterStateMachine.Attacking
		{
			protected class AttackBasic : Fighter.FighterStateMachine.Attacking.AttackBasic
			{
				private static bool IsHandAttack(Enum attackEnum)
				{
					// Melee1 and Ranged1 are the hand attacks. Ranged1 counts as left and leads to
					// the pound, while Melee1 leads to the saw swing.
					return attackEnum.Equals(Fighter.AttackType.Melee1) || attackEnum.Equals(Fighter.AttackType.Ranged1);
				}

				private static bool IsHandAttackLeft(Enum attackEnum)
				{
					return attackEnum.Equals(Fighter.AttackType.Ranged1);
				}
				
			    private static void Enter(StateMachine.Instance instance)
			    {
				    LumberTitan lumberTitan = instance.User as LumberTitan;
				    // Other attack types start no warning or timer here.
				    if (IsHandAttack(lumberTitan.CurrentAttackType))
				    {
					    lumberTitan.cockpit.SendMsg
					    (
						    new LumberTitanCockpit.Messages.PlayAttackWarning
						    {
								IsLeft = IsHandAttackLeft(lumberTitan.CurrentAttackType)
						    }
					    );
					    
					    // The hand acts when AttackDelayComplete fires, 0.75 s after the warning
					    // starts.
					    const float delay = 0.75f;
					    lumberTitan.Timers.StartTimer(LumberTitan.TimerIDs.AttackDelayComplete, delay);
				    }
			    }

			    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
			    {
				    if (msg.TimerId == LumberTitan.TimerIDs.AttackDelayComplete)
				    {
					    LumberTitan lumberTitan = instance.User as LumberTitan;

					    if (IsHandAttack(lumberTitan.CurrentAttackType))
					    {
						    if (IsHandAttackLeft(lumberTitan.CurrentAttackType))
						    {
							    lumberTitan.PerformPound();
						    }
						    else
						    {
							    lumberTitan.PerformSwing();
						    }
					    }
					    // The timer is consumed even when the current attack is not a hand attack.
					    return;
				    }

				    StateMachine.StateNextHandler(instance, ref msg);
			    }

			    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
			    {
				    LumberTitan lumberTitan = instance.User as LumberTitan;
				    bool isHandAttack = IsHandAttack(lumberTitan.CurrentAttackType);
			    }
			    
				private static void Handle(StateMachine.Instance instance, LumberTitanHand.Notify.AttackFinished msg)
				{
				 	// The hand's AttackFinished notification ends the attack state.
				 	StateMachine.ChangeState<AutoChangeState>(instance);   
				}
			}
		}
		
		protected class Moving : Fighter.FighterStateMachine.Moving
		{
			private static void Enter(StateMachine.Instance instance)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;

				List<LumberTitanFoot> footsInOrder;
				
				// MoveDirection is snapped to one of four directions to pick a foot order; any
				// direction other than Right, Left or Up uses the last order.
				BlendDirection dir = BlendDirection.GetBestDirectionForVector
				(
					lumberTitan.WantsTo.MoveDirection, 
					BlendDirectionStyle.Four
				);
				if (dir == BlendDirection.Right)
				{
					footsInOrder = new List<LumberTitanFoot>
					{
						lumberTitan.feet[FootSlot.DownRight],
						lumberTitan.feet[FootSlot.UpLeft],
						lumberTitan.feet[FootSlot.UpRight],
						lumberTitan.feet[FootSlot.DownLeft]
					};
				}
				else if (dir == BlendDirection.Left)
				{
					footsInOrder = new List<LumberTitanFoot>
					{
						lumberTitan.feet[FootSlot.UpLeft],
						lumberTitan.feet[FootSlot.DownRight],
						lumberTitan.feet[FootSlot.DownLeft],
						lumberTitan.feet[FootSlot.UpRight]
					};
				}
				else if (dir == BlendDirection.Up)
				{
					footsInOrder = new List<LumberTitanFoot>
					{
						lumberTitan.feet[FootSlot.UpRight],
						lumberTitan.feet[FootSlot.DownLeft],
						lumberTitan.feet[FootSlot.UpLeft],
						lumberTitan.feet[FootSlot.DownRight]
					};
				}
				else
				{
					footsInOrder = new List<LumberTitanFoot>
					{
						lumberTitan.feet[FootSlot.DownLeft],
						lumberTitan.feet[FootSlot.UpRight],
						lumberTitan.feet[FootSlot.UpLeft],
						lumberTitan.feet[FootSlot.DownRight]
					};
				}

				// Every foot gets the same offset, 32 units along the move direction. For example,
				// a direction of (1,0) gives (32,0).
				const float stepOffset = 32.0f;
				
				for (int footIndex = 0; footIndex < footsInOrder.Count; ++footIndex)
				{
					footsInOrder[footIndex].TrackOffset = lumberTitan.WantsTo.MoveDirection * stepOffset;
				}
			}
			
			private static void Exit(StateMachine.Instance instance)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
			}
		}
		
		protected class BossIntro : Boss.BossStateMachine.BossIntro
		{
			private static void Enter(StateMachine.Instance instance)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
			    // All four body parts shut down immediately so the intro can start them one at a
			    // time; the feet get no message here.
			    lumberTitan.machine.SendMsg(new PartMessages.ShutDown { IsImmediate = true });
			    lumberTitan.cockpit.SendMsg(new PartMessages.ShutDown { IsImmediate = true });
			    lumberTitan.poundHand.SendMsg(new PartMessages.ShutDown { IsImmediate = true });
			    lumberTitan.sawHand.SendMsg(new PartMessages.ShutDown { IsImmediate = true });
			}
			
			private static void Handle(StateMachine.Instance instance, Boss.Messages.StartIntro msg)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
				lumberTitan.StartCoroutine(lumberTitan.IntroSequence());
			}
		}
		
	    protected class Dying : Boss.BossStateMachine.Dying
	    {
			private static void Enter(StateMachine.Instance instance)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
				// Stops foot stepping once dying starts; the null check covers a loop that was
				// never started or was already stopped.
				if (lumberTitan.feetStepCoroutine != null)
				{
					lumberTitan.StopCoroutine(lumberTitan.feetStepCoroutine);
					lumberTitan.feetStepCoroutine = null;
				}
			}
	    }
		
		protected class Destroying : Character.CharacterStateMachine.Destroying
		{
			private static void Enter(StateMachine.Instance instance)
			{
				LumberTitan lumberTitan = instance.User as LumberTitan;
			}
		}
		
		private static void Handle(StateMachine.Instance instance, Doodad.Notify.Died msg)
		{
			LumberTitan lumberTitan = instance.User as LumberTitan;
			
			// Every foot death triggers a scan, and the shutdown fires only when every foot
			// reports IsDead (for example, on the fourth of four deaths).
			bool allFeetDead = true;
			foreach (KeyValuePair<FootSlot, LumberTitanFoot> kvp in lumberTitan.feet)
			{
				if (!kvp.Value.IsDead)
				{
					allFeetDead = false;
					break;
				}
			}

			if (allFeetDead)
			{
				// A gradual 7 s shutdown, after which ShutDownSequence's timer starts the titan up
				// again.
				lumberTitan.SendMsg
				(
					new Messages.ShutDown
					{
						IsImmediate = false,
						Duration = 7.0f
					}
				);
				
			}
		}
		
		private static void Handle(StateMachine.Instance instance, LumberTitanFoot.Notify.FootLanded msg)
		{
			LumberTitan lumberTitan = instance.User as LumberTitan;
			// Each landing spawns the foot AOE under that foot.
			lumberTitan.SpawnFootAOE(msg.Foot);
		}
		
		private static void Handle(StateMachine.Instance instance, LumberTitan.Messages.ShutDown msg)
		{
			LumberTitan lumberTitan = instance.User as LumberTitan;
			// The fields are stored before the state change because ShutDownSequence.Enter reads
			// them.
			lumberTitan.isShuttingDownImmediately = msg.IsImmediate;
			lumberTitan.shutDownDuration = msg.Duration;
			StateMachine.ChangeState<LumberTitan.LumberTitanStateMachine.ShutDownSequence>(instance);
		}
	}

	//-------------------------------------------------------------------------
	public static partial class Messages
	{
		/// <summary>
		/// A Duration below zero means staying shut down until a StartUp or Enrage message arrives;
		/// IsImmediate is passed on to each body part.
		/// </summary>
		public struct ShutDown
		{
			public bool IsImmediate { get; set; }
			public float Duration { get; set; }
		}
	}

	public static partial class PartMessages
	{
		/// <summary>
		/// Carries the titan's immediate flag to each of the four body parts.
		/// </summary>
		public struct ShutDown
		{
			public bool IsImmediate { get; set; }
		}
		
		public struct StartUp
		{
			public bool IsImmediate { get; set; }
		}
	}
	
	//-------------------------------------------------------------------------
	protected static class TimerIDs
	{
		/// <summary>
		/// Timer completions are matched against these strings with ==, so each must be distinct.
		/// </summary>
		public const string StartUpDurationComplete = "StartUpDurationComplete"; 
		public const string ShutDownDurationComplete = "ShutDownDurationComplete"; 
		public const string AttackDelayComplete = "AttackDelayComplete";
	}
}
