using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Cysavan.AdventureFramework;
using UnityEngine;

/// <summary>
/// The player's level results (stars and best score per level, loaded from the server, each
/// finished level uploaded) and friends' highscores per level. The current level, the highest one
/// won, is the user's "CurrentLevel" pref and only moves forward.
/// </summary>
public static class LevelService
{
    private const string baseUrl = "level/";
    private static readonly Dictionary<int, int> stars = new Dictionary<int, int>();
    private static readonly Dictionary<int, int> scores = new Dictionary<int, int>();
    private static readonly Dictionary<int, LevelHighscores> highscores = new Dictionary<int, LevelHighscores>();

    public static bool Loading { get; set; }
    public static bool IsUploadingLevelScore { get; set; }

    /// <summary>
    /// The level UpdateLevel last saw, the stars it had before, and whether it gained stars.
    /// </summary>
    public static int CompletedLevel { get; set; }
    public static int OldStars { get; set; }
    public static bool NewStarsAcquired { get; set; }

    public static void GetServerContent()
    {
        Loading = true;
        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "GetLevels/", AdventureFrameworkGrandWizard.Instance.TokenJSON) { maximumRetryCount = 2 };
        request.Send(levelsLoaded, 3000);
    }

    /// <summary>
    /// The server's results replace the stored ones.
    /// </summary>
    private static void levelsLoaded(HTTP.Request request)
    {
        Loading = false;
        if (request.response == null)
        {
            return;
        }
        JSONObject json = new JSONObject(request.response.Text);
        if (json["Levels"] == null)
        {
            return;
        }
        stars.Clear();
        scores.Clear();
        foreach (JSONObject level in json["Levels"].list)
        {
            stars[(int)level["Level"].n] = (int)level["Stars"].n;
            scores[(int)level["Level"].n] = (int)level["Score"].n;
        }
        RefreshCurrentLevel((int)json["CurrentLevel"].n);
    }

    public static int NumberOfStars(int level)
    {
        int result;
        return stars.TryGetValue(level, out result) ? result : 0;
    }

    public static int Highscore(int level)
    {
        int result;
        return scores.TryGetValue(level, out result) ? result : 0;
    }

    public static int CurrentLevel()
    {
        return UserPrefs.GetInt("CurrentLevel", 0);
    }

    public static void RefreshCurrentLevel(int level)
    {
        if (level <= CurrentLevel())
        {
            return;
        }
        UserPrefs.SetInt("CurrentLevel", level);
        AdventureFrameworkGrandWizard.Instance.user.CurrentLevel = level;
    }

    /// <summary>
    /// Keeps the better stars and score, and uploads the result when online. A failed level (no
    /// stars) leaves the current level as it is. The flower dust collected in the level joins the
    /// total: added on the server when online, else cached for the next sync.
    /// </summary>
    public static void UpdateLevel(int level, int newStars, int score)
    {
        FlowerDustManager.Instance.TotalDust = FlowerDustManager.Instance.ChangeTotalDust(FlowerDustManager.Instance.CurrentDust);
        CompletedLevel = level;
        OldStars = NumberOfStars(level);
        NewStarsAcquired = newStars > OldStars;
        stars[level] = Math.Max(OldStars, newStars);
        scores[level] = Math.Max(Highscore(level), score);
        if (newStars > 0)
        {
            RefreshCurrentLevel(level);
        }
        if (!AdventureFrameworkGrandWizard.Instance.IsAuthenticated || Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }
        Hashtable data = new Hashtable(4);
        data.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        data.Add("Level", level);
        data.Add("Stars", newStars);
        data.Add("Score", score);
        IsUploadingLevelScore = true;
        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "UpdateLevel/", data) { maximumRetryCount = 2 };
        request.Send(levelUpdated, 3000);
    }

    private static void levelUpdated(HTTP.Request request)
    {
        IsUploadingLevelScore = false;
        if (request.response == null)
        {
            return;
        }
        JSONObject json = new JSONObject(request.response.Text);
        if (json["Level"] == null)
        {
            return;
        }
        int level = (int)json["Level"].n;
        stars[level] = Math.Max(NumberOfStars(level), (int)json["Stars"].n);
        scores[level] = Math.Max(Highscore(level), (int)json["Score"].n);
        RefreshCurrentLevel((int)json["CurrentLevel"].n);
    }

    /// <summary>
    /// Null until friends' scores for the level are loaded, or when nobody has a score there.
    /// </summary>
    public static LevelHighscores GetHighscoresByLevel(int level)
    {
        LevelHighscores result;
        return highscores.TryGetValue(level, out result) ? result : null;
    }

    /// <summary>
    /// Reads the reply to Social/GetFriendsLevelStatsByLevelAndId/: the level and its scores,
    /// best first, the player's own included.
    /// </summary>
    public static void FriendsLevelStatsLoaded(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
        JSONObject json = new JSONObject(request.response.Text);
        if (json["Scores"] == null || json["Scores"].list.Count == 0)
        {
            return;
        }
        int level = (int)json["LevelId"].n;
        highscores[level] = new LevelHighscores
        {
            LevelNumber = level,
            Scores = json["Scores"].list.Select(s => new UserLevelScore { FacebookId = s["FacebookId"].str, Username = s["Username"].str, Score = (int)s["Score"].n, Stars = (int)s["Stars"].n }).ToArray()
        };
    }

    public static void ClearLevelScoreOnCompletedLevel(int level)
    {
        highscores.Remove(level);
    }

    /// <summary>
    /// Forgets every result and highscore list until they are loaded again.
    /// </summary>
    public static void ClearLevelScores()
    {
        stars.Clear();
        scores.Clear();
        highscores.Clear();
    }
}
