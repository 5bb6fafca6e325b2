/*
 * Drives a 2D combat character through a message-driven hierarchical state machine covering idle
 * and moving, timed multi-stage attacks, hit reactions, pit falls, dying and corpse handling.
 * Input arrives in WantsTo, and each state's update turns it into the BipedController's desired
 * move scale, move direction and face direction. Damage enters through Health notifications:
 * ReceivingDamage rescales or zeroes the amount, DamageReceived stores it in currentDamage,
 * applies an impulse and either sends GoToHitState or checks for death, and the Hit sub-states
 * then read currentDamage. Attacks begin with a PerformAttack message that sets nextAttackType and
 * enters Attacking, where per-window timers toggle isAttackWindowEnabled flags and spawn or
 * destroy the attack collision whose hits build Damage for victims. Standing on a pit surface
 * subscribes to the controller's post-movement fixed update, which sends TouchingPit every step to
 * pull the fighter toward the pit or drop it into PitFall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

[RequireComponent(typeof(BipedController2D))]
public partial class Fighter : Character
{
    #region Classes

    /// <summary>
    /// Defines the state machine for fighters.
    /// </summary>
    protected class FighterStateMachine : CharacterStateMachine
    {
        // Shared Methods
        #region Shared

        /// <summary>
        /// Checks to see if I should transition to the idle state because I'm not trying to move.
        /// </summary>
        /// <param name="instance">The state machine instance.</param>
        /// <returns>True if a transition happens.</returns>
        protected static bool CheckIdle(StateMachine.Instance instance)
        {
            // WantsToMove compares MoveThrottle to zero with Mathf.Approximately, so a throttle
            // within that tolerance of zero counts as not moving and switches to Idle.
            if (!((Fighter)instance.User).WantsToMove())
            {
                StateMachine.ChangeState<Idle>(instance);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counterpart of CheckIdle that switches to Moving whenever the throttle is not
        /// approximately zero; a true result tells the caller that a state change was requested, so
        /// it stops trying later transitions.
        /// </summary>
        protected static bool CheckMove(StateMachine.Instance instance)
        {
            if (((Fighter)instance.User).WantsToMove())
            {
                StateMachine.ChangeState<Moving>(instance);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks to see if I should transition to my attack state because I want to attack.
        /// </summary>
        /// <param name="instance">The state machine instance.</param>
        /// <returns>True if a transition happens.</returns>
        protected static bool CheckAttack(StateMachine.Instance instance)
        {
            Fighter fighter = (Fighter)instance.User;
            // The mid-animation queue window only counts before anything has been hit during this
            // attack, and the after-hit window only counts after a hit, so when both windows are
            // enabled the one in force flips as soon as OnAttackCollisionHit sets
            // hasHitSomethingDuringAttack.
            bool isInQueuedAttackWindowMidCurrentAnimation = fighter.isAttackWindowEnabled[
                (int)Attack.WindowAction.QueueAttackMidCurrAnimation] && !fighter.hasHitSomethingDuringAttack;
            bool isInQueuedAttackWindowAfterHit = fighter.isAttackWindowEnabled[(int)Attack.WindowAction.QueueAttackAfterHit]
                && fighter.hasHitSomethingDuringAttack;

            // When no queue window is open, a new press during a running attack is remembered
            // instead of performed.
            bool isInAnyQueueWindow = isInQueuedAttackWindowMidCurrentAnimation || isInQueuedAttackWindowAfterHit;

            if (fighter.WantsTo.Attack)
            {
                bool attackAlreadyActive = fighter.CurrentAttack != null;
                // Case table: no current attack means the press is performed at once; an active
                // attack with an open queue window also performs at once and chains into the new
                // attack; an active attack with no open window stores the type in
                // queuedAttackType, overwriting it on every frame the button stays held.
                if (attackAlreadyActive && !isInAnyQueueWindow)
                {
                    fighter.queuedAttackType = fighter.WantsTo.AttackType;
                }
                else
                {
                    // PerformAttack goes through the state machine, so the handler that runs
                    // depends on the current state: the machine-level handler enters Attacking or
                    // runs a partial attack, while Attacking's own handler restarts AttackStart.
                    instance.SendMsg<Messages.PerformAttack>(new Messages.PerformAttack()
                    {
                        AttackType = fighter.WantsTo.AttackType
                    });
                }

                // The result is read from nextAttackType after the message is handled rather than
                // from the branch taken; the queue-only path never sets it, and CleanUpAttack
                // resets it to null.
                return fighter.nextAttackType != null;
            }
            else if (fighter.queuedAttackType != null && isInAnyQueueWindow)
            {
                instance.SendMsg<Messages.PerformAttack>(new Messages.PerformAttack()
                {
                    AttackType = fighter.queuedAttackType
                });
                return fighter.nextAttackType != null;
            }

            return false;
        }

        /// <summary>
        /// Checks to see if I should transition to the dying state because my health for is depleted.
        /// </summary>
        /// <param name="instance">The state machine instance.</param>
        /// <returns>True if a transition happens.</returns>
        protected static bool CheckDead(StateMachine.Instance instance)
        {
            // IsDead looks up the HealthUser component on every read and reports false when there
            // is none, so a fighter without health never enters Dying through this check.
            if (((Fighter)instance.User).IsDead)
            {
                StateMachine.ChangeState<Dying>(instance);
                return true;
            }
            return false;
        }
        #endregion

        // Messages
        #region Messages

        private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
        {
            // Runs before the damage is applied and edits the message in place, in a fixed order:
            // external control zeroes first, then DamageIn buffs rescale the amount, then hit
            // invulnerability and protection can zero it again, so the later checks override
            // whatever the buff scaling produced.
            Fighter fighter = (Fighter)instance.User;

            // Zero damage and suppress the hit reaction while this fighter is in external control.
            if (fighter.Brain.IsInExternalControl)
            {
                msg.IncomingDamage.Info.Amount = 0;
                msg.IncomingDamage.Info.Reaction = DamageInfo.HitReaction.None;
            }

            // Every buff-based adjustment below is skipped when BuffUser is null, leaving the
            // incoming amount as set above.
            if (fighter.BuffUser != null)
            {
                StatDescriptor statDescriptor = new StatDescriptor()
                {
                    StatType = StatType.DamageIn,
                    DamageElement = msg.IncomingDamage.Info.Element,
                    DamageMethod = msg.IncomingDamage.Info.Method,
                    DamageSource = msg.IncomingDamage.Info.Source
                };
                // The descriptor carries element, method and source so buffs can match on any of
                // them; for example 10 incoming damage with a buff that multiplies this element by
                // 1.5 comes out as 15, under ApplyBuffsToStat's rules.
                msg.IncomingDamage.Info.Amount = fighter.BuffUser.ApplyBuffsToStat(
                    statDescriptor, msg.IncomingDamage.Info.Amount);

                // Hit invulnerability only zeroes the amount, unlike protection below it does not
                // mark the damage denied, and damage flagged IgnoreInvulnerability passes through
                // unchanged.
                bool isUntargetable = fighter.BuffUser.HasBuffOfTemplate(
                    ApplicationManager.Instance.BuffTemplates.HitInvulnerability);
                if (isUntargetable && !msg.IncomingDamage.Info.IgnoreInvulnerability)
                {
                    msg.IncomingDamage.Info.Amount = 0;
                }

                StatDescriptor protectionStatDescriptor = new StatDescriptor()
                {
                    StatType = StatType.ProtectionLevel
                };
                // The protection level is found by running ProtectionLevel buffs over a base of 0,
                // so any buff that pushes it above zero both zeroes the amount and sets IsDenied
                // on the damage.
                float protectionLevel = fighter.BuffUser.ApplyBuffsToStat(protectionStatDescriptor, 0f);
                if (protectionLevel > 0f)
                {
                    // Zero out damage and flag it as denied.
                    msg.IncomingDamage.Info.Amount = 0;
                    msg.IncomingDamage.IsDenied = true;
                }
            }
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
        {
            Fighter fighter = (Fighter)instance.User;
            // currentDamage is the shared record that ApplyHitImpulseFromDamage,
            // CanPlayHitReaction's caller and every Hit sub-state read; it is overwritten on each
            // received hit, including hits whose amount was zeroed.
            fighter.currentDamage = msg.ReceivedDamage;

            // Sounds, FX and flashes only play for damage that did something, but zero-amount hits
            // still reach the impulse and reaction code below.
            if (msg.ReceivedDamage.Info.Amount > 0f)
            {
                if (fighter.hitSFX != null)
                {
                    Singleton<SoundManager>.Instance.PlaySoundOn(fighter.hitSFX, fighter);
                }

                if (fighter.hitFXPrefab != null)
                {
                    // Starts from the root node so the FX still spawns when the configured node is
                    // absent; FindNodeByID reports absence with KeyNotFoundException, which is
                    // swallowed.
                    Node hitFXNode = fighter.Root;
                    try
                    {
                        hitFXNode = fighter.Root.FindNodeByID(fighter.hitFXNode);
                    }
                    catch (KeyNotFoundException)
                    {
                        // This node doesn't exist, default to the root.
                    }

                    WorldObject.Spawn2D(fighter.hitFXPrefab, hitFXNode.TopDownPosition);
                }
                
                if (fighter.fatalHitSFX != null && fighter.IsDead)
                {
                    Singleton<SoundManager>.Instance.PlaySoundOn(fighter.fatalHitSFX, fighter);
                }
                
                // The list comes from a pool and is handed back with ListPool.Free once every
                // HitFlash has been triggered, so it must not be kept past this point.
                var hitFlashes = fighter.GetComponentsInChildrenPooled<HitFlash>(false);
                foreach (HitFlash hitFlash in hitFlashes)
                {
                    hitFlash.Flash();
                }
                ListPool.Free(hitFlashes);

                if (fighter.IsDead)
                {
                    // A lethal hit is turned into Knockback, so if this fighter may play knockback
                    // it dies through the knockback arc, whose land-idle handler then enters Dying
                    // with SkipDyingAnimation set.
                    fighter.currentDamage.Info.Reaction = DamageInfo.HitReaction.Knockback;
                }
            }

            // The impulse is applied before the reaction is chosen; ApplyHitImpulseFromDamage
            // skips it when a knockback reaction will play, because HitKnockback.Enter applies its
            // own launch force.
            fighter.ApplyHitImpulseFromDamage(fighter.currentDamage);

            // When no reaction may play (None, not in allowedHitReactions, or blocked by an
            // ongoing knockback or stun), death is still checked here so lethal damage is not
            // lost.
            if (fighter.CanPlayHitReaction(fighter.currentDamage.Info.Reaction))
            {
                // Outside Hit the machine-level handler switches to Hit; inside Hit, Hit's own
                // handler restarts HitStart, so a new hit during a reaction replays it with the
                // new damage.
                fighter.SendMsg(new Messages.GoToHitState());
            }
            else
            {
                CheckDead(instance);
            }
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageSent msg)
        {
            // Scales outgoing damage by this fighter's DamageOut buffs before the victim sees it;
            // for example a base of 10 with a buff that adds 20 percent becomes 12, under
            // ApplyBuffsToStat's rules.
            Fighter fighter = (Fighter)instance.User;

            if (fighter.BuffUser != null)
            {
                StatDescriptor statDescriptor = new StatDescriptor()
                {
                    StatType = StatType.DamageOut,
                    DamageElement = msg.SentDamage.Info.Element,
                    DamageMethod = msg.SentDamage.Info.Method,
                    DamageSource = msg.SentDamage.Info.Source
                };
                msg.SentDamage.Info.Amount = fighter.BuffUser.ApplyBuffsToStat(
                    statDescriptor, msg.SentDamage.Info.Amount);
            }
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageAccepted msg)
        {
            Fighter fighter = (Fighter)instance.User;

            var hitCollider = msg.AcceptedDamage.HitCollider;
            // Hits reported through a trigger collider, or with no collider at all, spawn no
            // effective-hit FX.
            bool isSolidHit = hitCollider != null && !hitCollider.isTrigger;

            // The FX comes from CurrentAttack at notification time, so damage accepted after the
            // attack has been cleaned up spawns nothing.
            Attack attack = fighter.CurrentAttack;
            if (isSolidHit && attack != null && attack.HitFXEffective != null)
            {
                WorldObject.Spawn2D(attack.HitFXEffective, msg.AcceptedDamage.Position);
            }

            if (msg.IsLethal)
            {
                // KilledSomething is only sent when the victim has a HealthUser, because the
                // victim ID is taken from that component's Health.
                HealthUser victimHealthUser = msg.Victim.GetComponent<HealthUser>();
                if (victimHealthUser != null)
                {
                    fighter.NotificationListeners.SendMessageToAll(new Notify.KilledSomething()
                    {
                        Victim = msg.Victim,
                        Damage = msg.AcceptedDamage,
                        VictimHealthUserID = victimHealthUser.Health.OwnerHealthUserID
                    });
                }
            }
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageDenied msg)
        {
            Fighter fighter = (Fighter)instance.User;

            // Recoil is queued before any FX so a denied melee hit on a solid collider pushes the
            // attacker back even when the attack has no non-effective FX.
            fighter.PerformRecoilFromDeniedDamage(msg.DeniedDamage, msg.Victim);

            var hitCollider = msg.DeniedDamage.HitCollider;
            bool isSolidHit = hitCollider != null && !hitCollider.isTrigger;

            Attack attack = fighter.CurrentAttack;
            if (isSolidHit && attack != null && attack.HitFXNonEffective != null)
            {
                WorldObject.Spawn2D(attack.HitFXNonEffective, msg.DeniedDamage.Position);
            }
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.Died msg)
        {
            Fighter fighter = (Fighter)instance.User;
            // DropLoot is guarded by hasDroppedLoot, and OnDying calls it too, so loot drops once
            // whichever path runs first.
            fighter.DropLoot();
        }

        private static void Handle(StateMachine.Instance instance, Messages.GoToHitState msg)
        {
            // Hit.Enter resends GoToHitState, which Hit's own handler turns into a change to
            // HitStart.
            StateMachine.ChangeState<Hit>(instance);
        }

        private static void Handle(StateMachine.Instance instance, Messages.PerformAttack msg)
        {
            Fighter fighter = (Fighter)instance.User;
            // Partial attacks never change state; they run and finish inside InitPartialAttack.
            Attack attack = fighter.GetAttackByType(msg.AttackType);

            if (attack.IsPartial)
            {
                fighter.InitPartialAttack(attack, msg.AttackType);
                return;
            }

            // nextAttackType is the hand-off to AttackStart.Enter, which compares it with
            // CurrentAttackType to choose between chaining and a fresh InitAttack.
            fighter.nextAttackType = msg.AttackType;
            StateMachine.ChangeState<Attacking>(instance);
        }

        private static void Handle(StateMachine.Instance instance, Messages.TouchingPit msg)
        {
            Fighter fighter = (Fighter)instance.User;
            // Hovering fighters ignore pits entirely and get no pull.
            if (fighter.BipedController.IsHovering)
            {
                return;
            }

            TopDown2DVector rootPosition = fighter.Root.TopDownPosition;
            Vector2 directionOfGravity = Vector2.zero;

            // Default to falling - this will be overridden if we don't detect a touch on a pit.
            bool isFalling = true;
            // Each of the eight octant points is sampled 4.5 units from the root; points at a
            // different height are skipped, the fighter falls only if no valid point is off the
            // pit, and otherwise the pull direction is the sum of the pit points' directions.
            foreach (PitDetectionPoint pitPoint in fighter.pitDetectionPoints)
            {
                float scanRadius = 4.5f;
                pitPoint.UpdateSurfaceForRootPosition(rootPosition, scanRadius);
                if (!pitPoint.IsInvalid)
                {
                    if (pitPoint.IsOverPit)
                    {
                        // Example: pits to the east (1,0) and north-east (0.707,0.707) sum to
                        // (1.707,0.707), which normalizes to about (0.924,0.383).
                        directionOfGravity += pitPoint.PointDirection;
                    }
                    else
                    {
                        isFalling = false;
                    }
                }
            }
            // When no valid point was over a pit the sum stays zero and Normalize leaves it zero,
            // so the pull computed below is zero.
            directionOfGravity.Normalize();

            // Draws the pull direction twenty units long for debugging; it has no effect on
            // movement.
            Debug.DrawLine(rootPosition.WorldSpaceVector, rootPosition.WorldSpaceVector + (Vector3)directionOfGravity * 20f);
            if (isFalling)
            {
                fighter.SendMsg(new Messages.FellIntoPit());
            }
            else
            {
                // Default pull is half the move speed capped at 21: MoveSpeed 30 gives 15,
                // MoveSpeed 50 gives 25 clamped to 21.
                float pullSpeed = fighter.BipedController.ConfigBiped2d.MoveSpeed * 0.5f;
                pullSpeed = Mathf.Clamp(pullSpeed, 0f, 21f);
                if (fighter is Hero)
                {
                    Hero hero = fighter as Hero;

                    // A hero with a non-zero PitAttractionSpeed uses it as the cap instead of 21;
                    // for example MoveSpeed 30 with PitAttractionSpeed 10 gives min(15, 10) = 10.
                    float customPullSpeed = hero.GameplayOptions.PitAttractionSpeed;
                    if (!Mathf.Approximately(customPullSpeed, 0f))
                    {
                        pullSpeed = Mathf.Clamp(
                            (fighter.BipedController.ConfigBiped2d.MoveSpeed * 0.5f),
                            0f,
                            customPullSpeed);
                    }
                }

                // Scale down pull with move offset. If the fighter can't move, we'll scale the pull down to 0.
                float pullForceMultiplier = Vector3.Project(fighter.BipedController.MoveDirection, directionOfGravity).magnitude;
                // The multiplier is the length of the move direction projected on the pull
                // direction, so walking along the pit edge gives almost no pull while walking
                // toward or away from it gives full pull; for example pull speed 15 and multiplier
                // 0.5 give a force of 7.5.
                var pullForce = directionOfGravity * pullSpeed * pullForceMultiplier;
                // Stored under a fixed ID so each step replaces the previous pull;
                // StopPitAttraction sets the same ID back to zero.
                fighter.BipedController.SetAdditionalMovement(AdditionalMovementIDs.FighterPitAttraction, pullForce);
            }
        }

        private static void Handle(StateMachine.Instance instance, Messages.FellIntoPit msg)
        {
            // Reached from TouchingPit when every valid sample point is over the pit.
            StateMachine.ChangeState<PitFall>(instance);
        }

        #endregion

        #region Composite States
        /// <summary>
        /// Not a state, just used as a source of message handling for the statemachine.
        /// This reacts to things that should always check anywhere in the state machine.
        /// </summary>
        protected class AutoChangeState : State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                // Entering this state immediately picks the real next state, in priority order
                // death, pit, attack, move and finally idle.
                Fighter fighter = (Fighter)instance.User;

                if (Fighter.FighterStateMachine.CheckDead(instance))
                {
                    // IsAutoChangingToInvoluntaryState stays true until Exit resets it, marking
                    // that this pass forced an involuntary state rather than one chosen from
                    // input.
                    fighter.IsAutoChangingToInvoluntaryState = true;
                    return;
                }
                else if (fighter.BipedController.CurrentSurfaceID == SurfaceID.Pit && fighter.canFallIntoPits)
                {
                    // Pit entry needs both the controller already standing on a pit surface and
                    // canFallIntoPits.
                    StateMachine.ChangeState<PitFall>(instance);
                    fighter.IsAutoChangingToInvoluntaryState = true;
                    return;
                }

                // IMPORTANT: Attack must come first. Otherwise characters can get stuck in
                // a state where they can't attack.
                if (CheckAttack(instance))
                {
                    // An attack that reports a transition ends the selection here; otherwise
                    // movement and then idle are tried.
                    return;
                }
                else if (CheckMove(instance))
                {
                    return;
                }
                else
                {
                    // Idle is the fallback, so this dispatcher never ends in itself.
                    StateMachine.ChangeState<Idle>(instance);
                }
            }

            private static void Exit(StateMachine.Instance instance)
            {
                Fighter fighter = (Fighter)instance.User;
                // Clears the involuntary marker on every exit, whichever branch Enter took.
                fighter.IsAutoChangingToInvoluntaryState = false;
            }
            
            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                Fighter fighter = (Fighter)instance.User;

                // Only forwards the update to the parent handler.
                StateMachine.StateNextHandler(instance, ref msg);
            }
        }

        #endregion

        #region Grounded States

        /// <summary>
        /// Defines the state machine idle state.
        /// </summary>
        protected class Idle : CharacterStateMachine.Idle
        {
            // Messages
            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                // Attack is checked before movement, matching AutoChangeState's priority; with
                // neither, the message goes on to the base Idle handler.
                if (Fighter.FighterStateMachine.CheckAttack(instance))
                {
                    return;
                }
                else if (Fighter.FighterStateMachine.CheckMove(instance))
                {
                    return;
                }
                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                // The parent handler runs first, then the buffed throttle becomes MoveScale and
                // desired directions follow input directly without turning toward movement.
                StateMachine.StateNextHandler(instance, ref msg);

                Fighter fighter = (Fighter)instance.User;
                fighter.UpdateSpeed();
                fighter.UpdateMoveAndFaceDirections(MoveStyle.DirectControl);
            }
        }

        /// <summary>
        /// Defines the state machine moving state.
        /// </summary>
        protected class Moving : State
        {
            /// <summary>
            /// Throttles at or below 0.7 count as walking in UpdateMoveAnim, and forced walking
            /// squeezes the throttle into 0 to 0.7.
            /// </summary>
            private const float WalkThreshold = 0.7f;

            private static void Enter(StateMachine.Instance instance)
            {
                // Passing true plays the animation on entry even if the walk flag did not change.
                UpdateMoveAnim(instance, true);
            }

            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                if (FighterStateMachine.CheckAttack(instance))
                {
                    return;
                }
                else if (FighterStateMachine.CheckIdle(instance))
                {
                    return;
                }
                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateMachine.StateNextHandler(instance, ref msg);

                Fighter fighter = (Fighter)instance.User;

                if (fighter.IsForcedToWalk)
                {
                    // Mathf.Lerp clamps its factor to 0..1, so a throttle of 1 becomes 0.7 and 0.5
                    // becomes 0.35, always at or below the walk threshold.
                    fighter.WantsTo.MoveThrottle = Mathf.Lerp(0f, WalkThreshold, (fighter.WantsTo.MoveThrottle));
                }

                fighter.UpdateSpeed();
                // FaceInMoveDirection turns the fighter toward its movement, unlike Idle's
                // DirectControl.
                fighter.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);

                UpdateMoveAnim(instance);
            }

            private static void UpdateMoveAnim(StateMachine.Instance instance, bool forcePlayAnim = false)
            {
                Fighter fighter = (Fighter)instance.User;

                // Transition to walk
                bool isMovingOrStrafingSlow = fighter.WantsTo.MoveThrottle <= WalkThreshold;
                // Walking requires both a Walk animation (canWalk, set in Initialize) and a
                // throttle of 0.7 or less; a throttle of 0.8 on a fighter with a Walk animation
                // plays Move.
                bool forceWalk = fighter.canWalk && isMovingOrStrafingSlow;

                bool walkStateChangeRequired = fighter.isWalking != forceWalk;
                // The animation only restarts when walking flips or on entry, so it is not
                // replayed every frame.
                if (walkStateChangeRequired || forcePlayAnim)
                {
                    AnimID expectedAnimId = forceWalk ? AnimID.Walk : AnimID.Move;
                    if (fighter.HasAnim(expectedAnimId))
                    {
                        fighter.PlayAnim(expectedAnimId);
                    }

                    // The flag is updated even when the animation is missing, so the missing
                    // animation is not looked up again every frame.
                    fighter.isWalking = forceWalk;
                }
            }
        }

        /// <summary>
        /// Parent of all attack sub-states; its handlers run for every sub-state that forwards
        /// messages, so window timers and exit cleanup apply to each attack behavior.
        /// </summary>
        protected class Attacking : State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                // Entry always goes through AttackStart, which sets up the attack before choosing
                // a behavior sub-state.
                StateMachine.ChangeState<AttackStart>(instance);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                Fighter fighter = (Fighter)instance.User;
                // Any change that leaves Attacking, including a hit or death, reports the attack
                // as completed and runs CleanUpAttack, destroying the collision and stopping
                // window timers.
                fighter.NotificationListeners.SendMessageToAll(new Notify.AttackCompleted()
                {
                    AttackType = fighter.CurrentAttackType
                });
                fighter.CleanUpAttack();
            }

            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                Fighter fighter = (Fighter)instance.User;
                // During an attack, movement can only take over while the AllowMove window is
                // open; this handler never forwards the message, so the parent's checks do not run
                // here.
                if (FighterStateMachine.CheckAttack(instance))
                {
                    return;
                }
                else if (fighter.isAttackWindowEnabled[(int)Attack.WindowAction.AllowMove])
                {
                    FighterStateMachine.CheckMove(instance);
                    return;
                }

            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                Fighter fighter = (Fighter)instance.User;
                // Attack movement scale is recomputed every frame from the attack's movement mode
                // before directions are updated.
                fighter.UpdateAttackSpeed();

                // Steering is allowed only while the AllowDirectControl window is open; otherwise
                // desired directions are pinned to the current ones.
                if (fighter.isAttackWindowEnabled[(int)Attack.WindowAction.AllowDirectControl])
                {
                    fighter.UpdateMoveAndFaceDirections(MoveStyle.DirectControl);
                }
                else
                {
                    fighter.UpdateMoveAndFaceDirections(MoveStyle.DontUpdate);
                }
                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, Messages.PerformAttack msg)
            {
                Fighter fighter = (Fighter)instance.User;

                // A PerformAttack while already attacking restarts AttackStart, which chains or
                // initializes the new attack and re-enters the matching behavior.
                fighter.nextAttackType = msg.AttackType;

                StateMachine.ChangeState<AttackStart>(instance);
            }
            
            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                Fighter fighter = (Fighter)instance.User;

                // Window timers are keyed by the window's index as a string (see
                // StartAttackEventWindows), so int.Parse recovers the slot, and which TimerSet
                // fired tells opening from closing.
                if (msg.TimerSet == fighter.attackWindowStartTimers)
                {
                    int windowActionIndex = int.Parse(msg.TimerId);
                    fighter.isAttackWindowEnabled[windowActionIndex] = true;
                    // The EnableAttackCollision window also spawns the hitbox when it opens and
                    // destroys it when it closes.
                    if (windowActionIndex == (int)Attack.WindowAction.EnableAttackCollision)
                    {
                        fighter.StartAttackCollision();
                    }
                }
                else if (msg.TimerSet == fighter.attackWindowEndTimers)
                {
                    int windowActionIndex = int.Parse(msg.TimerId);
                    fighter.isAttackWindowEnabled[windowActionIndex] = false;
                    if (windowActionIndex == (int)Attack.WindowAction.EnableAttackCollision)
                    {
                        fighter.EndAttackCollision();
                    }
                }
                else
                {
                    // Timers from other sets go on to the parent handler.
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            /// <summary>
            /// Make the hit reactions more free-flowing during attacks by changing 'Flinch' to 'None'
            /// instead of interrupting an attack with a hit flinch.
            /// </summary>
            /// <param name="instance">The state machine instance.</param>
            /// <param name="msg">The <see cref="Health.Notify.DamageReceived"/> message.</param>
            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                Fighter fighter = (Fighter)instance.User;
                // Flinch is downgraded before forwarding, so the machine-level DamageReceived
                // handler sees None and CanPlayHitReaction lets the attack continue.
                if (msg.ReceivedDamage.Info.Reaction == DamageInfo.HitReaction.Flinch)
                {
                    msg.ReceivedDamage.Info.Reaction = DamageInfo.HitReaction.None;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }

            #region Sub States

            /// <summary>
            /// Transient set-up state that always changes to a behavior sub-state or out of
            /// Attacking on entry.
            /// </summary>
            protected class AttackStart : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    Fighter fighter = (Fighter)instance.User;

                    // Movement scale is zeroed first; Attacking's update restores it through
                    // UpdateAttackSpeed from the next frame.
                    fighter.StopSpeed();

                    // If we didn't specify a different attack type, stay in current Attack
                    if (fighter.nextAttackType.Equals(fighter.CurrentAttackType))
                    {
                        // InitChainedAttack only advances when the current attack has a
                        // ChainedAttack; otherwise the current attack simply restarts its
                        // behavior.
                        fighter.InitChainedAttack();
                    }
                    else
                    {
                        Attack attack = fighter.GetAttackByType(fighter.nextAttackType);
                        // A different type starts the attack configured for nextAttackType from
                        // the attacks list.
                        fighter.InitAttack(attack);
                    }

                    // Directions are snapped rather than blended so the attack starts pointing
                    // where the input faces, with movement aligned to facing.
                    fighter.UpdateMoveAndFaceDirections(MoveStyle.MoveInFaceDirection);
                    fighter.BipedController.SnapFaceDirection(fighter.BipedController.DesiredBiped2d.FaceDirection);
                    fighter.BipedController.SnapMoveDirection(fighter.BipedController.DesiredBiped2d.MoveDirection);
                    // Unknown behaviors go to AutoChangeState, which leaves Attacking at once and
                    // cleans up.
                    switch (fighter.CurrentAttack.AttackBehavior)
                    {
                        case AttackBehavior.Basic:
                            StateMachine.ChangeState<AttackBasic>(instance);
                            break;
                        case AttackBehavior.ChargeRelease:
                            StateMachine.ChangeState<AttackChargeRelease>(instance);
                            break;
                        case AttackBehavior.ThreePartDash:
                            StateMachine.ChangeState<ThreePartDash>(instance);
                            break;
                        case AttackBehavior.Repeating:
                            StateMachine.ChangeState<Repeating>(instance);
                            break;
                        default:
                            StateMachine.ChangeState<AutoChangeState>(instance);
                            break;
                    }
                }
            }

            /// <summary>
            /// Single-animation attack that lasts exactly as long as its animation.
            /// </summary>
            protected class AttackBasic : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    Fighter fighter = (Fighter)instance.User;

                    // If the attack has no animation nothing plays and no AnimationCompleted
                    // arrives here, so the state then relies on other messages to leave.
                    fighter.PlayCurrentAttackAnimation();
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // AutoChangeState picks the next state, which exits Attacking and runs its
                    // cleanup.
                    StateMachine.ChangeState<AutoChangeState>(instance);
                }
            }

            protected class AttackChargeRelease : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    // Charge attacks start in ChargeUp, which starts in ChargeStart.
                    StateMachine.ChangeState<ChargeUp>(instance);
                }

                protected class ChargeUp : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        StateMachine.ChangeState<ChargeStart>(instance);
                    }

                    protected class ChargeStart : State
                    {
                        private static void Enter(StateMachine.Instance instance)
                        {
                            Fighter fighter = (Fighter)instance.User;

                            // ChargeAttackStarted is reset to 0 here; ChargeIdle and ChargeMove
                            // treat a positive value as a swap between their loops rather than a
                            // first entry.
                            fighter.TimeSinces[TimeSince.ChargeAttackStarted] = 0;

                            // The charge plays its idle or move variant depending on input at
                            // entry, and the child states swap variants as input changes.
                            if (fighter.WantsToMove())
                            {
                                StateMachine.ChangeState<ChargeMove>(instance);
                            }
                            else
                            {
                                StateMachine.ChangeState<ChargeIdle>(instance);
                            }
                        }

                        private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                        {
                            Fighter fighter = (Fighter)instance.User;

                            if (!fighter.WantsTo.Attack)
                            {
                                // Releasing before the start animation completes skips the loop
                                // link: SkipChainedAttack advances CurrentAttack one link without
                                // starting its windows, so Execute's InitChainedAttack lands on
                                // the attack after the loop.
                                fighter.SkipChainedAttack();
                                fighter.SendMsg(new Messages.GoToNextAttackState());
                            }

                            StateMachine.StateNextHandler(instance, ref msg);
                        }

                        private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                        {
                            // Finishing the start animation while still held moves to the loop,
                            // whose Enter advances to the chained loop attack.
                            StateMachine.ChangeState<ChargeLoop>(instance);
                        }

                        private static void Handle(StateMachine.Instance instance, Messages.GoToNextAttackState msg)
                        {
                            // The message is forwarded before changing to Execute so parent
                            // handlers still see it.
                            StateMachine.StateNextHandler(instance, ref msg);
                            StateMachine.ChangeState<AttackChargeRelease.Execute>(instance);
                        }

                        /// <summary>
                        /// Idle variant of the charge start; it shares ChargeStart's release
                        /// handling as its parent.
                        /// </summary>
                        protected class ChargeIdle : State
                        {
                            private static void Enter(StateMachine.Instance instance)
                            {
                                Fighter fighter = (Fighter)instance.User;

                                // If there is more than 0 seconds elapsed since the attack started,
                                // This attack is just an idle loop (entered by exiting move charge loop)
                                // We need to make sure the idle loop animation is in sync
                                if (fighter.TimeSinces[TimeSince.ChargeAttackStarted] > 0f)
                                {
                                    // LastAnimatorNormalizedTime resumes the idle loop at the
                                    // point the move loop reached, keeping both loops in step.
                                    fighter.PlayCurrentAttackAnimation(fighter.LastAnimatorNormalizedTime);
                                }
                                else
                                {
                                    // Without an offset the call passes Single.NegativeInfinity,
                                    // the default PlayAnim receives when no sync is wanted.
                                    fighter.PlayCurrentAttackAnimation();
                                }
                            }

                            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                            {
                                if (((Fighter)instance.User).WantsToMove())
                                {
                                    // Swaps to the move variant as soon as there is movement
                                    // input, checked every update.
                                    StateMachine.ChangeState<ChargeMove>(instance);
                                }

                                StateMachine.StateNextHandler(instance, ref msg);
                            }
                        }

                        /// <summary>
                        /// Move variant of the charge start, mirroring ChargeIdle with the attack's
                        /// move animation.
                        /// </summary>
                        protected class ChargeMove : State
                        {
                            private static void Enter(StateMachine.Instance instance)
                            {
                                Fighter fighter = (Fighter)instance.User;

                                // If there is more than 0 seconds elapsed since the attack started,
                                // This attack is just a move loop (entered by exiting idle charge loop)
                                // We need to make sure the move loop animation is in sync
                                if (fighter.TimeSinces[TimeSince.ChargeAttackStarted] > 0f)
                                {
                                    // Same sync rule as ChargeIdle, using the move animation.
                                    fighter.PlayCurrentAttackMoveAnimation(fighter.LastAnimatorNormalizedTime);
                                }
                                else
                                {
                                    fighter.PlayCurrentAttackMoveAnimation();
                                }
                            }

                            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                            {
                                if (!((Fighter)instance.User).WantsToMove())
                                {
                                    // Swaps back to the idle variant when movement input stops.
                                    StateMachine.ChangeState<ChargeIdle>(instance);
                                }

                                StateMachine.StateNextHandler(instance, ref msg);
                            }
                        }
                    }

                    /// <summary>
                    /// Loop a looping up/down animation while the player charges an attack.
                    /// </summary>
                    protected class ChargeLoop : State
                    {
                        private static void Enter(StateMachine.Instance instance)
                        {
                            Fighter fighter = (Fighter)instance.User;
                            // Moves to the loop link of the chain and starts its windows before
                            // choosing the idle or move variant.
                            fighter.InitChainedAttack();

                            if (fighter.WantsToMove())
                            {
                                StateMachine.ChangeState<ChargeLoopMove>(instance);
                            }
                            else
                            {
                                StateMachine.ChangeState<ChargeLoopIdle>(instance);
                            }
                        }

                        private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                        {
                            Fighter fighter = (Fighter)instance.User;

                            // If the player isn't charging, go back go execution
                            if (!fighter.WantsTo.Attack)
                            {
                                // Releasing the attack button ends the loop; the message is
                                // handled below by changing to Execute.
                                fighter.SendMsg(new Messages.GoToNextAttackState());
                            }

                            StateMachine.StateNextHandler(instance, ref msg);
                        }

                        private static void Handle(StateMachine.Instance instance, Messages.GoToNextAttackState msg)
                        {
                            StateMachine.StateNextHandler(instance, ref msg);
                            // Forwarded first so parent handlers still see the message, then the
                            // release attack runs.
                            StateMachine.ChangeState<AttackChargeRelease.Execute>(instance);
                        }

                        protected class ChargeLoopIdle : State
                        {
                            private static void Enter(StateMachine.Instance instance)
                            {
                                Fighter fighter = (Fighter)instance.User;
                                // Loop variants always start from the beginning; only the start
                                // variants resync.
                                fighter.PlayCurrentAttackAnimation();
                            }

                            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                            {
                                if (((Fighter)instance.User).WantsToMove())
                                {
                                    // Same input-driven swap as the start variants.
                                    StateMachine.ChangeState<ChargeLoopMove>(instance);
                                }

                                StateMachine.StateNextHandler(instance, ref msg);
                            }
                        }

                        protected class ChargeLoopMove : State
                        {
                            private static void Enter(StateMachine.Instance instance)
                            {
                                Fighter fighter = (Fighter)instance.User;
                                // Plays the move animation of the loop attack.
                                fighter.PlayCurrentAttackMoveAnimation();
                            }

                            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                            {
                                if (!((Fighter)instance.User).WantsToMove())
                                {
                                    // Back to the idle loop when movement input stops.
                                    StateMachine.ChangeState<ChargeLoopIdle>(instance);
                                }

                                StateMachine.StateNextHandler(instance, ref msg);
                            }
                        }
                    }
                }

                /// <summary>
                /// Execute the attack triggered by a ChargeRelease style attack.
                /// </summary>
                protected class Execute : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;
                        // Advances to the release link of the chain before playing it; when
                        // reached through SkipChainedAttack this lands one link past the loop.
                        fighter.InitChainedAttack();

                        fighter.PlayCurrentAttackAnimation();
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        // The release animation ending finishes the whole charge attack.
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                }
            }

            /// <summary>
            /// Handle the flow for a ThreePart Dash, which consists of a "charge up" animation,
            /// and a "repeatable execution" animation, and a "release" animation.
            /// </summary>
            protected class ThreePartDash : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    // Chain order for this behavior is warm-up, execute, stop; each sub-state
                    // advances the chain with InitChainedAttack.
                    StateMachine.ChangeState<WarmUp>(instance);
                }

                protected class WarmUp : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter hero = (Fighter)instance.User;

                        // PlayCurrentAttackAnimation returns false when the warm-up attack has no
                        // animation, and then Execute starts immediately.
                        bool hasWarmup = hero.PlayCurrentAttackAnimation();
                        if (!hasWarmup)
                        {
                            StateMachine.ChangeState<Execute>(instance);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        // Warm-up done, so the dash proper begins.
                        StateMachine.ChangeState<Execute>(instance);
                    }
                }

                /// <summary>
                /// Execute the duration of the ThreePart Dash.
                /// This animation may be repeated several times.
                /// </summary>
                protected class Execute : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        // Moves to the execute link of the chain and plays its animation.
                        fighter.InitChainedAttack();
                        fighter.PlayCurrentAttackAnimation();

                        float attackDuration = fighter.GetCurrentAttackDuration();
                        // The dash ends on the AttackComplete timer, not on animation completion;
                        // a negative duration, which is also returned when there is no current
                        // attack, starts no timer.
                        if (attackDuration >= 0)
                        {
                            fighter.Timers.StartTimer(TimerIDs.AttackComplete, attackDuration);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if (msg.TimerId == TimerIDs.AttackComplete)
                        {
                            // Duration elapsed, so the stop link plays next.
                            StateMachine.ChangeState<Stop>(instance);
                        }
                        else
                        {
                            // Other timers go on to Attacking's window handling.
                            StateMachine.StateNextHandler(instance, ref msg);
                        }
                    }
                }

                /// <summary>
                /// Finish the ThreePart Dash, when the player stops pushing the button.
                /// </summary>
                protected class Stop : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        // Advances to the stop link and plays it; AnimationCompleted then ends the
                        // attack.
                        fighter.InitChainedAttack();
                        fighter.PlayCurrentAttackAnimation();
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                }
            }

            /// <summary>
            /// Chain order is warm-up, repeated attack, stop; the repeat count is drawn once per
            /// Execute entry.
            /// </summary>
            protected class Repeating : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    StateMachine.ChangeState<WarmUp>(instance);
                }

                protected class WarmUp : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        // With no warm-up animation the repeats start immediately.
                        bool hasWarmup = fighter.PlayCurrentAttackAnimation();
                        if (!hasWarmup)
                        {
                            StateMachine.ChangeState<Execute>(instance);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        // Warm-up animation finished, so the repeats begin.
                        StateMachine.ChangeState<Execute>(instance);
                    }
                }

                protected class Execute : State
                {
                    private static void TryPlayRepeatAttack(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;
                        // Plays one repetition per call while the counter is positive; a count of
                        // 3 plays on Enter and after the first two completions, and the third
                        // completion moves to Stop.
                        if (fighter.numRepeatingAttacksRemaining > 0)
                        {
                            fighter.PlayCurrentAttackAnimation();
                            fighter.numRepeatingAttacksRemaining--;
                        }
                        else
                        {
                            StateMachine.ChangeState<Stop>(instance);
                        }
                    }

                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;
                        fighter.InitChainedAttack();
                        // The repeat count is a random value inside the attack's NumAttackRepeats
                        // bounds; a result of 0 goes straight to Stop.
                        fighter.numRepeatingAttacksRemaining = fighter.CurrentAttack.NumAttackRepeats.GetRandomValueWithinBounds();

                        TryPlayRepeatAttack(instance);
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        TryPlayRepeatAttack(instance);
                        // The completion is also forwarded so parent handlers see it.
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                protected class Stop : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        fighter.InitChainedAttack();
                        // Without a cooldown animation the attack ends at once instead of waiting
                        // for AnimationCompleted.
                        bool hasCooldown = fighter.PlayCurrentAttackAnimation();
                        if (!hasCooldown)
                        {
                            StateMachine.ChangeState<AutoChangeState>(instance);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Represents the state in which this character is playing their hit reaction.
        /// This is treated as the top-state in the state machine hierarchy,
        /// and all events that occur in this state should be considered... not atomically performed,
        /// but definitely not interrupt-able.
        /// </summary>
        protected class Hit : State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                Fighter fighter = (Fighter)instance.User;

                // The brain is told before the flag is set, then GoToHitState is resent so this
                // state's own handler enters HitStart.
                fighter.Brain.SendMsg(new Character.Notify.EnteredInvoluntaryState());
                fighter.IsInInvoluntaryState = true;

                fighter.SendMsg(new Messages.GoToHitState());
            }

            private static void Exit(StateMachine.Instance instance)
            {
                Fighter fighter = (Fighter)instance.User;

                // On leaving, both directions snap to the root's facing and desired directions are
                // reset, so the fighter resumes facing the way the reaction left it.
                fighter.BipedController.SnapFaceDirection(fighter.Root.FaceDirection);
                fighter.BipedController.SnapMoveDirection(fighter.Root.FaceDirection);

                fighter.ResetDesiredDirections();

                // Clearing currentHitReaction lifts CanPlayHitReaction's knockback and stun
                // restriction.
                fighter.currentHitReaction = DamageInfo.HitReaction.None;

                fighter.IsInInvoluntaryState = false;
            }

            private static void Handle(StateMachine.Instance instance, Messages.GoToHitState msg)
            {
                // Also runs when another hit arrives mid-reaction, restarting HitStart with the
                // new currentDamage.
                StateMachine.ChangeState<HitStart>(instance);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                Fighter fighter = (Fighter)instance.User;

                // Make sure that we always set the desired directions, since many states ignore the desireds
                fighter.BipedController.DesiredBiped2d.FaceDirection = fighter.hitFaceDirection;
                // Desired directions come from the hit every update, with full move scale, before
                // sub-states handle the update.
                fighter.BipedController.DesiredBiped2d.MoveDirection = fighter.hitMoveDirection;
                fighter.BipedController.DesiredBiped2d.MoveScale = 1f;
                StateMachine.StateNextHandler(instance, ref msg);
            }

            protected class HitStart : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    Fighter fighter = (Fighter)instance.User;

                    // Stores the reaction that CanPlayHitReaction and ApplyHitImpulseFromDamage
                    // consult while this reaction lasts.
                    fighter.currentHitReaction = fighter.currentDamage.Info.Reaction;
                    // The fighter faces the attacker and moves away along the damage direction;
                    // ClearDrivingVelocity then drops the controller's driving velocity before the
                    // reaction starts.
                    fighter.GetResponseDirectionsFromDamage(
                        fighter.currentDamage,
                        out fighter.hitFaceDirection,
                        out fighter.hitMoveDirection);
                    fighter.BipedController.SnapFaceDirection(fighter.hitFaceDirection);
                    fighter.BipedController.SnapMoveDirection(fighter.hitMoveDirection);
                    fighter.BipedController.ClearDrivingVelocity();

                    if (fighter.IsDead)
                    {
                        // Lethal hits switch to corpse collision at the start of the reaction.
                        fighter.SwitchToCorpseCollision();
                    }
                    
                    fighter.NotificationListeners.SendMessageToAll(new Notify.PlayingHitReaction()
                    {
                        Fighter = fighter,
                        HitReaction = fighter.currentHitReaction
                    });
                    if (fighter.IsDead)
                    {
                        // Lethal-hit listeners are notified after the general hit-reaction
                        // notification.
                        fighter.NotificationListeners.SendMessageToAll(new Notify.ReceivedLethalHit());
                    }

                    // There is no case for None, so HitStart would stay put for it; DamageReceived
                    // never sends GoToHitState for None because CanPlayHitReaction rejects it.
                    switch (fighter.currentDamage.Info.Reaction)
                    {
                        case DamageInfo.HitReaction.Flinch:
                            StateMachine.ChangeState<HitFlinch>(instance);
                            break;
                        case DamageInfo.HitReaction.Stumble:
                            StateMachine.ChangeState<HitStumble>(instance);
                            break;
                        case DamageInfo.HitReaction.Knockback:
                            StateMachine.ChangeState<HitKnockback>(instance);
                            break;
                        case DamageInfo.HitReaction.Stun:
                            StateMachine.ChangeState<HitStun>(instance);
                            break;
                    }
                }
            }

            protected class HitFlinch : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    Fighter fighter = (Fighter)instance.User;

                    // Since the "anim" doesn't actually play, just set the timer for duration.
                    float minimumFlinchTime = 0.2f;
                    // The 0.2 second timer alone ends the flinch, so a missing or longer Flinch
                    // animation does not change its length.
                    fighter.Timers.StartTimer(TimerIDs.FlinchComplete, minimumFlinchTime);
                    if (fighter.HasAnim(AnimID.Flinch))
                    {
                        fighter.PlayAnim(AnimID.Flinch);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if (msg.TimerId == TimerIDs.FlinchComplete)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }

            protected class HitStumble : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    Fighter fighter = (Fighter)instance.User;

                    // Stumble lasts as long as its animation; without one the reaction ends at
                    // once.
                    if (fighter.HasAnim(AnimID.Stumble))
                    {
                        fighter.PlayAnim(AnimID.Stumble);
                    }
                    else
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<AutoChangeState>(instance);
                }
            }

            /// <summary>
            /// Launches the fighter up and away, allows a set number of bounces, lies for a while,
            /// then gets up; attacker collision is ignored throughout.
            /// </summary>
            protected class HitKnockback : State
            {
                /// <summary>
                /// Landing and apex checks are ignored for the first 0.1 seconds after each launch,
                /// while the fighter may still be touching the ground it left.
                /// </summary>
                private const float MinimumKnockbackDuration = 0.10f;

                /// <summary>
                /// With 1, the first landing relaunches at 40 percent of the upward force and the
                /// second landing ends the airborne phase.
                /// </summary>
                private const int MaxNumBounces = 1;                
                
                private static bool HasUserLandedFromKnockback(Fighter fighter)
                {
                    // Landed means past the 0.1 second guard and touching ground.
                    return fighter.TimeSinces[TimeSince.KnockedBack] > MinimumKnockbackDuration
                        && fighter.BipedController.IsTouchingGround;
                }
                private static bool HasUserReachedKnockbackApex(Fighter fighter)
                {
                    // Apex means past the guard with vertical velocity no longer positive.
                    return fighter.TimeSinces[TimeSince.KnockedBack] > MinimumKnockbackDuration
                        && fighter.BipedController.Velocity.z <= 0f;
                }

                private static void SwitchToKnockbackCollision(Fighter fighter)
                {
                    // Collision against the attacker's world object is ignored so the knocked-back
                    // fighter is not blocked by it; damage whose owner has no WorldObject changes
                    // nothing.
                    bool ignoresKnockbackCollision = fighter.currentDamage.Owner.WorldObject != null;
                    if (ignoresKnockbackCollision)
                    {
                        fighter.SetCollisionIgnoredAgainstWorldObject(fighter.currentDamage.Owner.WorldObject, true);
                    }
                }

                private static void RestoreToNormalCollision(Fighter fighter)
                {
                    // Runs both from HitKnockbackLandIdle.Enter and from Exit, so on the normal
                    // path it runs twice with the same false argument.
                    bool ignoresKnockbackCollision = fighter.currentDamage.Owner.WorldObject != null;
                    if (ignoresKnockbackCollision)
                    {
                        fighter.SetCollisionIgnoredAgainstWorldObject(fighter.currentDamage.Owner.WorldObject, false);
                    }
                }

                private static void Enter(StateMachine.Instance instance)
                {
                    Fighter fighter = (Fighter)instance.User;

                    SwitchToKnockbackCollision(fighter);
                    // The controller is snapped to the root's position so the launch starts from
                    // where the fighter is shown.
                    fighter.BipedController.SnapToPosition(fighter.Root.TopDownPosition);
                    TopDown2DVector knockbackVector = fighter.currentDamage.Direction;
                    // Pitch is clamped to 45..90 degrees, so every knockback launches upward at
                    // least 45 degrees whatever the damage direction.
                    knockbackVector.ClampPitch(45f, 90f);
                    float pitchDirection = knockbackVector.GameHeight;
                    // For a unit direction at 45 degrees and Force 10, the height component is
                    // about 0.707, giving an upward force of about 7.07, which is kept for the
                    // bounce.
                    fighter.knockbackUpwardForce = pitchDirection * fighter.currentDamage.Force;
                    fighter.BipedController.SetVerticalForce(fighter.knockbackUpwardForce);
                    // The ground part is the XY component times Force, about 7.07 for the same
                    // example.
                    Vector2 forceDirection = knockbackVector.GameSpaceXY * fighter.currentDamage.Force;
                    fighter.BipedController.ApplyForce(forceDirection);
                    // Bounce counter starts at zero for every new knockback.
                    fighter.numKnockbackBounces = 0;
                    StateMachine.ChangeState<HitKnockbackStartToApex>(instance);
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    Fighter fighter = (Fighter)instance.User;

                    RestoreToNormalCollision(fighter);
                }

                [SuppressMessage("ReSharper", "ConvertToAutoPropertyWhenPossible", Justification = "In nested class.")]
                protected class HitKnockbackStartToApex : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        if (fighter.HasAnim(AnimID.KnockbackUp))
                        {
                            fighter.PlayAnim(AnimID.KnockbackUp);
                        }

                        // The timer is reset on every entry, including each bounce, so the 0.1
                        // second guard applies anew.
                        fighter.TimeSinces[TimeSince.KnockedBack] = 0;
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                    {
                        Fighter fighter = (Fighter)instance.User;
                        // Landing is checked after apex, so a launch that touches ground early
                        // goes to HitKnockbackLand even without passing through the descending
                        // state.
                        if (HasUserReachedKnockbackApex(fighter))
                        {
                            StateMachine.ChangeState<HitKnockbackApexToGround>(instance);
                        }

                        if (HasUserLandedFromKnockback(fighter))
                        {
                            StateMachine.ChangeState<HitKnockbackLand>(instance);
                        }

                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                [SuppressMessage("ReSharper", "ConvertToAutoPropertyWhenPossible", Justification = "In nested class.")]
                protected class HitKnockbackApexToGround : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        if (fighter.HasAnim(AnimID.KnockbackDown))
                        {
                            // Descending animation is optional; landing detection runs regardless.
                            fighter.PlayAnim(AnimID.KnockbackDown);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        // Only landing is checked on the way down.
                        if (HasUserLandedFromKnockback(fighter))
                        {
                            StateMachine.ChangeState<HitKnockbackLand>(instance);
                        }

                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                [SuppressMessage("ReSharper", "ConvertToAutoPropertyWhenPossible", Justification = "In nested class.")]
                protected class HitKnockbackLand : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        if (fighter.landSFX != null)
                        {
                            Singleton<SoundManager>.Instance.PlaySoundAt(fighter.landSFX, fighter.Root.TopDownPosition);
                        }

                        // Landing FX only on the first touchdown; the land sound plays on every
                        // one.
                        int numBounces = fighter.numKnockbackBounces;
                        if (numBounces == 0)
                        {
                            // Land FX
                            TopDown2DVector heroPosition = fighter.Root.TopDownPosition;
                            WorldObject.Spawn2D(fighter.landingFXPrefab, heroPosition);
                        }

                        // Example: numBounces 0 spawns FX, relaunches at 0.4 times the stored
                        // upward force and becomes 1; the next landing has no bounce left and goes
                        // to HitKnockbackLandIdle.
                        bool hasRemainingAirborneBounces = numBounces < MaxNumBounces;
                        if (hasRemainingAirborneBounces)
                        {
                            fighter.numKnockbackBounces++;
                            fighter.BipedController.SetVerticalForce(fighter.knockbackUpwardForce * 0.4f);
                            StateMachine.ChangeState<HitKnockbackStartToApex>(instance);
                        }
                        else
                        {
                            StateMachine.ChangeState<HitKnockbackLandIdle>(instance);
                        }
                    }
                }

                protected class HitKnockbackLandIdle : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        // Restores attacker collision as soon as the fighter is down.
                        RestoreToNormalCollision(fighter);

                        // Not pushable while lying; Exit restores the configured value.
                        fighter.bipedController.IsPushable = false;

                        if (fighter.HasAnim(AnimID.KnockbackLanded))
                        {
                            fighter.PlayAnim(AnimID.KnockbackLanded);
                        }
                        // A dead fighter uses a zero-length timer, so the death check happens
                        // right away.
                        float landTime = fighter.IsDead ? 0.0f : fighter.knockbackLandIdleDuration;
                        fighter.Timers.StartTimer(TimerIDs.KnockbackLandComplete, landTime);
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;
                        fighter.bipedController.IsPushable = fighter.bipedController.ConfigBase2d.IsPushable;
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if (msg.TimerId == TimerIDs.KnockbackLandComplete)
                        {
                            // CheckDead has already requested the change to Dying;
                            // SkipDyingAnimation is set afterwards because the knockback has
                            // served as the fall.
                            if (FighterStateMachine.CheckDead(instance))
                            {
                                var fighter = (Fighter)instance.User;
                                fighter.SkipDyingAnimation = true;
                            }
                            else
                            {
                                // A living fighter gets up once the lying time has passed.
                                StateMachine.ChangeState<HitKnockbackGetup>(instance);
                            }
                        }
                        else
                        {
                            StateMachine.StateNextHandler(instance, ref msg);
                        }
                    }
                }

                protected class HitKnockbackGetup : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        if (fighter.HasAnim(AnimID.KnockbackGetUp))
                        {
                            fighter.PlayAnim(AnimID.KnockbackGetUp);
                        }
                        else
                        {
                            // Without a get-up animation the reaction ends immediately.
                            StateMachine.ChangeState<AutoChangeState>(instance);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted animCompleteMsg)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                        // The change is requested before forwarding, so parent handlers see the
                        // completion after the transition has been asked for.
                        StateMachine.StateNextHandler(instance, ref animCompleteMsg);
                    }
                }
            }

            protected class HitStun : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    // Stun passes through HitStunHit straight into the loop.
                    StateMachine.ChangeState<HitStunHit>(instance);
                }

                protected class HitStunHit : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        StateMachine.ChangeState<HitStunLoop>(instance);
                    }
                }

                protected class HitStunLoop : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Fighter fighter = (Fighter)instance.User;

                        // Stun lasts a fixed 2 seconds; without a Stunned animation the reaction
                        // ends at once after the timer has been started.
                        fighter.Timers.StartTimer(TimerIDs.StunComplete, 2f);
                        if (fighter.HasAnim(AnimID.Stunned))
                        {
                            fighter.PlayAnim(AnimID.Stunned);
                        }
                        else
                        {
                            StateMachine.ChangeState<AutoChangeState>(instance);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if (msg.TimerId == TimerIDs.StunComplete)
                        {
                            // After the stun time, recovery hands control back through
                            // AutoChangeState.
                            StateMachine.ChangeState<HitStunRecover>(instance);
                        }
                        else
                        {
                            StateMachine.StateNextHandler(instance, ref msg);
                        }
                    }
                }

                protected class HitStunRecover : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Defines the state machine pit fall state.
        /// </summary>
        protected class PitFall : State
        {
            /// <summary>
            /// Called when pit fall coroutine (or animation) has finished,
            /// and the fighter should be moved back to a valid position and made visible once more.
            /// </summary>
            /// <param name="instance">The state machine instance.</param>
            private static void OnPitFallFinished(StateMachine.Instance instance)
            {
                // Fighter's CanReset is false, so only subclasses that override it get reset;
                // otherwise the fighter dies.
                Fighter fighter = (Fighter)instance.User;
                if (fighter.CanReset)
                {
                    fighter.BipedController.SnapToPosition(fighter.ResetLocation);
                    // Kills the shrink tween, which targets this transform, and restores the scale
                    // recorded in Enter.
                    fighter.transform.DOKill();
                    fighter.transform.localScale = fighter.pitFallOriginalScale;

                    // This is a hack - set the flag back to not-invulnerable
                    Damage resetDamage = new Damage(
                        Singleton<SurfaceManager>.Instance.GetSurfaceData(SurfaceID.Pit).Damage,
                        fighter.Root.TopDownPosition,
                        new TopDown2DVector(-fighter.Root.FaceDirection),
                        DamageOwner.None,
                        null,
                        1f,
                        default(Vector2));
                    // Invulnerability is lifted first so the pit surface damage built above is
                    // actually taken; it faces away from the root's current facing.
                    fighter.HealthUser.SetInvulnerable(false);
                    fighter.HealthUser.Health.TakeDamage(resetDamage);
                    // Shadow comes back only on a reset; collision is re-enabled by Exit.
                    fighter.SetShadowEnabled(true);
                    
                    StateMachine.ChangeState<AutoChangeState>(instance);
                }
                else
                {
                    // Non-resettable fighters die and are destroyed immediately.
                    fighter.SendMsg(new Character.Messages.Die(){ DestroyImmediately = true });
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                var fighter = (Fighter)instance.User;
                // Stops the per-step TouchingPit messages and clears the pull before the fall
                // starts.
                fighter.StopPitAttraction();
                // The scale is recorded so a reset can undo the shrink tween.
                fighter.pitFallOriginalScale = fighter.transform.localScale;

                fighter.SetShadowEnabled(false);
                fighter.SetCollisionEnabled(false);

                // Turn on invulnerability - don't want regular damage to kill me twice.
                fighter.HealthUser.SetInvulnerable(true);
                // With a PitFall animation, its AnimationCompleted ends the fall.
                if (fighter.HasAnim(AnimID.PitFall))
                {
                    fighter.PlayAnim(AnimID.PitFall);
                }
                else
                {
                    float shrinkTime = 0.667f;
                    // Without one, KnockbackDown plays if present, otherwise Idle, while the
                    // fighter shrinks to zero over 0.667 seconds.
                    Enum animToPlay = fighter.HasAnim(AnimID.KnockbackDown) ? (Enum)AnimID.KnockbackDown : Character.AnimID.Idle;
                    fighter.PlayAnim(animToPlay);

                    // SetTarget ties the tween to the transform, which lets DOKill in
                    // OnPitFallFinished stop it.
                    DOTween.To(() => fighter.transform.localScale, x => fighter.transform.localScale = x, Vector3.zero, shrinkTime)
                        .SetTarget(fighter.transform);

                    // A timer of the same length stands in for the missing AnimationCompleted.
                    fighter.Timers.StartTimer(TimerIDs.PitFallNoAnimComplete, shrinkTime);
                }
            }

            private static void Exit(StateMachine.Instance instance)
            {
                Fighter fighter = (Fighter)instance.User;

                // Every exit restores vulnerability and collision, whether the fall ended in a
                // reset or not.
                fighter.HealthUser.SetInvulnerable(false);
                fighter.SetCollisionEnabled(true);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                // Any animation completing here counts as the fall finishing.
                OnPitFallFinished(instance);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                // Other timers go on to the parent.
                if (msg.TimerId == TimerIDs.PitFallNoAnimComplete)
                {
                    OnPitFallFinished(instance);
                }
                else
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            // Overriding this - we don't want to redo pit fall while we're pit falling.
            private static void Handle(StateMachine.Instance instance, Messages.TouchingPit msg)
            {
            }
        }

        /// <summary>
        /// Defines the state machine dying state.
        /// </summary>
        protected class Dying : CharacterStateMachine.Dying
        {
            private static void Enter(StateMachine.Instance instance)
            {
                Fighter fighter = (Fighter)instance.User;
                // Desired directions are set to the current ones and throttle to zero, so no input
                // keeps driving the body while dying.
                fighter.ResetDesiredDirections();
                fighter.WantsTo.MoveThrottle = 0f;
            }
        }

        /// <summary>
        /// Corpse lingering is controlled by two inspector flags; keepCollisionAfterDeath only
        /// matters when auto-destroy is off.
        /// </summary>
        protected class Corpse : CharacterStateMachine.Corpse
        {
            private static void Enter(StateMachine.Instance instance)
            {
                var fighter = (Fighter)instance.User;
                if (fighter.autoDestroyAfterDeath)
                {
                    // With auto-destroy the corpse goes to Destroying after 0.5 seconds and keeps
                    // its collision until then.
                    fighter.Timers.StartTimer(TimerIDs.CorpseComplete, 0.5f);
                }
                else if (!fighter.keepCollisionAfterDeath)
                {
                    fighter.SetCollisionEnabled(false);
                }
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var fighter = (Fighter)instance.User;
                // Stopping the timer on exit keeps a stale CorpseComplete from arriving after the
                // corpse state was left.
                fighter.Timers.StopTimer(TimerIDs.CorpseComplete);
            }
            
            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                if (msg.TimerId == TimerIDs.CorpseComplete)
                {
                    // Timer done, so destruction starts.
                    StateMachine.ChangeState<Destroying>(instance);
                }
                else
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// A point around the fighter used to check whether the fighter is hanging over a pit.
    /// </summary>
    private class PitDetectionPoint
    {
        /// <summary>
        /// Surface found at the last sample; starts as the enum's default until the first update.
        /// </summary>
        private SurfaceID surfaceAtPoint;

        private PitDetectionPoint()
        {
        }

        public PitDetectionPoint(Vector2 pointDirection)
        {
            // Direction is normalized so the scan radius alone sets the sample distance.
            this.PointDirection = pointDirection.normalized;
        }

        public bool IsOverPit
        {
            get
            {
                // True only for the Pit surface; other hazards count as solid ground.
                return this.surfaceAtPoint == SurfaceID.Pit;
            }
        }

        public Vector2 PointDirection { get; private set; }

        public bool IsInvalid { get; private set; }

        public void UpdateSurfaceForRootPosition(TopDown2DVector rootPosition, float scanRadius)
        {
            // Example: root at (10,5), direction (1,0) and radius 4.5 give a sample at (14.5,5).
            TopDown2DVector pointPosition = rootPosition + TopDown2DVector.FromGameSpace((Vector3)(this.PointDirection * scanRadius));

            // Points on a different height than the root can't be used to detect the pit.
            this.IsInvalid = WorldPhysics.GetHeightAtPosition(pointPosition) != WorldPhysics.GetHeightAtPosition(rootPosition);
            // The surface is sampled even for invalid points; callers skip those using IsInvalid.
            this.surfaceAtPoint = Singleton<SurfaceManager>.Instance.GetSurfaceBelowPosition(pointPosition);
        }
    }

    public static partial class Notify
    {
        /// <summary>
        /// Sent to notification listeners when this fighter's damage is lethal to a victim with a
        /// HealthUser.
        /// </summary>
        public struct KilledSomething
        {
            public WorldObject Victim { get; set; }

            public Damage Damage { get; set; }

            /// <summary>
            /// Taken from the victim's Health.OwnerHealthUserID.
            /// </summary>
            public string VictimHealthUserID { get; set; }
        }

        /// <summary>
        /// Sent from HitStart with the reaction that is about to play.
        /// </summary>
        public struct PlayingHitReaction
        {
            public Fighter Fighter { get; set; }

            public DamageInfo.HitReaction HitReaction { get; set; }
        }

        /// <summary>
        /// Sent when an attack type's run ends, from Attacking.Exit, InitAttack or
        /// InitPartialAttack.
        /// </summary>
        public struct AttackCompleted
        {
            public Enum AttackType;
        }

        /// <summary>
        /// Sent when a new attack type starts; chain links of the same type do not send it.
        /// </summary>
        public struct AttackStarted
        {
            public Enum AttackType;
        }
    }

    public static partial class Messages
    {
        /// <summary>
        /// Request to perform an attack; the handler that runs depends on the current state.
        /// </summary>
        public struct PerformAttack
        {
            public Enum AttackType;
        }
    }
    #endregion // Classes

    #region Public Variables
    /// <summary>
    /// Defines types of attacks that fighters may perform. The runtime will use these, by value, to index into the
    /// Animator's integer AttackType property.
    ///
    /// ATTENTION DESIGNERS!
    /// PLEASE DO NOT CHANGE THESE VALUES. See note above.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Designers may modify values.")]
    public enum AttackType
    {
        Melee1 = 0,
        Melee2 = 1,
        Melee3 = 2,
        Ranged1 = 3,
        Ranged2 = 4,
        Ranged3 = 5,
        Special1 = 6,
        Special2 = 7,
        Special3 = 8,
    }

    /// <summary>
    /// Input snapshot that brains fill and states read; Clone returns a shallow copy.
    /// </summary>
    [Serializable]
    public class Desired : ICloneable
    {
        public float MoveThrottle { get; set; }

        public Vector2 MoveDirection { get; set; }

        public Vector2 FaceDirection { get; set; }

        public float FaceThrottle { get; set; }

        public bool Attack { get; set; }

        public Enum AttackType { get; set; }

        public Desired Clone()
        {
            // Members are value types or an Enum reference, and boxed enums are immutable, so a
            // copy changes independently of its source.
            return (Desired)this.MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    /// <summary>
    /// Replacing the whole object is allowed; states read the current one on every update.
    /// </summary>
    public Desired WantsTo { get { return wantsTo; } set { wantsTo = value; } }

    public BipedController2D BipedController
    {
        get
        {
            // The controller is fetched once on first access and cached.
            if (bipedController == null)
            {
                bipedController = this.gameObject.GetExpectedComponent<BipedController2D>();
            }
            return bipedController;
        }
    }

    public bool IsForcedToWalk
    {
        get
        {
            return isForcedToWalk;
        }
        set
        {
            // The setter ANDs with canWalk, so a fighter without a Walk animation stays false; for
            // example canWalk false and value true stores false.
            isForcedToWalk = value && canWalk;
        }
    }

    /// <summary>
    /// Set by InitAttack and InitPartialAttack, cleared by CleanUpAttack.
    /// </summary>
    public Attack CurrentAttack { get; private set; }

    /// <summary>
    /// Used by AttackStart to tell a chained continuation from a new attack type.
    /// </summary>
    public Enum CurrentAttackType { get; private set; }

    public bool HasHitSomethingDuringAttack { get { return hasHitSomethingDuringAttack; } }

    public HealthUser HealthUser { get; private set; }

    public bool IsDead
    {
        get
        {
            // Looks up HealthUser on every read instead of using the HealthUser property.
            HealthUser healthUser = this.GetComponent<HealthUser>();
            return healthUser != null && healthUser.Health.IsDead;
        }
    }

    public BuffUser BuffUser
    {
        // Created in Initialize when the GameObject has none.
        get { return this.buffUser; }
    }

    #endregion // Public Variables

    /// <summary>
    /// True from a forced pass in AutoChangeState until that state exits.
    /// </summary>
    protected bool IsAutoChangingToInvoluntaryState { get; set; }

    /// <summary>
    /// Gates both UpdateResetLocation and the reset after a pit fall.
    /// </summary>
    protected virtual bool CanReset
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Last grounded tile center recorded by UpdateResetLocation.
    /// </summary>
    protected TopDown2DVector ResetLocation { get { return resetLocation; } }

    protected FX LandingFXPrefab
    {
        get { return landingFXPrefab; }
    }

    protected DamageInfo.HitReaction CurrentHitReaction
    {
        get { return currentHitReaction; }
    }

    /// <summary>
    /// Guards against subscribing UpdatePitAttraction twice or unsubscribing when not subscribed.
    /// </summary>
    private bool IsAttractingToPit { get; set; }

    /// <summary>
    /// Without a config no HealthUser is created, and IsDead then stays false.
    /// </summary>
    [Header("Fighter")]
    [EmbeddedInspector(false)]
    [SerializeField]
    private HealthConfig healthConfig;

    [SerializeField][Tooltip("Flag to have this Fighter automatically destroy itself (poof-out) after dying.")]
    private bool autoDestroyAfterDeath = true;

    /// <summary>
    /// Only read when autoDestroyAfterDeath is false; the inspector shows it accordingly.
    /// </summary>
    [SerializeField][Tooltip("Flag to have this Fighter keep its collision after dying - otherwise, it will be turned off.")][ConditionalShow("autoDestroyAfterDeath", true)]
    private bool keepCollisionAfterDeath = false;

    /// <summary>
    /// Controls both AutoChangeState's pit check and starting pit attraction on surface change.
    /// </summary>
    [SerializeField][Tooltip("Flag to have this Fighter fall into pits.")]
    private bool canFallIntoPits = true;

    /// <summary>
    /// Defines HitReactions that this Fighter is able to play.
    /// </summary>
    [EnumFlags]
    [SerializeField, Tooltip("HitReactions that this Fighter is able to play.")]
    private DamageInfo.HitReaction allowedHitReactions = ~default(DamageInfo.HitReaction);

    /// <summary>
    /// How long to wait/recover after getting knocked back.
    /// </summary>
    [SerializeField, Tooltip("How long to wait/recover after getting knocked back.")]
    private float knockbackLandIdleDuration = 0.5f;

    [SerializeField, Tooltip("Prefab that plays when fighter lands on the ground.")]
    private FX landingFXPrefab;

    [SerializeField, Tooltip("The FX that will play when the fighter is hit.")]
    private FX hitFXPrefab;

    [SerializeField, Tooltip("The node to play the hit fx at.")]
    [ConditionalShow("hitFXPrefab")]
    private NodeID hitFXNode;

    [SerializeField, Tooltip("The SoundEffect to play when this Fighter gets hit (temporary until we come up with a hit FX/SFX system).")]
    private SoundEffect hitSFX;

    [SerializeField, Tooltip("The SoundEffect to play when this Fighter gets fatally hit.")]
    private SoundEffect fatalHitSFX;

    [SerializeField, Tooltip("The SoundEffect to play when this Fighter lands (temporary until we come up with a surface FX/SFX system.")]
    private SoundEffect landSFX;

    /// <summary>
    /// Keyed by AttackType; GetAttackByType indexes it with the requested enum.
    /// </summary>
    [SerializeField, Tooltip("Attacks that this Fighter can perform.")]
    [EnumKey(typeof(Fighter.AttackType))]
    private Attack.EnumKeyedListAttack attacks;

    private BipedController2D bipedController;
    /// <summary>
    /// Face rotation damping captured in LateInitialize for ResetRotationDamping.
    /// </summary>
    private float hackOriginalRotationDamping;
    /// <summary>
    /// Set once in Initialize from whether a Walk animation exists.
    /// </summary>
    private bool canWalk;
    /// <summary>
    /// Last walk decision in UpdateMoveAnim, used to play the animation only when it flips.
    /// </summary>
    private bool isWalking;
    private bool isForcedToWalk;
    /// <summary>
    /// Reaction in progress; None outside Hit, reset by Hit.Exit.
    /// </summary>
    private DamageInfo.HitReaction currentHitReaction;
    /// <summary>
    /// Damage the hit states act on, set by DamageReceived or PerformFakeKnockback.
    /// </summary>
    private Damage currentDamage;
    private Vector2 hitMoveDirection;
    private Vector2 hitFaceDirection;
    /// <summary>
    /// Launch force kept for the reduced bounce relaunch.
    /// </summary>
    private float knockbackUpwardForce;
    /// <summary>
    /// Bounces taken in the current knockback, reset by HitKnockback.Enter.
    /// </summary>
    private int numKnockbackBounces;
    private bool isLyingProne;
    /// <summary>
    /// Attack type handed from PerformAttack to AttackStart; CleanUpAttack resets it.
    /// </summary>
    private Enum nextAttackType;
    /// <summary>
    /// Press stored while no queue window is open, fired by CheckAttack once one opens.
    /// </summary>
    private Enum queuedAttackType;
    /// <summary>
    /// Spawned hitbox instance; at most one exists at a time.
    /// </summary>
    private GameObject currentAttackCollision;
    /// <summary>
    /// Timer sets whose identity tells opening from closing in Attacking's TimerCompleted handler.
    /// </summary>
    private TimerSet attackWindowStartTimers;
    private TimerSet attackWindowEndTimers;
    /// <summary>
    /// Set by any collision hit and read by the queue-window logic in CheckAttack.
    /// </summary>
    private bool hasHitSomethingDuringAttack;
    /// <summary>
    /// Non-null while a recoil application is pending for the next fixed update.
    /// </summary>
    private Coroutine attackRecoilCoroutine;
    /// <summary>
    /// Repetitions left in a Repeating attack.
    /// </summary>
    private int numRepeatingAttacksRemaining;
    private BuffUser buffUser;
    private TopDown2DVector resetLocation;
    /// <summary>
    /// One detection point per octant direction, built in Initialize.
    /// </summary>
    private List<PitDetectionPoint> pitDetectionPoints;
    /// <summary>
    /// Makes DropLoot one-shot.
    /// </summary>
    private bool hasDroppedLoot;
    private Desired wantsTo = new Desired();
    /// <summary>
    /// One flag per WindowAction name, indexed by the action's integer value and by window index
    /// from the timers.
    /// </summary>
    private bool[] isAttackWindowEnabled = new bool[Enum.GetNames(typeof(Attack.WindowAction)).Length];
    /// <summary>
    /// Recoil forces gathered within one fixed step and summed by ApplyRecoilAtEndOfFixedUpdate.
    /// </summary>
    private List<Vector2> cachedRecoilForces = new List<Vector2>();
    /// <summary>
    /// Scale before a pit fall shrink; starts at one.
    /// </summary>
    private Vector3 pitFallOriginalScale = Vector3.one;

    #region Public Methods
    /// <summary>
    /// Defines AnimIDs for the Fighter.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Defined in designer friendly AnimatorController.")]
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Using AnimID naming scheme for Fighter and all subclasses.")]
    protected enum AnimID
    {
        Move = 0,
        KnockbackUp,
        KnockbackDown,
        KnockbackLanded,
        KnockbackGetUp,
        Flinch,
        Stunned,
        Stumble,
        PitFall,
        Walk,
    }

    /// <summary>
    /// Defines attack animation IDs
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Defined in designer friendly AnimatorController.")]
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Files for AnimID should be named the same across all fighter classes.")]
    protected enum AttackAnimIDBasic
    {
        Attack
    }

    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Defined in designer friendly AnimatorController.")]
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Files for AnimID should be named the same across all fighter classes.")]
    protected enum AttackAnimIDThreePartDash
    {
        WarmUp,
        Loop,
        Stop,
    }

    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Defined in designer friendly AnimatorController.")]
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Files for AnimID should be named the same across all fighter classes.")]
    protected enum AttackAnimIDRepeating
    {
        WarmUp,
        Attack,
        Stop,
    }

    /// <summary>
    /// Time-keeping slot IDs, used for differentiating timers/timeSinces as compared to
    /// a generically assigned index (or an unreadable string).
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Accessed with key in generic TimeSince/Timer dictionaries.")]
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "TimerIDs and TimeSinceIDs should be named the same across all characters.")]
    protected static class TimeSince
    {
        /// <summary>
        /// String keys into TimeSinces; values are read as elapsed time and written 0 to restart.
        /// </summary>
        public const string KnockedBack = "KnockedBack";
        public const string RecoilApplied = "RecoilApplied";
        public const string ChargeAttackStarted = "ChargeAttackStarted";
    }

    /// <summary>
    /// Time-keeping slot IDs, used for differentiating timers/timeSinces as compared to
    /// a generically assigned index (or an unreadable string).
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Accessed with key in generic TimeSince/Timer dictionaries.")]
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "TimerIDs and TimeSinceIDs should be named the same across all characters.")]
    protected static class TimerIDs
    {
        /// <summary>
        /// String keys into Timers; TimerCompleted handlers compare msg.TimerId against these.
        /// </summary>
        public const string StunComplete = "StunComplete";
        public const string KnockbackLandComplete = "KnockbackLandComplete";
        public const string FlinchComplete = "FlinchComplete";
        public const string AttackComplete = "AttackComplete";
        public const string CorpseComplete = "CorpseComplete";
        public const string PitFallNoAnimComplete = "PitFallNoAnimComplete";
    }

    protected static class AdditionalMovementIDs
    {
        /// <summary>
        /// Key under which the pit pull is stored in the controller's additional movement.
        /// </summary>
        public const string FighterPitAttraction = "FighterPitAttraction";
    }

    public virtual Attack GetAttackByType(Enum attackType)
    {
        // Looks the attack up by enum in the serialized list; the behavior for an unconfigured
        // type is that of the list's indexer.
        return this.attacks[attackType];
    }

    public virtual bool CanAttack()
    {
        return true;
    }

    public virtual bool IsTargetable()
    {
        // Dead fighters cannot be targeted.
        if (IsDead)
        {
            return false;
        }

        return true;
    }

    public void PerformFakeKnockback(float force, TopDown2DVector direction)
    {
        // Builds a DamageInfo at runtime with Knockback and Melee so the hit states treat this
        // exactly like a real knockback.
        var damageInfo = ScriptableObject.CreateInstance<DamageInfo>();
        damageInfo.Reaction = DamageInfo.HitReaction.Knockback;
        damageInfo.Method = DamageInfo.DamageMethod.Melee;
        damageInfo.DefaultForce = force;
        var phonyDamage = new Damage(damageInfo, this.Root.TopDownPosition, direction, DamageOwner.None, null, 1f, default(Vector2));
        this.currentDamage = phonyDamage;
        // Goes straight to the hit states, bypassing Health, buffs and CanPlayHitReaction.
        this.SendMsg(new Messages.GoToHitState());
    }

    public void PerformFakeKnockbackToPosition(TopDown2DVector destination)
    {
        var mySelf = this.Root.TopDownPosition;
        // Plans an arc from here to the destination with the controller's gravity scale, peaking
        // at the height for layer 2; an invalid trajectory does nothing.
        var trajectory = new Trajectory(mySelf, destination, this.BipedController.DesiredBase2d.GravityScale);
        trajectory.CalculateTrajectoryForHeight(WorldPhysics.GetHeightForLayer(2f));
        if (trajectory.IsValid)
        {
            var directionToTarget = (destination - mySelf).Normalized();
            // Pitches the direction up by the difference, making its pitch equal the high arc's
            // angle; for example pitch 0 and arc angle 60 raise it by 60 degrees.
            directionToTarget.PitchUp(trajectory.HighArc.Angle - directionToTarget.Pitch);

            var mySelfMass = this.BaseController2D.DesiredBase2d.Mass;
            var arc = trajectory.HighArc;
            var launchVelocity = arc.LaunchVelocity.magnitude;
            // Force is mass times launch speed; for example mass 2 and launch speed 15 give 30.
            var force = mySelfMass * launchVelocity;
            this.PerformFakeKnockback(force, directionToTarget);
        }
    }

    #endregion // Public Methods

    #region Protected Methods

    protected override void Initialize()
    {
        base.Initialize();
        // Health is created before the buff user and timers so damage notifications have a
        // HealthUser to work with.
        this.InitializeHealth();

        this.buffUser = this.GetComponent<BuffUser>();
        if (this.buffUser == null)
        {
            // Fighters always end up with a BuffUser, creating one when the GameObject has none.
            this.buffUser = global::BuffUser.CreateComponent(this);
        }

        attackWindowStartTimers = new TimerSet(this);
        attackWindowEndTimers = new TimerSet(this);
        // Walk support is decided once here from whether a Walk animation exists.
        canWalk = HasAnim(AnimID.Walk);

        Vector2[] octantDirections = Vector2Utilities.OctantDirections;
        pitDetectionPoints = new List<PitDetectionPoint>();
        // One pit detection point per octant direction, read by the TouchingPit handler.
        foreach (Vector2 octantDirection in octantDirections)
        {
            pitDetectionPoints.Add(new PitDetectionPoint(octantDirection));
        }
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Start with a down-facing fighter.
        this.BipedController.DesiredBiped2d.MoveDirection = Vector2.down;
        // Fighters start facing down, with the facing snapped rather than blended.
        this.BipedController.DesiredBiped2d.FaceDirection = Vector2.down;
        this.BipedController.SnapFaceDirection(this.BipedController.DesiredBiped2d.FaceDirection);

        // Captured after base initialization so ResetRotationDamping restores this value.
        hackOriginalRotationDamping = this.BipedController.ConfigBiped2d.FaceRotationDamping;
    }

    /// <summary>
    /// Restores the face rotation damping captured in LateInitialize to the biped config.
    /// </summary>
    protected void ResetRotationDamping()
    {
        // HACK: Get roll rotation resetting properly, without this the sprite
        // often flips back upright after the animation is over. Better to restore
        // the original value after all of our animations are done.
        BipedController.ConfigBiped2d.FaceRotationDamping = hackOriginalRotationDamping;
    }

    protected void ResetDesiredDirections()
    {
        // Desired directions follow the body's current facing and movement, so no stale input
        // direction remains.
        this.WantsTo.FaceDirection = this.Root.FaceDirection;
        this.WantsTo.MoveDirection = this.BipedController.MoveDirection;
    }

    protected bool WantsToMove()
    {
        // Mathf.Approximately treats throttles within its tolerance of zero as no movement.
        return !Mathf.Approximately(this.WantsTo.MoveThrottle, 0f);
    }

    /// <summary>
    /// CharacterBase Update.
    /// Ensures that mandatory components are set up.
    /// </summary>
    protected override void CharacterBaseUpdate()
    {
        base.CharacterBaseUpdate();

        // Count down Input Window Timers
        this.attackWindowStartTimers.Update(Time.deltaTime);
        // Attack window timers advance here each frame; their completions arrive as TimerCompleted
        // in Attacking.
        this.attackWindowEndTimers.Update(Time.deltaTime);

        if (this.BuffUser != null)
        {
            this.BuffUser.UpdateBuffs(Time.deltaTime);
        }

        // The hitbox follows the facing blend every frame.
        this.UpdateAttackCollision();

        if (this.CanReset)
        {
            // Reset locations are only tracked for fighters that can be reset.
            this.UpdateResetLocation();
        }
    }
    
    protected override void OnDying()
    {
        base.OnDying();

        SetTouchDamageEnabled(false);
        // Touch damage is switched off and loot drops when dying starts.
        this.DropLoot();
    }

    protected void UpdateSpeed()
    {
        // Example: throttle 0.8 with a slowing buff that halves it gives a MoveScale of 0.4.
        float moveThrottle = this.ApplySpeedBuffsToThrottle(this.WantsTo.MoveThrottle);
        this.BipedController.DesiredBiped2d.MoveScale = moveThrottle;
    }

    protected void StopSpeed()
    {
        // Zero scale stops movement while directions can still change.
        this.BipedController.DesiredBiped2d.MoveScale = 0f;
    }

    /// <summary>
    /// Inits an attack that does not have its own animation, but instead applies wind-up/wind-down to OTHER attacks.
    /// </summary>
    /// <param name="attack">The attack to init</param>
    protected void InitPartialAttack(Attack attack, Enum attackType)
    {
        // The partial attack becomes current only for the duration of this call.
        this.CurrentAttack = attack;
        this.CurrentAttackType = attackType;

        // The start notification carries nextAttackType, the value held when this call starts.
        this.NotificationListeners.SendMessageToAll(new Notify.AttackStarted()
        {
            AttackType = this.nextAttackType
        });

        // Immediately kill this attack, since the only purpose of this attack is to
        // modify other attacks.
        this.PerformPartialAttack(attack, attackType);

        // Completion is reported straight after the hook, then every attack field is cleared.
        this.NotificationListeners.SendMessageToAll(new Notify.AttackCompleted()
        {
            AttackType = this.CurrentAttackType
        });
        this.CleanUpAttack();
    }

    /// <summary>
    /// Empty here; subclasses apply the partial attack's effect to other attacks.
    /// </summary>
    protected virtual void PerformPartialAttack(Attack attack, Enum attackType)
    {
    }
    
    /// <summary>
    /// Gets the ideal direction for a given attack.
    /// </summary>
    /// <param name="attackDirection">The attack direction info.</param>
    /// <param name="attackerPosition">Position of the attacker.</param>
    /// <param name="victimPosition">Position of the victim.</param>
    /// <returns>The vector3 that represents this direction.</returns>
    protected TopDown2DVector GetIdealDirectionForAttackDirection(
        AttackDirection attackDirection,
        TopDown2DVector attackerPosition,
        TopDown2DVector victimPosition)
    {
        // The Force direction is always the force that you'd expect based on the position of the two things.
        TopDown2DVector normalForceDirection = victimPosition - attackerPosition;

        // Example AllAround: attacker (0,0) and victim (3,4) give (3,4) pitched up 45 degrees,
        // then normalized.
        TopDown2DVector ret = TopDown2DVector.Zero;
        switch (attackDirection)
        {
            case AttackDirection.AllAround:
                ret = normalForceDirection;

                // Apply a constant upwards pitch to any directions.
                ret.PitchUp(45f);
                break;
            case AttackDirection.AngledUp:

                // Force direction is just up, but based on the direction the fighter is facing.
                ret = new TopDown2DVector(this.BipedController.MoveDirection);

                // Apply a constant upwards pitch to "up" directions.
                ret.PitchUp(65f);
                break;
            case AttackDirection.Forward:

                // AngledUp and Forward start from the controller's move direction rather than the
                // positions.
                ret = new TopDown2DVector(this.BipedController.MoveDirection);

                // Apply a constant upwards pitch to "up" directions.
                ret.PitchUp(45f);
                break;
            case AttackDirection.StraightDown:

                // Force direction is just straight down
                ret = new TopDown2DVector(Vector2.zero, -1f);
                break;
            case AttackDirection.StraightUp:

                // Force direction is just straight up
                ret = TopDown2DVector.Up;
                break;
            default:

                // Fall back on a the normal force direction.
                ret = normalForceDirection;
                break;
        }

        // The result is normalized so callers multiply by force directly.
        ret.Normalize();
        return ret;
    }

    protected virtual float GetCurrentAttackDuration()
    {
        // -1 means no current attack; ThreePartDash starts no timer for a negative value.
        return this.CurrentAttack != null ? this.CurrentAttack.AttackDuration : -1.0f;
    }

    protected virtual bool CanPlayHitReaction(DamageInfo.HitReaction hitReaction)
    {
        // None never plays.
        if (hitReaction == DamageInfo.HitReaction.None)
        {
            return false;
        }

        // allowedHitReactions is a flag mask and the default of all bits set allows every
        // reaction.
        bool canPlayHitReaction = (this.allowedHitReactions & hitReaction) != 0;
        if (!canPlayHitReaction)
        {
            return false;
        }

        // Flags for whether or not a character is currently knockback-able.
        if (this.currentHitReaction == DamageInfo.HitReaction.Knockback ||
             this.currentHitReaction == DamageInfo.HitReaction.Stun)
        {
            // During a knockback or stun only another Knockback can interrupt; for example a
            // Flinch during Stun is refused.
            if (hitReaction != DamageInfo.HitReaction.Knockback)
            {
                return false;
            }
        }
       
        return true;
    }

    protected void PerformRecoilFromDeniedDamage(Damage damage, WorldObject victim)
    {

        // If we hit something with a melee with solid collider, apply a small recoil downwards.
        // This is heuristic for when we hit an invulnerable blocking object (i.e. a shell).
        if (damage.Info.Method == DamageInfo.DamageMethod.Melee && damage.HitCollider != null && !damage.HitCollider.isTrigger && this.TimeSinces[TimeSince.RecoilApplied] > 0.25f)
        {
            // One coroutine per fixed step applies every recoil gathered before it runs.
            if (this.attackRecoilCoroutine == null)
                this.attackRecoilCoroutine = StartCoroutine(this.ApplyRecoilAtEndOfFixedUpdate());

            // Force is reversed and doubled: direction (1,0) with Force 5 gives (-10,0).
            Vector2 recoilDamageForce = -damage.Direction.GameSpaceXY * damage.Force * 2f;
            // The 0.25 second check only resets when the coroutine runs, so several denials in one
            // step all add forces.
            this.cachedRecoilForces.Add(recoilDamageForce);
        }
    }

    protected void UpdateMoveAndFaceDirections(MoveStyle moveStyle)
    {
        // Thin wrapper giving states one entry point for direction updates.
        this.ApplyMoveAndFaceDirection(moveStyle);
    }

    protected void SetTouchDamageEnabled(bool wantsToEnable)
    {
        var bodyColliders = this.GetBodyColliders();
        foreach (var collider2D in bodyColliders)
        {
            TouchDamageCollider touchDamageCollider = collider2D.GetComponent<TouchDamageCollider>();
            if (touchDamageCollider != null)
            {
                // Only body colliders carrying a TouchDamageCollider are toggled.
                touchDamageCollider.enabled = wantsToEnable;
            }
        }
    }

    protected override void OnSurfaceChanged(object sender, BaseController2D.SurfaceChangedEventArgs e)
    {
        base.OnSurfaceChanged(sender, e);

        // Leaving deep water is reported before pit handling.
        if (e.OldSurfaceID == SurfaceID.WaterDeep)
        {
            this.SendMsg(new Messages.ExitedDeepLiquid());
        }

        bool isInAir = this.canFallIntoPits && e.NewSurfaceID == SurfaceID.Pit;
        // Entering a pit surface starts attraction and leaving one stops it; IsAttractingToPit
        // keeps this from subscribing twice.
        if (isInAir && !this.IsAttractingToPit)
        {
            this.StartPitAttraction();
        }
        else if (!isInAir && this.IsAttractingToPit)
        {
            this.StopPitAttraction();
        }

        // Hovering fighters do not enter deep liquid.
        if (!this.BipedController.IsHovering && e.NewSurfaceID == SurfaceID.WaterDeep)
        {
            this.SendMsg(new Messages.EnteredDeepLiquid());
        }
    }

    #endregion // Protected Methods
    
    private void DropLoot()
    {
        LootDropper lootDropper = this.GetComponent<LootDropper>();
        // hasDroppedLoot makes this one-shot; the Died handler and OnDying both call it.
        if (lootDropper != null && !hasDroppedLoot)
        {
            lootDropper.DropLoot(this.CenterOfMassNode, null, new FloatBounds(150, 200));
            hasDroppedLoot = true;
        }
    }

    #region Private Methods

    /// <summary>
    /// Sets up the health.
    /// </summary>
    private void InitializeHealth()
    {
        // Without a health config no HealthUser is created.
        if (healthConfig != null)
        {
            this.HealthUser = HealthUser.CreateComponent(this, healthConfig);
        }
    }

    #region Direction

    private void ApplyMoveAndFaceDirection(MoveStyle moveStyle)
    {
        // Certain cases to set facing - do these first
        switch (moveStyle)
        {
            case MoveStyle.DontUpdate:
                // Desired directions are pinned to the current ones.
                this.BipedController.DesiredBiped2d.FaceDirection = this.Root.FaceDirection;
                this.BipedController.DesiredBiped2d.MoveDirection = this.BipedController.MoveDirection;
                break;
            case MoveStyle.DirectControl:

                // always move in direction fighter wants to move
                if (this.WantsTo.MoveDirection != Vector2.zero)
                {
                    // Zero input directions are ignored, so the last desired direction stays in
                    // place.
                    this.BipedController.DesiredBiped2d.MoveDirection = this.WantsTo.MoveDirection;
                }
                if (this.WantsTo.FaceDirection != Vector2.zero)
                {
                    this.BipedController.DesiredBiped2d.FaceDirection = this.WantsTo.FaceDirection;
                }
                break;
            case MoveStyle.FaceInMoveDirection:

                // if the fighter wants to move, move and face that way
                if (this.WantsTo.MoveDirection != Vector2.zero)
                {
                    // Facing follows movement only when there is a move direction.
                    this.BipedController.DesiredBiped2d.MoveDirection = this.WantsTo.MoveDirection;
                    this.BipedController.DesiredBiped2d.FaceDirection = this.WantsTo.MoveDirection;
                }
                break;
            case MoveStyle.MoveInFaceDirection:

                // always move and face in direction fighter wants to face
                if (this.WantsTo.FaceDirection != Vector2.zero)
                {
                    // Movement follows the facing input, keeping both aligned.
                    this.BipedController.DesiredBiped2d.MoveDirection = this.WantsTo.FaceDirection;
                    this.BipedController.DesiredBiped2d.FaceDirection = this.WantsTo.FaceDirection;
                }
                break;
            case MoveStyle.LockFeet:

                // always face the way the fighter is facing, but don't move
                this.BipedController.DesiredBiped2d.MoveScale = 0.0f;
                // Feet stay planted while facing follows input.
                this.BipedController.DesiredBiped2d.FaceDirection = this.WantsTo.FaceDirection;
                break;
            case MoveStyle.LockFace:

                // always move in the direction, but never face that way (used for recoils, etc)
                if (this.WantsTo.MoveDirection != Vector2.zero)
                {
                    // Facing is left untouched.
                    this.BipedController.DesiredBiped2d.MoveDirection = this.WantsTo.MoveDirection;
                }
                break;
            case MoveStyle.ZTarget:

                // Find the closest target, and move/face in that direction
                BrainHumanHero heroBrain = this.Brain as BrainHumanHero;

                // Faces the nearest target found by the hero brain while movement follows input;
                // with no target nothing changes.
                var target = heroBrain.FindNearestTarget();
                if (target != null)
                {
                    this.BipedController.DesiredBiped2d.MoveDirection = this.WantsTo.MoveDirection;

                    // Offset from this fighter to the target in XY, normalized into the facing.
                    Vector2 targetPos = (Vector2)target.transform.position - (Vector2)this.transform.position;
                    this.BipedController.DesiredBiped2d.FaceDirection = targetPos.normalized;
                }
                break;
            default:
                break;
        }
    }

    #endregion // Direction

    #region Attack

    private void InitAttack(Attack attack)
    {
        // Partial attacks are initialized by InitPartialAttack instead.
        if (attack.IsPartial)
        {
            return;
        }

        // If the previous attack wasn't a chain attack, kill it.
        var prevAttackType = this.CurrentAttackType;
        // Copied before CleanUpAttack because CleanUpAttack sets the field to null.
        var nextAttackType = this.nextAttackType;
        var isAttackTypeSame  = nextAttackType.Equals(prevAttackType);
        // A different type reports the previous one completed; a chained link of the same type
        // reports nothing.
        if (prevAttackType != null && !isAttackTypeSame)
        {
            this.NotificationListeners.SendMessageToAll(new Notify.AttackCompleted()
            {
                AttackType = prevAttackType
            });
        }
        // Runs for chains too, so the previous link's windows and collision end before the next
        // begins.
        this.CleanUpAttack();

        this.CurrentAttack = attack;
        this.CurrentAttackType = nextAttackType;
        
        // Start is reported only when the type changes, so listeners see one start and one
        // completion per run of a type.
        if (!isAttackTypeSame)
        {
            this.NotificationListeners.SendMessageToAll(new Notify.AttackStarted()
            {
                AttackType = this.CurrentAttackType
            });
        }

        // Window timers are measured from this moment.
        this.StartAttackEventWindows(this.CurrentAttack);
    }

    private void InitChainedAttack()
    {
        // Without a chained attack the current attack simply carries on.
        if (this.CurrentAttack.ChainedAttack == null)
        {
            return;
        }

        // Setting the type equal to the current one makes InitAttack treat the link as a
        // continuation and send no notifications.
        this.nextAttackType = this.CurrentAttackType;
        this.InitAttack(this.CurrentAttack.ChainedAttack);
    }

    private void SkipChainedAttack()
    {
        // Advances one link without InitAttack, so this link's windows never start.
        this.CurrentAttack = this.CurrentAttack.ChainedAttack;
    }

    /// <summary>
    /// Determines if the current attack has an animation, and plays that animation.
    /// </summary>
    /// <returns>True if the animation was played.</returns>
    private bool PlayCurrentAttackAnimation(float offsetPercent = Single.NegativeInfinity)
    {
        // False when the attack has no animation; warm-up and stop states use it to skip ahead.
        if (this.HasAnim(this.CurrentAttack.AnimationEnum))
        {
            this.PlayAnim(this.CurrentAttack.AnimationEnum, offsetPercent);
            return true;
        }

        return false;
    }

    private bool PlayCurrentAttackMoveAnimation(float offsetPercent = Single.NegativeInfinity)
    {
        if (this.HasAnim(this.CurrentAttack.AnimationEnumMove))
        {
            this.PlayAnim(this.CurrentAttack.AnimationEnumMove, offsetPercent);
            return true;
        }

        return false;
    }

    private void CleanUpAttack()
    {
        // Destroys the hitbox before clearing windows, so no collision outlives its attack.
        this.EndAttackCollision();

        this.ClearAttackEventWindows();
        this.CurrentAttack = null;
        this.CurrentAttackType = null;
        // Queued presses do not carry over to the next attack.
        this.queuedAttackType = null;
        this.nextAttackType = null;
        this.hasHitSomethingDuringAttack = false;
    }

    private void StartAttackEventWindows(Attack attack)
    {
        AttackWindow[] attackEventWindows = attack.AttackEventWindows;
        for (int i = 0; i < attackEventWindows.Length; i++)
        {
            float startDelay = attackEventWindows[i].StartTime;
            // Both timers start now, so EndTime is measured from the attack's start; StartTime 0.2
            // and EndTime 0.5 keep the window open from 0.2 to 0.5 seconds.
            float windowDuration = attackEventWindows[i].EndTime;

            // Only set windows that actually have a start time
            if (startDelay >= 0.0f)
            {
                // A negative time starts no timer, leaving that side of the window unchanged.
                this.attackWindowStartTimers.StartTimer(i.ToString(), startDelay);
            }
            
            // Only set windows that actually have an end time
            if (windowDuration >= 0.0f)
            {
                this.attackWindowEndTimers.StartTimer(i.ToString(), windowDuration);
            }
        }
    }

    private void ClearAttackEventWindows()
    {
        // Stopping timers and clearing flags together keeps pending completions from reopening a
        // window.
        this.attackWindowStartTimers.StopAllTimers();
        this.attackWindowEndTimers.StopAllTimers();

        for (int i = 0; i < this.isAttackWindowEnabled.Length; i++)
        {
            this.isAttackWindowEnabled[i] = false;
        }
    }
    
    private void StartAttackCollision()
    {
        // Without a current attack there is nothing to spawn.
        if (this.CurrentAttack == null)
        {    
            return;
        }
        
        // A second opening while a hitbox exists is ignored.
        if (this.currentAttackCollision != null)
        {
            // Not spawning dupes, dude.
            return;
        }

        GameObject newAttackCollisionGO = (GameObject)Instantiate(this.CurrentAttack.AttackCollisionPrefab);
        Node attackCollisionNode = this.Root.FindNodeByID(this.CurrentAttack.AttackCollisionNodeID);
        // SetParent with false keeps the prefab's local transform values relative to the attack
        // node.
        newAttackCollisionGO.transform.SetParent(attackCollisionNode.transform, false);
        var newAttackCollision = newAttackCollisionGO.GetComponent<AttackCollision>();

        // OnAttackCollisionHit receives this hitbox's hits.
        newAttackCollision.Hit += this.OnAttackCollisionHit;
        newAttackCollision.enabled = true;

        this.currentAttackCollision = newAttackCollisionGO;
    }

    /// <summary>
    /// Apply blending direction updates to the current attack collision's transform.
    /// This allows the attack collision to appear to be submerged and emerge into the world naturally.
    /// </summary>
    private void UpdateAttackCollision()
    {
        if (this.currentAttackCollision != null)
        {
            // Rotation follows the facing blend so the hitbox lines up with the sprite.
            BlendDirection blendDirection = this.CurrentFacingBlend;
            switch (this.FacingBlendType)
            {
                case BlendDirectionStyle.One:
                    break;
                case BlendDirectionStyle.Two:
                    // Two-way blending mirrors the hitbox with a 180 degree turn about Y when not
                    // facing right.
                    this.currentAttackCollision.transform.rotation = blendDirection == BlendDirection.Right
                        ? Quaternion.identity
                        : Quaternion.AngleAxis(180f, Vector3.up);
                    break;
                case BlendDirectionStyle.Eight:
                    // Eight-way blending rotates about Z by the heading of the blend value.
                    var octant = Quaternion.AngleAxis(
                        Vector2Utilities.GetHeadingFromDirection(blendDirection.BlendValue), Vector3.forward);
                    this.currentAttackCollision.transform.rotation = octant;
                    break;
                default:
                    // Any other blend style throws, stopping attack collision updates.
                    throw new Exception("Unhandled case reached when updating a Fighter's AttackCollision!");
            }
        }
    }

    private void EndAttackCollision()
    {
        if (this.currentAttackCollision != null)
        {
            // Destroy takes effect at the end of the frame; the field is cleared now so a new
            // hitbox can be spawned.
            Destroy(this.currentAttackCollision);
            this.currentAttackCollision = null;
        }
    }

    private void OnAttackCollisionHit(object sender, AttackCollision.HitEventArgs eventArgs)
    {
        var hitObject = eventArgs.HitObject;
        // Hits without an object are ignored and do not count toward the queue windows.
        if (hitObject == null)
        {
            return;
        }

        // Any hit, on anything, switches the queue windows.
        this.hasHitSomethingDuringAttack = true;

        // Uses the hit's XY with this fighter's own height.
        TopDown2DVector location = new TopDown2DVector(eventArgs.Position, Root.TopDownPosition.GameHeight);

        var hitCollider = eventArgs.HitCollider;
        bool isSolidHit = !hitCollider.isTrigger;
        // Generic hit FX for every solid hit; effective or non-effective FX are added depending on
        // the victim.
        if (isSolidHit && this.CurrentAttack.HitFX != null)
        {
            WorldObject.Spawn2D(this.CurrentAttack.HitFX, location);
        }

        var victimHealthUser = hitObject.GetComponent<HealthUser>();
        if (victimHealthUser == null)
        {
            // If this isn't healthy, use the non-effective version.
            if (isSolidHit && this.CurrentAttack.HitFXNonEffective != null)
            {
                // Objects without health get the non-effective FX here, since no damage
                // notification follows for them.
                WorldObject.Spawn2D(this.CurrentAttack.HitFXNonEffective, location);
            }
        }
        else
        {
            TopDown2DVector directionForAttack = this.GetIdealDirectionForAttackDirection(
                this.CurrentAttack.AttackDirection,
                this.Root.TopDownPosition,
                hitObject.Root.TopDownPosition);

            // Damage carries this fighter as owner and the hit collider, which DamageAccepted and
            // DamageDenied use for solid-hit checks.
            Damage damage = new Damage(this.CurrentAttack.DamageInfo, location, directionForAttack, new DamageOwner(this), eventArgs.HitCollider, 1f, default(Vector2));
            victimHealthUser.Health.TakeDamage(damage);
        }
    }

    private void UpdateAttackSpeed()
    {
        Vector2 absoluteThrottleDirection = Vector2.zero;
        // Modes other than the two listed leave the direction zero, giving a dot of 0.
        switch (this.CurrentAttack.MoveMode)
        {
            case Attack.MovementMode.MoveInFaceDir:
                absoluteThrottleDirection = this.WantsTo.FaceDirection * this.WantsTo.FaceThrottle;
                break;
            case Attack.MovementMode.MoveInMoveDir:
                absoluteThrottleDirection = this.WantsTo.MoveDirection * this.WantsTo.MoveThrottle;
                break;
        }
        float dot = Vector2.Dot(absoluteThrottleDirection, this.BipedController.DesiredBiped2d.MoveDirection);
        // Example MoveInMoveDir: move (1,0) at throttle 0.8 against desired (0.6,0.8) gives 0.48;
        // a negative dot clamps to 0.
        dot = Mathf.Clamp01(dot);

        // Attacks that are not move-throttled always move at full scale before buffs.
        float moveThrottle = this.CurrentAttack.IsMoveThrottled ? dot : 1.0f;
        moveThrottle = this.ApplySpeedBuffsToThrottle(moveThrottle);
        this.BipedController.DesiredBiped2d.MoveScale = moveThrottle;
    }

    #endregion // Attack

    #region Hit
    
    private void ApplyHitImpulseFromDamage(Damage damage)
    {
        // Impulse strength is the damage's force, pushed along the move direction derived from the
        // damage.
        float hitImpulseAsForce = damage.Force;
        GetResponseDirectionsFromDamage(damage, out var directionIAmFacing, out var directionIAmMoving);

        // Ignore the knockback impulse if:
        // 1) The damage had a knockback reaction
        // 2) We can play the knockback reaction
        if (damage.Info.Reaction == DamageInfo.HitReaction.Knockback)
        {
            // Skipped when a knockback reaction will play, since HitKnockback launches with its
            // own force.
            if (this.CanPlayHitReaction(damage.Info.Reaction))
            {
                return;
            }
        }

        // Reduce/eliminate Xform force from knockback if mid-air, since this might lead to crazy
        // hitbox situations. Also reduce regardlessly when already knocked back, for similar reasons.
        if (this.currentHitReaction == DamageInfo.HitReaction.Knockback && this.BipedController.IsTouchingGround)
        {
            // While already knocked back, force 10 becomes 8 on the ground and 2.5 in the air.
            hitImpulseAsForce *= 0.8f;
        }
        else if (this.currentHitReaction == DamageInfo.HitReaction.Knockback)
        {
            hitImpulseAsForce *= 0.25f;
        }

        // Applied along the move direction from GetResponseDirectionsFromDamage.
        BipedController.ApplyForce(directionIAmMoving * hitImpulseAsForce);
    }

    private void GetResponseDirectionsFromDamage(
        Damage damage,
        out Vector2 faceDirection,
        out Vector2 moveDirection)
    {
        Vector2 moveIntoDirection = damage.Direction.GameSpaceXY.normalized;
        // Example: damage XY (0,-3) faces (0,1) and moves (0,-1); a purely vertical direction
        // faces opposite the root's facing and moves that same way.
        faceDirection = moveIntoDirection != Vector2.zero ? -moveIntoDirection : -this.Root.FaceDirection;
        moveDirection = moveIntoDirection != Vector2.zero ? moveIntoDirection : faceDirection;
    }
    #endregion

    private void UpdateResetLocation()
    {
        // Only recorded while grounded and not riding another object.
        if (!this.BipedController.IsGrounded || this.BipedController.InheritedMovementObject != null)
        {
            return;
        }

        var topDownPosition = this.Root.TopDownPosition;
        var containingRoom = this.GetContainingRoom();
        // Without a containing room nothing is recorded.
        if (containingRoom == null)
        {
            return;
        }

        // Snaps to the center of the tile under the fighter, so a reset lands mid-tile.
        var pos = containingRoom
            .GetCenterOfTileAtWorldPosition(topDownPosition.GameSpaceXY);

        // IMPORTANT - need to ignore pit surface, otherwise we won't be able to send Fighter
        // back from pit.
        var checkTopDownPosition = new TopDown2DVector(pos);
        SurfaceManager surfaceManager = Singleton<SurfaceManager>.Instance;
        GameObject surfaceGameObject;
        SurfaceID surfaceID = surfaceManager.GetSurfaceBelowPosition(checkTopDownPosition, out surfaceGameObject);
        // Hazardous surfaces are never recorded as reset points.
        switch (surfaceID)
        {
            case SurfaceID.Pit:
            case SurfaceID.MuckDeep:
            case SurfaceID.WaterDeep:
            case SurfaceID.Quicksand:
                return;
        }

        // Try to filter out Platform Boxes that would be loaded onto a new active
        // connection we're not on - this would conflict with isOnValidSurface data.
        if (surfaceGameObject != null)
        {
            // Platforms and attractors are skipped so a reset does not land on something that
            // moves.
            bool canIgnorePosition = surfaceGameObject.HasComponent<PlatformController2D>()
                                     || surfaceGameObject.HasComponent<Controller2DAttractor>();
            if (canIgnorePosition)
            {
                return;
            }
        }

        this.resetLocation = checkTopDownPosition;
        // Keeps the fighter's current height rather than the tile center's.
        this.resetLocation.GameHeight = this.Root.TopDownPosition.GameHeight;
    }

    #region Pit Fall

    private void StartPitAttraction()
    {
        // Clears driving velocity, then subscribes so every post-movement fixed update sends
        // TouchingPit.
        this.BipedController.ClearDrivingVelocity();
        this.BipedController.PostMovementFixedUpdate += this.UpdatePitAttraction;
        this.IsAttractingToPit = true;
    }

    private void UpdatePitAttraction()
    {
        // Routed through the state machine so PitFall can ignore it.
        this.SendMsg(new Messages.TouchingPit());
    }

    private void StopPitAttraction()
    {
        this.IsAttractingToPit = false;
        // Unsubscribes and zeroes the pull so no leftover force remains.
        this.BipedController.PostMovementFixedUpdate -= this.UpdatePitAttraction;
        this.BipedController.SetAdditionalMovement(AdditionalMovementIDs.FighterPitAttraction, Vector2.zero);
    }
    #endregion

    private float ApplySpeedBuffsToThrottle(float moveThrottle)
    {
        // Apply buff/debuffs to speed.
        if (this.BuffUser != null)
        {
            StatDescriptor statDescriptor = new StatDescriptor()
            {
                StatType = StatType.MoveSpeed,
            };
            // Example: throttle 1 with a 20 percent slow gives 0.8, under ApplyBuffsToStat's
            // rules.
            moveThrottle = this.BuffUser.ApplyBuffsToStat(statDescriptor, moveThrottle);
        }
        return moveThrottle;
    }

    #region Recoil

    private IEnumerator ApplyRecoilAtEndOfFixedUpdate()
    {
        // Resumes after the physics step, so all recoils gathered that step are summed.
        yield return new WaitForFixedUpdate();

        Vector2 recoilForce = Vector2.zero;

        for (int i = 0; i < this.cachedRecoilForces.Count; i++)
        {
            recoilForce += this.cachedRecoilForces[i];
        }

        // Cleared before applying so forces added later start a new batch.
        this.cachedRecoilForces.Clear();

        this.BipedController.ApplyForce(recoilForce);

        // Clearing the handle lets the next denial start a new coroutine.
        this.attackRecoilCoroutine = null;

        // Restarts the 0.25 second gate in PerformRecoilFromDeniedDamage.
        this.TimeSinces[TimeSince.RecoilApplied] = 0;
    }

    #endregion
    #endregion // Private Methods
}
