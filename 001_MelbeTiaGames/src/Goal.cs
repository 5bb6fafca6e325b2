using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Goals are how the FSM identifies the concrete steps within a state. Each goal has tasks,
/// and is a workflow. Return to one Goal is always decidable by just the type. To have
/// fine-grained context on how to accomplish a goal in a different way, new goals would need
/// to be created.
/// </summary>
public abstract class Goal
{
    /// <summary>
    /// Tasks are stored as factories, so each visit builds a new Task instance.
    /// </summary>
    private BrainAIFighter performer;
    private List<System.Func<Task>> taskList;
    private int currentTaskIndex;
    private Task currentTask;
    private bool hasBegun;

    protected Goal(BrainAIFighter performer)
    {
        this.performer = performer;
    }

    // Don't call this.
    private Goal()
    {
    }

    protected BrainAIFighter Performer
    {
        get { return this.performer; }
    }

    /// <summary>
    /// Gets the index of the current Task being performed.
    /// </summary>
    /// <value>The index of the current Task.</value>
    protected int CurrentTaskIndex
    {
        get { return this.currentTaskIndex; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="T:Goal"/> has finished
    /// all <see cref="Task"/>s.
    /// </summary>
    /// <value><c>true</c> if has finished all tasks; otherwise, <c>false</c>.</value>
    private bool HasFinishedAllTasks
    {
        get
        {
            // Requires Begin first; before that, taskList is null.
            return this.hasBegun && this.currentTaskIndex >= this.taskList.Count;
        }
    }

    /// <summary>
    /// Calling this again rebuilds the task list and restarts from the first task.
    /// </summary>
    public void Begin()
    {
        this.taskList = new List<System.Func<Task>>();
        this.SetupTasks(this.taskList);

        this.currentTaskIndex = 0;
        this.currentTask = null;
        this.hasBegun = true;
    }

    /// <summary>
    /// Complete the current task
    /// </summary>
    public void CompleteCurrentTask()
    {
        if (this.hasBegun)
        {
            this.currentTask = null;
            // The index is clamped to the count, so completing a task past the end stays finished
            // and does not overflow.
            this.currentTaskIndex = Mathf.Clamp(this.currentTaskIndex + 1, 0, this.taskList.Count);
        }
    }

    public Task GetTaskToPerform()
    {
        if (this.hasBegun && !this.HasFinishedAllTasks)
        {
            // Get the task in our list, and invoke the function to create a new instance.
            // If the instance is not new, it will be stuck in an infinite loop. Each Task
            // must be unique to enable setting and comparing state.
            if (this.currentTask == null)
            {
                this.currentTask = this.taskList[this.currentTaskIndex].Invoke();
            }

            return this.currentTask;
        }
        else
        {
            return null;
        }
    }

    public virtual bool IsComplete()
    {
        return this.hasBegun && this.HasFinishedAllTasks;
    }

    /// <summary>
    /// Setup the Tasks to use in this Goal.
    /// </summary>
    /// <param name="taskList">Task list to add tasks to.</param>
    protected abstract void SetupTasks(List<System.Func<Task>> taskList);

    /// <summary>
    /// All instances of the same goal type compare as equal, regardless of performer or progress.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj != null && this.GetType() == obj.GetType())
        {
            return true;
        }
        else
        {
            return base.Equals(obj);
        }
    }

    /// <summary>
    /// Hashes by type, to match Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return this.GetType().GetHashCode();
    }
}
