/*
 * Runs a boss fight through a stage counter. The counter becomes 1 once initialization completes,
 * 2 when a hit leaves health at or below half (if the boss allows phase 2), and 3 once the goal
 * added during stage 2 completes. In the Normal state, whenever the goal list is empty, a new goal
 * is built for the current stage. Stages 1 and 3 get a random chain of ranged casts ending in a
 * special attack, and stage 2 gets a fixed melee combo. Entering an involuntary state clears all
 * goals so that a fresh one is built afterwards.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using System.Collections.Generic;
using AttackType = Fighter.AttackType;

public class BrainAIBaron : BrainAIFighter {
    private int stage;
    private Goal enrageGoal;

    public override WorldObject CurrentTarget {
        get {
            // The as-cast is used as a Unity truth test: while the controlled object is a Baron,
            // the target is always player 0's object; otherwise the fighter's default target is
            // used.
            if(this.ControlledObject as Baron) return Player.FromIndex(0).PlayerObject.GetExpectedComponent<WorldObject>();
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
    /// Each call returns a new GoalDynamic. Any stage other than 1, 2 or 3 returns null, including
    /// 0, the field's default before the InitializationCompleted handler sets it to 1.
    /// </summary>
    private Goal BuildGoalForStage(int stage) {
        var bossTarget = this.ControlledObject as Baron;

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

                // Starting at -1 means the first pick can never count as a repeat.
                int lastIndex = -1;
                // The integer Random.Range excludes its upper bound, so 3, 4 or 5 ranged attacks
                // are picked.
                for (int i = UnityEngine.Random.Range(3, 6); i > 0; i--) {
                    int index = UnityEngine.Random.Range(0, attacks.Count);
                    if (index == lastIndex) {
                        // don't ever pick the same one twice in a row
                        int add = (UnityEngine.Random.Range(0, attacks.Count - 1) + 1);
                        // add is 1 or 2 (Range(0, 2) + 1), so the shifted index always differs
                        // from the last one; for example, picking 2 again with add 1 gives (2 + 1)
                        // % 3 = 0.
                        index = (index + add) % attacks.Count;
                    }
                    rangedAttacks.Add(attacks[index]);
                    lastIndex = index;
                }

                // add the special attack as well
                rangedAttacks.Add(AttackType.Special1);

                // Every pick becomes a teleport action, the attack, then a 0.25 s wait. Special1
                // is always last; it uses the bullet-hell teleport and is followed by Special2
                // before its wait.
                foreach (var attack in rangedAttacks) {
                    if (attack.Equals(AttackType.Special1)) {
                        // teleport, special, reappear
                        gd.QueueTask(new TaskCustomAction<Baron.Messages.PerformTeleportForBulletHell, Baron.Notify.TeleportCompleted>());
                        gd.QueueTask(new TaskAttack(attack));
                        gd.QueueTask(new TaskAttack(AttackType.Special2));
                    } else {
                        // teleport and cast
                        gd.QueueTask(new TaskCustomAction<Baron.Messages.PerformTeleportForCast, Baron.Notify.TeleportCompleted>());
                        gd.QueueTask(new TaskAttack(attack));
                    }
                    gd.QueueTask(new TaskWait(0.25f));
                }
                return gd;

            // The stage 2 goal is three Melee1 attacks separated by waits of 0.5 s and 0.3 s, then
            // a trailing 0.3 s and 1 s, for 2.1 s of waiting in total.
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

    protected class BrainAIBaronStateMachine : BrainAIFighterStateMachine {

        /// <summary>
        /// Goals are matched by reference. Clearing enrageGoal after the move to stage 3 stops a
        /// later completion from matching again. The message is then passed on so that other
        /// handlers still receive it.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Notify.GoalCompleted msg) {
            BrainAIBaron ai = (BrainAIBaron)instance.User;
            if (msg.Goal == ai.enrageGoal) {
                ai.stage = 3;
                ai.enrageGoal = null;
            }

            StateMachine.StateNextHandler(instance, ref msg);
        }

        /// <summary>
        /// With the list emptied, the next AddGoals in Normal builds a fresh goal for the current
        /// stage. In stage 2, that new melee goal becomes enrageGoal.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Character.Notify.EnteredInvoluntaryState notify) {
            BrainAIBaron ai = (BrainAIBaron)instance.User;
            ai.Goals.Clear();

            StateMachine.StateNextHandler(instance, ref notify);
        }

        protected class Initialize : BrainStateMachine.Initialize {

            private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg) {
                // Base handling runs first, and only then is the stage set to 1.
                StateMachine.StateNextHandler(instance, ref msg);
                ((BrainAIBaron)instance.User).stage = 1;
            }
        }

        protected class Normal : BrainAIFighterStateMachine.Normal {
            private static void Handle(StateMachine.Instance instance, Messages.AddGoals msg) {
                BrainAIBaron ai = (BrainAIBaron)instance.User;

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
                BrainAIBaron ai = (BrainAIBaron)instance.User;
                var boss = (Baron)ai.ControlledObject;

                // The threshold is inclusive. Only stage 1 moves to 2, so later hits do not resend
                // Enrage, and stage 3 never falls back. Damage arriving outside Normal is not
                // checked here.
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
