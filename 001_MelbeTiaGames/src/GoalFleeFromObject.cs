/*
 * Builds a flee from two tasks that share one results object: a decision names the object to flee
 * from and picks a destination, then a navigation task goes there at full speed, giving up after
 * FleeTimeout seconds.
 */
using System.Collections.Generic;

/// <summary>
/// Goal to run from an object to where the brain decides is safe.
/// </summary>
public class GoalFleeFromObject : Goal
{
    private const float FleeTimeout = 3f;

    private readonly WorldObject fleeFrom;
    private DecisionChooseFleeDestination.Results fleeResults;

    public GoalFleeFromObject(BrainAIFighter performer, WorldObject fleeFrom) : base(performer)
    {
        this.fleeFrom = fleeFrom;
    }

    protected override void SetupTasks(List<System.Func<Task>> taskList)
    {
        // The lambdas capture this field, so FleeDestination is read when the navigation task is
        // created, not when the list is built.
        this.fleeResults = new DecisionChooseFleeDestination.Results() { FleeFromTarget = this.fleeFrom };
        taskList.Add(() => new DecisionChooseFleeDestination(this.fleeResults));
        taskList.Add(() => new TaskNavToDestination(this.fleeResults.FleeDestination, 1f, TaskNavToDestination.DefaultDestinationTolerance, FleeTimeout));
    }
}
