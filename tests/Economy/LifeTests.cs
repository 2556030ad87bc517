/*
 * Tests lives. A played level takes one life in the game and on the server, and a gifted life
 * gives it back. While the player is away, lives refill one per interval, up to five.
 */
using System;
using System.Globalization;
using Tests.Game;
using Xunit;

namespace Tests.Economy
{
    public class LifeTests
    {
        [Fact]
        public void ALevelPlayedTakesALifeAndAGiftedLifeGivesItBackOnTheServerToo()
        {
            AdventureFrameworkGrandWizard wizard = GameHost.SignIn();
            Assert.Equal(5, LifeManager.Instance.Lives);

            LifeManager.ConsumeLife(1, false);
            Assert.Equal(4, LifeManager.Instance.Lives);
            Assert.True(GameHost.RunUntil(() => wizard.user.CurrentLives == 4, 2));
            Assert.Equal(4, (int)GameHost.ServerReply("User/GetUserInfo/")["CurrentLives"]);
            // About 20 minutes remain until the next life once one has been used.
            Assert.InRange(LifeManager.Instance.TimeUntilNextLife.TotalMinutes, 19, 20.1);

            LifeManager.AddLife(1, true);
            Assert.Equal(5, LifeManager.Instance.Lives);
            Assert.True(GameHost.RunUntil(() => (int)GameHost.ServerReply("User/GetUserInfo/")["CurrentLives"] == 5, 2));
        }

        [Fact]
        public void LivesComeBackOnePerIntervalWhileAwayUpToTheMaximum()
        {
            AdventureFrameworkGrandWizard wizard = GameHost.Start();
            // Sets the saved lives and a next-life time minutesOverdue in the past, reinitializes
            // LifeManager, and returns the minutes until the next life.
            Func<int, int, int> away = (lives, minutesOverdue) =>
            {
                UserPrefs.SetInt("CurrentLives", lives);
                UserPrefs.SetString("NextLifeAt", DateTime.UtcNow.AddMinutes(-minutesOverdue).ToString(CultureInfo.InvariantCulture));
                LifeManager.Instance.Init(wizard.MinutesBetweenLives);
                return (int)Math.Round((DateTime.Parse(UserPrefs.GetString("NextLifeAt"), CultureInfo.InvariantCulture) - DateTime.UtcNow).TotalMinutes);
            };

            // With a 20-minute interval, being 5 minutes overdue gives one life (1 to 2), and the
            // next comes in 20 - 5 = 15.
            Assert.Equal(15, away(1, 5));
            Assert.Equal(2, LifeManager.Instance.Lives);
            // At 50 minutes overdue, lives come at -50, -30 and -10, so 1 + 3 = 4, and the next is
            // due in 10.
            Assert.Equal(10, away(1, 50));
            Assert.Equal(4, LifeManager.Instance.Lives);
            // 300 minutes would be worth 15 lives, but the count stops at 5, and AddLife keeps it
            // there too.
            away(1, 300);
            Assert.Equal(5, LifeManager.Instance.Lives);
            LifeManager.AddLife(1, false);
            Assert.Equal(5, LifeManager.Instance.Lives);
        }
    }
}
