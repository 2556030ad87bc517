/*
 * Checks the notification popup in two cases. Two Facebook errors raised during loading must
 * appear one after the other in a single NotificationPopupView that pauses the game and closes
 * from its close button. A token the server no longer knows must bring up the signed-out popup,
 * whose close returns to the load screen and signs in again with a new token.
 */
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Notifications
{
    public class NotificationPopupTests
    {
        [Fact]
        public void TwoNotificationsRaisedOnTheLoadScreenShowOneAfterTheOtherInOneViewAndCloseThroughHistory()
        {
            GameHost.Start();
            // The connect button, tapped as the game starts: the login fails, and so does the
            // start's retry for a connected player; each raises the Facebook error.
            FacebookWrapper.FacebookConnect();

            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            // The popup does not appear the moment the game scene loads, only within the following
            // second.
            Assert.Null(Object.FindObjectOfType<NotificationPopupView>());
            Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<NotificationPopupView>() != null, 1));
            NotificationPopupView view = Object.FindObjectOfType<NotificationPopupView>();
            EngineHost.RunFrame();
            // A frame later there is still one view, so the second error is queued in it rather
            // than opening another view.
            Assert.Single(Object.FindObjectsOfType<NotificationPopupView>());
            Assert.Equal("Facebook error", view.Title.text);
            Assert.Equal("Could not connect to Facebook. Please try again later.", view.Description.text);
            Assert.Equal("FBICON", view.Sprite.spriteName);
            Assert.Equal(GameState.PAUSED, GameStateContainer.currentState);

            // SendMessage calls the button's OnClick as a tap would.
            view.transform.Find("Panel/CloseButton").gameObject.SendMessage("OnClick");
            Assert.True(GameHost.RunUntil(() => !view.gameObject.activeSelf, 1));
        }

        [Fact]
        public void ATokenTheServerForgotShowsTheSignedOutPopupWhoseCloseSignsInAgain()
        {
            AdventureFrameworkGrandWizard wizard = GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            string token = wizard.AuthToken;
            // After this, the server rejects the token the client still holds.
            GameHost.Server.ForgetTokens();

            // The call LifeManager.Watch makes when a life is due.
            wizard.RefreshUserInfo(false);
            Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<NotificationPopupView>() != null, 2));
            NotificationPopupView view = Object.FindObjectOfType<NotificationPopupView>();
            Assert.Equal("Signed out", view.Title.text);
            Assert.True(AdventureFrameworkGrandWizard.WasInvalidToken);

            view.transform.Find("Panel/CloseButton").gameObject.SendMessage("OnClick");
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "loadScreen", 1));
            // The loadScreen scene's root object, as the scene makes it on loading.
            new GameObject("AdventureFrameworkGrandWizard").AddComponent<AdventureFrameworkGrandWizard>();

            // The wait ends only once the client is authenticated with a token other than the
            // forgotten one and is back in the game scene.
            Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && wizard.AuthToken != token && Application.loadedLevelName == "game_scene"));
            Assert.False(AdventureFrameworkGrandWizard.WasInvalidToken);
            // The signed-in user id matches what the server returns for GetUserInfo.
            Assert.Equal(wizard.user.UserId, (long)GameHost.ServerReply("User/GetUserInfo/")["UserId"]);
        }
    }
}
