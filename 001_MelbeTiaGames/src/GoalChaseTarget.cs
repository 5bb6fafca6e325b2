using System.Collections.Generic;

/// <summary>
/// Goal to get within chasing distance of a target, for fighters that cannot attack it yet.
/// </summary>
public class GoalChaseTarget : GoalWithTarget
{
    private const float ChaseTimeout = 3f;

    private DecisionChooseChaseDistance.Results chaseDistanceResults;

    public GoalChaseTarget(BrainAIFighter performer, WorldObject target) : base(performer, target)
    {
    }

    protected override void SetupTasks(List<System.Func<Task>> taskList)
    {
        this.chaseDistanceResults = new DecisionChooseChaseDistance.Results();
        taskList.Add(() => new DecisionChooseChaseDistance(this.chaseDistanceResults));
        taskList.Add(() => GoalChaseTarget.CreateChaseTask(this.Target, this.chaseDistanceResults.ChaseDistance, ChaseTimeout));
    }

    /// <summary>
    /// Builds a task moving to within the distance of the target. A distance of zero or less
    /// means no chasing, and gives a task that ends at once.
    /// </summary>
    public static Task CreateChaseTask(WorldObject target, float chaseDistance, float timeout)
    {
        if (chaseDistance <= 0f || target == null)
        {
            return new TaskWait(0f);
        }

        return new TaskNavToDestination(target.Root, 1f, false, chaseDistance, timeout);
    }
}
