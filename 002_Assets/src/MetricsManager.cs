/*
 * Static front for gameplay analytics. Most event methods log to Analytics where relevant, then to
 * AdventureFrameworkGrandWizard's CustomLogger and, while UseTcpLogger is set, to its
 * RealTimeLogger with the same arguments. Progression, shop and social calls also add to
 * per-session counters, which SessionEnd reports together with the play time and then clears.
 * RetentionGameStart keeps play-day and play-week counts in UserPrefs and reports the first game
 * of each day as well as day 2 and day 7 retention. Every logging call goes through
 * AdventureFrameworkGrandWizard.Instance.
 */
using System;

public class MetricsManager
{
    /// <summary>
    /// Session counters, summed between SessionEnd calls and sent together by it.
    /// </summary>
    private static int usedLives = 0;
    private static int usedBoosts = 0;
    private static int completedLevels = 0;
    private static int socialInteractions = 0;
    private static int usedCoins = 0;

    private static int dailyGameCount = 0;
    private static int weeklyGameCount = 0;

    /// <summary>
    /// Set when the class is first used and again by each SessionEnd, so play time is measured from
    /// then.
    /// </summary>
    private static DateTime startDate = DateTime.Now;

    /// <summary>
    /// Turning this off skips only the RealTimeLogger calls; Analytics and CustomLogger still
    /// receive events.
    /// </summary>
    public static bool UseTcpLogger = true;

    /// <summary>
    /// Only session stats restart here; the daily game count lives on in UserPrefs.
    /// </summary>
    private static void clearSessionStats()
    {
        usedLives = 0;
        usedBoosts = 0;
        completedLevels = 0;
        socialInteractions = 0;
        usedCoins = 0;
        startDate = DateTime.Now;
    }

    // Progression
    // Levels
    public static void ProgressionLevelStarted(int levelIndex, int attempt, int starCount, int[] boostsUsed)
    {
        // Example: starting attempt 3 of level 12 logs category "level_12", action "start", value
        // 3.
        Analytics.LogEvent("level_" + levelIndex, "start", attempt);
        // Every listed boost counts toward the session total; boostsUsed must not be null.
        usedBoosts += boostsUsed.Length;

		AdventureFrameworkGrandWizard.Instance.CustomLogger.ProgressionLevelStarted (levelIndex, attempt, starCount, boostsUsed);
		if (UseTcpLogger) {
			AdventureFrameworkGrandWizard.Instance.RealTimeLogger.ProgressionLevelStarted (levelIndex, attempt, starCount, boostsUsed);
		}
    }


    public static void ProgressionLevelFailed(int levelIndex, int attempt, int extraMoves, int secondsPlayed, int flowerDust, int blueTaken, int blueLeft)
    {
        Analytics.LogEvent("level_" + levelIndex, "failed", extraMoves);
        // A failed attempt counts as one used life in the session, and so does an exit.
        usedLives++;

		AdventureFrameworkGrandWizard.Instance.CustomLogger.ProgressionLevelFailed (levelIndex, attempt, extraMoves, secondsPlayed, flowerDust, blueTaken, blueLeft);
		if (UseTcpLogger) {
			AdventureFrameworkGrandWizard.Instance.RealTimeLogger.ProgressionLevelFailed (levelIndex, attempt, extraMoves, secondsPlayed, flowerDust, blueTaken, blueLeft);
		}
    }

    // Star count = 1 - 3 for stars earned
    public static void ProgressionLevelComplete(int levelIndex, int attempt, int stars, int extraMoves, int secondsPlayed, int flowerDust, int shotsleft)
    {
        // The Analytics value is the star count, 1 to 3.
        Analytics.LogEvent("level_" + levelIndex, "completed", stars);
        completedLevels++;

		AdventureFrameworkGrandWizard.Instance.CustomLogger.ProgressionLevelComplete (levelIndex, attempt, stars, extraMoves, secondsPlayed, flowerDust, shotsleft);
		if (UseTcpLogger) {
			AdventureFrameworkGrandWizard.Instance.RealTimeLogger.ProgressionLevelComplete (levelIndex, attempt, stars, extraMoves, secondsPlayed, flowerDust, shotsleft);
		}
    }


    public static void ProgressionLevelExit(int levelIndex, int movesLeft, int secondsPlayed)
    {
        Analytics.LogEvent("level_" + levelIndex, "exit", movesLeft);
        usedLives++;
		
		AdventureFrameworkGrandWizard.Instance.CustomLogger.ProgressionLevelExit (levelIndex, movesLeft, secondsPlayed);
		if (UseTcpLogger) {
			AdventureFrameworkGrandWizard.Instance.RealTimeLogger.ProgressionLevelExit (levelIndex, movesLeft, secondsPlayed);
		}
    }
	
	/// <summary>
	/// Reported only to RealTimeLogger, and only while UseTcpLogger is set; Analytics and
	/// CustomLogger receive nothing.
	/// </summary>
	public static void ProgressionLevelBuyMoves(int levelIndex, int movesBought)
	{
		if (UseTcpLogger) {
			AdventureFrameworkGrandWizard.Instance.RealTimeLogger.ProgressionLevelBuyMoves (levelIndex, movesBought);
		}
	}

    public static void ShopCoinWindow(string openedFrom, int coinValue, bool accepted)
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.ShopCoinWindow (openedFrom, coinValue, accepted);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.ShopCoinWindow (openedFrom, coinValue, accepted);
        }
    }

    public static void ShopConfirmWindow(string product, bool accepted, int coinsSpent = 0)
    {
        // The Analytics event carries no product or amount, and coinsSpent is added to the session
        // total only for an accepted purchase.
        if(accepted) {
            Analytics.LogEvent("shop", "buy", 0);
            usedCoins += coinsSpent;
        }

        // Dots become underscores before the loggers see the name, so "pack.small" becomes
        // "pack_small"; a null product throws here.
        product = product.Replace(".", "_");

        AdventureFrameworkGrandWizard.Instance.CustomLogger.ShopConfirmWindow (product, accepted);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.ShopConfirmWindow (product, accepted);
        }

    }

    public static void ShopOpenTab(string tab)
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.ShopOpenTab (tab);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.ShopOpenTab (tab);
        }
    }

    //General stuff
    public static void SocialSendGift(string gift, bool sent) // Gift types "life", flowerdust"
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.SocialSendGift (gift, sent);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.SocialSendGift (gift, sent);
        }

        // Counted whether or not the gift was actually sent.
        socialInteractions++;
    }

    public static void SocialAskLife()
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.SocialAskLife ();
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.SocialAskLife ();
        }

        socialInteractions++;
    }

    public static void SocialRecieveGift(string gift, int count) // Gift types "life", flowerdust"
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.SocialRecieveGift (gift, count);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.SocialRecieveGift (gift, count);
        }

        socialInteractions++;
    }

    /// <summary>
    /// Connecting Facebook is logged but not counted as a social interaction.
    /// </summary>
    public static void SocialConnectFacebook()
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.SocialConnectFacebook ();
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.SocialConnectFacebook ();
        }
    }

    public static void SocialSelfie()
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.SocialSelfie ();
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.SocialSelfie ();
        }

        socialInteractions++;
    }

    public static void SocialInviteFriends(int friendCount, bool sent)
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.SocialInviteFriends (friendCount, sent);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.SocialInviteFriends (friendCount, sent);
        }

        // Counted whether or not the invites were sent.
        socialInteractions++;
    }

    public static void SocialShare(string type)
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.SocialShare (type);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.SocialShare (type);
        }
        socialInteractions++;
    }

    //Meta
    public static void MetaSpin()
    {
        Analytics.LogEvent ("machine", "spin", 0);
        AdventureFrameworkGrandWizard.Instance.CustomLogger.MetaSpin ();
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.MetaSpin ();
        }
    }

    public static void MetaVisitMachine(bool hasDust)
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.MetaVisitMachine (hasDust);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.MetaVisitMachine (hasDust);
        }
    }

    public static void MetaVisitWardrobe()
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.MetaVisitWardrobe ();
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.MetaVisitWardrobe ();
        }
    }


    /// <summary>
    /// A null head or body is passed unchanged to both loggers.
    /// </summary>
    public static void MetaSetAvatar(int? head, int? body)
    {
        AdventureFrameworkGrandWizard.Instance.CustomLogger.MetaSetAvatar (head, body);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.MetaSetAvatar (head, body);
        }
        Analytics.LogEvent ("wardrobe", "change", 0);
    }


    //Sessions
    public static void SessionEnd()
    {
        Analytics.LogEvent ("game", "end", 0);
        // Uses local time, and the seconds are truncated to an int when reported.
        TimeSpan playSpan = DateTime.Now - startDate;

        AdventureFrameworkGrandWizard.Instance.CustomLogger.SessionEnd (completedLevels, usedBoosts, usedCoins, usedLives, socialInteractions, (int)playSpan.TotalSeconds);
        if(UseTcpLogger) {
            AdventureFrameworkGrandWizard.Instance.RealTimeLogger.SessionEnd (completedLevels, usedBoosts, usedCoins, usedLives, socialInteractions, (int)playSpan.TotalSeconds);
        }
        // Clearing after the report starts the next session's counters and clock from zero.
        clearSessionStats ();
    }

    //Retention
    public static void RetentionGameStart()
    {
        //Keep track of the dates played
        string firstDatePlayed = UserPrefs.GetString ("firstDatePlayed", string.Empty);

        // The first-ever call stores today's date in the current culture's short format, and later
        // calls keep that date.
        if (string.IsNullOrEmpty(firstDatePlayed))
        {
            firstDatePlayed = DateTime.Now.ToShortDateString();
            UserPrefs.SetString("firstDatePlayed", firstDatePlayed);
        }

        // With no saved last date today is used, so the first-ever start is not treated as a new
        // day and daysPlayed stays at its default of 1.
        DateTime lastDatePlayed = DateTime.Parse(UserPrefs.GetString ("lastDatePlayed", DateTime.Now.ToShortDateString()));
        // The saved count of today's games plus this one; it restarts at 1 below when the day has
        // changed.
        dailyGameCount = UserPrefs.GetInt("dailyGameCount", 0)+1;

        // Only the day of the year is compared. A change bumps daysPlayed, restarts the daily
        // count, and triggers the week and retention checks.
        if (lastDatePlayed.DayOfYear != DateTime.Now.DayOfYear)
        {
            dailyGameCount = 1;
            UserPrefs.SetInt ("daysPlayed", UserPrefs.GetInt ("daysPlayed", 1) + 1);

            var ci = System.Globalization.CultureInfo.CurrentCulture;
            // Weeks start on Monday and week 1 is the week holding January 1, so a last game on
            // Sunday and a start on Monday count as a new week.
            var lastGameWeek = ci.Calendar.GetWeekOfYear(lastDatePlayed, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);
            var nowWeek = ci.Calendar.GetWeekOfYear(DateTime.Now, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);
            
            if (lastGameWeek != nowWeek)
            {
                UserPrefs.SetInt("weeksPlayed", UserPrefs.GetInt("weeksPlayed", 1) + 1);
            }

            // Day 2 retention
            DateTime dateFirstPlayed = DateTime.Parse(firstDatePlayed);
            // The first date parses to midnight, so Days is 1 between 24 and 48 hours after that
            // midnight. For example, a start at 09:00 on the day after the first play is 33 hours
            // later and fires day 2 retention. These checks run only on a day's first game.
            TimeSpan timeSinceFirstPlay = DateTime.Now - dateFirstPlayed;
            
            if (timeSinceFirstPlay.Days == 1)
            {
				AdventureFrameworkGrandWizard.Instance.CustomLogger.RetentionDay (2);
				if (UseTcpLogger) {
					AdventureFrameworkGrandWizard.Instance.RealTimeLogger.RetentionDay (2);
				}
            }
            // Day 7 retention
            if (timeSinceFirstPlay.Days == 7)
            {
				AdventureFrameworkGrandWizard.Instance.CustomLogger.RetentionDay (7);
				if (UseTcpLogger) {
					AdventureFrameworkGrandWizard.Instance.RealTimeLogger.RetentionDay (7);
				}
            }
        }

        UserPrefs.SetInt("dailyGameCount", dailyGameCount);
        UserPrefs.SetString("lastDatePlayed", DateTime.Now.ToShortDateString());

        // A day's first game also reports the day and week totals; later games report only the
        // count.
        if (dailyGameCount == 1)
        {
			AdventureFrameworkGrandWizard.Instance.CustomLogger.RetentionGameStart (dailyGameCount, UserPrefs.GetInt ("daysPlayed", 1), UserPrefs.GetInt ("weeksPlayed", 1));
			if (UseTcpLogger) {
				AdventureFrameworkGrandWizard.Instance.RealTimeLogger.RetentionGameStart (dailyGameCount, UserPrefs.GetInt ("daysPlayed", 1), UserPrefs.GetInt ("weeksPlayed", 1));
			}
        }
        else
        {
            AdventureFrameworkGrandWizard.Instance.CustomLogger.RetentionGameStart (dailyGameCount);
            if(UseTcpLogger) {
                AdventureFrameworkGrandWizard.Instance.RealTimeLogger.RetentionGameStart (dailyGameCount);
            }
        }

        // Analytics is initialised at the end of each call, after this call's events have been
        // logged.
        Analytics.Init ();
    }
}
