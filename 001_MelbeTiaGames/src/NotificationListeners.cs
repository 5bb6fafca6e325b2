using System.Collections.Generic;
using MelbeTiaGames.StateMachine;

/// <summary>
/// The receivers listening to an <see cref="INotificationSender"/>: each notification sent to
/// all goes to every listener in the order they were added. Listeners that are engine objects
/// are dropped once destroyed.
/// </summary>
public class NotificationListeners
{
    private readonly List<IMessageReceiver> listeners = new List<IMessageReceiver>();

    /// <summary>
    /// Adds a listener; one already listening is not added twice.
    /// </summary>
    public void AddListener(IMessageReceiver listener)
    {
        if (!this.listeners.Contains(listener))
        {
            this.listeners.Add(listener);
        }
    }

    public void RemoveListener(IMessageReceiver listener)
    {
        this.listeners.Remove(listener);
    }

    /// <summary>
    /// Sends <paramref name="msg"/> to every listener. Listeners added or removed by the handlers
    /// take effect from the next notification.
    /// </summary>
    public void SendMessageToAll<T>(T msg) where T : struct
    {
        if (this.listeners.Count == 0)
        {
            return;
        }

        IMessageReceiver[] recipients = this.listeners.ToArray();
        foreach (IMessageReceiver listener in recipients)
        {
            UnityEngine.Object engineObject = listener as UnityEngine.Object;
            if (!ReferenceEquals(engineObject, null) && engineObject == null)
            {
                this.listeners.Remove(listener);
                continue;
            }

            listener.SendMsg(msg);
        }
    }

    /// <summary>
    /// Sends a notification that carries no data.
    /// </summary>
    public void SendMessageToAll<T>() where T : struct
    {
        this.SendMessageToAll(default(T));
    }
}
