/// <summary>
/// Something that others can listen to: it sends its notifications to the receivers in its
/// <see cref="NotificationListeners"/>.
/// </summary>
public interface INotificationSender
{
    NotificationListeners NotificationListeners { get; }
}
