/*
 * Checks the analytics sent when the game starts and when it pauses and resumes. StatsD lines are
 * caught by StatsdListener, and calls are recorded in the Calls lists of Adjust and
 * GoogleAnalyticsHelper, which are cleared first so that only this run's calls are seen. Ns is the
 * prefix that every expected StatsD name carries.
 */
using System;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Notifications
{
    public class MetricsTests
    {
        private const string Ns = "Game.1.0.Android.English.FBN.unity.";

        [Fact]
        public void ANewPlayersStartSendsTheSessionAndLevelStartToStatsdAdjustAndAnalytics()
        {
            using (StatsdListener statsd = new StatsdListener())
            {
                Adjust.Calls.Clear();
                GoogleAnalyticsHelper.Calls.Clear();
                AdventureFrameworkGrandWizard wizard = GameHost.Start();

                Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));
                // The level name puts the user's AB variant right after the level number.
                string level = Ns + "level.1" + wizard.user.ABVariant + ".start.";
                // The lines arrive over TCP, so the test waits up to 3 seconds; the "|c" suffix
                // marks counters.
                Assert.True(GameHost.RunUntil(() => statsd.Has(level + "attempt.1:1|c") && statsd.Has(level + "stars.0:1|c"), 3));
                Assert.True(statsd.Has(Ns + "session.start.dailyGames.1:1|c"));
                Assert.True(statsd.Has(Ns + "session.start.dayCount.1:1|c"));
                Assert.Contains("trackEvent ADJUST_EVENT_TOKEN_LEVEL_STARTED levelIndex=1,attempt=1,stars=0,boosts=0", Adjust.Calls);
                Assert.Contains(GoogleAnalyticsHelper.Calls, c => c.StartsWith("LogCachedEvent Studio GameV1.0 level_1 start 1 "));
            }
        }

        [Fact]
        public void PauseEndsTheSessionAndResumeStartsTheNextGameOfTheDayOrANewDay()
        {
            using (StatsdListener statsd = new StatsdListener())
            {
                Adjust.Calls.Clear();
                AdventureFrameworkGrandWizard wizard = GameHost.SignIn();
                Assert.True(GameHost.RunUntil(() => Application.loadedLevelName == "game_scene"));

                // Pausing ends the session, and each session total arrives as a "|ms" timing line.
                wizard.OnApplicationPause(true);
                foreach (string total in new[] { "completedLevels", "usedBoosts", "usedCoins", "usedLives", "socialInteractions", "secondsPlayed" })
                {
                    string name = Ns + "session.end." + total + ":";
                    Assert.True(GameHost.RunUntil(() => statsd.Has(l => l.StartsWith(name) && l.EndsWith("|ms")), 3), total);
                }
                Assert.Contains(Adjust.Calls, c => c.StartsWith("trackEvent ADJUST_EVENT_TOKEN_SESSION_END completedLevels="));

                wizard.OnApplicationPause(false);
                // Resuming on the same day counts the second game of the day.
                Assert.True(GameHost.RunUntil(() => statsd.Has(Ns + "session.start.dailyGames.2:1|c"), 3));

                string yesterday = DateTime.Now.AddDays(-1).ToShortDateString();
                UserPrefs.SetString("firstDatePlayed", yesterday);
                UserPrefs.SetString("lastDatePlayed", yesterday);
                // With the first and last played dates set to yesterday, the next resume counts as
                // a new day: day count 2 and retention day 2, with the daily game count reset to
                // 1.
                wizard.OnApplicationPause(false);
                Assert.True(GameHost.RunUntil(() => statsd.Has(Ns + "session.start.dayCount.2:1|c") && statsd.Has(Ns + "retention.days.2:1|c"), 3));
                Assert.Equal(1, UserPrefs.GetInt("dailyGameCount"));
            }
        }
    }
}
