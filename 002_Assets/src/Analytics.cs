/*
 * Queues analytics events in a static in-memory list, saves the unsent ones to the "analytics"
 * user preference, and uploads them through GoogleAnalyticsHelper whenever the network is
 * reachable. Init must run first: it sets the account and domain, reloads the saved queue (which
 * already tries an upload), then logs a game-start event and a device event. Each LogEvent appends
 * an item, rewrites the preference, and tries an upload. During an upload, each item that
 * LogCachedEvent accepts is removed and the preference is rewritten. Saved items are joined by "|"
 * and their fields by ";".
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;

public class Analytics {
	public static string Studio = AdventureSettings.StudioName;
	public static string AppName = AdventureSettings.AppName;
	public static string VersionNumber = AdventureSettings.AppVersion;
	public static string AccountId = AdventureSettings.GoogleAccount;
	public static string Domain = AdventureSettings.GoogleDomain;

    /// <summary>
    /// This is the shared queue of LogItem objects. The "analytics" preference mirrors it after
    /// every change, so events that were not yet uploaded survive a restart.
    /// </summary>
    static ArrayList cachedLogs = new ArrayList();

	public static void Init() {
		GoogleAnalyticsHelper.Settings(Analytics.AccountId, Analytics.Domain);

        fillFromUserPrefs();
        LogEvent("game", "start", UserPrefs.GetInt("daysPlayed", 1));
        LogEvent("device", UnityEngine.SystemInfo.deviceModel, 0);
	}

    public static void LogEvent(string action, string opt_label, int opt_value) {
		// In the editor an event is dropped outright, not cached, so nothing reaches the
		// preference or the server.
		if (Application.isEditor)
			return;

        cachedLogs.Add(new LogItem(action, opt_label, opt_value));
        setUserPrefs();

        if (Application.internetReachability != NetworkReachability.NotReachable)
            lateUpload();
	}

    private static void fillFromUserPrefs() {
        cachedLogs.Clear();
        string str = UserPrefs.GetString("analytics", string.Empty);

        if (string.IsNullOrEmpty(str))
            return;

        // For example, "game;start;3;100|device;x;0;101" yields two items. Empty segments between
        // separators are skipped by RemoveEmptyEntries.
        var strings = str.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < strings.Length; i++) {
            if (string.IsNullOrEmpty(strings[i]))
                continue;
            cachedLogs.Add(new LogItem(strings[i]));
        }

        if(cachedLogs.Count > 0)
            lateUpload();
    }

    private static void setUserPrefs() {
        if (cachedLogs.Count <= 0) {
            UserPrefs.SetString("analytics", string.Empty);
            return;
        }

        string str = string.Empty;
        // Items are joined with a trailing "|" that is cut off below, so two items become
        // "a;b;1;5|c;d;2;6".
        foreach (LogItem i in cachedLogs.ToArray(typeof(LogItem))) {
            if(!i.WasSent)
                str += i.Serialize() + "|";
        }

        if (str.Length > 0)
            str = str.Substring(0, str.Length - 1);

        UserPrefs.SetString("analytics", str);
    }

    private static void lateUpload() {
        if (cachedLogs.Count <= 0)
            return;

        if (Application.internetReachability == NetworkReachability.NotReachable)
            return;

        try {
            // The loop walks a copy of the queue because Remove is called inside it, and changing
            // an ArrayList while enumerating it directly throws.
            var logs = (LogItem[])cachedLogs.ToArray(typeof(LogItem));
            foreach (LogItem i in logs) {
                LogItem iFinal = i;
                if (GoogleAnalyticsHelper.LogCachedEvent(Studio, AppName + "V" + VersionNumber, i.Action, i.Label, i.Value, i.Time)) {
                    cachedLogs.Remove(iFinal);
                    // The preference is rewritten after every accepted item, so if a later item
                    // fails, only the unsent items stay saved.
                    setUserPrefs();
                }
            }
        } catch { }
    }
}

/// <summary>
/// One analytics event plus its epoch timestamp, stored in the text form "Action;Label;Value;Time".
/// </summary>
public class LogItem {
    public string Action;
    public string Label;
    public int Value;
    public long Time;
    public bool WasSent = false;

    public LogItem(string action, string label, int val) {
        this.Action = action;
        this.Label = label;
        this.Value = val;

        this.Time = GoogleAnalyticsHelper.GetEpochTime();
    }

    /// <summary>
    /// This rebuilds an item from the Serialize format, for example "game;start;3;100" gives Value
    /// 3 and Time 100. A short or non-numeric string throws here.
    /// </summary>
    public LogItem(string str) {
        var strings = str.Split(";".ToCharArray());

        this.Action = strings[0];
        this.Label = strings[1];
        this.Value = int.Parse(strings[2]);
        this.Time = long.Parse(strings[3]);
    }

    /// <summary>
    /// Any ";" or "|" in Action or Label is replaced in place, so the field and item separators
    /// stay unambiguous. For example, the label "a|b" is stored as "a-b".
    /// </summary>
    public string Serialize() {
        if (this.Label.Contains(";") || this.Action.Contains(";")) {
            this.Label = this.Label.Replace(";", ",");
            this.Action = this.Action.Replace(";", ",");
        }

        if (this.Label.Contains("|") || this.Action.Contains("|")) {
            this.Label = this.Label.Replace("|", "-");
            this.Action = this.Action.Replace("|", "-");
        }

        return this.Action + ";" + this.Label + ";" + this.Value.ToString() + ";" + this.Time.ToString();
    }
}
