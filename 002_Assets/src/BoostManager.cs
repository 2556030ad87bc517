/*
 * Tracks how many of each game boost the player holds and the level at which each boost unlocks.
 * The static constructor reads the unlock levels once from a bundled JSON resource. Counts live in
 * a static dictionary filled from the server when online and authenticated, and from UserPrefs
 * otherwise. Offline changes are applied locally, saved to UserPrefs and logged with
 * LateUploadManager. Online consumption is sent to the server, and the local count is then
 * replaced by the quantity the server returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BoostManager
{
    private const string baseUrl = "boost/";

    /// <summary>
    /// Null until InitialRefresh runs; the lazy calls below create it on first use.
    /// </summary>
    private static Dictionary<GameBoost, int> Boosts;
    private static Dictionary<GameBoost, int> BoostUnlocks;

    public BoostManager()
    {
    }

    static BoostManager()
    {
        var unlocksFile = Resources.Load("JSON/BoostsUnlockSettings") as TextAsset;
        var jObject = JObject.Parse(unlocksFile.text);
        // Maps each entry's boostType name, matched to a GameBoost without regard to case, to its
        // unlocksAfter level.
        BoostUnlocks = jObject["unlocks"].ToDictionary(token => (GameBoost) Enum.Parse(typeof (GameBoost), (string) token["boostType"], true), token => (int) token["unlocksAfter"]);
    }

    public static void InitialRefresh()
    {
        // Replaces any held counts with an empty dictionary before reloading.
        Boosts = new Dictionary<GameBoost, int>();
        Refresh();
    }

    public static void Refresh()
    {
        // if not connected load boosts from stored prefs
        if (!AdventureFrameworkGrandWizard.Instance.IsAuthenticated || Application.internetReachability == NetworkReachability.NotReachable)
        {
            LoadFromUserPrefs();

            return;
        }

        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + "boost/GetBoosts/",
            AdventureFrameworkGrandWizard.Instance.TokenJSON)
        {
            maximumRetryCount = 2,
        };

        request.Send(boostsLoaded, 3000);
    }

    public static int BoostCount(GameBoost boost)
    {
        if (boost == GameBoost.NONE) return 0;

        // Starts loading: offline the stored counts are read at once, online 0 is reported until
        // the counts arrive.
        if (Boosts == null)
        {
            InitialRefresh();
        }

        var result = 0;
        if (!Boosts.TryGetValue(boost, out result)) return 0;

        return result;
    }

    public static bool ConsumeBoost(GameBoost boost)
    {
        // An empty or unloaded dictionary starts a load and reports failure, so the first use
        // after startup consumes nothing.
        if (Boosts == null || Boosts.Count <= 0)
        {
            InitialRefresh();

            return false;
        }

        var result = 0;
        if (!Boosts.TryGetValue(boost, out result)) return false;
        if (result <= 0) return false;

        // Online, the count is not lowered here; boostConsumed later writes the quantity the
        // server reports.
        if (Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            var data = new Hashtable(2);
            data.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
            data.Add("BoostId", (int) boost);

            HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + "boost/ConsumeBoost/",
                data) {
                    maximumRetryCount = 2,
                };

            request.Send(boostConsumed, 3000);
        }
        else
        {
            // Offline, one boost is taken locally, logged for later upload with amount 1, and
            // saved.
            Boosts[boost] = result - 1;
            LateUploadManager.LogEvent(LateUploadEventType.USE_BOOST, ((int)boost).ToString(), "1");
            SaveUserPrefs();
        }

        // Achievement progress is reported on both paths, before the server has answered.
        switch (boost)
        {
            case GameBoost.EXTENDED_GUIDE:
                AchievementManager.AchievementProgress("AUseGuide", 100d);
                break;
            case GameBoost.LARGE_BUCKET:
                AchievementManager.AchievementProgress("AUseBucket", 100d);
                break;
            case GameBoost.EXTRA_MOVES:
                AchievementManager.AchievementProgress("AUseMoves", 100d);
                break;
        }

        return true;
    }

    /// <summary>
    ///  LateUpload
    /// </summary>
    public static void AddBoostOnLine(int amount, GameBoost gameBoost)
    {
        int boostId = (int)gameBoost;
        Hashtable data = new Hashtable();
        data.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        data.Add("BoostId", boostId);
        data.Add("Amount", amount);
        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + "lateupload/UpdateBoosts/",
            data) {
                maximumRetryCount = 2,
            };

        request.Send(SyncBoostResponse, 3000);
    }

    /// <summary>
    /// Writes the server's amount into memory through SetBoost without saving it to UserPrefs.
    /// </summary>
    public static void SyncBoostResponse(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }

        JSONObject json = new JSONObject(request.response.Text);
        var boostId = (int) json["BoostId"].n;
        var amount = (int) json["Amount"].n;
        SetBoost((GameBoost)boostId, amount);


    }

    public static bool AddBoost(int amount, GameBoost boost)
    {
        // Online and authenticated, this changes nothing and returns false; only the offline path
        // grants boosts here.
        if (Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            return false;
        }

        //going offline
        LateUploadManager.LogEvent(LateUploadEventType.WIN_BOOST, ((int)boost).ToString(), amount.ToString());

        // Offline, InitialRefresh fills the new dictionary from UserPrefs before the amount is
        // added.
        if (Boosts == null || Boosts.Count <= 0) InitialRefresh();

        if (!Boosts.ContainsKey(boost)) Boosts.Add(boost, 0);

        Boosts[boost] += amount;

        SaveUserPrefs();
        return true;
    }
    private static void SaveUserPrefs()
    {
        // If no dictionary exists yet, a load is started instead and nothing is written.
        if (Boosts == null)
        {
            InitialRefresh();
            return;
        }
        string r = string.Empty;

        foreach (var i in Boosts)
        {
            // Example: {1: 2, 3: 0} is stored as "1=2|3=0"; the separator goes before every entry
            // except the first.
            r += (r.Length > 1 ? "|" : string.Empty) + (int)i.Key + "=" + i.Value;
        }

        UserPrefs.SetString("boosts", r);
    }

    private static void LoadFromUserPrefs()
    {
        if (Boosts == null)
        {
            // InitialRefresh creates the dictionary, and its Refresh call, when offline, calls
            // back into this method.
            InitialRefresh();
            return;
        }
        var loaded = UserPrefs.GetString("boosts");

        var loadedBoosts = loaded.Split("|".ToCharArray());
        // Splitting never gives zero entries. An empty stored string gives one empty entry, which
        // the length check below skips, leaving the dictionary empty.
        if (loadedBoosts.Length <= 0) return;

        Boosts.Clear();

        foreach (var s in loadedBoosts)
        {
            var vals = s.Split("=".ToCharArray());
            if (vals.Length < 2) continue;

            // Each entry is "id=quantity"; for example "3=2" sets boost 3 to 2.
            var boost = (GameBoost)(int.Parse(vals[0]));
            var quant = int.Parse(vals[1]);

            Boosts.Add(boost, quant);
        }

    }

    private static void boostsLoaded(HTTP.Request request)
    {
        if (request.response == null) return;

        var j = new JSONObject(request.response.Text);

        // A missing or null Boosts field leaves the current counts unchanged.
        if (j["Boosts"] != null && j["Boosts"].type != JSONObject.Type.NULL)
        {
            Boosts = new Dictionary<GameBoost, int>();

            foreach (var jBoost in j["Boosts"].list)
            {
                Boosts.Add((GameBoost)(int)jBoost["BoostId"].n, (int)jBoost["Quantity"].n);
            }


            // Every GameBoost value missing from the response is added with 0, so later lookups
            // always find an entry.
            foreach (GameBoost boost in Enum.GetValues(typeof(GameBoost)))
            {
                if (Boosts.ContainsKey(boost))
                {
                    continue;
                }
                Boosts.Add(boost, 0);
            }

            if (BoostHandler.Instance != null) BoostHandler.Instance.RefreshPermanentBoosts();
        }
    }

    private static void boostConsumed(HTTP.Request request)
    {
        if (request.response == null) return;

        var j = new JSONObject(request.response.Text);

        int id = (int)j["BoostId"].n;
        int quantity = (int)j["Quantity"].n;

        // The indexer adds the id if it is absent.
        Boosts[(GameBoost)id] = quantity;

        SaveUserPrefs();
    }

    public static void SetBoost(GameBoost id, int amount)
    {
        if (Boosts == null)
        {
            Boosts = new Dictionary<GameBoost, int>();
        }

        if (!Boosts.ContainsKey(id))
        {
            Boosts.Add(id, amount);
            return;
        }

        Boosts[id] = amount;
    }

    public static bool IsUnlocked(GameBoost boostType)
    {
        var level = 0;
        if (BoostUnlocks.TryGetValue(boostType, out level))
        {
            // A boost is unlocked once the current level reaches its unlocksAfter level; boosts
            // absent from the settings never unlock.
            return level <= LevelService.CurrentLevel();
        }

        return false;
    }

    public static GameBoost UnlockForLevel(int level)
    {
        foreach (var boostUnlock in BoostUnlocks)
        {
            // Returns the first boost found whose unlock level equals the given level, or NONE
            // when there is none.
            if(boostUnlock.Value == level) return boostUnlock.Key;
        }

        return GameBoost.NONE;
    }

    public static int GetUnlockLevel(GameBoost boost)
    {
        var level = 0;
        if (BoostUnlocks.TryGetValue(boost, out level))
        {
            return level;
        }

        return 0;
    }
}
