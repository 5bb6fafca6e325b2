using System.Collections.Generic;

/// <summary>
/// Goal whose tasks are queued by the brain that builds it, e.g. a boss's attack round.
/// </summary>
public class GoalDynamic : Goal
{
    private readonly List<Task> queuedTasks = new List<Task>();

    /// <param name="performer">The brain pursuing the goal.</param>
    /// <param name="id">Lets the brain tell its dynamic goals apart.</param>
    public GoalDynamic(BrainAIFighter performer, string id = "") : base(performer)
    {
        this.ID = id;
    }

    public string ID { get; private set; }

    /// <summary>
    /// Adds a task after those already queued.
    /// </summary>
    public void QueueTask(Task task)
    {
        this.queuedTasks.Add(task);
    }

    protected override void SetupTasks(List<System.Func<Task>> taskList)
    {
        foreach (Task task in this.queuedTasks)
        {
            taskList.Add(() => task);
        }
    }
}
