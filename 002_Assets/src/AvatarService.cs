/*
 * Keeps the player's unlocked head, body and extra avatar ids in static lists, saves them to
 * UserPrefs as one string, and steps through them for costume selection. LoadFromUserPrefs fills
 * the lists after first resetting them to the base set. GetAvailableAvatars merges in the server's
 * ids. Unlocks add ids locally and save. The Next and Previous methods cycle in list order and
 * wrap at either end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AvatarService
{
    private static string baseUrl = "User/";
    public static List<int> Head = new List<int>();
    public static List<int> Body = new List<int>();
    public static List<int> Extra = new List<int>();

    /// <summary>
    /// Example with Head = [0, 7, 12]: 0 gives 7, and 12 wraps to 0. An id not in the list gives 0.
    /// If that id is 0, the lists were not loaded yet, so they are loaded from UserPrefs first, but
    /// this call still returns 0.
    /// </summary>
    public static int GetNextHead(int head)
    {
        if (!Head.Contains(head))
        {
            if (head == 0) { LoadFromUserPrefs(); }

            return 0;
        }

        if (head == Head[Head.Count - 1]) return Head[0];

        var i = Head.IndexOf(head);
        return Head.ElementAt(i + 1);
    }

    public static void AddBody(int body)
    {
        if (!Body.Contains(body)) Body.Add(body);
    }

    public static void AddHead(int head)
    {
        if (!Head.Contains(head)) Head.Add(head);
    }

    public static int GetNextBody(int body)
    {
        if (!Body.Contains(body))
        {
            if (body == 0) { LoadFromUserPrefs(); }

            return 0;
        }

        if (body == Body[Body.Count - 1]) return Body[0];

        var i = Body.IndexOf(body);
        return Body.ElementAt(i + 1);
    }

    public static int GetPreviousHead(int head)
    {
        if (!Head.Contains(head))
        {
            if (head == 0) { LoadFromUserPrefs(); }

            return 0;
        }

        // Example with Head = [0, 7, 12]: 0 wraps back to 12, and 7 gives 0.
        if (Head.IndexOf(head) == 0) return Head[Head.Count - 1];

        var i = Head.IndexOf(head);
        return Head.ElementAt(i - 1);
    }

    public static int GetPreviousBody(int body)
    {
        if (!Body.Contains(body))
        {
            if (body == 0) { LoadFromUserPrefs(); }

            return 0;
        }

        if (Body.IndexOf(body) == 0) return Body[Body.Count - 1];

        var i = Body.IndexOf(body);
        return Body.ElementAt(i - 1);
    }


    /// <summary>
    /// The response is handled by avatarsLoaded, which adds to the current lists rather than
    /// replacing them.
    /// </summary>
    public static void GetAvailableAvatars()
    {
        var request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "GetAvatars/", AdventureFrameworkGrandWizard.Instance.TokenJSON)
        {
            maximumRetryCount = 2,
        };

        request.Send(avatarsLoaded, 3000);
    }

    public static void UnlockAvatar(int? head, int? body, int? extra)
    {
        if (head.HasValue && !Head.Contains(head.Value))
        {
            //going offline
            if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated) LateUploadManager.LogEvent(LateUploadEventType.UNLOCK_HEAD, head.Value.ToString(), string.Empty);

            // The id is added even when the unlock was only logged for later upload, and the
            // NewCostume flag is set for each new head or body.
            Head.Add(head.Value);
            UserPrefs.SetInt("NewCostume", 1);
        }

        if (body.HasValue && !Body.Contains(body.Value))
        {
            //going offline
            if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated) LateUploadManager.LogEvent(LateUploadEventType.UNLOCK_BODY, body.Value.ToString(), string.Empty);

            Body.Add(body.Value);
            UserPrefs.SetInt("NewCostume", 1);

        }

        // Extras are added without setting the new-costume flag or logging for later upload.
        if (extra.HasValue && !Extra.Contains(extra.Value)) Extra.Add(extra.Value);

        // This saves on every call, even when no id was new.
        SaveUserPrefs();
    }

    /// <summary>
    /// Resets all three lists to the base set: heads 0 and 7, and body 0.
    /// </summary>
    private static void addBaseAvatars()
    {
        Head.Clear();
        Body.Clear();
        Extra.Clear();

        addItem(Head, 0);

        addItem(Head, 7);

        addItem(Body, 0);

    }


    private static void avatarsLoaded(HTTP.Request request)
    {
        // Progress is counted before the null check, so a failed request still advances the
        // loading percentage.
        AdventureFrameworkGrandWizard.Instance.backendLoadingPercent += AdventureFrameworkGrandWizard.percentPerBackendRequest;
        if (request.response == null) return;

        var j = new JSONObject(request.response.Text);

        if (j["Head"] != null)
        {
            foreach (var jHead in j["Head"].list)
            {
                addItem(Head, (int)jHead.n);
            }
        }
        if (j["Body"] != null)
        {
            foreach (var jBody in j["Body"].list)
            {
                addItem(Body, (int)jBody.n);
            }
        }
        if (j["Extra"] != null)
        {
            foreach (var jExtra in j["Extra"].list)
            {
                addItem(Extra, (int)jExtra.n);
            }
        }
        SaveUserPrefs();
    }

    private static void SaveUserPrefs()
    {
        // Example: Head [0, 7], Body [0] and an empty Extra give "h=0|h=7|b=0" once the trailing
        // separator is cut.
        string r = string.Empty;

        foreach (var i in Head)
        {
            r += "h=" + i + "|";
        }
        foreach (var i in Body)
        {
            r += "b=" + i + "|";
        }
        foreach (var i in Extra)
        {
            r += "e=" + i + "|";
        }

        if (r.Length > 0)
        {
            r = r.Substring(0, r.Length - 1);
        }

        UserPrefs.SetString("avatar", r);
    }

    public static void LoadFromUserPrefs()
    {
        var r = UserPrefs.GetString("avatar");

        // Stored entries are merged over the base set, so the base ids are always present and
        // addItem skips duplicates.
        addBaseAvatars();

        // An empty stored string splits into one empty entry, which matches no prefix and leaves
        // only the base set.
        var entries = r.Split("|".ToCharArray());
        if (entries.Length <= 0) return;

        foreach (var s in entries)
        {
            var keyValue = s.Split("=".ToCharArray());
            if (keyValue[0] == "h")
            {
                addItem(Head, int.Parse(keyValue[1]));
            }
            else if (keyValue[0] == "b")
            {
                addItem(Body, int.Parse(keyValue[1]));
            }
            else if (keyValue[0] == "e")
            {
                addItem(Extra, int.Parse(keyValue[1]));
            }
        }

    }

    /// <summary>
    /// Appends only ids not already present, keeping each list free of duplicates and in
    /// first-added order.
    /// </summary>
    private static void addItem(List<int> addTo, int data)
    {
        if (addTo.Contains(data)) return;

        addTo.Add(data);
    }
}
