/*
 * Drives the whole start-up through GameHost, with a fresh engine and data folder for each test.
 * Each test runs frames until a scene is loaded, then checks one of four things: the signed-in
 * user, start-up with the server stopped, a sign-in the server refuses, or the localized text
 * table. The progress test restarts on the same data folder, so the second start signs in as the
 * same player.
 */
using Assets.Cysavan.AdventureFramework.i18n;
using UnityEngine;
using Xunit;

namespace Tests.Game
{
    public class StartUpTests
    {
        [Fact]
        public void SignsInFillsTheUserAndLoadsTheFirstLevelThenTheLockerRoom()
        {
            AdventureFrameworkGrandWizard wizard = GameHost.Start();

            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
            Assert.True(wizard.IsAuthenticated);
            Assert.Equal(500, wizard.user.Coins);
            Assert.Equal(5, wizard.user.CurrentLives);
            Assert.Equal(0, wizard.user.CurrentLevel);
            Assert.Equal(1, LevelData.levelIndexToLoad);

            // Level 1 is saved with 3 stars and 1200 points, and the test waits for the upload so
            // the restart does not race it.
            LevelService.UpdateLevel(1, 3, 1200);
            Assert.True(GameHost.RunUntil(() => !LevelService.IsUploadingLevelScore));
            // Passing the old persistentDataPath keeps the saved device id, so the restart signs
            // in as the same player and is sent to the locker room instead of the first level.
            wizard = GameHost.Start(Application.persistentDataPath);

            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "locker_room"));
            Assert.Equal(1, wizard.user.CurrentLevel);
            Assert.Equal(3, LevelService.NumberOfStars(1));
            Assert.Equal(1200, LevelService.Highscore(1));
        }

        [Fact]
        public void WithTheServerDownStartsWithoutAuthentication()
        {
            GameHost.Server.Stop();
            try
            {
                AdventureFrameworkGrandWizard wizard = GameHost.Start();

                Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene", 30));
                Assert.False(wizard.IsAuthenticated);
                // Without the server, loading stops at 50 percent and the player still gets 5
                // lives.
                Assert.Equal(50f, wizard.backendLoadingPercent);
                Assert.Equal(5, LifeManager.Instance.Lives);
            }
            finally
            {
                // Every test in the run shares the static server, so it is started again even when
                // an assertion fails.
                GameHost.Server.Start();
            }
        }

        [Fact]
        public void ASignInTheServerRefusesStartsWithoutAuthenticationAtOnce()
        {
            AdventureFrameworkGrandWizard wizard = GameHost.Start();
            // The server refuses an empty device id with an error body that holds no token.
            PlayerPrefs.SetString("MobileId", string.Empty);

            // The short 5-second limit checks that a refused sign-in gives up at once rather than
            // waiting out the offline path.
            Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene", 5));
            Assert.False(wizard.IsAuthenticated);
        }

        [Fact]
        public void LocalizedTextComesFromTheEnglishTableOrMarksAMissingKey()
        {
            GameHost.Start();

            Assert.Equal("Could not connect to Facebook. Please try again later.", TextResource.GetString("facebook.error.description"));
            Assert.Equal("Score: 1200", TextResource.GetStringFormat("levelComplete.scoreCounter.currentScore", 1200));
            // A key missing from the table comes back wrapped in three exclamation marks on each
            // side.
            Assert.Equal("!!!no.such.key!!!", TextResource.GetString("no.such.key"));
        }
    }
}
