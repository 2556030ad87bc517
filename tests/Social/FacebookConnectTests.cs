using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Social
{
    public class FacebookConnectTests
    {
        /// <summary>The notification popup once it shows the Facebook error.</summary>
        private static bool ShowsFacebookError()
        {
            NotificationPopupView view = Object.FindObjectOfType<NotificationPopupView>();
            return view != null && view.gameObject.activeSelf && view.Title.text == "Facebook error" && view.Sprite.spriteName == "FBICON";
        }

        [Fact]
        public void AFailedConnectShowsTheFacebookErrorAndTheNextStartSignsInByDeviceIdAfterTheRetryFails()
        {
            AdventureFrameworkGrandWizard wizard = SocialScene.NewPlayer();
            long userId = wizard.user.UserId;
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));

            // The connect button of the menus.
            FacebookWrapper.FacebookConnect();
            Assert.False(wizard.IsFacebook);
            Assert.True(GameHost.RunUntil(ShowsFacebookError, 1));
            Assert.Equal("Could not connect to Facebook. Please try again later.", Object.FindObjectOfType<NotificationPopupView>().Description.text);

            // The connect is remembered: the next start tries again, fails, signs in by device id
            // and shows the error once the load screen is left.
            wizard = GameHost.Start(Application.persistentDataPath);
            Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && wizard.user.UserId == userId, 5));
            Assert.False(wizard.IsFacebook);
            Assert.Null(Object.FindObjectOfType<NotificationPopupView>());
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName != "loadScreen" && ShowsFacebookError(), 5));
            Assert.Empty(wizard.Friends);
        }
    }
}
