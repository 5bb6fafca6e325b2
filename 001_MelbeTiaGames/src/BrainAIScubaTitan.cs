/*
 * Drives a staged boss. Stage 1 loops a scripted attack goal. Damage down to half health moves it
 * to stage 2 and sends Enrage. When the single stage 2 goal completes, the boss moves to stage 3,
 * which loops an enraged attack goal. The state machine handlers make every stage change, and
 * BuildGoalForStage turns the current stage number into a queued task list. Separately, a
 * repeating timer in the Normal state alternates two ranged attacks, independent of the goals.
 */
using UnityEngine;
using MelbeTiaGames.StateMachine;

public class BrainAIScubaTitan : BrainAIFighter
{
    protected new class BrainAIScubaTitanStateMachine : BrainAIFighterStateMachine
    {
        private static void Handle(StateMachine.Instance instance, BrainAIFighter.Notify.GoalCompleted msg)
        {
            BrainAIScubaTitan brain = (BrainAIScubaTitan)instance.User;

            // When the enrage goal is done, move on to the enraged stage
            if ((object)msg.Goal == (object)brain.enrageGoal)
            {
                brain.stage = 3;
                brain.enrageGoal = null;
            }

            // Forwarded after the stage change, so the next handler also receives the message.
            StateMachine.StateNextHandler(instance, ref msg);
        }

        protected class Initialize : BrainStateMachine.Initialize
        {
            private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
            {
                // The next handler runs first, so stage becomes 1 only after base initialization
                // completes. Until then stage is 0, for which BuildGoalForStage returns no goal.
                StateMachine.StateNextHandler(instance, ref msg);

                BrainAIScubaTitan brain = (BrainAIScubaTitan)instance.User;
                brain.stage = 1; // first stage
            }
        }

        protected class Normal : BrainAIFighterStateMachine.Normal
        {
            private static void Enter(StateMachine.Instance instance)
            {
                BrainAIScubaTitan brain = (BrainAIScubaTitan)instance.User;
            }

            private static void Handle(StateMachine.Instance instance, Messages.AddGoals msg)
            {
                BrainAIScubaTitan brain = (BrainAIScubaTitan)instance.User;

                // Don't add new goals until the previous ones are done
                if (brain.Goals.Count == 0)
                {
                    // The goal is built from the stage as it is now. Example: damage to half
                    // health during stage 1 sets stage 2, but while the stage 1 goal is still in
                    // Goals, no stage 2 goal is added.
                    Goal attemptedGoal = brain.BuildGoalForCurrentStage();
                    bool isGoalAdded = brain.TryAddGoal(attemptedGoal);
                    // Only a successfully added goal is tracked. If TryAddGoal refuses it, a fresh
                    // goal is built on the next AddGoals.
                    if (isGoalAdded && brain.stage == 2)
                    {
                        // Track the goal if it was an enrage goal so we know to go to next stage when it's done
                        brain.enrageGoal = attemptedGoal;
                    }
                }
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                // Timer ids other than the partial attack id are ignored here.
                if (msg.TimerId == TimerIDs.TryToPartialAttack)
                {
                    BrainAIScubaTitan brain = (BrainAIScubaTitan)instance.User;
                    ScubaTitan boss = (ScubaTitan)brain.ControlledObject;
                    System.Enum prevPartialAttack = brain.prevPartialAttack;
                    // prevPartialAttack is null before the first tick, so that tick picks Ranged1.
                    // Later ticks alternate: Ranged1, Ranged2, Ranged1, and so on.
                    if (prevPartialAttack != null && prevPartialAttack.Equals(Fighter.AttackType.Ranged1))
                    {
                        // Alternate Ranged attacks
                        boss.WantsTo.Attack = true;
                        boss.WantsTo.AttackType = Fighter.AttackType.Ranged2;
                    }
                    else
                    {
                        boss.WantsTo.Attack = true;
                        boss.WantsTo.AttackType = Fighter.AttackType.Ranged1;
                    }

                    // Stores the requested type for the next tick. Restarting the timer from
                    // inside its own completion handler makes it repeat every 4 for as long as
                    // this handler receives it.
                    brain.prevPartialAttack = boss.WantsTo.AttackType;

                    // Restart the timer for the next attack
                    brain.Timers.StartTimer(TimerIDs.TryToPartialAttack, 4f);
                }
            }

            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                BrainAIScubaTitan brain = (BrainAIScubaTitan)instance.User;
                ScubaTitan boss = (ScubaTitan)brain.ControlledObject;
                // Requiring stage 1 makes this fire once. The threshold is inclusive, so exactly
                // 0.5 triggers it and 0.51 does not. The DEBUGIsPhase2Allowed flag must also be
                // set.
                if (boss.CurrentHealthPercentage <= 0.5f
                    && boss.DEBUGIsPhase2Allowed
                    && brain.stage == 1)
                {
                    brain.stage = 2; // second stage
                    boss.SendMsg(new Boss.Messages.Enrage());
                }
            }
        }
    }

    /// <summary>
    /// Hides the inherited TimerIDs. This string is the key passed to Timers and matched in
    /// TimerCompleted.
    /// </summary>
    protected new static class TimerIDs
    {
        public const string TryToPartialAttack = "TryToAttack";
    }
    // State
    private int stage;
    /// <summary>
    /// Non-null only between adding the stage 2 goal and its completion.
    /// </summary>
    private Goal enrageGoal;
    /// <summary>
    /// Last ranged type requested by the timer; null before the first tick.
    /// </summary>
    private System.Enum prevPartialAttack;

    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    private Goal BuildGoalForCurrentStage()
    {
        return this.BuildGoalForStage(this.stage);
    }

    private Goal BuildGoalForStage(int stage)
    {
        ScubaTitan boss = (ScubaTitan)this.ControlledObject;

        // Stage 0 and any value outside 1 to 3 give null, meaning no goal. Each other stage builds
        // a new GoalDynamic on every call, so its sequence repeats each time AddGoals finds Goals
        // empty.
        switch (stage)
        {
            case 0: // Idle state while Titan is speaking
                return null;
            case 1: // Run attacks
                // Each Ranged1 sits between Sink and UnSink actions paired with
                // SinkActionCompleted. Each Special1 is followed by a wait of the boss's
                // SpawnEnemyAttackDuration.
                GoalDynamic stageGoal = new GoalDynamic(this, "");
                stageGoal.QueueTask(new TaskWait(0.5f));
                stageGoal.QueueTask(new TaskCustomAction<ScubaTitan.Messages.Sink, ScubaTitan.Notify.SinkActionCompleted>());
                stageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Ranged1));
                stageGoal.QueueTask(new TaskCustomAction<ScubaTitan.Messages.UnSink, ScubaTitan.Notify.SinkActionCompleted>());
                stageGoal.QueueTask(new TaskWait(1f));
                stageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Melee1));
                stageGoal.QueueTask(new TaskWait(1f));
                stageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Special1));
                stageGoal.QueueTask(new TaskWait(boss.SpawnEnemyAttackDuration));
                stageGoal.QueueTask(new TaskWait(1f));
                stageGoal.QueueTask(new TaskCustomAction<ScubaTitan.Messages.Sink, ScubaTitan.Notify.SinkActionCompleted>());
                stageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Ranged1));
                stageGoal.QueueTask(new TaskCustomAction<ScubaTitan.Messages.UnSink, ScubaTitan.Notify.SinkActionCompleted>());
                stageGoal.QueueTask(new TaskWait(1f));
                stageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Melee2));
                stageGoal.QueueTask(new TaskWait(1f));
                stageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Special1));
                stageGoal.QueueTask(new TaskWait(boss.SpawnEnemyAttackDuration));
                stageGoal.QueueTask(new TaskWait(0.5f));
                return stageGoal;
            case 2: // Get ready to enrage, at half health
                // Its completion is what the GoalCompleted handler waits for to enter stage 3.
                GoalDynamic levelUpGoal = new GoalDynamic(this, "");
                levelUpGoal.QueueTask(new TaskWait(1.0f));
                return levelUpGoal;
            case 3: // Run enraged attacks
                // Brackets the sink and ranged sequence with TurnAcidOn and TurnAcidOff, each
                // paired with AcidStatusChangeCompleted. Melee2 and Special1 run back to back with
                // no wait between them.
                GoalDynamic stage3Goal = new GoalDynamic(this, "");
                stage3Goal.QueueTask(new TaskWait(0.5f));
                stage3Goal.QueueTask(new TaskCustomAction<ScubaTitan.Messages.TurnAcidOn, ScubaTitan.Notify.AcidStatusChangeCompleted>());
                stage3Goal.QueueTask(new TaskWait(0.5f));
                stage3Goal.QueueTask(new TaskCustomAction<ScubaTitan.Messages.Sink, ScubaTitan.Notify.SinkActionCompleted>());
                stage3Goal.QueueTask(new TaskAttack(Fighter.AttackType.Ranged1));
                stage3Goal.QueueTask(new TaskCustomAction<ScubaTitan.Messages.UnSink, ScubaTitan.Notify.SinkActionCompleted>());
                stage3Goal.QueueTask(new TaskWait(0.5f));
                stage3Goal.QueueTask(new TaskCustomAction<ScubaTitan.Messages.TurnAcidOff, ScubaTitan.Notify.AcidStatusChangeCompleted>());
                stage3Goal.QueueTask(new TaskWait(1f));
                stage3Goal.QueueTask(new TaskAttack(Fighter.AttackType.Melee2));
                stage3Goal.QueueTask(new TaskAttack(Fighter.AttackType.Special1));
                stage3Goal.QueueTask(new TaskWait(1f));
                stage3Goal.QueueTask(new TaskAttack(Fighter.AttackType.Melee1)); // tidal wave
                return stage3Goal;
            default:
                return null;
        }
    }
}
