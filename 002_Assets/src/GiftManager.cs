/*
 * Holds the player's pending gifts, keyed by gift id, and exchanges gifts with the backend. Server
 * gifts arrive through GetPendingGifts and raise NewGifts for unseen ids. GiveGiftFromSquirrly
 * adds a local gift on a 12-hour cooldown kept in UserPrefs. AcceptGift removes a gift and asks
 * the server to accept it, and giftAccepted applies the reward the server reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class GiftManager {

    public delegate void NewGiftsEventHandler(IEnumerable<GiftInfo> newGifts);


    private const string BaseUrl = "Social/";

    public static Dictionary<long, GiftInfo> PendingGifts = new Dictionary<long, GiftInfo>();

    public static event NewGiftsEventHandler NewGifts;
    private static void OnNewGifts(IEnumerable<GiftInfo> newgifts)
    {
        // Copying the delegate keeps it from becoming null between the check and the call if the
        // last handler unsubscribes.
        var handler = NewGifts;
        if (handler != null) handler(newgifts);
    }

    /// <summary>
    /// With no stored time, the cooldown counts as over since midnight today, so the first gift is
    /// available at once. The stored time is written and parsed with DateTime's culture-dependent
    /// string form.
    /// </summary>
    public static DateTime NextPossibleGiftTime { get { var time = UserPrefs.GetString("NextSquirrlyGiftTime", string.Empty); return time == string.Empty ? DateTime.Today : DateTime.Parse(time); } }

    public static TimeSpan TimeUntilNextGiftTime { get { return NextPossibleGiftTime - DateTime.Now; } }

    public static void GiveGiftFromSquirrly(GiftTypes t)
    {
        if (!AskAFriendCooldown()) return;

        var gift = new GiftInfo();

        gift.GiftId = -1;

        // Local gifts take negative ids starting at -1 and stepping down past any in use; for
        // example, with -1 and -2 pending, the new gift gets -3.
        while (PendingGifts.ContainsKey(gift.GiftId))
        {
            gift.GiftId--;
        }

        gift.From = -1;
        gift.GiftType = (int) t;
        gift.GiftValue = 1;

        PendingGifts.Add(gift.GiftId, gift);

        // The next gift becomes possible 12 hours after this one.
        UserPrefs.SetString("NextSquirrlyGiftTime", DateTime.Now.AddHours(12).ToString());
    }

    public static bool AskAFriendCooldown()
    {
        return DateTime.Now >= NextPossibleGiftTime;
    }

    public static string GetGiftIcon(GiftTypes t)
    {
        switch (t)
        {
            case GiftTypes.FlowerDust: return "Vial128x128";
            case GiftTypes.Lives: return "Lives_ONE";
            case GiftTypes.ExtraMoves: return "3 moves";
            // Body and head gifts share one icon; unknown types get an empty name.
            case GiftTypes.Body: return "GiftDressIcon";
            case GiftTypes.Head: return "GiftDressIcon";
            default: return string.Empty;
        }
    }

    public static void GetPendingGifts()
    {
        HTTP.Request request = 
            new HTTP.Request(
                "POST", 
                AdventureFrameworkGrandWizard.Endpoint + "Social/GetPendingGifts/", 
                AdventureFrameworkGrandWizard.Instance.TokenJSON
            )
            {
                  maximumRetryCount = 2,
            };

        request.Send(giftsLoaded, 3000);
    }

    private static void giftsLoaded(HTTP.Request request)
    {
        // Progress is counted before the null check, so a failed request still advances loading.
        AdventureFrameworkGrandWizard.Instance.backendLoadingPercent += AdventureFrameworkGrandWizard.percentPerBackendRequest;
        if (request.response == null)
        {
            return;
        }

        JSONObject json = new JSONObject(request.response.Text);
        if (json["Gifts"] == null)
        {
            return;
        }

        var newGifts = new List<GiftInfo>();

        foreach (var g in json["Gifts"].list)
        {
            var gift = new GiftInfo();
            gift.GiftId = (long) g["GiftId"].n;
            gift.From = (long) g["From"].n;
            gift.GiftType = (int) g["GiftType"].n;
            gift.GiftValue = (int) g["GiftValue"].n;

            // Gifts already pending are skipped, so polling again neither duplicates them nor
            // announces them again.
            if (!PendingGifts.ContainsKey(gift.GiftId))
            {
                PendingGifts.Add(gift.GiftId, gift);
                newGifts.Add(gift);
            }
        }

        // Handlers are called only when at least one gift is new.
        if(newGifts.Any()) OnNewGifts(newGifts);
    }

    public static void SendGift(long recipient, GiftTypes giftType, int giftValue)
    {
        Hashtable data = new Hashtable(4);
        data.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        data.Add("Recipient", recipient);
        data.Add("GiftType", (int) giftType);
        data.Add("GiftValue", giftValue);

        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + "Social/SendGift/",
            data) {
                  maximumRetryCount = 2,
            };

        request.Send(giftSent, 3000);

        // The metric is recorded when the request is sent, not when it succeeds.
        MetricsManager.SocialSendGift(giftType.ToString(), true);
    }

    public static void AssignTemplateGift(long recipient, long giftId)
    {
        Hashtable data = new Hashtable(3);
        data.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        data.Add("Recipient", recipient);
        data.Add("GiftId", giftId);

        HTTP.Request request = new HTTP.Request("POST",
            AdventureFrameworkGrandWizard.Endpoint + "Social/AssignTemplateGift/",
            data) {
                  maximumRetryCount = 2,
            };

        // Uses the same giftSent callback as SendGift.
        request.Send(giftSent, 3000);
    }

    private static void giftSent(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
    }

    public static void AcceptGift(long giftId)
    {
        if (!PendingGifts.ContainsKey(giftId))
        {
            return;
        }

        Hashtable data = new Hashtable(2);
        data.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        data.Add("GiftId", giftId);

        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + "Social/AcceptGift/",
            data) {
                  maximumRetryCount = 2,
            };

        request.Send(giftAccepted, 3000);

        // The gift leaves the pending list as soon as the request is sent, before the server
        // answers.
        PendingGifts.Remove(giftId);
    }
    private static void giftAccepted(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }

        JSONObject json = new JSONObject(request.response.Text);

        // The reward is taken from the server's response, not from the local pending entry.
        var giftType = (GiftTypes)(int)json["GiftType"].n;
        var giftValue = (int)json["GiftValue"].n;

        MetricsManager.SocialRecieveGift(giftType.ToString(), 1);

        switch (giftType)
        {
            // Flower dust and lives both add one life and refresh user info; giftValue is ignored
            // for these.
            case GiftTypes.FlowerDust:
            case GiftTypes.Lives:
                LifeManager.AddLife(1, false);
                AdventureFrameworkGrandWizard.Instance.RefreshUserInfo(true);
                break;
            case GiftTypes.ExtraMoves:
                // Extra moves are not added locally; boost counts are reloaded from the server, or
                // from UserPrefs when offline.
                BoostManager.Refresh();
                break;
            case GiftTypes.Body:
                // The gift value is the body id to unlock, and for heads below, the head id.
                AvatarService.UnlockAvatar(null, giftValue, null);
                break;
            case GiftTypes.Head:
                AvatarService.UnlockAvatar(giftValue, null, null);
                break;
        }
    }
}
