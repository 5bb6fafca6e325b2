using System;

/// <summary>
/// Custom task that sends a message to the controlled object and ends when the brain hears the
/// completion notification.
/// </summary>
/// <typeparam name="TMessage">Message that starts the action.</typeparam>
/// <typeparam name="TCompletion">Notification that the action is done.</typeparam>
public class TaskCustomAction<TMessage, TCompletion> : TaskCustom
    where TMessage : struct
    where TCompletion : struct
{
    public override void StartTask(WorldObject controlledObject)
    {
        controlledObject.SendMsg(new TMessage());
    }

    public override bool IsCompletionMsg(Type msgType)
    {
        return msgType == typeof(TCompletion);
    }
}
