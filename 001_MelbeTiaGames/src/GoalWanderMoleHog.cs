using System;
using System.Collections.Generic;

/// <summary>
/// The MoleHog's wander: it burrows, travels underground to where it wanders, and comes back up,
/// waiting as its brain says around each step.
/// </summary>
public class GoalWanderMoleHog : GoalWander
{
    private readonly BrainAIMoleHog moleHogBrain;

    public GoalWanderMoleHog(BrainAIMoleHog performer, Config config) : base(performer, config)
    {
        this.moleHogBrain = performer;
    }

    protected override void SetupTasks(List<Func<Task>> taskList)
    {
        taskList.Add(() => new TaskCustomAction<MoleHog.Messages.Burrow, MoleHog.Notify.BurrowActionCompleted>());
        taskList.Add(() => new TaskWait(this.moleHogBrain.PostBurrowWaitTime));
        this.AddWanderTasks(taskList);
        taskList.Add(() => new TaskWait(this.moleHogBrain.PreUnburrowWaitTime));
        taskList.Add(() => new TaskCustomAction<MoleHog.Messages.Unburrow, MoleHog.Notify.BurrowActionCompleted>());
        taskList.Add(() => new TaskWait(this.moleHogBrain.PostUnburrowWaitTime));
    }
}
