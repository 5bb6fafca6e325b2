using System;

/// <summary>
/// Task that has the controlled object do something of its own, and lasts until the brain hears
/// the message that says it is done.
/// </summary>
public abstract class TaskCustom : Task
{
    /// <summary>
    /// Starts the action on the controlled object.
    /// </summary>
    public abstract void StartTask(WorldObject controlledObject);

    /// <summary>
    /// Tells whether messages of this type end the task.
    /// </summary>
    public abstract bool IsCompletionMsg(Type msgType);
}
