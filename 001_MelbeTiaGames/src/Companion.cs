/*
 * Drives a hovering sidekick character: player or AI input sets flags on a Desired instance, and a
 * hierarchical state machine reads them to pick claw fishing, muck vacuuming, a charged horn push
 * or a spark-light flare. Many state handlers first pass the message on with StateNextHandler and
 * then add their own checks. Ability states talk to the Companion only through its private fields
 * (FX handles, timers, counters), and the Enter and Exit pairs spawn and release those handles.
 * Input control can be queued before the object has started. A LateUpdate pass snaps the character
 * back on screen whenever the hero is visible but it is not.
 */
using System.Collections.Generic;
using DG.Tweening;
using Prime31;
using Prime31.UtilityKit.Constants;
using Rewired;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class Companion : HoveringFighter
{
	/// <summary>
	/// Per-frame ability requests, separate from the movement requests in WantsTo. The state
	/// machine only reads these flags; something outside this class writes them.
	/// </summary>
	[System.Serializable]
	public class Desired : System.ICloneable
	{
		public bool UseClawFisher { get; set; }
		public bool UseMuckVac { get; set; }
		public bool UseSparkLight { get; set; }
		public bool BeepHorn { get; set; }
		public bool ChargeMegaHorn { get; set; }

		/// <summary>
		/// Every field is a bool, so MemberwiseClone yields a complete, independent copy.
		/// </summary>
		public Desired Clone()
		{
			return (Desired) MemberwiseClone();
		}

		/// <summary>
		/// Explicit ICloneable implementation that forwards to the typed Clone, so callers holding
		/// a Desired get a Desired back without a cast.
		/// </summary>
		object System.ICloneable.Clone()
		{
			return Clone();
		}
	}

	protected class CompanionStateMachine : HoveringFighterStateMachine
	{
		/// <summary>
		/// Tries abilities in a fixed priority: horn charge, then claw fisher, then muck vac, then
		/// spark light. The first match changes state, or fires a flare, and returns true so the
		/// caller skips its base handler for that check.
		/// </summary>
		protected static bool CheckAbilities( StateMachine.Instance instance )
		{
			Companion companion = (Companion) instance.User;

			// Charging only counts up while a beep has armed it and the charge input is held. Any
			// frame missing either resets the count, so at 60 fps about 30 unbroken frames reach
			// the 0.5 s threshold.
			if ( companion.canStartMegaHornCharging && companion.WantsToCompanion.ChargeMegaHorn ) {
				companion.megaHornChargeTime += Time.deltaTime;

				if ( companion.megaHornChargeTime >= 0.5f ) {
					StateMachine.ChangeState<MegaHorn>( instance );
					return true;
				}
			}
			else {
				companion.megaHornChargeTime = 0.0f;
			}

			// Claw fisher and muck vac each need both the input flag and the matching gear in the
			// hero's inventory.
			if ( companion.WantsToCompanion.UseClawFisher && companion.IsClawFisherAbilityAvailable() ) {
				StateMachine.ChangeState<ClawFishing>( instance );
				return true;
			}
			
			if ( companion.WantsToCompanion.UseMuckVac && companion.IsMuckVacAbilityAvailable() ) {
				StateMachine.ChangeState<MuckVac>( instance );
				return true;
			}

			// This is a non-state ability, but we want to check it anyway.
			if ( companion.WantsToCompanion.UseSparkLight && companion.IsSparkLightAbilityAvailable() )
			{
				// Returns true even when TrySpawnFlare refuses because three flares already exist,
				// so the caller's base handler is still skipped that frame.
				companion.TrySpawnFlare();
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// A full muck tank takes priority over any ability, so loot is dropped before the
		/// character can act again.
		/// </summary>
		protected static bool CheckMuckVacLoot( StateMachine.Instance instance )
		{
			if ( ( (Companion) instance.User ).IsMuckVacFull )
			{
				StateMachine.ChangeState<SpawnMuckVacLoot>( instance );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Overrides the base Initialize state only to swallow BeepChatterHorn messages while the
		/// character is initializing.
		/// </summary>
		protected class Initialize : Character.CharacterStateMachine.Initialize
		{
			// NOTE: This is just to supress the beep from accidentally going off when you shake and hide Louie.
			private static void Handle( StateMachine.Instance instance, Messages.BeepChatterHorn msg )
			{
			}
		}

		protected class AutoChangeState : FighterStateMachine.AutoChangeState
		{
			/// <summary>
			/// When the tank is full, this marks the change as involuntary and goes to loot.
			/// Otherwise, while that flag is set, ability checks are skipped. This method never
			/// clears the flag.
			/// </summary>
			private static void Enter( StateMachine.Instance instance )
			{
				Companion companion = (Companion) instance.User;
				
				if ( CheckMuckVacLoot( instance ) )
				{
					companion.IsAutoChangingToInvoluntaryState = true;
				}
				else
				{
					if ( companion.IsAutoChangingToInvoluntaryState )
					{
						// No need to repeat this when involuntarily auto-changing states.
						return;
					}
					
					CheckAbilities( instance );
				}
			}
		}

		/// <summary>
		/// Runs at machine level each frame, so a held beep input sends BeepChatterHorn whatever
		/// sub-state is active, before the state's own Update logic.
		/// </summary>
		private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
		{
			// This ensures that the three valid types of triggers don't get missed due to overarching state transitions.
			Companion companion = (Companion) instance.User;

			if ( companion.WantsToCompanion.BeepHorn )
			{
				companion.SendMsg<Messages.BeepChatterHorn>();
			}
			
				StateMachine.StateNextHandler( instance, ref msg );
		}

		/// <summary>
		/// A beep both plays the chatter sound and arms horn charging. MegaHorn's Enter disarms it
		/// again, so each charged horn needs a fresh beep.
		/// </summary>
		private static void Handle( StateMachine.Instance instance, Messages.BeepChatterHorn msg )
		{
			Companion companion = (Companion) instance.User;
			companion.canStartMegaHornCharging = true;
			Singleton<SoundManager>.Instance.PlaySoundOn( companion.hornChatterSFX, companion );
		}

		protected class Spawning : Character.CharacterStateMachine.Spawning
		{
			/// <summary>
			/// Only in a town level with a boss-killed ending does spawning detour through
			/// TeleportIn. Otherwise the base Spawning state keeps control.
			/// </summary>
			private static void Enter( StateMachine.Instance instance )
			{
				TownLevelManager levelManager = Singleton<LevelManager>.Instance as TownLevelManager;
				if ( levelManager != null && Singleton<ApplicationManager>.Instance.CurrentSaveGameData.GameEndScenario == GameEndScenario.BossKilled )
				{
					StateMachine.ChangeState<TeleportIn>( instance );
				}
			}

			/// <summary>
			/// Ignores beeps for the whole spawn sequence, including the TeleportIn sub-state
			/// nested below.
			/// </summary>
			private static void Handle( StateMachine.Instance instance, Messages.BeepChatterHorn msg )
			{
				// Ignore in this state, as it otherwise spams the horn when initially "hidden".
			}

			protected class TeleportIn : StateMachine.State
			{
				/// <summary>
				/// Hides the sprite and shadow for 1.75 s. The timer handler then places the
				/// character beside the hero.
				/// </summary>
				private static void Enter( StateMachine.Instance instance )
				{
					Companion companion = (Companion) instance.User;
					companion.Timers.StartTimer( TimerIDs.SpawnTeleportInAppearDelay, 1.75f );
					
					SpriteRenderer spriteRenderer = companion.GetSpritesContainer().GetExpectedComponentInChildren<SpriteRenderer>( includeInactive: true );
					spriteRenderer.enabled = false;
					companion.SetShadowEnabled( false );
				}

				/// <summary>
				/// Undoes Enter's hiding whichever way the state is left, and puts the sprite on
				/// sorting layer 0.
				/// </summary>
				private static void Exit( StateMachine.Instance instance )
				{
					Companion companion = (Companion) instance.User;

					SpriteRenderer spriteRenderer = companion.GetSpritesContainer().GetExpectedComponentInChildren<SpriteRenderer>( includeInactive: true );
					spriteRenderer.enabled = true;
					spriteRenderer.sortingLayerID = 0;
					
					companion.SetShadowEnabled( true );
				}

				private static void Handle( StateMachine.Instance instance, CommonMessages.TimerCompleted msg )
				{
					// Only this state's own timer ends the teleport. Any other timer ID goes on to
					// the next handler so other timers keep working.
					if ( msg.TimerId == TimerIDs.SpawnTeleportInAppearDelay )
					{
						Companion companion = (Companion) instance.User;
						// Appears one North step from the hero's root position, not on top of it.
						companion.SnapTo2D( companion.Hero.Root.TopDownPosition + TopDown2DVector.North );
						StateMachine.ChangeState<AutoChangeState>( instance );
					}
					else
					{
						StateMachine.StateNextHandler( instance, ref msg );
					}
				}
			}
		}

		protected class Idle : HoveringFighterStateMachine.Idle
		{
			/// <summary>
			/// Hover state CustomState1 is applied only under player control. AI-driven hovering
			/// keeps whatever the base Idle chose.
			/// </summary>
			private static void Enter( StateMachine.Instance instance )
			{
				Companion companion = (Companion) instance.User;
				if ( !companion.IsAIControlled )
				{
					companion.SetActiveHoverState( HoverStates.CustomState1 ); // Idle while under player control             
				}
			}

			/// <summary>
			/// Ability requests can start from Idle, and a successful start skips the base
			/// state-change logic.
			/// </summary>
			private static void Handle( StateMachine.Instance instance, Character.Messages.CheckChangeStates msg )
			{
				if ( CheckAbilities( instance ) ) return;
				
				StateMachine.StateNextHandler( instance, ref msg );
			}
		}

		protected class Moving : HoveringFighterStateMachine.Moving
		{
			private static void Enter( StateMachine.Instance instance )
			{
				Companion companion = (Companion) instance.User;
				// Mirrors Idle, using CustomState2 for player-controlled movement.
				if ( !companion.IsAIControlled )
				{
					companion.SetActiveHoverState( HoverStates.CustomState2 ); // Move while under player control             
				}
				// Clearing the stored direction makes the first edge push after entering Moving
				// count as a new push, which restarts the push timer.
				companion.prevEdgeFallPushDirection = Vector2.zero;
			}

			private static void Handle( StateMachine.Instance instance, Character.Messages.CheckChangeStates msg )
			{
				if ( CheckAbilities( instance ) ) return;
				
				StateMachine.StateNextHandler( instance, ref msg );
			}
			
			// NOTE: With the generosity of the springy healthbar camera, we can have the companion actually collide
			// with the cliff edge sometimes, so this state is a mini edge fall that temporarily disables those collision
			// mode physics to allow Louie to sort of fall off the edge
			private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
			{
				// Base movement runs first. The edge check below then uses the current contacts
				// and move input.
				StateMachine.StateNextHandler( instance, ref msg );
			
				Companion companion = (Companion) instance.User;

				// The edge-fall check runs only while HACKIsInNormalCollisionMode is true.
				if ( companion.HACKIsInNormalCollisionMode )
				{
					List<ContactPoint2D> contactPoints = companion.GetContactPoints();
					Vector2 moveDirection = companion.WantsTo.MoveDirection;
					foreach ( ContactPoint2D contactPoint in contactPoints )
					{
						// Edge collisions are on layer 8, as seen in the editor on the Collider2D's game object layer.
						if ( contactPoint.collider.gameObject.layer == 8 )
						{
							DebugUtility.DrawCircle( contactPoint.point, 5.0f, Color.magenta );
							
							// The normal points from this character's own collider center toward
							// the contact and is snapped to one of eight directions. A push
							// straight east into an east edge gives (1,0)·(1,0)=1 > 0.8, while a
							// diagonal push gives about 0.707 and is ignored.
							Vector2 edgeNormal = (contactPoint.point - (Vector2) contactPoint.otherCollider.transform.position ).normalized;
							edgeNormal = edgeNormal.RoundToOctants();
							
							// If the player is basically pushing off of the edge
							if ( Vector2.Dot( moveDirection, edgeNormal ) > 0.8f )
							{
								// ...and if the push was just reset.
								if ( companion.prevEdgeFallPushDirection != edgeNormal || companion.WantsTo.MoveThrottle < 1.0f )
								{
									// ...record the push direction,
									companion.prevEdgeFallPushDirection = edgeNormal;
									
									// ...and reset the timer.
									companion.TimeSinces[TimeSince.EdgeFallPushStarted] = 0.0f;
								}
								// Or if Louie is still holding in the push direction (and the push is still registering)
								else
								{
									// If Louie falls off the cliff (for some available distance)
									if ( !Hero.CastForEdgeFallLocation( companion.Root.TopDownPosition, edgeNormal, out companion.edgeFallAirLocation ) )
									{
										// Then reset the time; otherwise...
										companion.TimeSinces[TimeSince.EdgeFallPushStarted] = 0.0f;
									}
									// ...if Louie was pushing the move input into the edge for some amount of time
									else if ( companion.TimeSinces[TimeSince.EdgeFallPushStarted] > Companion.EdgeFallPushDuration )
									{
										// ...then let Louie fall off the edge like lil' angel child
										StateMachine.ChangeState<EdgeFall>( instance );
									}
								}
							}
						}
					}
					// Returns the pooled list from GetContactPoints. It must not be used after
					// this.
					ListPool<ContactPoint2D>.Free( contactPoints );
				}
			}
		}

		protected class EdgeFall : StateMachine.State
		{
			/// <summary>
			/// Used both as the lerp time and as the time to leave, so the state ends as the
			/// movement finishes.
			/// </summary>
			private const float LerpDuration = 0.25f;
			
			private static void Enter( StateMachine.Instance instance )
			{
				Companion companion = (Companion) instance.User;

				// Infinity here means no fall location was stored, so the state exits at once
				// without moving.
				if ( companion.edgeFallAirLocation.Equals( TopDown2DVector.Infinity ) )
				{
					StateMachine.ChangeState<AutoChangeState>( instance );
					return;
				}
				
				// Lerps linearly to the air spot found by the edge cast in Moving, over 0.25 s.
				companion.BipedController.LerpToPosition( companion.edgeFallAirLocation, LerpDuration, Ease.Linear );
				companion.TimeSinces[TimeSince.EdgeFallStarted] = 0.0f;
			}

			private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
			{
				StateMachine.StateNextHandler( instance, ref msg );

				// Leaves once 0.25 s have passed since Enter reset the EdgeFallStarted clock.
				if ( ( (Companion) instance.User ).TimeSinces[TimeSince.EdgeFallStarted] > LerpDuration )
				{
					StateMachine.ChangeState<AutoChangeState>( instance );
				}
			}
		}

		protected class ClawFishing : StateMachine.State
		{
			/// <summary>
			/// Clears the previous result and starts the slowdown clock, then goes straight to
			/// DropClaw. This state acts only as the parent of the claw sequence.
			/// </summary>
			private static void Enter( StateMachine.Instance instance )
			{
				Companion companion = (Companion) instance.User;
				companion.currentClawFishingResult = ClawFishingResult.Nothing;
				companion.TimeSinces[TimeSince.ClawFishStarted] = 0.0f;
				StateMachine.ChangeState<DropClaw>( instance );
			}

			private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
			{
				StateMachine.StateNextHandler( instance, ref msg );
				
				Companion companion = (Companion) instance.User;
				const float minSlowdown = 0.1f;
				const float totalSlowdownDuration = 0.6f;
				
				// The factor runs from 1 to 0.1 over 0.6 s and stays at 0.1 afterwards because
				// Lerp clamps. At 0.3 s it is 0.55, so a full throttle of 1 becomes 0.55.
				float percentSlowdown = companion.TimeSinces[TimeSince.ClawFishStarted] / totalSlowdownDuration;
				companion.WantsTo.MoveThrottle *= Mathf.Lerp( 1.0f, minSlowdown, percentSlowdown );
				companion.UpdateSpeed();
				companion.UpdateMoveAndFaceDirections( MoveStyle.FaceInMoveDirection );
			}
			
			protected class DropClaw : StateMachine.State
			{
				/// <summary>
				/// The animation's end triggers the ground check below.
				/// </summary>
				private static void Enter( StateMachine.Instance instance )
				{
					( (Companion) instance.User ).PlayAnim( ClawFishingAnimID.DropClaw );
				}

				private static void Handle( StateMachine.Instance instance, CommonMessages.AnimationCompleted msg )
				{
					// Verify what type of claw-fishing result is available if left to decide.
					Companion companion = (Companion) instance.User;
					// The check runs only after the drop animation. It decides between Struggle
					// and RetractClaw and also stores the victim.
					ClawFishingResult result = companion.DetermineClawFishingResultAtCurrentLocation();
					companion.currentClawFishingResult = result;

					if ( result == ClawFishingResult.Struggle )
					{
						StateMachine.ChangeState<Struggle>( instance );
					}
					else
					{
						StateMachine.ChangeState<RetractClaw>( instance );
					}
				}
			}

			protected class Struggle : StateMachine.State
			{
				/// <summary>
				/// Struggle is a parent state. It starts with Alert, and its Exit stops the alert
				/// sound wherever the sequence leaves.
				/// </summary>
				private static void Enter( StateMachine.Instance instance )
				{
					StateMachine.ChangeState<Alert>( instance );
				}

				private static void Exit( StateMachine.Instance instance )
				{
					Companion companion = (Companion) instance.User;
					if ( companion.activeAlertSFX != null )
					{
						companion.activeAlertSFX.Stop();
						companion.activeAlertSFX = null;
					}
				}

				protected class Alert : StateMachine.State
				{
					/// <summary>
					/// Spawns the alert icon and keeps the alert sound handle, which Struggle's
					/// Exit stops.
					/// </summary>
					private static void Enter( StateMachine.Instance instance )
					{
						Companion companion = (Companion) instance.User;
						companion.PlayAnim( ClawFishingAnimID.StruggleAlert );
						
						Node iconSpawnNode = companion.iconFXSpawnNode;
						WorldObject.Spawn2D<FX>( companion.alertIconFXPrefab, iconSpawnNode.TopDownPosition );
						
						companion.activeAlertSFX = Singleton<SoundManager>.Instance.PlaySoundOn( companion.alertSFX, companion );
					}

					private static void Handle( StateMachine.Instance instance, CommonMessages.AnimationCompleted msg )
					{
						StateMachine.ChangeState<Tugging>( instance );
					}
				}

				protected class Tugging : StateMachine.State
				{
					/// <summary>
					/// Spawns the tapping icon and a ground tap effect. The particle system is
					/// cached so each tap can emit from it. The tap level starts at 0.
					/// </summary>
					private static void Enter( StateMachine.Instance instance )
					{
						Companion companion = (Companion) instance.User;
						companion.PlayAnim( ClawFishingAnimID.StruggleTugLoop );
						
						TopDown2DVector iconSpawnTopPos = companion.iconFXSpawnNode.TopDownPosition;
						companion.clawFishTappingIconFX = WorldObject.Spawn2D<FX>( companion.tappingIconFXPrefab, iconSpawnTopPos );

						TopDown2DVector spawnTileCenterOnGroundPos = companion.Root.GetGroundPointBelowNode();
						companion.clawFishTappingFX = WorldObject.Spawn2D<FX>( companion.clawTapFXPrefab, spawnTileCenterOnGroundPos );
						companion.clawFishTappingFXParticleSystem = companion.clawFishTappingFX.GetExpectedComponentInChildren<ParticleSystem>( includeInactive: true );
						
						companion.clawFishTapLevel = 0.0f;
					}

					/// <summary>
					/// Kills both tap effects and drops the cached particle system, so no handle
					/// outlives the state.
					/// </summary>
					private static void Exit( StateMachine.Instance instance )
					{
						Companion companion = (Companion) instance.User;
						if ( companion.clawFishTappingIconFX != null )
						{
							companion.clawFishTappingIconFX.SendMsg<FX.Messages.Die>();
							companion.clawFishTappingIconFX = null;
						}
						if ( companion.clawFishTappingFX != null )
						{
							companion.clawFishTappingFX.SendMsg<FX.Messages.Die>();
							companion.clawFishTappingFX = null;
						}

						companion.clawFishTappingFXParticleSystem = null;
					}

					private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
					{
						Companion companion = (Companion) instance.User;
						if ( companion.WantsToCompanion.UseClawFisher )
						{
							// Each frame the button flag is set adds 0.3, and the level drains by
							// 1 per second. At 60 fps, four tap frames reach 0.3-0.016=0.284,
							// 0.568, 0.852, then 1.152, which clamps to exactly 1 and retracts.
							companion.clawFishTapLevel += 0.3f;

							if ( companion.clawFishTappingFXParticleSystem != null )
							{
								companion.clawFishTappingFXParticleSystem.Emit( 3 );
								Singleton<SoundManager>.Instance.PlaySoundOn( companion.tapSFX, companion );
							}
						}

						// This is just a fallback to prevent locking the player into a state until holding the button
						companion.clawFishTapLevel = Mathf.Clamp01( companion.clawFishTapLevel - ( Time.deltaTime / 1.0f ) );

						// Clamp01 yields exactly 1.0 on overflow, so this test passes on the frame
						// the level saturates.
						if ( Mathf.Approximately( companion.clawFishTapLevel, 1.0f ) )
						{
							StateMachine.ChangeState<RetractClaw>( instance );
						}
					}
				}
			}

			protected class RetractClaw : StateMachine.State
			{
				/// <summary>
				/// The empty-claw animation plays only for a Nothing result. The cheer plays only
				/// for a Struggle result.
				/// </summary>
				private static void Enter( StateMachine.Instance instance )
				{
					Companion companion = (Companion) instance.User;
					ClawFishingAnimID animID = companion.currentClawFishingResult == ClawFishingResult.Nothing
						? ClawFishingAnimID.RetractClawNothing
						: ClawFishingAnimID.RetractClaw;
					
					companion.PlayAnim( animID );
					if ( companion.currentClawFishingResult == ClawFishingResult.Struggle )
					{
						Singleton<SoundManager>.Instance.PlaySoundOn( companion.clawCheerSFX, companion );
					}
				}

				/// <summary>
				/// The damage that pulls the object out happens when this message arrives during
				/// the retract, not on Enter.
				/// </summary>
				private static void Handle( StateMachine.Instance instance, Messages.PullOutClawFishResult msg )
				{
					( (Companion) instance.User ).PerformClawFishAtCurrentLocation();
				}

				private static void Handle( StateMachine.Instance instance, CommonMessages.AnimationCompleted msg )
				{
					StateMachine.ChangeState<AutoChangeState>( instance );
				}
			}
		}

		protected class MuckVac : StateMachine.State
		{
			/// <summary>
			/// Sets up everything for the whole vacuum session: generic vacuum FX on the spawn
			/// node, the start sound handle and the progress bar. Then it hands off to Vacuuming.
			/// </summary>
			private static void Enter( StateMachine.Instance instance )
			{
				Companion companion = (Companion) instance.User;
				companion.genericVacuumFX = WorldObject.Spawn2D<FX>( companion.vacuumGenericFXPrefab, companion.vacuumFXSpawnNode.TopDownPosition );
				companion.genericVacuumFX.AttachTo( companion.vacuumFXSpawnNode );

				companion.activeMuckVacSFX = Singleton<SoundManager>.Instance.PlaySoundOn( companion.muckVacStartSFX, companion );
				companion.SetMuckProgressEnabled( true );
				StateMachine.ChangeState<Vacuuming>( instance );
			}

			/// <summary>
			/// Tears down both the generic FX and any muck FX, swaps the loop sound for the stop
			/// sound and hides the progress bar.
			/// </summary>
			private static void Exit( StateMachine.Instance instance )
			{
				Companion companion = (Companion) instance.User;
				if ( companion.genericVacuumFX != null )
				{
					companion.genericVacuumFX.SendMsg<FX.Messages.Die>();
					companion.genericVacuumFX = null;
				}
				if ( companion.muckVacuumFX != null )
				{
					companion.muckVacuumFX.SendMsg<FX.Messages.Die>();
					companion.muckVacuumFX = null;
				}
				companion.activeMuckVacSFX.Stop();
				Singleton<SoundManager>.Instance.PlaySoundOn( companion.muckVacStopSFX, companion );
				companion.SetMuckProgressEnabled( false );
			}

			/// <summary>
			/// The base check runs first. Releasing the vacuum input is the only exit here, so
			/// leaving muck tiles does not end the state.
			/// </summary>
			private static void Handle( StateMachine.Instance instance, Character.Messages.CheckChangeStates msg )
			{
				StateMachine.StateNextHandler( instance, ref msg );
				
				// Louie needs to remain in the muck vac state independent of standing on Muck tiles to properly
				// suck them in.
				if ( !( (Companion) instance.User ).WantsToCompanion.UseMuckVac )
				{
					StateMachine.ChangeState<AutoChangeState>( instance );
				}
			}

			/// <summary>
			/// Keeps movement going, then clears any fully covered muck tile below and updates the
			/// FX and bar.
			/// </summary>
			private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
			{
				StateMachine.StateNextHandler( instance, ref msg );
				
				Companion companion = (Companion) instance.User;
				companion.UpdateSpeed();
				companion.UpdateMoveAndFaceDirections( MoveStyle.FaceInMoveDirection );
				
				companion.UpdateMuckVac();
				companion.UpdateMuckVacuumFX();
			}

			/// <summary>
			/// Reached after the sub-states pass the message on: spawns the tile-kill FX and counts
			/// the tile toward the loot threshold.
			/// </summary>
			private static void Handle( StateMachine.Instance instance, Notify.VacuumedMuckTile msg )
			{
				Companion companion = (Companion) instance.User;
				WorldObject.Spawn2D<FX>( companion.vacuumMuckTileKillFXPrefab, companion.vacuumFXSpawnNode.TopDownPosition ).AttachTo( companion.vacuumFXSpawnNode );
				companion.numMuckTilesObtained++;
			}

			protected class Vacuuming : StateMachine.State
			{
				private static void Enter( StateMachine.Instance instance )
				{
					( (Companion) instance.User ).PlayAnim( MuckVacAnimID.MuckVacLoop );
				}
				
				/// <summary>
				/// Switches to the swallow sub-state and still forwards the message, so the parent
				/// handler counts the tile.
				/// </summary>
				private static void Handle( StateMachine.Instance instance, Notify.VacuumedMuckTile msg )
				{
					StateMachine.ChangeState<SuckingInObject>( instance );
					StateMachine.StateNextHandler( instance, ref msg );
				}
			}

			protected class SuckingInObject : StateMachine.State
			{
				private static void Enter( StateMachine.Instance instance )
				{
					( (Companion) instance.User ).PlayAnim( MuckVacAnimID.MuckVacSwallow );
				}

				/// <summary>
				/// Each further tile restarts the swallow animation at frame 0 and is passed up to
				/// be counted.
				/// </summary>
				private static void Handle( StateMachine.Instance instance, Notify.VacuumedMuckTile msg )
				{
					// Reset the swallow anim to 0 when sucking in additional bits, otherwise it's just a no-op.
					( (Companion) instance.User ).PlayAnim( MuckVacAnimID.MuckVacSwallow, 0 );
					
					StateMachine.StateNextHandler( instance, ref msg );
				}

				/// <summary>
				/// Swallowing blocks state changes, so releasing the vacuum input mid-swallow does
				/// not exit. The state is left only when the animation ends.
				/// </summary>
				private static void Handle( StateMachine.Instance instance, Character.Messages.CheckChangeStates msg )
				{
					// Do nothing (no state changes) to prevent getting auto-stuck here in desired states.
				}

				private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
				{
					Companion companion = (Companion) instance.User;
					
					// A full tank zeroes movement before the base update runs, freezing the
					// character until loot spawns.
					if ( companion.IsMuckVacFull )
					{
						// For now, player input cannot continue after collecting enough muck in general.
						companion.WantsTo.MoveThrottle = 0.0f;
					}
					
					StateMachine.StateNextHandler( instance, ref msg );
				}

				/// <summary>
				/// When the swallow animation ends, this either drops loot or goes back to the
				/// vacuum loop.
				/// </summary>
				private static void Handle( StateMachine.Instance instance, CommonMessages.AnimationCompleted msg )
				{
					if ( ( (Companion) instance.User ).IsMuckVacFull )
					{
						StateMachine.ChangeState<SpawnMuckVacLoot>( instance );
					}
					else
					{
						StateMachine.ChangeState<Vacuuming>( instance );
					}
				}
			}
		}

		protected class SpawnMuckVacLoot : StateMachine.State
		{
			/// <summary>
			/// The loot itself is spawned by the SpawnMuckVacLoot message that arrives during this
			/// animation.
			/// </summary>
			private static void Enter( StateMachine.Instance instance )
			{
				( (Companion) instance.User ).PlayAnim( MuckVacAnimID.MuckVacSpawnLoot );
			}

			private static void Handle( StateMachine.Instance instance, CommonMessages.AnimationCompleted msg )
			{
				StateMachine.ChangeState<AutoChangeState>( instance );
			}
			
			// Ignore these since this state is run-through regardless of active ability status.
			private static void Handle( StateMachine.Instance instance, Character.Messages.CheckChangeStates msg )
			{
			}

			/// <summary>
			/// Empty handlers for Update and CheckChangeStates swallow those messages, so neither
			/// input nor movement acts until the animation completes.
			/// </summary>
			private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
			{
			}

			/// <summary>
			/// Subtracts one threshold's worth, so extra tiles carry over: with a threshold of 10
			/// and 12 tiles, 2 remain toward the next drop.
			/// </summary>
			private static void Handle( StateMachine.Instance instance, Messages.SpawnMuckVacLoot msg )
			{
				Companion companion = (Companion) instance.User;
				companion.numMuckTilesObtained -= companion.maxNumMuckVacAmount;
				
				TopDown2DVector spawnPos = companion.muckVacLootSpawnNode.TopDownPosition;
				// VacuumDropsWidgets gear switches the drop to the upgraded prefab.
				WorldObject.Spawn2D<Doodad>( companion.IsImprovedMuckVacAvailable() ? companion.muckVacLootPrefabUpgraded : companion.muckVacLootPrefab, spawnPos );
			}
		}

		protected class MegaHorn : StateMachine.State
		{
			/// <summary>
			/// Disarms charging so another beep is needed for the next horn, then starts the
			/// charge.
			/// </summary>
			private static void Enter( StateMachine.Instance instance )
			{
				Companion companion = (Companion) instance.User;
				companion.canStartMegaHornCharging = false;
				
				StateMachine.ChangeState<FinishCharging>( instance );
			}

			protected class FinishCharging : StateMachine.State
			{
				private static void Enter( StateMachine.Instance instance )
				{
					// Plays the horn sound at once and fires the blast 0.5 s later unless the
					// charge input is released first.
					Companion companion = (Companion) instance.User;
					companion.PlayAnim( HornAnimID.HornChargeLoop );
					companion.Timers.StartTimer( TimerIDs.MegaHornChargingFinished, 0.5f );
					companion.activeMegaHornSFX = Singleton<SoundManager>.Instance.PlaySoundOn( companion.impulseHornSFX, companion );
				}

				/// <summary>
				/// Stops the horn sound only if the timer is still running, meaning the charge was
				/// cut short. A completed charge lets it play on through ExecuteMegaHorn.
				/// </summary>
				private static void Exit( StateMachine.Instance instance )
				{
					Companion companion = (Companion) instance.User;
					if ( companion.Timers.IsTimerActive( TimerIDs.MegaHornChargingFinished )
					     && companion.activeMegaHornSFX != null )
					{
						companion.activeMegaHornSFX.Stop();
						companion.activeMegaHornSFX = null;
					}
				}
				
				private static void Handle( StateMachine.Instance instance, CommonMessages.TimerCompleted msg )
				{
					if ( msg.TimerId == TimerIDs.MegaHornChargingFinished )
					{
						StateMachine.ChangeState<ExecuteMegaHorn>( instance );
					}
						
					StateMachine.StateNextHandler( instance, ref msg );
				}
				
				/// <summary>
				/// Releasing the charge input before the timer fires cancels the horn.
				/// </summary>
				private static void Handle( StateMachine.Instance instance, Character.Messages.CheckChangeStates msg )
				{
					StateMachine.StateNextHandler( instance, ref msg );
					
					if ( !( (Companion) instance.User ).WantsToCompanion.ChargeMegaHorn )
					{
						StateMachine.ChangeState<AutoChangeState>( instance );
					}
				}
			
				private static void Handle( StateMachine.Instance instance, CommonMessages.Update msg )
				{
					StateMachine.StateNextHandler( instance, ref msg );
				
					Companion companion = (Companion) instance.User;
					companion.UpdateSpeed();
					companion.UpdateMoveAndFaceDirections( MoveStyle.FaceInMoveDirection );
				}
			}

			protected class ExecuteMegaHorn : StateMachine.State
			{
				private static void Enter( StateMachine.Instance instance )
				{
					// Collects attack-layer colliders within three tile widths and pushes each
					// opposing fighter that has a BipedController. The victims list stops an
					// object with several colliders from being pushed twice.
					Companion c = ( (Companion) instance.User );
					c.PlayAnim( HornAnimID.HornExecute );
					
					float impactRadius = Consts.TileSize.x * 3.0f;
					float moveRadius = impactRadius * 2.0f;
					TopDown2DVector pos = c.Root.TopDownPosition;
					
					Collider2D[] cols = RBPhysics2D.OverlapCircleAll( pos.GameSpaceXY, impactRadius, (int) Layers.HitMasks.Attack );
					List<WorldObject> victims = new  List<WorldObject>();
					foreach ( Collider2D col in cols )
					{
						WorldObject worldObject = col.GetMasterWorldObject();
						if ( worldObject != null && !victims.Contains( worldObject ) )
						{
							Fighter fighter = worldObject.GetComponent<Fighter>();
							if ( fighter != null && fighter.TeamUser.IsOpponentOf( c.TeamUser.Team ) && fighter.BipedController != null )
							{
								TopDown2DVector addedForce = fighter.Root.TopDownPosition - c.Root.TopDownPosition;

								// Force scales linearly from 1 at the center to 0 at twice the
								// impact radius. A fighter whose root sits exactly at the impact
								// radius gets 0.5, i.e. a force of 500.
								float forceScale = Mathf.InverseLerp( moveRadius, 0.0f, addedForce.Magnitude );
								fighter.BipedController.ApplyForce( addedForce.GameSpaceXY.normalized * 1000.0f * forceScale );
								victims.Add( fighter );
							}
						}
					}
				}
	
				private static void Handle( StateMachine.Instance instance, CommonMessages.AnimationCompleted msg )
				{
					StateMachine.ChangeState<AutoChangeState>( instance );
				}
			}
		}
	}
	
	/// <summary>
	/// Created in Initialize and read each frame by the state machine.
	/// </summary>
	public Desired WantsToCompanion { get; set; }
	public Hero Hero { get; set; }
	public bool ShouldAutoEngageAI { get; set; }
	public bool DisableSnapFX { get; set; }
	/// <summary>
	/// True between a claw-fishing check that found something and the pull that damages it.
	/// </summary>
	public bool HasClawFishTarget => currentClawFishVictim != null;

	/// <summary>
	/// Inspector references: sounds, FX prefabs and spawn nodes used by the states above.
	/// </summary>
	[HeaderAttribute( "Companion" )] 
	[SerializeField, Tooltip( "The FX prefab to spawn when snapping from an invalid location." )] private FX snapFX;
	[SerializeField, Tooltip( "The SoundEffect to play when the Companion is flying." )] private SoundEffect flySFX;
	[SerializeField, Tooltip( "The SoundEffect to play when taking control of the Companion." )] private SoundEffect takeControlSFX;
	public SoundEffect TakeControlSFX => takeControlSFX;
	[SerializeField, Tooltip( "The SoundEffect to play when releasing control of the Companion." )] private SoundEffect releaseControlSFX;
	[SerializeField, NotNull, Tooltip( "The SoundEffect to play when tapping the base horn of the Companion." )] private SoundEffect hornChatterSFX;
	[SerializeField, NotNull, Tooltip( "The SoundEffect to play when charging/executing the impulse horn of the Companion." )] private SoundEffect impulseHornSFX;
	
	/// <summary>
	/// Claw fisher settings. clawFishDamage is used both to test whether a target can be fished and
	/// as the damage that fishes it.
	/// </summary>
	[HeaderAttribute( "--Claw Fisher" )]
	[SerializeField, NotNull, Tooltip( "The HitMask to cast with when ClawFishing." )] private HitMask clawFishHitMask;
	[SerializeField, NotNull, Tooltip( "Reference to the FX prefab to spawn as 'alert' FX when ClawFishing something stuck in the ground." )] private FX alertIconFXPrefab;
	[NotNull, SerializeField, Tooltip("The SoundEffect to play as an 'alert' sound when ClawFishing something stuck in the ground.")] private SoundEffect alertSFX;
	[SerializeField, NotNull, Tooltip( "Reference to the FX prefab to spawn as 'tapping' FX when ClawFishing something stuck in the ground." )] private FX tappingIconFXPrefab;
	[SerializeField, NotNull, Tooltip( "Reference to the Node to spawn the icon FX prefabs from/on." )] private Node iconFXSpawnNode;
	[SerializeField, NotNull, Tooltip( "Reference to the FX prefab to spawn at the ground when tapping/tugging at stuck ClawFish objects." )] private FX clawTapFXPrefab;
	[SerializeField, NotNull, Tooltip( "The SoundEffect to play as a 'tapping' sound when ClawFishing something stuck in the ground." )] private SoundEffect tapSFX;
	[SerializeField, NotNull, Tooltip("The SoundEffect to play as a cheer sound when successfully ClawFishing something stuck in the ground.")] private SoundEffect clawCheerSFX;
	[SerializeField, NotNull, Tooltip( "The Damage to deal in order to ClawFish things out of the ground." )] private DamageInfo clawFishDamage;
	[SerializeField, NotNull, Tooltip("The Achievement Stat to increase when digging up a pickup with the ClawFisher.")] private UserStat clawFishPickupStat;
	
	/// <summary>
	/// Muck vac settings. maxNumMuckVacAmount is both the loot threshold and the divisor for the
	/// progress bar.
	/// </summary>
	[HeaderAttribute( "--Muck Vac" )]
	[SerializeField, NotNull, Tooltip( "Reference to the FX prefab to spawn for the MuckVac vacuuming generic (non-muck) debris." )] private FX vacuumGenericFXPrefab;
	[SerializeField, NotNull, Tooltip( "Reference to the FX prefab to spawn for the MuckVac vacuuming muck." )] private FX vacuumMuckFXPrefab;
	[SerializeField, NotNull, Tooltip( "Reference to the FX prefab to spawn for the MuckVac killing a muck tile." )] private FX vacuumMuckTileKillFXPrefab;
	[SerializeField, NotNull, Tooltip( "Reference to the Node to spawn the MuckVac vacuum FX prefabs from/on." )] private Node vacuumFXSpawnNode;
	[SerializeField, NotNull, Tooltip( "Reference to the prefab to spawn as MuckVac loot when obtaining enough muck." )] private Doodad muckVacLootPrefab;
	[SerializeField, NotNull, Tooltip( "Reference to the prefab to spawn as Muck Vac loot when obtaining enough muck with the upgrade patch equipped." )] private Doodad muckVacLootPrefabUpgraded;
	[SerializeField, NotNull, Tooltip( "Reference to the Node to spawn the MuckVac loot prefab from." )] private Node muckVacLootSpawnNode;
	[SerializeField, NotNull, Tooltip( "Reference to the UI Image to fill for the progress bar of obtaining muck tiles." )] private Image muckProgressImage;
	[SerializeField, Tooltip( "The number of muck tiles required to spawn the muck loot." )] private int maxNumMuckVacAmount;
	[SerializeField, Tooltip( "The SoundEffect to play when starting the MuckVac." )] private SoundEffect muckVacStartSFX;
	[SerializeField, Tooltip( "The SoundEffect to play when stopping the MuckVac." )] private SoundEffect muckVacStopSFX;
	[SerializeField, NotNull, Tooltip("The Achievement Stat to increase when cleaning up a Muck tile.")] private UserStat cleanUpMuckStat;

	/// <summary>
	/// Light and flare prefabs. CreateLights picks one light prefab, and TrySpawnFlare uses the
	/// flare prefab.
	/// </summary>
	[HeaderAttribute( "--Spark Light" )]
	[SerializeField, Tooltip( "Reference to the Light prefab to use without the SparkLight gadget." )] private LightMapLight lightPrefabDefault;
	[SerializeField, Tooltip( "Reference to the Light prefab to use with the SparkLight gadget." )] private LightMapLight lightPrefabSparkLight;
	[SerializeField, Tooltip( "Reference to the FX prefab to use for the SparkLight gadget flare." )] private AOE sparkLightFlarePrefab;

	/// <summary>
	/// Holds a player passed to ObeyNewPlayer before the object started. CharacterBaseUpdate
	/// applies it on the next update.
	/// </summary>
	private Player queuedControllingPlayer;
	/// <summary>
	/// Last ground point seen on camera, used as the first snap-back target when the character
	/// leaves the screen.
	/// </summary>
	private TopDown2DVector lastValidGroundPosition;
	private Talker talker;
	private SoundInstance activeFlySFX;
	public bool IsSpeaking => talker.IsSpeaking;
	
	#region Ground Traverse Abilities
	/// <summary>
	/// With zero, any time after the push is recorded counts. An edge fall therefore needs the same
	/// full-throttle push on at least two frames, the first only recording it.
	/// </summary>
	private const float EdgeFallPushDuration = 0.0f;
	// This is a hack because the "breaking mid-air" thing would always break the abilities, needs a better fix
	private bool HACKIsInNormalCollisionMode { get; set; }

	/// <summary>
	/// Pushes are compared against this octant-rounded normal to tell a continued push from a new
	/// one.
	/// </summary>
	private Vector2 prevEdgeFallPushDirection;
	private TopDown2DVector edgeFallAirLocation;

	/// <summary>
	/// Set by DropClaw's ground check. It picks the retract animation and whether the cheer plays.
	/// </summary>
	private ClawFishingResult currentClawFishingResult;
	private float clawFishTapLevel;
	private FX clawFishTappingIconFX;
	private FX clawFishTappingFX;
	private ParticleSystem clawFishTappingFXParticleSystem;
	private HealthUser currentClawFishVictim;
	private SoundInstance activeAlertSFX;

	/// <summary>
	/// Recomputed by every UpdateMuckVac call. It decides whether the muck-specific vacuum FX is
	/// shown.
	/// </summary>
	private bool isTouchingMuck;
	private bool IsMuckVacFull => numMuckTilesObtained >= maxNumMuckVacAmount;
	private int numMuckTilesObtained;
	private FX genericVacuumFX;
	private FX muckVacuumFX;
	private SoundInstance activeMuckVacSFX;
	#endregion

	#region Gear SparkLight
	/// <summary>
	/// Live flares, capped at MaxNumSparkLightFlares. Destroyed flares become null entries that
	/// TrySpawnFlare prunes.
	/// </summary>
	private List<FX> sparkLightFlares;
	private const int MaxNumSparkLightFlares = 3;

	/// <summary>
	/// Shows or hides the progress image's parent object, so the whole bar appears and disappears
	/// together.
	/// </summary>
	private void SetMuckProgressEnabled( bool enable )
	{
		muckProgressImage.transform.parent.gameObject.SetActive( enable );
	}
	
	private bool TrySpawnFlare()
	{
		// Without this cleanup, the count never decreases as the FX' internal timer for timed out expires
		sparkLightFlares.RemoveNullEntries();

		// With three live flares, no flare spawns and false is returned. The hero is the damage
		// owner of the flare's area effect.
		if ( sparkLightFlares.Count < MaxNumSparkLightFlares )
		{
			AOE aoe = AOE.Spawn( sparkLightFlarePrefab, Root.TopDownPosition, new DamageOwner( Hero ) );
			sparkLightFlares.Add( aoe );
			return true;
		}

		return false;
	}
	#endregion
	
	/// <summary>
	/// Speaks the node and advances on its own after duration. The optional callback receives the
	/// dialogue nodes involved when the talker closes.
	/// </summary>
	public void Talk( DialogueNode dialogueNode, float duration, UnityEngine.Events.UnityAction<DialogueNode, DialogueNode> callbackOnClose = null )
	{
		talker.Speak( dialogueNode, callbackOnClose: callbackOnClose, autoAdvanceTime: duration);
	}

	/// <summary>
	/// Before the object has started, the player is only queued. Passing null at that point just
	/// clears the queue. After start, null hands control to the AI with the default player and
	/// stops the fly loop, while a real player takes control and starts the loop if it is not
	/// already playing.
	/// </summary>
	public void ObeyNewPlayer( Player player )
	{
		if ( !HasStarted )
		{
			queuedControllingPlayer = player;
			return;
		}
		
		if ( player == null )
		{
			IsAIControlled = true;
			ResetBrain();
			Brain.SetControllingPlayerToDefault();

			Singleton<SoundManager>.Instance.PlaySoundOn( releaseControlSFX, this );
			if ( activeFlySFX != null )
			{
				activeFlySFX.Stop();
				activeFlySFX = null;
			}
		}
		else
		{
			IsAIControlled = false;
			ResetBrain();
			Brain.SetControllingPlayer( player );	
			
			if ( activeFlySFX == null )
			{
				activeFlySFX = Singleton<SoundManager>.Instance.PlaySoundOn( flySFX, this );
			}
		}
	}
	
	/// <summary>
	/// Always moves. The snap FX appears only when requested, not disabled, set in the inspector
	/// and the character is player-controlled.
	/// </summary>
	public void SnapToPosition( TopDown2DVector position, bool showFX )
	{
		SnapTo2D( position );
		if ( showFX && !DisableSnapFX && snapFX != null && !IsAIControlled )
		{
			WorldObject.Spawn2D<FX>( snapFX, position );
		}
	}

	/// <summary>
	/// Calls are compiled out unless DEBUG_HACKS is defined. Toggling moves every body collider
	/// between two layers and flips the mode that gates the edge-fall check.
	/// </summary>
	[System.Diagnostics.Conditional( "DEBUG_HACKS" )]
	public void DEBUGToggleCollisionMode()
	{
		HACKIsInNormalCollisionMode = !HACKIsInNormalCollisionMode;
		int layer = HACKIsInNormalCollisionMode ? 9 : 2;
		
		foreach ( Collider2D col in GetBodyColliders() )
		{
			col.gameObject.layer = layer;
		}
	}
	
	/// <summary>
	/// Creates the input flags, the flare list and the Talker reference before anything reads them.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		WantsToCompanion = new Desired();
		sparkLightFlares = new List<FX>();
		talker = this.GetExpectedComponent<Talker>();
	}
	
	/// <summary>
	/// Lights are created in late initialization because the prefab choice reads the hero's
	/// inventory.
	/// </summary>
	protected override void LateInitialize()
	{
		base.LateInitialize();
		CreateLights();
	}
	
	protected override void CharacterBaseUpdate()
	{
		// Applies the player queued by ObeyNewPlayer before the base update, so input is active in
		// the same frame.
		if ( queuedControllingPlayer != null )
		{
			ObeyNewPlayer( queuedControllingPlayer );
			queuedControllingPlayer = null;
		}
		
		base.CharacterBaseUpdate();
		
		if ( !IsAIControlled && activeFlySFX != null )
		{
			// Fly pitch follows throttle along an unclamped line: 0 gives -6, 0.5 gives 0 and 1
			// gives +6.
			float flyThrottle = WantsTo.MoveThrottle;
			const float minPitchDelta = -6f;
			const float maxPitchDelta = 6f;
			float pitch = Mathf.LerpUnclamped( minPitchDelta, maxPitchDelta, flyThrottle );
			activeFlySFX.AdjustPitch( pitch );
		}
	}

	/// <summary>
	/// Runs after regular updates so the snap check sees this frame's final positions.
	/// </summary>
	private void LateUpdate()
	{
		SnapCompanionIfOffScreen();
	}

	private void SnapCompanionIfOffScreen()
	{
		// Handle cases where the Companion targets off screen regularly and only snap when necessary
		if ( Hero == null )
		{
			return;
		}
	
		if ( Hero.IsInteracting )
		{
			return;
		}

		if ( Singleton<CameraManager>.Instance.IsInCinematicMode )
		{
			return;
		}
		
		// Get some valid point below.
		TopDown2DVector currentCompanionGroundPoint = Root.GetGroundPointBelowNode();
		if ( IsPositionOnCamera( currentCompanionGroundPoint ) )
		{
			// If he's on-screen, that's a new no problemo.
			lastValidGroundPosition = currentCompanionGroundPoint;
			return;
		}
		
		// If the hero is also off camera, the view is elsewhere, so nothing is done.
		if ( !IsPositionOnCamera( Hero.Root.GetGroundPointBelowNode() ) )
		{
			// Ignore the Companion if he's not on screen, but the hero also isn't...
			// Ex. in menus, maps, etc.
			return;
		}
		
		// If he's off screen, basically just snap him to where he was last valid or to the hero.
		if ( IsPositionOnCamera( lastValidGroundPosition ) )
		{
			// Use the last valid ground point if available.
			TopDown2DVector lastValidPos = lastValidGroundPosition;
			// Keeps the current hover height and takes only the ground-plane position.
			lastValidPos.GameHeight = Root.TopDownPosition.GameHeight;
			SnapToPosition( lastValidPos, false );
		}
		else
		{
			// Just send him to the hero as a fallback always to make sure.
			SnapToHero( true );
		}
	}

	/// <summary>
	/// Tests the world-space point against the camera manager's screen rectangle.
	/// </summary>
	private bool IsPositionOnCamera( TopDown2DVector position )
	{
		return Singleton<CameraManager>.Instance.ScreenRect.Contains(position.WorldSpaceVector);
	}

	private void SnapToHero( bool showFX )
	{
		// Lands on the hero's spot at the character's own hover height.
		TopDown2DVector destinationPos = Hero.Root.TopDownPosition;
		destinationPos.GameHeight = Root.TopDownPosition.GameHeight;
		SnapToPosition( destinationPos, showFX );
	}
	
	private void CreateLights()
	{
		// The hero's SparkLight gear picks the stronger light prefab, and the default is used with
		// no hero.
		LightMapLight lightPrefab = lightPrefabDefault;
		if ( Hero != null && Hero.Inventory.HasGearThatEnablesFunctionality( GearAttribute.GearEnabledFunctionality.SparkLight ) )
		{
			lightPrefab = lightPrefabSparkLight; 
		}

		Node lightNode = CenterOfMassNode;

		// worldPositionStays false makes the light keep the prefab's local offset relative to the
		// center-of-mass node.
		GameObject lightGO = Instantiate( lightPrefab.gameObject );
		lightGO.transform.SetParent( lightNode.transform, worldPositionStays: false );

		if ( IsImprovedSparkLightAvailable() )
		{
			lightGO.transform.localScale = new Vector3(2, 2, 2);
		}
	}

	#region Ability Methods
	/// <summary>
	/// Each availability check is false with no hero or no inventory, and otherwise asks the
	/// inventory for the matching gear functionality.
	/// </summary>
	public bool IsClawFisherAbilityAvailable()
	{
		return Hero != null && Hero.Inventory != null && Hero.Inventory.HasGearThatEnablesFunctionality( GearAttribute.GearEnabledFunctionality.ClawFisher );
	}
	
	public bool IsMuckVacAbilityAvailable()
	{
		return Hero != null && Hero.Inventory != null && Hero.Inventory.HasGearThatEnablesFunctionality( GearAttribute.GearEnabledFunctionality.MuckVac );
	}

	public bool IsSparkLightAbilityAvailable()
	{
		return Hero != null && Hero.Inventory != null && Hero.Inventory.HasGearThatEnablesFunctionality( GearAttribute.GearEnabledFunctionality.SparkLight );
	}
	
	public bool IsImprovedSparkLightAvailable()
	{
		return Hero != null && Hero.Inventory != null && Hero.Inventory.HasGearThatEnablesFunctionality( GearAttribute.GearEnabledFunctionality.SparkLight );
	}

	public bool IsImprovedMuckVacAvailable()
	{
		return Hero != null && Hero.Inventory != null && Hero.Inventory.HasGearThatEnablesFunctionality( GearAttribute.GearEnabledFunctionality.VacuumDropsWidgets );
	}
	
	/// <summary>
	/// Maps the current surface: either muck depth gives MuckVac, grass, dirt and stone give
	/// ClawFish, and anything else gives None.
	/// </summary>
	private GroundAbilityType GetAvailableGroundAbility()
	{
		SurfaceID surfaceID = BaseController2D.CurrentSurfaceID;
		if ( surfaceID == SurfaceID.MuckShallow || surfaceID == SurfaceID.MuckDeep )
		{
			return GroundAbilityType.MuckVac;
		}
		else if ( surfaceID == SurfaceID.Grass || surfaceID == SurfaceID.Dirt || surfaceID == SurfaceID.Stone )
		{
			return GroundAbilityType.ClawFish;
		}
		else
		{
			return GroundAbilityType.None;
		}
	}
	#endregion

	#region Helper Methods
	/// <summary>
	/// Checks whether the ground position of the Companion is on a hole, which is currently layer -5. Maybe the layer 
	/// should be fixed as something else for non-hole ground tiles with stuff in them.
	/// </summary>
	/// <returns>True if the companion's ground position is not on a hole.</returns>
	private bool IsGroundValidForAbilities()
	{
		// Mathf.Approximately is used because the layer is returned as a float.
		float fellHeight = -5.0f;
		float groundHeight = WorldPhysics.GetHeightAtPosition( Root.GetGroundPointBelowNode() );
		return !Mathf.Approximately( WorldPhysics.GetLayerForHeight( groundHeight ), fellHeight );
	}
	#endregion

	#region Claw Fisher
	/// <summary>
	/// Nothing means no target, AutoSuccess means retract and pull at once, and Struggle means
	/// alert and tug first.
	/// </summary>
	private enum ClawFishingResult
	{
		Nothing,
		AutoSuccess,
		Struggle,
	}

	/// <summary>
	/// Checks colliders under the ground point. The first master object with a HealthUser that
	/// clawFishDamage can hurt becomes the victim. Small-chest loot or ground sparkles with a
	/// switch require Struggle. If nothing qualifies, the victim stays null.
	/// </summary>
	private ClawFishingResult DetermineClawFishingResultAtCurrentLocation()
	{
		currentClawFishVictim = null;
		LayerMask clawFishMask = clawFishHitMask.Mask;
		TopDown2DVector effectSpawnPoint = Root.GetGroundPointBelowNode();
		foreach ( Collider2D col in Physics2D.OverlapPointAll( effectSpawnPoint.WorldSpaceVector, clawFishMask ) )
		{
			WorldObject worldObject = col.GetMasterWorldObject();
			if ( worldObject != null )
			{
				HealthUser healthUser = worldObject.GetComponent<HealthUser>();
				if ( healthUser != null && healthUser.Health.IsVulnerableToDamageInfo( clawFishDamage ) )
				{
					currentClawFishVictim = healthUser;
					
					var loot = worldObject.GetComponent<LootDropper>();
					bool needsStrugglin = loot != null && loot.LootKey == LootDropper.DynamicLootKey.SmallChest;
					if ( worldObject is GroundSparkles )
					{
						GroundSparkles gs = ( (GroundSparkles) worldObject );
						needsStrugglin |= gs.HasSwitchToActivate;
					}
					if ( !needsStrugglin )
					{
						return ClawFishingResult.AutoSuccess;
					}
					else
					{
						return ClawFishingResult.Struggle;
					}
				}
			}
		}
		
		return ClawFishingResult.Nothing;
	}
	
	/// <summary>
	/// Damages the stored victim at the ground point with downward direction and this character as
	/// owner. It then clears the victim and bumps the primary player's stat, so a second pull
	/// message does nothing.
	/// </summary>
	private void PerformClawFishAtCurrentLocation()
	{
		if ( currentClawFishVictim != null )
		{
			TopDown2DVector effectSpawnPoint = Root.GetGroundPointBelowNode();
			Damage damage = new Damage( clawFishDamage, effectSpawnPoint, -TopDown2DVector.Up, new DamageOwner( this ) );
			currentClawFishVictim.Health.TakeDamage( damage );
			currentClawFishVictim = null;
			Player.Primary.User.Achievements.IncrementStat( clawFishPickupStat );
		}
	}
	
	private enum ClawFishingAnimID
	{
		DropClaw,
		RetractClaw,
		RetractClawNothing,
		StruggleAlert,
		StruggleTugLoop,
	}

	[System.Flags]
	protected enum CompanionHoverStates
	{
		HumanIdle = 1 << 30,
		HumanMove = 1 << 29,
	}

	private enum GroundAbilityType
	{
		None,
		ClawFish,
		MuckVac,
	}
	
	/// <summary>
	/// Keys into the TimeSinces clocks. Assigning 0 restarts a clock, and reading it gives the
	/// elapsed seconds.
	/// </summary>
	protected static class TimeSince
	{
		public const string EdgeFallPushStarted = "EdgeFallPushStarted";
		public const string EdgeFallStarted = "EdgeFallStarted";
		public const string ClawFishStarted = "ClawFishStarted";
	}
	
	/// <summary>
	/// IDs passed to Timers.StartTimer and matched against TimerCompleted.TimerId.
	/// </summary>
	protected static class TimerIDs
	{
		public const string SpawnTeleportInAppearDelay = "SpawnTeleportInAppearDelay";
		public const string MegaHornChargingFinished = "MegaHornChargingFinished";
	}
	#endregion

	#region MuckVac
	/// <summary>
	/// Clears at most one tile per call. It needs shallow muck below, a Tilemap on that surface and
	/// the composite collider covering all four corners.
	/// </summary>
	private void UpdateMuckVac()
	{
		isTouchingMuck = false;
	
		TopDown2DVector groundPos = Root.GetGroundPointBelowNode();
		GameObject groundComponentBelow;
		
		if ( Singleton<SurfaceManager>.Instance.GetSurfaceBelowPosition( groundPos, out groundComponentBelow ) == SurfaceID.MuckShallow )
		{
			// NOTE: I think there's an NRE somewhere on scene transition / death transition that makes this
			// unreliable for surface detection. So here's really bad fallback code until a fix.
			if ( groundComponentBelow == null )
			{
				return;
			}
			
			Tilemap tilemap = groundComponentBelow.GetComponent<Tilemap>();
			if ( tilemap == null )
			{
				return;
			}

			isTouchingMuck = true;
			
			// Only do this if Companion is completely on a muck tile--compare tileworldpos and collidercorner
			Vector2 worldUnitsAccessor = groundPos.WorldSpaceVector;
			// Corners sit 4 units off on each axis. Ground at (100,50) tests (104,54), (104,46),
			// (96,54) and (96,46).
			Vector2[] cornerDirections = new[]
			{
				worldUnitsAccessor + ( Vector2.right + Vector2.up ) * 4.0f,
				worldUnitsAccessor + ( Vector2.right + Vector2.down ) * 4.0f,				
				worldUnitsAccessor + ( Vector2.left + Vector2.up ) * 4.0f,
				worldUnitsAccessor + ( Vector2.left + Vector2.down ) * 4.0f,	
			};
			
			CompositeCollider2D compositeCollider = tilemap.GetComponent<CompositeCollider2D>();
			for ( int i = 0; i < cornerDirections.Length; i++ )
			{
				if ( !compositeCollider.OverlapPoint( cornerDirections[i] ) )
				{
					return;
				}
			}
			
			// Otherwise, it's safe to clear that tile
			Vector3Int tileWorldPosInt = tilemap.WorldToCell( worldUnitsAccessor );
			// The cell's z is replaced by the rounded layer for the ground height, picking the
			// tile at the character's level.
			int currentLayer = Mathf.RoundToInt( WorldPhysics.GetLayerForHeight( groundPos.GameHeight ) );
			Vector3Int tileCellPos = new Vector3Int( tileWorldPosInt.x, tileWorldPosInt.y, currentLayer );
			// An empty cell sends nothing, so each tile is counted only once.
			if ( tilemap.GetTile( tileCellPos ) != null )
			{
				tilemap.SetTile( tileCellPos, null );
				Player.Primary.User.Achievements.IncrementStat(cleanUpMuckStat);
				SendMsg<Notify.VacuumedMuckTile>();
			}
		}
	}
	
	private void UpdateMuckVacuumFX()
	{
		// Louie's mouth fx shows while in the super generic vacuum state, while the groun fx only shows while actually thuffing up object fx (the loop state)
		if ( isTouchingMuck )
		{
			// Muck FX spawns once while touching muck and is killed when contact ends.
			if ( muckVacuumFX == null )
			{
				muckVacuumFX = WorldObject.Spawn2D<FX>( vacuumMuckFXPrefab, vacuumFXSpawnNode.TopDownPosition );
				muckVacuumFX.AttachTo( vacuumFXSpawnNode );
			}
		}
		else if ( muckVacuumFX != null )
		{
			muckVacuumFX.SendMsg<FX.Messages.Die>();
			muckVacuumFX = null;
		}

		// Bar fill is the tile ratio clamped to 0..1. With a threshold of 8, six tiles fill 0.75,
		// and overflow before loot shows full.
		muckProgressImage.fillAmount = Mathf.Clamp01( numMuckTilesObtained / (float) maxNumMuckVacAmount );
	}

	private enum MuckVacAnimID
	{
		MuckVacLoop,
		MuckVacSwallow,
		MuckVacSpawnLoot,
	}
	#endregion

	#region MegaHorn
	/// <summary>
	/// Armed by a beep and cleared when the horn starts. megaHornChargeTime counts how long the
	/// charge has been held while armed.
	/// </summary>
	private bool canStartMegaHornCharging;
	private float megaHornChargeTime;
	private SoundInstance activeMegaHornSFX;

	private enum HornAnimID
	{
		HornChargeLoop,
		HornExecute,
	}
	#endregion
}
