// Stands in for the game engine: the social platform (achievements, leaderboards), never signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>The social platform: the local user is not authenticated and every report fails.</summary>
    public static class Social
    {
        /// <summary>A player who never signs in.</summary>
        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { callback(false); }
        }

        public static ILocalUser localUser { get; } = new LocalUser();
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }
        public static void ReportScore(long score, string board, Action<bool> callback) { callback(false); }

        public static void ShowAchievementsUI()
        {
        }

        public static void ShowLeaderboardUI()
        {
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>The signed-in player.</summary>
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    /// <summary>A leaderboard.</summary>
    public interface ILeaderboard
    {
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    /// <summary>Game Center options; no effect here.</summary>
    public static class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
        }
    }
}
