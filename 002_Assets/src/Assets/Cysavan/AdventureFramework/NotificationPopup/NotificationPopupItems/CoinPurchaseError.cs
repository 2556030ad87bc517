/*
 * Warning popup for a failed coin purchase. Its title and description are looked up in
 * TextResource on every read, and the popup view shows it with the SadSquirrel sprite.
 */
using Assets.Cysavan.AdventureFramework.i18n;

namespace Assets.Cysavan.AdventureFramework.NotificationPopup.NotificationPopupItems
{
    internal class CoinPurchaseError : INotificationPopup
    {
        #region INotificationPopup Members

        public NotificationType Type
        {
            get { return NotificationType.Warning; }
        }

        public string Title
        {
            get { return TextResource.GetString("coinPurchaseError.title"); }
        }

        public string Description
        {
            get { return TextResource.GetString("coinPurchaseError.description"); }
        }

        public string SpriteName
        {
            get { return "SadSquirrel"; }
        }

        #endregion
    }
}
