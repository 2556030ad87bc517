namespace Assets.Cysavan.AdventureFramework.NotificationPopup
{
    /// <summary>
    /// The content of a notification popup.
    /// </summary>
    public interface INotificationPopup
    {
        string Title { get; }
        string Description { get; }
        string SpriteName { get; }
        NotificationType Type { get; }
    }
}
