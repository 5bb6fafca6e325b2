/*
 * Runs the ScorpioTitan boss through stages. The stage is 0 before initialization and 1 after
 * InitializationCompleted. It becomes 2 when damage drops health to half or below, and 3 once the
 * enrage goal built for stage 2 completes. Stages 1 and 3 build a round of moves between the
 * encounter's four corners, and stage 2 builds a single enrage action. Two timers run beside the
 * goal list: one alternates Ranged1 and Ranged2 partial attacks, and the other triggers a pincer
 * attack and is restarted after each pincer attack finishes. When goals complete or are requested,
 * a quicksand attack goal is added if needed.
 */
using UnityEngine;

using MelbeTiaGames;
using MelbeTiaGames.Tools;

using MelbeTiaGames.StateMachine;
using StateMachine = MelbeTiaGames.StateMachine.StateMachine;

/// <summary>
/// AI for the ScorpioTitan boss.
/// </summary>
public class BrainAIScorpioTitan : BrainAIFighter
{
    /// <summary>
    /// Keys compared with TimerCompleted.TimerId. TryToPartialAttack runs on the brain's Timers,
    /// and PlayerInPincerArea runs on pincerDetectionTimerSet.
    /// </summary>
    protected static class TimerIDs
    {
        public const string TryToPartialAttack = "TryToAttack";
        public const string PlayerInPincerArea = "PlayerInPincerArea";
    }

    protected static class TimeSince
    {
        /// <summary>
        /// Key into TimeSinces. The SetEngaged handler resets it to 0 whenever the titan becomes
        /// engaged.
        /// </summary>
        public const string LastEngaged = "LastEngaged";
    }

    /// <summary>
    /// Lets ForceQuicksandPitAttackIfNeeded find a quicksand goal that is already queued, so it
    /// does not add a second one.
    /// </summary>
    private const string QuicksandAttackGoalID = "QuicksandAttack";
    private int stage = 0;
    /// <summary>
    /// Holds the stage-2 goal so that GoalCompleted can recognise it by reference and advance to
    /// stage 3. It is null at all other times.
    /// </summary>
    private Goal enrageGoal = null;
    /// <summary>
    /// Last partial attack type chosen by the TryToPartialAttack timer. It is null until the timer
    /// first fires, and that first firing picks Ranged1.
    /// </summary>
    private System.Enum prevPartialAttack;

    /// <summary>
    /// Kept apart from Timers because it advances only when the Normal Update handler ticks it.
    /// </summary>
    private TimerSet pincerDetectionTimerSet;

    /// <summary>
    /// Initialize override.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        // Created here, before LateInitialize starts its first timer on it.
        this.pincerDetectionTimerSet = new TimerSet( this );
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        var scorpioTitan = (ScorpioTitan)this.ControlledObject;
        // Registers the brain with the pincers, so their AttackFinished notify reaches the Normal
        // handler, which restarts the pincer timer.
        scorpioTitan.Pincers.NotificationListeners.AddListener( this );

        this.SetPincerAttackTimer();
    }

    private void SetPincerAttackTimer()
    {
        // The set only advances during ticks while the titan is alive and engaged, so this 4
        // counts only that time.
        float delay = 4f;
        this.pincerDetectionTimerSet.StartTimer( TimerIDs.PlayerInPincerArea, delay );
    }

    private Goal BuildGoalForCurrentStage()
    {
        return this.BuildGoalForStage( this.stage );
    }

    /// <summary>
    /// The parameter shadows the stage field.
    /// </summary>
    private Goal BuildGoalForStage( int stage )
    {
        var scorpioTitan = (ScorpioTitan)this.ControlledObject;

        switch ( stage )
        {
        case 1:
        case 3:
            // Stage 3 reuses the stage-1 round. The round has only moves and waits of 2; the
            // attacks come from the timers and from the quicksand goal.
            var attackRound = new GoalDynamic( this );

            // top right first
            attackRound.QueueTask( new TaskNavToDestination( scorpioTitan.ScorpioTitanBossEncounter.NavPositionTopRight, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 2f ) );

            // top left second
            attackRound.QueueTask( new TaskNavToDestination( scorpioTitan.ScorpioTitanBossEncounter.NavPositionTopLeft, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 2f ) );

            // bottom right third
            attackRound.QueueTask( new TaskNavToDestination( scorpioTitan.ScorpioTitanBossEncounter.NavPositionBottomRight, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 2f ) );

            // bottom left fourth
            attackRound.QueueTask( new TaskNavToDestination( scorpioTitan.ScorpioTitanBossEncounter.NavPositionBottomLeft, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 2f ) );

            return attackRound;

        // Stage 2 is a single custom action pairing Boss.Messages.Enrage with
        // Boss.Notify.EnrageMomentComplete.
        case 2:
            GoalDynamic enrageRound = new GoalDynamic( this );
            enrageRound.QueueTask( new TaskCustomAction<Boss.Messages.Enrage, Boss.Notify.EnrageMomentComplete>() );
            return enrageRound;

        default:
            // Stage 0 and any other unlisted value yield null.
            return null;
        }
    }

    /// <summary>
    /// Forces the quicksand pit attack to occur if too few quicksand pits remain.
    /// </summary>
    private void ForceQuicksandPitAttackIfNeeded()
    {
        var scorpioTitan = (ScorpioTitan)this.ControlledObject;

        // All three conditions must hold: more than 15 since the last engagement, no involuntary
        // state, and too few quicksand pits.
        if ( this.TimeSinces[TimeSince.LastEngaged] > 15f
             && !scorpioTitan.IsInInvoluntaryState
             && scorpioTitan.IsNumQuicksandPitsTooLow )
        {
            // See if we already have queued up a quicksand pit goal

            foreach ( Goal goal in this.Goals )
            {
                // Returning early keeps at most one goal with this ID in the list.
                if ( goal is GoalDynamic && ( (GoalDynamic)goal ).ID == QuicksandAttackGoalID )
                {
                    return;
                }
            }

            // No quicksand pit goals were found, and we need one, so create new one
            var quicksandGoal = new GoalDynamic( this, QuicksandAttackGoalID );

            // One Special1 per missing pit. For example, 3 missing pits give three attacks. With 0
            // missing, the goal is still pushed but has no tasks.
            for ( var quicksandGoalsNeeded = scorpioTitan.NumQuicksandPitsMissing; quicksandGoalsNeeded > 0; quicksandGoalsNeeded-- )
            {
                quicksandGoal.QueueTask( new TaskAttack( Fighter.AttackType.Special1 ) );
            }

            // The goal is pushed directly rather than passed through TryAddGoal.
            this.Goals.Push( quicksandGoal );

            // Reset the brain's logic so it will realize the quicksand pits goal has been queued
            this.SendMsg( new BrainAIFighter.Messages.ForgetCurrentGoal() );
        }
    }

    protected class BrainAIScorpioTitanStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        /// ----------------------------------------------------------------
        /// <summary>
        /// Handles the goal completed message.  When the enrage goal finishes, the
        /// ScorpioTitan moves to stage 3.
        /// </summary>
        /// <param name="instance">Instance.</param>
        /// <param name="msg">Message.</param>
        /// ----------------------------------------------------------------
        private static void Handle( StateMachine.Instance instance, BrainAIFighter.Notify.GoalCompleted msg )
        {
            BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;

            // This is a reference comparison with the goal recorded when stage 2 started.
            if ( msg.Goal == ai.enrageGoal )
            {
                ai.stage = 3;
                ai.enrageGoal = null;
            }

            // The quicksand check runs before the message is forwarded to the next handler.
            ai.ForceQuicksandPitAttackIfNeeded();

            StateNextHandler( instance, ref msg );
        }

        private static void Handle( StateMachine.Instance instance, BrainAIFighter.Messages.SetEngaged msg )
        {
            StateNextHandler( instance, ref msg );

            // Only becoming engaged resets the counter. While disengaged it keeps growing toward
            // the 15 threshold.
            if ( msg.Engaged )
            {
                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;
                ai.TimeSinces[TimeSince.LastEngaged] = 0f; // Reset the last engaged counter.
            }
        }

        protected class Initialize : Brain.BrainStateMachine.Initialize
        {
            private static void Handle( StateMachine.Instance instance, CommonMessages.InitializationCompleted msg )
            {
                // The message is forwarded first, then the stage becomes 1.
                StateNextHandler( instance, ref msg );

                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;

                ai.stage = 1;
            }
        }

        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
            private static void Enter( StateMachine.Instance instance )
            {
                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;

                // Every entry into Normal restarts this countdown at 6. After the first firing,
                // the TimerCompleted handler repeats it every 4.
                ai.Timers.StartTimer( TimerIDs.TryToPartialAttack, 6f ); // Start this timer any time we enter Normal state
            }

            private static void Handle( StateMachine.Instance instance, Brain.Messages.Update msg )
            {
                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;
                var scorpioTitan = (ScorpioTitan)ai.ControlledObject;

                // Pincer countdown time passes only while the titan is alive and engaged.
                if ( !scorpioTitan.IsDead && ai.IsEngaged )
                {
                    ai.pincerDetectionTimerSet.Update( Time.deltaTime );
                }

                StateNextHandler( instance, ref msg );
            }

            /// <summary>
            /// Handle new goals - this controls what kind of goals get added into the that list
            /// - took this up because when we are listening on DamageReceived we will want to
            ///    try to add a goal beyond being able to finish one out
            /// </summary>
            /// <param name="instance">Instance.</param>
            /// <param name="msg">Message.</param>
            private static void Handle( StateMachine.Instance instance, BrainAIFighter.Messages.AddGoals msg )
            {
                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;

                // A stage goal is built only when the goal list is empty.
                if ( ai.Goals.Count == 0 )
                {
                    Goal next = ai.BuildGoalForCurrentStage();
                    bool addedGoal = ai.TryAddGoal( next );

                    // The enrage goal is recorded only if TryAddGoal reports that it was added.
                    if ( addedGoal && ai.stage == 2 )
                    {
                        ai.enrageGoal = next;
                    }
                }

                // This check runs even when no stage goal was added.
                ai.ForceQuicksandPitAttackIfNeeded();
            }

            private static void Handle( StateMachine.Instance instance, Fighter.Notify.AttackCompleted msg )
            {
                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;
                var scorpioTitan = (ScorpioTitan)ai.ControlledObject;

                // Clears the attack request after any attack completes, so the attack set by the
                // timer is not repeated.
                scorpioTitan.WantsTo.Attack = false;
            }

            private static void Handle( StateMachine.Instance instance, ScorpioTitanPincers.Notify.AttackFinished notify )
            {
                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;

                // Each finished pincer attack starts a new 4 countdown.
                ai.SetPincerAttackTimer();
            }

            private static void Handle( StateMachine.Instance instance, CommonMessages.TimerCompleted msg )
            {
                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;
                var scorpioTitan = (ScorpioTitan)ai.ControlledObject;

                // Trace: the first firing has prevPartialAttack null, so it picks Ranged1; the
                // second picks Ranged2; the third sees Ranged2 and picks Ranged1 again.
                if ( msg.TimerId == TimerIDs.TryToPartialAttack )
                {
                    // Set brain to attack.
                    if ( ai.prevPartialAttack != null && ai.prevPartialAttack.Equals( Fighter.AttackType.Ranged1 ) )
                    {
                        scorpioTitan.WantsTo.Attack = true;
                        scorpioTitan.WantsTo.AttackType = Fighter.AttackType.Ranged2;
                    }
                    else
                    {
                        scorpioTitan.WantsTo.Attack = true;
                        scorpioTitan.WantsTo.AttackType = Fighter.AttackType.Ranged1;
                    }

                    ai.prevPartialAttack = scorpioTitan.WantsTo.AttackType;

                    ai.Timers.StartTimer( TimerIDs.TryToPartialAttack, 4f ); // try to attack again in 4s.
                }

                // This is a separate check, not an else branch, so each timer ID is handled on its
                // own.
                if ( msg.TimerId == TimerIDs.PlayerInPincerArea )
                {
                    // The pincer timer is not restarted here; that waits for the pincers'
                    // AttackFinished notify.
                    scorpioTitan.Pincers.SendMsg( new ScorpioTitanPincers.Messages.PerformAttack() );
                }
            }

            /// <summary>
            /// Handle the message sent when the scorpioTitan takes damage and potentially go into phase 2.
            /// </summary>
            /// <param name="instance">Instance.</param>
            /// <param name="msg">Message.</param>
            private static void Handle( StateMachine.Instance instance, Health.Notify.DamageReceived msg )
            {
                BrainAIScorpioTitan ai = (BrainAIScorpioTitan)instance.User;
                var scorpioTitan = (ScorpioTitan)ai.ControlledObject;

                // Only stage 1 can switch, so damage in stage 0 or 3 does not start the enrage.
                if ( scorpioTitan.CurrentHealthPercentage <= 0.5f && scorpioTitan.DEBUGIsPhase2Allowed && ai.stage == 1 )
                {
                    ai.stage = 2;
                    Goal enrage = ai.BuildGoalForCurrentStage();
                    // The enrage goal is pushed directly and recorded for GoalCompleted, and
                    // Enrage is also sent to the titan right away.
                    ai.Goals.Push( enrage );
                    ai.enrageGoal = enrage;
                    scorpioTitan.SendMsg( new Boss.Messages.Enrage() );
                }
            }
        }
    }
}
