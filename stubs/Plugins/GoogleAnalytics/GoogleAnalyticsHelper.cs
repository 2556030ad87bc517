// Replaces the Google Analytics helper plug-in: analytics, so calls are recorded and nothing is sent.
using System;
using System.Collections.Generic;

/// <summary>Records each call as a line in Calls; nothing is sent, and every cached event counts as logged.</summary>
public static class GoogleAnalyticsHelper
{
    public static readonly List<string> Calls = new List<string>();

    public static void Settings(string accountId, string domain)
    {
        Calls.Add("Settings " + accountId + " " + domain);
    }

    public static bool LogCachedEvent(string category, string application, string action, string label, int value, long time)
    {
        Calls.Add(string.Join(" ", "LogCachedEvent", category, application, action, label, value, time));
        return true;
    }

    /// <summary>Seconds since 1970-01-01 UTC.</summary>
    public static long GetEpochTime()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
