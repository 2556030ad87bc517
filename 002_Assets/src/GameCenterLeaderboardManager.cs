using UnityEngine;

/// <summary>
/// Keeps running leaderboard totals locally and reports them when the player is signed in.
/// </summary>
public class GameCenterLeaderboardManager
{
    static UnityEngine.SocialPlatforms.ILeaderboard dustLB;
    static UnityEngine.SocialPlatforms.ILeaderboard spinLB;
    static UnityEngine.SocialPlatforms.ILeaderboard levelLB;

    /// <summary>
    /// Adds the collected dust to the stored total and reports it.
    /// </summary>
    public static void UpdateDust(int dustCollected)
    {
        // The total is stored before the sign-in check, so dust keeps adding up offline and the
        // next report sends the full sum. For example, 40 stored plus 10 collected reports 50.
        int dust = PlayerPrefs.GetInt("LBDust",0);
        dust+=dustCollected;
        PlayerPrefs.SetInt("LBDust",dust);
        if (!UnityEngine.Social.localUser.authenticated) return;
        string id = "LBDust";
        reportScore(id, dust);
    }

    /// <summary>
    /// Counts a won spin and reports the total.
    /// </summary>
    public static void UpdateSpinWin()
    {
        // Same rule: the count grows even when not signed in.
        int spin = PlayerPrefs.GetInt("LBSpin", 0) + 1;
        PlayerPrefs.SetInt("LBSpin", spin);
        if (!UnityEngine.Social.localUser.authenticated) return;
        string id = "LBSpin";
        reportScore(id, spin);
    }

    /// <summary>
    /// Counts a completed level and reports the total.
    /// </summary>
    public static void UpdateLevelComplete()
    {
        int level = PlayerPrefs.GetInt("LBLevel", 0) + 1;
        PlayerPrefs.SetInt("LBLevel", level);
        if (!UnityEngine.Social.localUser.authenticated) return;
        string id = "LBLevel";
        reportScore(id, level);
    }

    private static void reportScore(string lbId, int score)
    {
        // The stored key is mapped to the platform leaderboard id through
        // AchievementManager.GetSetting. The outcome is only logged.
        Social.ReportScore(score, AchievementManager.GetSetting(lbId), success =>
        {
            if (success)
            {
                Debug.Log("Successfully reported " + lbId);
            }
            else
            {
                Debug.Log("Failed to report " + lbId);
            }

        });
    }

}
