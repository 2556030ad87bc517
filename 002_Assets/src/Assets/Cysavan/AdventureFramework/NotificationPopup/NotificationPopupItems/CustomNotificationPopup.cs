/*
 * Notification popup whose text, type and sprite are supplied by the caller and fixed after
 * construction, for messages that have no dedicated class.
 */
namespace Assets.Cysavan.AdventureFramework.NotificationPopup.NotificationPopupItems
{
    internal class CustomNotificationPopup : INotificationPopup
    {
        /// <summary>
        /// Type defaults to Warning and the sprite to SadSquirrel, the same values the fixed error
        /// popups return.
        /// </summary>
        public CustomNotificationPopup(string title, string description, NotificationType type = NotificationType.Warning, string spriteName = "SadSquirrel")
        {
            this.Title = title;
            this.Description = description;
            this.Type = type;
            this.SpriteName = spriteName;
        }
        #region INotificationPopup Members

        public NotificationType Type
        {
            get;
            private set;
        }

        public string Title
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public string SpriteName
        {
            get;
            private set;
        }

        #endregion
    }
}
