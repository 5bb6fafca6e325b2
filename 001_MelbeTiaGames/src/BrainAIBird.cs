/*
 * A fighter brain that, in Normal, drops its goals to flee from any potential target it has just
 * damaged, and always answers the chase-distance query with 8.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System;
using UnityEngine;

public class BrainAIBird : BrainAIFighter {

    protected class BrainAIBirdStateMachine : BrainAIFighterStateMachine {

        protected class Normal : BrainAIFighterStateMachine.Normal {

            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageSent msg) {
                StateMachine.StateNextHandler(instance, ref msg);

                BrainAIBird ai = (BrainAIBird)instance.User;
                // Base handling runs first. Victims not among PotentialTargets are ignored; for
                // the rest, the flee goal becomes the only goal and the list is flagged locked.
                if (ai.PotentialTargets.Contains(msg.Victim)) {
                    ai.Goals.Clear();
                    ai.Goals.Push(new GoalFleeFromObject(ai, msg.Victim));
                    ai.IsGoalListLockedHACK = true;
                }
            }

            private static void Handle(StateMachine.Instance instance, BrainAIFighter.Messages.ChooseChaseDistance msg) {
                // Sets a fixed distance of 8 and marks the decision as made.
                msg.DecisionResults.ChaseDistance = 8f;msg.DecisionResults.WasDecisionMade = true;
            }
        }
    }
}
