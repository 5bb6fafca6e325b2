/*
 * Makes a fighter brain hold its position: the Normal state answers every chase distance request
 * with zero.
 */
using MelbeTiaGames.StateMachine;
using UnityEngine;

public class BrainAIStandingRanged : BrainAIFighter
{
    protected new class BrainAIStandingRangedStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        protected class Normal : BrainAIFighterStateMachine.Normal
        {
            private static void Handle(StateMachine.Instance instance, Messages.ChooseChaseDistance msg)
            {
                // Marking the decision as made reports this answer as final.
                msg.DecisionResults.ChaseDistance = 0f;
                msg.DecisionResults.WasDecisionMade = true;
            }
        }
    }
}
