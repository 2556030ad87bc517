/*
 * Warning popup whose localized title and description are looked up under the facebook.error keys
 * on every read, shown with the FBICON sprite in the shared popup view.
 */
using Assets.Cysavan.AdventureFramework.i18n;

namespace Assets.Cysavan.AdventureFramework.NotificationPopup.NotificationPopupItems
{
    internal class FacebookErrorPopup : INotificationPopup
    {
        #region INotificationPopup Members

        public NotificationType Type
        {
            get { return NotificationType.Warning; }
        }

        public string Title
        {
            get { return TextResource.GetString("facebook.error.title"); }
        }

        public string Description
        {
            get { return TextResource.GetString("facebook.error.description"); }
        }

        public string SpriteName
        {
            get { return "FBICON"; }
        }

        #endregion
    }
}
