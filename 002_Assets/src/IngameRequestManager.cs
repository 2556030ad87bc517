/*
 * Exchanges friend gifts with the server's "Social/" endpoints. GetPendingRequests posts the auth
 * token and the Facebook friend ids, and its callback merges the returned gifts into
 * PendingRequests keyed by GiftId. SendRequest posts a single gift to one recipient.
 * SetDebugPending fills the same dictionary with random local gifts when it is empty.
 */
using HTTP;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class IngameRequestManager
{
    private static string baseUrl = "Social/";

    /// <summary>
    /// Gifts waiting for the player, keyed by gift id; it is only added to here, never cleared.
    /// </summary>
    public static Dictionary<long, GiftInfo> PendingRequests = new Dictionary<long, GiftInfo>();

    #region RequestHandling
    public static void GetPendingRequests()
    {
        var post = new Hashtable(2);
        var friendArray = new ArrayList();
        foreach (var keyValuePair in FacebookWrapper.Friends)
        {
            friendArray.Add(keyValuePair.Key);
        }
        post.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        post.Add("Friends",friendArray);

        var r = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "GetPendingRequests/", post);
        r.maximumRetryCount = 2;
        r.Send(requestsLoaded,3000);

        // The app requests are deleted in the same call that sends the post, not from the
        // callback, so this happens whether or not the server answers.
        if (FB.IsLoggedIn)
        {
            FacebookWrapper.DeleteAllAppRequests();
        }        
    }

    private static void requestsLoaded(HTTP.Request request) {
        if (request.response == null)
        {
            return;
        }

        var o = new JSONObject(request.response.Text);
        
        if (o["Gifts"] == null)         {
            return;
        } 
        
        foreach (var node in o["Gifts"].list)
        {
            var g = new GiftInfo();
            g.GiftId = (long)node["GiftId"].n;
            g.From = (long)node["From"].n;
            g.GiftType = (int)node["GiftType"].n;

            // The value is fixed by gift type rather than read from the server. Any type not
            // listed here leaves GiftValue untouched.
            switch ((GiftTypes)g.GiftType)
            {
                case GiftTypes.ExtraMoves:
                    g.GiftValue = 1;
                    break;
                case GiftTypes.FlowerDust:
                    g.GiftValue = 250;
                    break;
                case GiftTypes.Lives:
                    g.GiftValue = 1;
                    break;
            }
            // A repeated id replaces the earlier entry, so ids keep matching the server's.
            PendingRequests[g.GiftId] = g;
        }
    }

    /// <summary>
    /// Does nothing if any gift is already pending, and adds nothing at all when the player has no
    /// friends.
    /// </summary>
    public static void SetDebugPending()
    {
        if (PendingRequests.Count > 0)
        {
            return;
        }

        for (var i = 0; i < 20; i++)
        {
            if (AdventureFrameworkGrandWizard.Instance.Friends.Count < 1)
            {
                continue;
            }
            // Random.Range with integer bounds excludes the upper bound, so the index is always
            // within the friends list.
            var friend = AdventureFrameworkGrandWizard.Instance.Friends[Random.Range(0, AdventureFrameworkGrandWizard.Instance.Friends.Count)];
            var g = new GiftInfo();
            if (Random.value > 0.5)
            {
                g.GiftType = (int)GiftTypes.FlowerDust;
            }
            else
            {
                g.GiftType = (int)GiftTypes.Lives;
            }
            // Ids start at the gift type's numeric value and step up until unused. For example,
            // with type value 3 and ids 3 and 4 taken, the gift gets id 5.
            g.GiftId = g.GiftType;
            while (PendingRequests.ContainsKey(g.GiftId))
            {
                g.GiftId++;
            }
            g.From = friend.UserId;
            // Both debug types get 1, unlike the 250 that FlowerDust gifts from the server
            // receive.
            g.GiftValue = 1;
            PendingRequests.Add(g.GiftId, g);
        }
    }

    public static void SendRequest(long recipient,GiftTypes giftType, int val)
    {
        var post = new Hashtable(4);
        post.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        post.Add("Recipient", recipient);
        post.Add("GiftType", (int)giftType);
        post.Add("GiftValue", val);

        var r = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "SendRequest/", post);
        r.maximumRetryCount = 2;
        r.Send(requestSent,3000);
    }

    /// <summary>
    /// Only checks for a missing response; the reply body is not read.
    /// </summary>
    private static void requestSent(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
    }
    #endregion
}
