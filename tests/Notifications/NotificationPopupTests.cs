using Assets.Cysavan.AdventureFramework.NotificationPopup;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Notifications
{
    public class NotificationPopupTests
    {
        /// <summary>A caller's notification, as the game's own error popups are.</summary>
        private sealed class Note : INotificationPopup
        {
            public Note(string title)
            {
                Title = title;
            }

            public string Title { get; private set; }
            public string Description { get { return Title + " happened."; } }
            public string SpriteName { get { return "SadSquirrel"; } }
            public NotificationType Type { get { return NotificationType.Error; } }
        }

        [Fact]
        public void TwoNotificationsQueuedOnTheLoadScreenShowOneAfterTheOtherAndCloseThroughHistory()
        {
            GameHost.Start();
            NotificationPopupManager.Show(new Note("First"));
            NotificationPopupManager.Show(new Note("Second"));

            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            Assert.Null(Object.FindObjectOfType<NotificationPopupView>());
            Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<NotificationPopupView>() != null, 1));
            NotificationPopupView view = Object.FindObjectOfType<NotificationPopupView>();
            Assert.Equal("Second", view.Title.text);
            EngineHost.RunFrame();
            Assert.Equal("First", view.Title.text);
            Assert.Equal("First happened.", view.Description.text);
            Assert.Equal("SadSquirrel", view.Sprite.spriteName);
            Assert.Equal(GameState.PAUSED, GameStateContainer.currentState);
            Assert.Same(view, Object.FindObjectOfType<NotificationPopupView>());

            view.transform.Find("Panel/CloseButton").gameObject.SendMessage("OnClick");
            Assert.True(GameHost.RunUntil(() => !view.gameObject.activeSelf, 1));
        }

        [Fact]
        public void ATokenTheServerForgotShowsTheSignedOutPopupWhoseCloseSignsInAgain()
        {
            AdventureFrameworkGrandWizard wizard = GameHost.SignIn();
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            string token = wizard.AuthToken;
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

            Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && wizard.AuthToken != token && Application.loadedLevelName == "game_scene"));
            Assert.False(AdventureFrameworkGrandWizard.WasInvalidToken);
            Assert.Equal(wizard.user.UserId, (long)GameHost.ServerReply("User/GetUserInfo/")["UserId"]);
        }
    }
}
