// Replaces Google Play Games' PlayGamesPlatform: a sign-in service, so nobody is signed in.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    /// <summary>Google Play Games with nobody signed in: achievement calls report failure.</summary>
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static bool DebugLogEnabled { get; set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            callback(false);
        }
    }
}
