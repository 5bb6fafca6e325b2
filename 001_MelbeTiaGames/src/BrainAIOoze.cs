/*
 * Makes the ooze break off after it damages one of its potential targets. It clears its goals,
 * pushes a short wander goal and locks the goal list. It also fixes its chase distance at 8.
 */
using UnityEngine;

using MelbeTiaGames;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

using StateMachine = MelbeTiaGames.StateMachine.StateMachine;

public class BrainAIOoze : BrainAIFighter
{
    protected class BrainAIOozeStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
            private static void Handle( StateMachine.Instance instance, Health.Notify.DamageSent msg )
            {
                StateNextHandler( instance, ref msg );

                BrainAIOoze ai = (BrainAIOoze)instance.User;
                // Damage to any object that is not in PotentialTargets is forwarded and then
                // ignored.
                if ( ai.PotentialTargets.Contains( msg.Victim ) )
                {
                    ai.Goals.Clear();

                    // Both bound pairs have equal ends, so the nav timeout is fixed at 1 and there
                    // is no look-around.
                    var goalConfig = new GoalWander.Config
                    {
                            WanderSpeedScale = 1f,
                            OptionalNavTimeout = new FloatBounds( 1f, 1f ),
                            LookAroundDuration = new FloatBounds( 0f, 0f ),
                    };

                    ai.Goals.Push( new GoalWander( ai, goalConfig ) );
                    ai.IsGoalListLockedHACK = true;
                }
            }

            private static void Handle( StateMachine.Instance instance, BrainAIFighter.Messages.ChooseChaseDistance msg )
            {
                // WasDecisionMade marks the distance as chosen, whatever the target is.
                msg.DecisionResults.ChaseDistance = 8f;
                msg.DecisionResults.WasDecisionMade = true;
            }
        }
    }
}
