/// <summary>
/// Task to do nothing for a while.
/// </summary>
public class TaskWait : Task
{
    public TaskWait(float duration)
    {
        this.Duration = duration;
    }

    /// <summary>
    /// Gets the seconds to wait.
    /// </summary>
    public float Duration { get; private set; }
}
