/*
 * Builds an attack from four tasks that pass data through two results objects: choose a chase
 * distance, chase the target to within it, choose an attack, then perform it. Each task comes from
 * a lambda, so each one reads the results when it is created.
 */
using System.Collections.Generic;

/// <summary>
/// Goal to attack a target: get within chasing distance of it, choose an attack and perform it.
/// </summary>
public class GoalKillObject : GoalWithTarget
{
    private const float ChaseTimeout = 3f;

    private DecisionChooseChaseDistance.Results chaseDistanceResults;
    private DecisionChooseAttack.Results attackResults;

    public GoalKillObject(BrainAIFighter performer, WorldObject target) : base(performer, target)
    {
    }

    protected override void SetupTasks(List<System.Func<Task>> taskList)
    {
        this.chaseDistanceResults = new DecisionChooseChaseDistance.Results();
        this.attackResults = new DecisionChooseAttack.Results();
        taskList.Add(() => new DecisionChooseChaseDistance(this.chaseDistanceResults));
        // When the chosen distance is zero or less, or the target is null, CreateChaseTask returns
        // a zero-second wait. The brain then goes straight on to choosing an attack.
        taskList.Add(() => GoalChaseTarget.CreateChaseTask(this.Target, this.chaseDistanceResults.ChaseDistance, ChaseTimeout));
        taskList.Add(() => new DecisionChooseAttack(this.attackResults));
        taskList.Add(() => new TaskAttack(this.attackResults.ChosenAttackEnum));
    }
}
