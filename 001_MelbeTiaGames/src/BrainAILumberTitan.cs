/*
 * Drives the LumberTitan boss through a stage number. The stage starts at 0, the Initialize state
 * sets it to 1 once initialization completes, and the first damage at or below half health moves
 * it to 2 and sends Enrage to the titan. Each AddGoals message in Normal builds the goal for the
 * current stage and hands it to TryAddGoal. Stage 0 yields null. Stages 1 and 2 build the same
 * attack round across the encounter's nav positions, and the titan's IsEnraged flag decides
 * whether the special attacks are included.
 */
using UnityEngine;

using MelbeTiaGames;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

using StateMachine = MelbeTiaGames.StateMachine.StateMachine;

public class BrainAILumberTitan : BrainAIFighter
{
    /// <summary>
    /// Encounter phase: 0 before InitializationCompleted, 1 in the first phase, and 2 after the
    /// half-health switch in the DamageReceived handler.
    /// </summary>
    private int stage = 0;

    /// <summary>
    /// Initialize override.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    /// <summary>
    /// The result can be null, for example in stage 0, and the AddGoals handler passes it to
    /// TryAddGoal unchanged.
    /// </summary>
    private Goal BuildGoalForCurrentStage()
    {
        return this.BuildGoalForStage( this.stage );
    }

    /// <summary>
    /// The parameter shadows the stage field, so the switch reads only the argument.
    /// </summary>
    private Goal BuildGoalForStage( int stage )
    {
        // The cast throws if the controlled object is not a LumberTitan.
        var lumberTitan = (LumberTitan)this.ControlledObject;

        switch ( stage )
        {
        case 0:
            // encounter start
            return null;

        // Stages 1 and 2 share one body. IsEnraged is read only while the round is being built, so
        // a change in enrage state first shows up in the next round that is built.
        case 1:
        case 2:
            // this gets repeated until the titan is dead
            var attackRound = new GoalDynamic( this );

            // When enraged, Special1 comes before the first move of the round.
            if ( lumberTitan.IsEnraged )
            {
                attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Special1 ) );
            }

            // top left
            attackRound.QueueTask( new TaskNavToDestination( lumberTitan.LumberTitanBossEncounter.NavPositionTopLeft, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Melee1 ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            // top right
            attackRound.QueueTask( new TaskNavToDestination( lumberTitan.LumberTitanBossEncounter.NavPositionTopRight, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Ranged1 ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            // top center
            attackRound.QueueTask( new TaskNavToDestination( lumberTitan.LumberTitanBossEncounter.NavPositionTopCenter, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            if ( lumberTitan.IsEnraged )
            {
                // Special2 is queued directly before the Melee1 at this stop, with no wait between
                // the two attacks.
                attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Special2 ) );
            }
            attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Melee1 ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            // bottom center
            attackRound.QueueTask( new TaskNavToDestination( lumberTitan.LumberTitanBossEncounter.NavPositionBottomCenter, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Ranged1 ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            // bottom left
            attackRound.QueueTask( new TaskNavToDestination( lumberTitan.LumberTitanBossEncounter.NavPositionBottomLeft, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Melee1 ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            // bottom right
            attackRound.QueueTask( new TaskNavToDestination( lumberTitan.LumberTitanBossEncounter.NavPositionBottomRight, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Ranged1 ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            // bottom center
            attackRound.QueueTask( new TaskNavToDestination( lumberTitan.LumberTitanBossEncounter.NavPositionBottomCenter, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            if ( lumberTitan.IsEnraged )
            {
                attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Special2 ) );
            }
            attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Melee1 ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            attackRound.QueueTask( new TaskNavToDestination( lumberTitan.LumberTitanBossEncounter.NavPositionTopCenter, 1f, 2.5f, 0f ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            attackRound.QueueTask( new TaskAttack( Fighter.AttackType.Ranged1 ) );
            attackRound.QueueTask( new TaskWait( 1f ) );

            return attackRound;
        }

        // Any stage value without a case, such as 3, also yields null.
        return null;
    }

    /// <summary>
    /// The nested state classes extend the fighter states. Initialize only advances the stage, and
    /// Normal chooses the goals and handles the phase switch.
    /// </summary>
    protected class BrainAILumberTitanStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        protected class Initialize : Brain.BrainStateMachine.Initialize
        {
            private static void Handle( StateMachine.Instance instance, CommonMessages.InitializationCompleted msg )
            {
                // The message is forwarded first, so the base initialization handling runs before
                // the stage becomes 1.
                StateNextHandler( instance, ref msg );

                BrainAILumberTitan ai = (BrainAILumberTitan)instance.User;

                // From this point AddGoals builds attack rounds instead of the null goal of stage
                // 0.
                ai.stage = 1;
            }
        }

        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
            /// <summary>
            /// Handle new goals - this controls what kind of goals get added into the that list
            /// - took this up because when we are listening on DamageReceived we will want to
            ///    try to add a goal beyond being able to finish one out
            /// </summary>
            /// <param name="instance">Instance.</param>
            /// <param name="msg">Message.</param>
            private static void Handle( StateMachine.Instance instance, BrainAIFighter.Messages.AddGoals msg )
            {
                // Unlike the Initialize handler, this handler does not call StateNextHandler, so
                // the AddGoals message stops here.
                BrainAILumberTitan ai = (BrainAILumberTitan)instance.User;

                Goal next = ai.BuildGoalForCurrentStage();

                ai.TryAddGoal( next );
            }

            /// <summary>
            /// Handle the message sent when the lumberTitan takes damage and potentially go into phase 2.
            /// </summary>
            /// <param name="instance">Instance.</param>
            /// <param name="msg">Message.</param>
            private static void Handle( StateMachine.Instance instance, Health.Notify.DamageReceived msg )
            {
                BrainAILumberTitan ai = (BrainAILumberTitan)instance.User;
                var lumberTitan = (LumberTitan)ai.ControlledObject;

                // The switch needs three things: health at or below half (0.5 qualifies, 0.51 does
                // not), the phase-2 debug flag, and a stage below 2. Once the stage is 2, later
                // hits fail the stage check, so Enrage is not sent again.
                if ( lumberTitan.CurrentHealthPercentage <= 0.5f && lumberTitan.DEBUGIsPhase2Allowed && ai.stage < 2 )
                {
                    ai.stage = 2;
                    // Enrage goes to the titan itself. The round builder checks IsEnraged, not the
                    // stage number.
                    lumberTitan.SendMsg( new Boss.Messages.Enrage() );
                }
            }
        }
    }
}
