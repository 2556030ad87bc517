/*
 * Checks that achievement progress sent while signed in but unauthenticated is logged as such, and
 * that a restart after three days played stores DisableGameCenter, after which progress no longer
 * logs that message.
 */
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Notifications
{
    public class AchievementTests
    {
        [Fact]
        public void ProgressWaitsForSignInWhichGooglePlayRefusesOnceThreeDaysArePlayed()
        {
            GameHost.SignIn();
            Assert.False(PlayerPrefs.HasKey("DisableGameCenter"));
            AchievementManager.AchievementProgress("AUseMoves", 100);
            Assert.Contains("gamecenter user not authenticated", GameHost.Log);

            UserPrefs.SetInt("daysPlayed", 3);
            GameHost.Start(Application.persistentDataPath);
            Assert.Equal(1, PlayerPrefs.GetInt("DisableGameCenter", 0));
            AchievementManager.AchievementProgress("AUseMoves", 100);
            Assert.DoesNotContain("gamecenter user not authenticated", GameHost.Log);
        }
    }
}
