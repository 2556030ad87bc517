/*
 * Warning popup whose localized text is read under the invalidtoken.error keys, with the
 * SadSquirrel sprite. While AdventureFrameworkGrandWizard.WasInvalidToken is set, closing any
 * popup reloads the load screen.
 */
using Assets.Cysavan.AdventureFramework.i18n;

namespace Assets.Cysavan.AdventureFramework.NotificationPopup.NotificationPopupItems
{
    internal class InvalidTokenErrorPopup : INotificationPopup
    {
        #region INotificationPopup Members

        public NotificationType Type
        {
            get { return NotificationType.Warning; }
        }

        public string Title
        {
            get { return TextResource.GetString("invalidtoken.error.title"); }
        }

        public string Description
        {
            get { return TextResource.GetString("invalidtoken.error.description"); }
        }

        public string SpriteName
        {
            get { return "SadSquirrel"; }
        }

        #endregion
    }
}
