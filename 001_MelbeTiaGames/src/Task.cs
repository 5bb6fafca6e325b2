/// <summary>
/// One step of a <see cref="Goal"/>. The brain picks the state that carries a task out by the
/// task's type.
/// </summary>
public abstract class Task
{
    /// <summary>
    /// Gets whether a new goal may replace the goal while this task runs.
    /// </summary>
    public virtual bool IsInterruptable
    {
        get { return true; }
    }
}
