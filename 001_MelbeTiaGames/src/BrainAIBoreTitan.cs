using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Brain for the Bore Titan boss; its goal sequence depends on the stage field, which starts at 0
/// and only gets goals once initialization sets it to 1.
/// </summary>
public class BrainAIBoreTitan : BrainAIFighter
{
    // The Bore Titan has 3 different stages with minor behavior changes per stage.
    // 1. Tunnel Attack: starts with a charge and then does repeated tunneling.
    // 2. No-tunnel melee attack: Once damage drops below 50%, prevent tunneling, but short melee combo.
    // 3. Enrage: Like #1.
    private int stage;

    // This goal is added at the transition to enrage, so that if the player attacks
    // during its animation, it won't enter normal mode immediately.
    private Goal enrageGoal;

    /// <summary>
    /// While the controlled object is a BoreTitan, remaining rocks from the encounter take priority
    /// as targets, and only once none are left does the first player become the target.
    /// </summary>
    public override WorldObject CurrentTarget
    {
        get
        {
            BoreTitan boreTitan = this.ControlledObject as BoreTitan;
            if (boreTitan)
            {
                Doodad nextRock = boreTitan.BoreTitanBossEncounter.GetNextRockToAttack();
                if (nextRock != null)
                {
                    return nextRock;
                }

                // There are no rocks left, so start attacking the player.
                return Player.FromIndex(0).PlayerObject.GetExpectedComponent<WorldObject>();
            }

            return base.CurrentTarget;
        }
    }

    public int Stage
    {
        get { return this.stage; }
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    /// <summary>
    /// Runs after the base direction logic so it can override the chomp's direction; other attacks
    /// keep the base result.
    /// </summary>
    protected override void UpdateDirectionForCurrentAttack()
    {
        base.UpdateDirectionForCurrentAttack();

        // The Bore Titan's chomp should only attack horizontally, never vertically.
        BoreTitan boreTitan = (BoreTitan)this.ControlledObject;
        if (boreTitan.CurrentAttackType == null)
        {
            return;
        }

        if (!boreTitan.IsChompAttack(boreTitan.CurrentAttackType))
        {
            return;
        }

        Vector2 newMoveDirection = boreTitan.WantsTo.MoveDirection;
        // Both upward and downward components are flattened.
        // Normalizing restores unit length, so (0.6, 0.8) becomes (1, 0).
        if (newMoveDirection.y != 0f)
        {
            // Adjust the MoveDirection so that it just points straight right/left.
            newMoveDirection.y = 0f;
            newMoveDirection.Normalize();
        }

        boreTitan.WantsTo.MoveDirection = newMoveDirection;
        boreTitan.WantsTo.FaceDirection = newMoveDirection;
    }

    /// <summary>
    /// Builds the goal for current stage.
    /// </summary>
    /// <returns>The goal for current stage.</returns>
    private Goal BuildGoalForCurrentStage()
    {
        return this.BuildGoalForStage(this.stage);
    }

    /// <summary>
    /// Builds the goal for given stage number.
    /// </summary>
    /// <returns>The goal for given stage.</returns>
    private Goal BuildGoalForStage(int stage)
    {
        BoreTitan boreTitan = (BoreTitan)this.ControlledObject;

        // Stages 1 and 3 share one sequence; any other stage, including 0 before initialization,
        // yields a null goal.
        switch (stage)
        {
            case 1:
            case 3:
                GoalDynamic normalOrEnrageGoal = new GoalDynamic(this);

                // Charge first, then repeatedly burrow and come back until we're interrupted.
                normalOrEnrageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Melee1));
                normalOrEnrageGoal.QueueTask(new TaskWait(1.0f));
                normalOrEnrageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Special1));
                // Each burrow is followed by a return to within 2.5 units of home, so the tunnel
                // attacks always start from near the home position.
                normalOrEnrageGoal.QueueTask(new TaskNavToDestination(boreTitan.HomePosition, maximumDistance: 2.5f));
                normalOrEnrageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Special1));
                normalOrEnrageGoal.QueueTask(new TaskNavToDestination(boreTitan.HomePosition, maximumDistance: 2.5f));
                normalOrEnrageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Special1));
                normalOrEnrageGoal.QueueTask(new TaskNavToDestination(boreTitan.HomePosition, maximumDistance: 2.5f));

                // Finish off with a stomp and a nice pause while burrowing.
                normalOrEnrageGoal.QueueTask(new TaskWait(1.0f));
                normalOrEnrageGoal.QueueTask(new TaskAttack(Fighter.AttackType.Special3));
                normalOrEnrageGoal.QueueTask(new TaskWait(1.0f));
                return normalOrEnrageGoal;
            case 2:
                GoalDynamic tunnelingImpairedGoal = new GoalDynamic(this);
                tunnelingImpairedGoal.QueueTask(new TaskAttack(Fighter.AttackType.Melee1));
                tunnelingImpairedGoal.QueueTask(new TaskWait(0.5f));
                tunnelingImpairedGoal.QueueTask(new TaskAttack(Fighter.AttackType.Melee1));
                tunnelingImpairedGoal.QueueTask(new TaskWait(0.3f));
                tunnelingImpairedGoal.QueueTask(new TaskAttack(Fighter.AttackType.Melee1));
                tunnelingImpairedGoal.QueueTask(new TaskWait(0.3f));

                // Pause for a moment to allow the player to make their move.
                tunnelingImpairedGoal.QueueTask(new TaskWait(1.0f));
                return tunnelingImpairedGoal;
            default:
                return null;
        }
    }

    /// <summary>
    /// State machine for driving the brain of the Boring Titan.
    /// </summary>
    protected class BrainAIBoreTitanStateMachine : BrainAIFighter.BrainAIFighterStateMachine
    {
        /// <summary>
        /// Sets the stage only after passing the message on, so the base initialization finishes
        /// before attack goals can be built.
        /// </summary>
        protected class Initialize : Brain.BrainStateMachine.Initialize
        {
            private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
            {
                StateNextHandler(instance, ref msg);

                // Once we've initialized from the start, set the stage to 1 so that we can start attacking.
                BrainAIBoreTitan boreTitan = (BrainAIBoreTitan)instance.User;
                boreTitan.stage = 1;
            }
        }

        /// <summary>
        /// State for handling damage and allowing the player to counter-attack.
        /// </summary>
        protected class Normal : BrainAIFighter.BrainAIFighterStateMachine.Normal
        {
            private static void Handle(StateMachine.Instance instance, Messages.AddGoals msg)
            {
                BrainAIBoreTitan boreTitan = (BrainAIBoreTitan)instance.User;
                // A new stage goal is built only when the goal list is empty, so a running
                // sequence is never stacked with another.
                if (boreTitan.Goals.Count == 0)
                {
                    Goal goalForStage = boreTitan.BuildGoalForCurrentStage();

                    if (boreTitan.TryAddGoal(goalForStage))
                    {
                        // Track the enrage goal that we add.
                        if (boreTitan.stage == 2)
                        {
                            boreTitan.enrageGoal = goalForStage;
                        }
                    }
                }
            }

            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                BrainAIBoreTitan boreTitan = (BrainAIBoreTitan)instance.User;
                BoreTitan boringTitan = (BoreTitan)boreTitan.ControlledObject;
                // The stage 1 check makes this a one-time transition; further damage while in
                // stages 2 or 3 does not resend the enrage message.
                if ((boringTitan.CurrentHealthPercentage <= 0.5f)
                    && boringTitan.DEBUGIsPhase2Allowed
                    && boreTitan.stage == 1)
                {
                    // The Bore Titan can't tunnel anymore and it enrages.
                    boreTitan.stage = 2;

                    // Send a message to the Bore Titan to play an animation and transform it.
                    boringTitan.SendMsg(new Boss.Messages.Enrage());
                }
            }
        }

        /// <summary>
        /// Comparing against the stored goal means only that specific goal's completion advances to
        /// stage 3, and clearing it keeps a later goal from matching.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, BrainAIFighter.Notify.GoalCompleted msg)
        {
            BrainAIBoreTitan boreTitan = (BrainAIBoreTitan)instance.User;
            if (msg.Goal == boreTitan.enrageGoal)
            {
                // Once the enrage goal completes, we've got the new boss phase.
                boreTitan.stage = 3;
                boreTitan.enrageGoal = null;
            }

            StateNextHandler(instance, ref msg);
        }

        /// <summary>
        /// Clearing the goals makes the next AddGoals rebuild a fresh sequence from its start for
        /// the current stage.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Character.Notify.EnteredInvoluntaryState notify)
        {
            // If the Boss gets interrupted from an attack, clear the goals so that it doesn't continue.
            BrainAIBoreTitan brain = (BrainAIBoreTitan)instance.User;
            brain.Goals.Clear();
            StateNextHandler(instance, ref notify);
        }
    }
}
