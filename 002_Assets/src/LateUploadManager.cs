/*
 * Buffers player changes locally in PlayerPrefs and pushes them to the server's "lateupload/"
 * endpoints when SyncStats runs. LogEvent records coin spending, avatar unlocks and boost changes.
 * Avatars are stored as "h=4|b=7" strings, boosts as "id=amount" pairs, and coin spends as
 * "amount=guid" transactions. SyncStats reloads each cache, sends it and clears the avatar and
 * boost caches without waiting for replies. The response callbacks then apply the server's values.
 * A coin transaction stays stored until the server echoes its id, so unconfirmed spends are
 * re-sent on each sync.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using HTTP;

public class LateUploadManager
{
    private static string baseUrl = "lateupload/";

    /// <summary>
    /// In-memory avatar ids, mirrored in the "cachedAvatar" pref; addItem keeps each list free of
    /// duplicates.
    /// </summary>
    public static List<int> Head = new List<int>();
    public static List<int> Body = new List<int>();
    public static List<int> Extra = new List<int>();

    /// <summary>
    /// Mirror of the "cachedBoosts" pref, mapping each boost to its accumulated change since the
    /// last upload.
    /// </summary>
    private static Dictionary<GameBoost, int> cachedBoosts = new Dictionary<GameBoost, int>();

    /// <summary>
    /// data must parse as an integer for every handled type. WIN_BOOST adds val, USE_BOOST
    /// subtracts one, USE_COINS adds data to a running cachedCoins total, and other event types are
    /// only logged.
    /// </summary>
    public static void LogEvent(LateUploadEventType t, string data, string val = "")
    {
        Debug.Log("late upload " + t + " : " + data);
        switch (t)
        {
            case LateUploadEventType.USE_COINS:
                PlayerPrefs.SetInt("cachedCoins", PlayerPrefs.GetInt("cachedCoins", 0) + int.Parse(data));

                break;
            case LateUploadEventType.UNLOCK_BODY:
                addItem(Body,int.Parse(data));
                saveAvatars();
                break;
            case LateUploadEventType.UNLOCK_HEAD:
                addItem(Head, int.Parse(data));
                saveAvatars();
                break;
            case LateUploadEventType.WIN_BOOST:
                changeBoost((GameBoost)(int.Parse(data)), int.Parse(val));
                break;
            case LateUploadEventType.USE_BOOST:
                changeBoost((GameBoost)(int.Parse(data)), -1);
                break;
        }
    }

    /// <summary>
    /// A negative cachedDust calls UseDust with 0 and a positive one adds the whole amount. Boosts
    /// and avatars are reloaded from PlayerPrefs before upload, so values saved in an earlier
    /// session are sent too.
    /// </summary>
    public static void SyncStats()
    {
        // dust
        // important: fail safety is needed in every method that gets called in here!
        if (PlayerPrefs.GetInt("cachedDust", 0) < 0)
        {
            FlowerDustManager.UseDust(0);
        }
        else if (PlayerPrefs.GetInt("cachedDust", 0) > 0)
        {
            FlowerDustManager.AddDust(PlayerPrefs.GetInt("cachedDust", 0));
        }

        // sync coins
        if (PlayerPrefs.GetInt("cachedCoins", 0) != 0)
        {
            ConsumeCoins();
        }

        // sync boosts
        fillBoosts();
        uploadBoosts();

        // sync avatars
        loadAvatars();
        uploadAvatars();
    }

    #region AvatarHandling

    /// <summary>
    /// Loading first merges any entries already in PlayerPrefs with the in-memory lists before the
    /// pref is overwritten. For example, Head {4} and Body {7} are written as "h=4|b=7".
    /// </summary>
    private static void saveAvatars()
    {
        loadAvatars();

        var newString = string.Empty;
        foreach (var h in Head)
        {
            newString += "h=" + h + "|";
        }
        foreach (var b in Body)
        {
            newString += "b=" + b + "|";
        }
        foreach (var e in Extra)
        {
            newString += "e=" + e + "|";
        }
        // remove last |
        if (newString.Length > 0)
        {
            newString = newString.Substring(0, newString.Length - 1);
        }
        PlayerPrefs.SetString("cachedAvatar", newString);
    }
    public static void loadAvatars()
    {
        // An empty pref splits into one empty entry whose prefix matches none of h, b or e, so
        // nothing is added.
        var avatarString = PlayerPrefs.GetString("cachedAvatar");
        var avatars = avatarString.Split("|".ToCharArray());
        if (avatars.Length <= 0)
        {
            return;
        }
        foreach (var h in avatars)
        {
            var av = h.Split("=".ToCharArray());
            if (av[0] == "h")
            {
                addItem(Head, int.Parse(av[1]));
            }
            else if (av[0] == "b")
            {
                addItem(Body, int.Parse(av[1]));                
            }
            else if(av[0]=="e")
            {
                addItem(Extra, int.Parse(av[1]));                                
            }
        }
    }
    private static void addItem(List<int> addTo, int data)
    {
        if (addTo.Contains(data))
        {
            return;
        }
        addTo.Add(data);
    }
    #endregion

    #region boostHandling
    /// <summary>
    /// Empty or malformed entries without "=" are skipped; an empty pref leaves the cache empty.
    /// </summary>
    private static void fillBoosts()
    {
        cachedBoosts.Clear();
        var boostString = PlayerPrefs.GetString("cachedBoosts");
        var boosts = boostString.Split("|".ToCharArray());
        if (boosts.Length <= 0)
        {
            return;
        }
        foreach (var boost in boosts)
        {
            var val = boost.Split("=".ToCharArray());
            if (val.Length < 2)
            {
                continue;
            }
            var boostId = (GameBoost)int.Parse(val[0]);
            var boostVal = int.Parse(val[1]);
            cachedBoosts.Add(boostId, boostVal);
        }
    }

    /// <summary>
    /// Pairs are written in Enum.GetValues order. For example, a cache of {2:3, 5:-1} becomes
    /// "2=3|5=-1".
    /// </summary>
    private static void saveBoosts()
    {
        var boostsString = "";
        foreach (var boost in Enum.GetValues(typeof(GameBoost)))
        {
            if(cachedBoosts.ContainsKey((GameBoost)boost))
            {
                boostsString = boostsString + (int)boost + "=" + cachedBoosts[(GameBoost)boost] + "|";
            }
        }
        //remove the last |
        if (boostsString.Length > 0)
        {
            boostsString = boostsString.Substring(0, boostsString.Length - 1);
        }
        PlayerPrefs.SetString("cachedBoosts", boostsString);
    }

    /// <summary>
    /// The pref is read only when the cache is empty, and the value is a change, not a total. A
    /// USE_BOOST on an unseen boost stores -1, and the result is persisted at once.
    /// </summary>
    private static void changeBoost(GameBoost boostId, int val)
    {
        if (cachedBoosts.Count <= 0)
        {
            fillBoosts();
        }

        int boostAmount = 0;
        if (!cachedBoosts.TryGetValue(boostId, out boostAmount))
        {
            cachedBoosts.Add(boostId, 0);
        }

        cachedBoosts[boostId] = boostAmount + val;
        
        saveBoosts();
    }
    #endregion

    #region syncSqlData
    /// <summary>
    /// Only Body and Head are sent; Extra is left as is. The local lists and pref are cleared right
    /// after sending, before any response arrives.
    /// </summary>
    private static void uploadAvatars()
    {
        foreach (var body in Body)
        {
            syncBody(body);
        }
        foreach (var head in Head)
        {
            syncHead(head);
        }
        Body.Clear();
        Head.Clear();
        PlayerPrefs.SetString("cachedAvatar", string.Empty);
    }

    public static void syncBody( int body)
    {
        var post = new Hashtable(2);
        post.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        post.Add("Body", body);

        var r = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "UnlockBody/", post);
        r.maximumRetryCount = 2;
        r.Send(syncBodyResponse,3000);    
    }

    public static void syncHead(int head)
    {
        var post = new Hashtable(2);
        post.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        post.Add("Head", head);

        var r = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "UnlockHead/", post);
        r.maximumRetryCount = 2;
        r.Send(syncHeadResponse,3000);  
    }

    private static void syncBodyResponse(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
        Debug.Log("synced body "+request.response.Text);
        var o = new JSONObject(request.response.Text);
        // Body unlocks pass the id as the second argument, while syncHeadResponse passes it as the
        // first.
        AvatarService.UnlockAvatar(null, (int)o["AvatarId"].n,null);
    }
    private static void syncHeadResponse(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
        Debug.Log("synced head " + request.response.Text);
        var o = new JSONObject(request.response.Text);
        AvatarService.UnlockAvatar((int)o["AvatarId"].n, null,null);
    }

    /// <summary>
    /// Each boost's accumulated change is sent, then the cache and pref are emptied whether or not
    /// the uploads succeed.
    /// </summary>
    private static void uploadBoosts()
    {
        foreach (var boost in Enum.GetValues(typeof(GameBoost)))
        {
            if(cachedBoosts.ContainsKey((GameBoost)boost))
            {
                syncBoost((int)boost,cachedBoosts[(GameBoost)boost]);
            }
        }
        cachedBoosts.Clear();
        PlayerPrefs.SetString("cachedBoosts", string.Empty);
    }

    private static void syncBoost(int boostId,int amount)
    {
        var post = new Hashtable(2);
        post.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        post.Add("BoostId", boostId);
        post.Add("Amount", amount);

        var r = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "UpdateBoosts/", post);
        r.maximumRetryCount = 2;
        r.Send(syncBoostResponse,3000);          
    }

    private static void syncBoostResponse(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
        var o = new JSONObject(request.response.Text);
        // The server's returned amount replaces the local boost count.
        BoostManager.SetBoost((GameBoost)(int)o["BoostId"].n, (int)o["Amount"].n); 
    }
    #endregion

    #region SqlHandlingWithDoubleLikePreSaving
    #region CoinManagement
    /// <summary>
    /// A spend of 50 cached coins appends "50=&lt;guid&gt;|". Every stored transaction is then sent
    /// again, including older unconfirmed ones, which reuse their original ids.
    /// </summary>
    private static void ConsumeCoins()
    {
        var valToConsume = PlayerPrefs.GetInt("cachedCoins", 0) + "=" + Guid.NewGuid().ToString() + "|";
        
        PlayerPrefs.SetString("coinTransactions",
                              PlayerPrefs.GetString(
                                  "coinTransactions",
                                  string.Empty) + valToConsume);
        // Zeroing here, after the spend is safely in coinTransactions, stops the same coins from
        // being queued twice.
        PlayerPrefs.SetInt("cachedCoins", 0);

        var coinString = PlayerPrefs.GetString("coinTransactions");
        var coinTransactions = coinString.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        foreach (var transaction in coinTransactions)
        {
            executeTransaction(transaction);
        }
    }

    private static void executeTransaction(string transaction)
    {
        var transData = transaction.Split("=".ToCharArray());
        // Entries without an "=" or without an integer amount can never be sent, so they are
        // removed from the stored list instead.
        if (transData.Length < 2)
        {
            PlayerPrefs.SetString("coinTransactions",
                                  PlayerPrefs.GetString(
                                      "coinTransactions",
                                      string.Empty).Replace(
                                          transaction + "|",
                                          string.Empty));
            return;
        }
        var amount = 0;
        if (int.TryParse(transData[0], out amount))
        {
            var post = new Hashtable(2);
            post.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
            post.Add("Amount", amount);
            post.Add("TransactionId", transData[1]);

            var r = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "ConsumeCoins/", post);
            r.maximumRetryCount = 2;
            r.Send(consumeCoinsResponse,3000);
        }
        else
        {
            PlayerPrefs.SetString("coinTransactions",
                                  PlayerPrefs.GetString(
                                      "coinTransactions",
                                      string.Empty).Replace(
                                          transaction + "|",
                                          string.Empty));
        }
    }
    private static void consumeCoinsResponse(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
        Debug.Log("consumed coins " + request.response.Text);

        var o = new JSONObject(request.response.Text);
        
        var transId = o["TransactionId"].str;
        var coinString = PlayerPrefs.GetString("coinTransactions");
        var coinTransactions = coinString.Split("|".ToCharArray());
        
        foreach (var transaction in coinTransactions)
        {
            // Matches the entry by the trailing transaction id, removes only that entry with its
            // "|", and leaves any others queued.
            if(transaction.EndsWith(transId))
            {
                PlayerPrefs.SetString("coinTransactions",
                                  PlayerPrefs.GetString(
                                      "coinTransactions",
                                      string.Empty).Replace(
                                          transaction + "|",
                                          string.Empty));
                break;
            }
        }

        // The server's coin total is applied even when no stored entry matched the echoed id.
        AdventureFrameworkGrandWizard.Instance.user.Coins = (int)o["Amount"].n;
        UserPrefs.SetInt("Coins", AdventureFrameworkGrandWizard.Instance.user.Coins);
    }
    #endregion
    #endregion
}
