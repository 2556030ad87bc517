namespace Assets.Cysavan.AdventureFramework.NotificationPopup
{
    /// <summary>
    /// The look of a notification popup.
    /// </summary>
    public enum NotificationType
    {
        Warning,
        Error,
    }
}
