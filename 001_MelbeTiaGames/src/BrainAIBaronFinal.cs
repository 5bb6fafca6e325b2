/*
 * Runs the same stage counter as the Baron brain, for a BaronFinal: stage 1 starts after
 * initialization, stage 2 begins on a hit at or below half health, and stage 3 begins when the
 * stage 2 goal completes. Ranged stages here skip teleports and the special attack, and each cast
 * is preceded by a long wait. Goals are rebuilt in Normal only when the list is empty, and they
 * are cleared on involuntary states.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using System.Collections.Generic;
using AttackType = Fighter.AttackType;

public class BrainAIBaronFinal : BrainAIFighter {
    private int stage;
    private Goal enrageGoal;

    public override WorldObject CurrentTarget {
        get {
            // While the controlled object is a BaronFinal, the target is always player 0's object;
            // otherwise the fighter's default target is used.
            if(this.ControlledObject as BaronFinal) return Player.FromIndex(0).PlayerObject.GetExpectedComponent<WorldObject>();
            else return base.CurrentTarget;
        }
    }

    /// <summary>
    /// Gets the current fight stage 
    /// </summary>
    public int Stage {
        get { return this.stage; }
    }

    protected override void Initialize() {
        base.Initialize();
    }

    protected override void LateInitialize() {
        base.LateInitialize();
    }

    /// <summary>
    /// Creates the goal for the current fight stage
    /// </summary>
    /// <returns>The goal for the current fight stage.</returns>
    private Goal BuildGoalForCurrentStage() {
        return this.BuildGoalForStage(this.stage);
    }

    /// <summary>
    /// Stage 0, the default before initialization sets 1, and any other unmatched stage return
    /// null.
    /// </summary>
    private Goal BuildGoalForStage(int stage) {
        var bossTarget = this.ControlledObject as BaronFinal;

        switch (stage) {
            case 1:
            case 3:
                GoalDynamic gd = new GoalDynamic(this, "");

                // create our attack list
                List<System.Enum> rangedAttacks = new List<System.Enum>();
                List<System.Enum> attacks = new List<System.Enum>();
                attacks.Add(AttackType.Ranged1);
                attacks.Add(AttackType.Ranged2);
                attacks.Add(AttackType.Ranged3);

                int lastIndex = -1;
                // The loop runs 3 to 5 times, because the upper bound of the integer Range is
                // exclusive.
                for (int i = UnityEngine.Random.Range(3, 6); i > 0; i--) {
                    int index = UnityEngine.Random.Range(0, attacks.Count);
                    if (index == lastIndex) {
                        // don't ever pick the same one twice in a row
                        int add = (UnityEngine.Random.Range(0, attacks.Count - 1) + 1);
                        // add is 1 or 2, so modulo 3 the new index never repeats the previous
                        // pick.
                        index = (index + add) % attacks.Count;
                    }
                    rangedAttacks.Add(attacks[index]);
                    lastIndex = index;
                }
                

                // Each cast waits 5 s first, and an 8 s wait closes the goal. For example, 4 casts
                // give 4 × 5 + 8 = 28 s of waiting.
                foreach (var attack in rangedAttacks) {
                        gd.QueueTask(new TaskWait(5f));
                        gd.QueueTask(new TaskAttack(attack));
                }

                gd.QueueTask(new TaskWait(8f));
                return gd;

            // Three Melee1 attacks with 0.5 s and 0.3 s gaps, followed by 1.3 s of trailing waits.
            case 2:
                GoalDynamic gdme = new GoalDynamic(this, "");
                gdme.QueueTask(new TaskAttack(AttackType.Melee1));
                gdme.QueueTask(new TaskWait(0.5f));
                gdme.QueueTask(new TaskAttack(AttackType.Melee1));
                gdme.QueueTask(new TaskWait(0.3f));
                gdme.QueueTask(new TaskAttack(AttackType.Melee1));
                gdme.QueueTask(new TaskWait(0.3f));
                gdme.QueueTask(new TaskWait(1f));
                return gdme;

            default:
                return null;
        }
    }

    protected class BrainAIBaronFinalStateMachine : BrainAIFighterStateMachine {

        /// <summary>
        /// A reference match against enrageGoal moves the stage to 3 and clears the field so it
        /// fires only once. The message is forwarded afterwards.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Notify.GoalCompleted msg) {
            BrainAIBaronFinal ai = (BrainAIBaronFinal)instance.User;
            if (msg.Goal == ai.enrageGoal) {
                ai.stage = 3;
                ai.enrageGoal = null;
            }

            StateMachine.StateNextHandler(instance, ref msg);
        }

        /// <summary>
        /// Emptying the list makes the next AddGoals build a goal for the current stage.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Character.Notify.EnteredInvoluntaryState notify) {
            BrainAIBaronFinal ai = (BrainAIBaronFinal)instance.User;
            ai.Goals.Clear();

            StateMachine.StateNextHandler(instance, ref notify);
        }

        protected class Initialize : BrainStateMachine.Initialize {

            private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg) {
                // The base handler runs before the stage is set to 1.
                StateMachine.StateNextHandler(instance, ref msg);
                ((BrainAIBaronFinal)instance.User).stage = 1;
            }
        }

        protected class Normal : BrainAIFighterStateMachine.Normal {
            private static void Handle(StateMachine.Instance instance, Messages.AddGoals msg) {
                BrainAIBaronFinal ai = (BrainAIBaronFinal)instance.User;

                // per frame, if we don't have any goals, we find one based on 
                if (ai.Goals.Count == 0) {
                    var goal = ai.BuildGoalForCurrentStage();
                    if (ai.TryAddGoal(goal)) {
                        if (ai.stage == 2) {
                            ai.enrageGoal = goal;
                        }
                    }
                }
            }

            /// <summary>
            /// Handles being damaged, transitioning to the next stage if appropraite.
            /// </summary>
            /// <param name="instance">this instance.</param>
            /// <param name="msg">the DamageReceived packet</param>
            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg) {
                BrainAIBaronFinal ai = (BrainAIBaronFinal)instance.User;
                var boss = (BaronFinal)ai.ControlledObject;

                // The threshold is inclusive, and only stage 1 advances, so Enrage is sent at most
                // once per pass through stage 1.
                if (boss.CurrentHealthPercentage <= 0.5f && boss.DEBUGIsPhase2Allowed) {
                    if (ai.stage == 1) {
                        // enrage!
                        ai.stage = 2;
                        boss.SendMsg(new Boss.Messages.Enrage());
                    }
                }
            }
        }
    }
}
