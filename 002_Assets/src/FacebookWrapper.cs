/*
 * Static bridge between the game, the Facebook SDK and the game server's Social endpoints. It logs
 * the player in, copies the Facebook id and first name onto the framework's user and sends them to
 * the server. It loads friends and invitable friends into shared static collections, and wraps
 * posting, tagging, invites and app-request deletion. Results come back through SDK callbacks that
 * update static state and raise the static events, so callers subscribe before starting Init, a
 * login or a friend load. The two server calls return early unless the framework is authenticated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook;
using Newtonsoft.Json.Linq;
using Assets.Cysavan.AdventureFramework;

public class FacebookWrapper : SweetMonoBehaviour
{
  #region VARIABLES and FIELDS
    /// <summary>
    /// Text of the most recent result stored by Callback, prefixed with "Error Response" or
    /// "Success Response".
    /// </summary>
    private static string lastResponse;
    /// <summary>
    /// Texture from the most recent result that Callback treated as a picture query; reset to null
    /// at the start of each Callback.
    /// </summary>
    private static Texture2D lastResponseTexture;
    /// <summary>
    /// Consulted by Callback to choose between keeping the result text or the result texture; when
    /// it is empty, Callback keeps the texture.
    /// </summary>
    private static string ApiQuery;

    /// <summary>
    /// Init and OnInitComplete raise the connect events only when they have subscribers, but the
    /// login events and OnFacebookFriendsLoaded are invoked without that check, so a handler must
    /// be attached before a login or friend load starts.
    /// </summary>
    public delegate void FacebookEventHandler();
    public static event FacebookEventHandler OnFacebookLoginSuccess; 
    public static event FacebookEventHandler OnFacebookLoginCanceled;
    public static event FacebookEventHandler OnFacebookLoginFailed;
    public static event FacebookEventHandler OnFacebookConnectSuccess; 
    public static event FacebookEventHandler OnFacebookConnectFailed;
    public static event FacebookEventHandler OnFacebookFriendsLoaded;

    /// <summary>
    /// Friends who use the app, keyed by Facebook id with the first name as value; rebuilt by
    /// fillFriends.
    /// </summary>
    public static Dictionary<string,string> Friends = new Dictionary<string, string>();

    /// <summary>
    /// Friends who can be invited, rebuilt by fillInviteFriends from the invitable_friends
    /// response.
    /// </summary>
    public static List<Assets.Cysavan.AdventureFramework.Social.InvitableFriend> NonInstalledFriends = new List<Assets.Cysavan.AdventureFramework.Social.InvitableFriend>();

    // Hook for rest API so user can get profile image for another user.
    public static int FacebookImageSize = 64;
    /// <summary>
    /// Built once when the class is initialised, while FacebookImageSize is 64, giving
    /// width=64&amp;height=64; changing FacebookImageSize later does not change this string. The
    /// #fbid placeholder is replaced with a user id, as RunFacebookLoggedIn does.
    /// </summary>
    public static string FacebookImageURL = "http://graph.facebook.com/#fbid/picture?width=" 
        + FacebookImageSize.ToString() + "&height=" + FacebookImageSize.ToString();

    // General Constants
    private static string baseUrl = "Social/";
    private static bool isInit = false;

    // Timescale stuff
    private static float savedTimeScale = 1.0f;
    /// <summary>
    /// True only while OnHideUnity itself has set the time scale to zero, so a later show restores
    /// savedTimeScale only after a pause this class made.
    /// </summary>
    private static bool pausedByHide = false;

    /// <summary>
    /// Set by Init, OnInitComplete and LoginCallback and cleared by CallFBLogout; read-only outside
    /// this class.
    /// </summary>
    public static bool IsFacebookConnected { get; private set; }
    /// <summary>
    /// Lets RunFacebookLoggedIn run its body once unless it is forced.
    /// </summary>
    private static bool hasRunLogin = false;

    /// <summary>
    /// True after an invitable-friends request fails or returns an empty list, false after a
    /// non-empty list.
    /// </summary>
    public static bool FoundNoInvitableFriends = false;

    /// <summary>
    /// Friends grouped by level key, where the key is a friend's CurrentLevel plus one;
    /// FriendsOnLevel.OpenLevel reads it by level index.
    /// </summary>
    public static Dictionary<int, List<UserDetails>> FriendsOnLevelPositions = new Dictionary<int, List<UserDetails>>();
    #endregion
    
    public static void FillFriendsOnLevelPositions()
    {
        
        // Cleared first so a second call rebuilds from the framework's current friend list instead
        // of appending duplicates.
        FriendsOnLevelPositions.Clear();

        foreach (var friend in AdventureFrameworkGrandWizard.Instance.Friends)
        {
            // Example: a friend with CurrentLevel 4 is listed under key 5, beside any others
            // already there.
            int friendLevel = friend.CurrentLevel + 1;

            if (FriendsOnLevelPositions.ContainsKey(friendLevel))
            {
                FriendsOnLevelPositions[friendLevel].Add(friend);
            }
            else
            {
                var list = new List<UserDetails>();
                list.Add(friend);

                FriendsOnLevelPositions.Add(friendLevel, list);
            }

        }
    }

    #region Server Calls

    /// <summary>
    /// Posts the player's token, the level index and every friend's user id to
    /// GetFriendsLevelStatsByLevelAndId and hands the response to
    /// LevelService.FriendsLevelStatsLoaded; returns the sent request, or null without sending when
    /// the framework is not authenticated.
    /// </summary>
    public static HTTP.Request LoadFriendsLevelStats(int levelIndex)
    {
        if (!AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            return null;
        }
        
        // build the friend id list
        ArrayList friendsList = new ArrayList();
        Debug.Log("Token " + (string.IsNullOrEmpty(AdventureFrameworkGrandWizard.Instance.AuthToken) ? "missing" : "present"));

        Debug.Log("LevelId " + levelIndex);

        // The comma-joined string only feeds the log line; the request sends the ArrayList.
        // Example: ids 7 and 9 log as "7,9,".
        string friends = string.Empty;
        foreach (UserDetails ft in AdventureFrameworkGrandWizard.Instance.Friends)
        {
            
            friends += ft.UserId + ",";
            friendsList.Add(ft.UserId);
        }
        

        Debug.Log("FriendsId " + friends);

        Hashtable args = new Hashtable(3);
        args.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        args.Add("LevelId", levelIndex);
        args.Add("FriendsId", friendsList);

        var request = new HTTP.Request(
            "POST",
            AdventureFrameworkGrandWizard.Endpoint + baseUrl + "GetFriendsLevelStatsByLevelAndId/", args) { maximumRetryCount = 2 };
        request.Send((req) =>
        {
            LevelService.FriendsLevelStatsLoaded(req);
        }, 6000);

        return request;

    }
  
    /// <summary>
    /// Sends the player's Facebook id and name to SetUserFacebookInfo; myInfoCallback calls it once
    /// the first name is known.
    /// </summary>
    public static void SetFacebookInfo(string fbId, string name)
    {
        
        if (!AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            return;
        }
      
        Hashtable args = new Hashtable(3);
        args.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        args.Add("Name", name);
        args.Add("FacebookId", fbId);

        var request = new HTTP.Request(
            "POST",
            AdventureFrameworkGrandWizard.Endpoint + baseUrl + "SetUserFacebookInfo/", args) { maximumRetryCount = 2 };
        // No need to do anything on failure - it will try again next time.
        request.Send((req) =>
        {
            facebookInfoSaved(req);
        }, 3000);

    }

    private static void facebookInfoSaved(HTTP.Request request)
    {
        if (request.response == null)
        {
            // No need to do anything on failure - it will try again next time.
            return;
        }
    }
    #endregion

    #region Facebook Interactions
    /// <summary>
    /// When the SDK already has a session the connection is marked directly; otherwise FB.Init
    /// starts, its completion runs OnInitComplete and its hide notifications go to OnHideUnity.
    /// </summary>
    public static void Init()
    {
        // App is already connected to Facebook & happens on app initialisation
        if (FB.IsLoggedIn)
        {
            // Sets the IsFacebookConnected variable & call any callback added to OnFacebookConnectSuccess. 
            if (!IsFacebookConnected)
            {
                // Only the change from not connected to connected raises the event, so calling
                // Init again while logged in does not raise it twice.
                IsFacebookConnected = true;
                if (OnFacebookConnectSuccess != null)
                    OnFacebookConnectSuccess();
            }

            // The SDK id is copied onto the framework user on every call, even when already
            // connected.
            AdventureFrameworkGrandWizard.Instance.user.FacebookId = FB.UserId;
        }
        // Initialise Facebook SDK if unable to find an active Facebook connection.
        else
        {
            FB.Init(OnInitComplete, OnHideUnity, null);
        }
    }

    // Callback for when Facebook SDK has initialised
    private static void OnInitComplete()
    {
        // Sets IsFacebookConnected variable & call any callback added to OnFacebookConnectSuccess. 
        if (FB.IsLoggedIn)
        {
            // Same guard as in Init, so whichever of Init or this callback sees the login first
            // raises OnFacebookConnectSuccess.
            if (!IsFacebookConnected)
            {
                IsFacebookConnected = true;
                if (OnFacebookConnectSuccess != null)
                    OnFacebookConnectSuccess();
            }

            AdventureFrameworkGrandWizard.Instance.user.FacebookId = FB.UserId;
        }
        // Call any callback added to OnFacebookConnectFailed
        else
        {
            if (OnFacebookConnectFailed != null)
                OnFacebookConnectFailed();
        }
    }

    // Callback for when Unity is paused
    private static void OnHideUnity(bool isGameShown)
    {
        // Hiding saves the current time scale and sets it to zero; if it is already zero,
        // pausedByHide stays false and the later show leaves the time scale alone. Example: at
        // 1.0, hiding saves 1.0 and sets 0, and showing restores 1.0.
        if (!isGameShown)
        {
            if (!Mathf.Approximately(Time.timeScale, 0))
            {
                savedTimeScale = Time.timeScale;
                Time.timeScale = 0;
                pausedByHide = true;
            }
        }
        else if (pausedByHide)
        {
            Time.timeScale = savedTimeScale;
            pausedByHide = false;
        }
    }

    /// <summary>
    /// Default result handler for photos, tags, invites and deletions: keeps only the latest
    /// outcome in lastResponse and lastResponseTexture, overwriting what the previous call stored.
    /// </summary>
    private static void Callback(FBResult result)
    {
        lastResponseTexture = null;
        
        if (!string.IsNullOrEmpty(result.Error))
        {
            lastResponse = "Error Response:\n" + result.Error;
        }
        else if (!string.IsNullOrEmpty(ApiQuery) && !ApiQuery.Contains("/picture"))
        {
            lastResponse = "Success Response:\n" + result.Text;
        }
        else
        {
            lastResponseTexture = result.Texture;
            lastResponse = "Success Response:\n";
        }
    }

    /// <summary>
    /// Records the connect metric, remembers in UserPrefs that the player chose to connect, and
    /// asks for login with publish permission; the result arrives in LoginCallback.
    /// </summary>
    public static void FacebookConnect()
    {
        MetricsManager.SocialConnectFacebook();
        UserPrefs.SetInt("fbConnected", 1);
        FB.Login("public_profile,publish_actions,user_friends", LoginCallback);
    }

    /// <summary>
    /// Same login without publish_actions; this path does not set the fbConnected preference.
    /// </summary>
    public static void FacebookConnectWithoutPublishPermission()
    {
        MetricsManager.SocialConnectFacebook();
        FB.Login("public_profile,user_friends", LoginCallback);
    }
    
    /// <summary>
    /// Maps the login result onto three outcomes: an error is a failure, no session is a cancel
    /// unless the device has no network (then a failure), and a session is a success.
    /// </summary>
    private static void LoginCallback(FBResult result)
    {
        // Failure - connection error occurs
        if (result.Error != null)
        {
            IsFacebookConnected = false;
            OnFacebookLoginFailed();
        }
        // Failure - connection refused
        else if (!FB.IsLoggedIn)
        {
            IsFacebookConnected = false;

            // Catch for when there is no internet connection
            if (Application.internetReachability == NetworkReachability.NotReachable)
                OnFacebookLoginFailed();
            else
                OnFacebookLoginCanceled();
        }
        // Success - connection established
        else
        {
            IsFacebookConnected = true;
            // Handlers of OnFacebookLoginSuccess run before FacebookId is copied on the next line,
            // so they still see the user's previous id.
            OnFacebookLoginSuccess();
            AdventureFrameworkGrandWizard.Instance.user.FacebookId = FB.UserId;
        }
    }
    #endregion

    /// <summary>
    /// Fills the framework user from the Facebook session, setting the id and a profile image URL
    /// from FacebookImageURL; if the id or name was missing beforehand, it also requests the
    /// player's profile to get the first name.
    /// </summary>
    public static void RunFacebookLoggedIn(bool forceRun = false)
    {
        if (hasRunLogin && !forceRun)
        {
            return;
        }

        if (!AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            return;
        }

        // Set only after the authentication check, so a call made before the server login does not
        // use up the single run.
        hasRunLogin = true;
       
        // Evaluated before FacebookId is overwritten below, so it reflects whether the user had an
        // id and name before this call.
        bool getPicture = String.IsNullOrEmpty(AdventureFrameworkGrandWizard.Instance.user.FacebookId) || String.IsNullOrEmpty(AdventureFrameworkGrandWizard.Instance.user.Name);
        AdventureFrameworkGrandWizard.Instance.user.FacebookId = FB.UserId;
        AdventureFrameworkGrandWizard.Instance.user.UserImage = FacebookImageURL.Replace("#fbid", FB.UserId);

        if (getPicture)
        {
            // request this user's name
            FB.API("me/", Facebook.HttpMethod.GET, myInfoCallback);
        }
    }

    /// <summary>
    /// On success stores first_name as the user's Name and passes id and name to SetFacebookInfo;
    /// on an error or a missing first_name it only logs.
    /// </summary>
    private static void myInfoCallback(FBResult result)
    {
        if (!String.IsNullOrEmpty(result.Error))
        {
            Debug.Log("/me/ error " + result.Error);
            return;
        }
        var data = JObject.Parse(result.Text);

        if (data["first_name"] == null)
        {
            Debug.Log("couldnt retrieve first name " + result.Text);
            return;
        }

        AdventureFrameworkGrandWizard.Instance.user.Name = (string)data["first_name"];
        SetFacebookInfo(AdventureFrameworkGrandWizard.Instance.user.FacebookId, AdventureFrameworkGrandWizard.Instance.user.Name);  
    }

    /// <summary>
    /// Tells the server to disconnect the user, clears the connection flag and resets the
    /// fbConnected preference that FacebookConnect set.
    /// </summary>
    public static void CallFBLogout()
    {
        AdventureFrameworkGrandWizard.Instance.SendDisconnectFacebookUser();
        IsFacebookConnected = false;
        UserPrefs.SetInt("fbConnected", 0);
    }

    /// <summary>
    /// Without a session, level loading continues at once; otherwise up to 500 friends with id and
    /// first name are requested and friendsLoadedCallback handles them.
    /// </summary>
    public static void LoadFriends()
    {
        if (!FB.IsLoggedIn)
        {
            AdventureFrameworkGrandWizard.Instance.ContinueLoadLevels();
            return;
        }

        FB.API("me/friends?limit=500&fields=id,first_name", Facebook.HttpMethod.GET, friendsLoadedCallback);
    }

    /// <summary>
    /// On error, level loading continues and the error is written to the browser console through
    /// ExternalCall; on success Friends is rebuilt and OnFacebookFriendsLoaded is raised, and this
    /// path does not call ContinueLoadLevels itself.
    /// </summary>
    private static void friendsLoadedCallback(FBResult result)
    {
        if (!String.IsNullOrEmpty(result.Error))
        {
            AdventureFrameworkGrandWizard.Instance.ContinueLoadLevels();
            Application.ExternalCall("console.log", "friends loaded callback error: " + result.Error);
            return;
        }
        
        fillFriends(result.Text, FacebookWrapper.Friends);
        OnFacebookFriendsLoaded();
    }

    /// <summary>
    /// Requests up to 100 invitable friends with first name, id and picture URL; without a session
    /// nothing is requested and FoundNoInvitableFriends keeps its value.
    /// </summary>
    public static void LoadNonInstalledFriends()
    {
        if (!FB.IsLoggedIn)
        {
            return;
        }

        FB.API("/v2.2/me/invitable_friends?limit=100&fields=first_name,id,picture{url}", Facebook.HttpMethod.GET, InvitableFriendsCallback);
    }

    private static void InvitableFriendsCallback(FBResult result)
    {
        if (!String.IsNullOrEmpty(result.Error))
        {
            FoundNoInvitableFriends = true;

            Debug.Log("invitable_friends error: " + result.Error);
            Application.ExternalCall("console.log", "invitable_friends error: " + result.Error);
            return;
        }

        
        fillInviteFriends(result.Text);
    }

    /// <summary>
    /// The list is cleared only after a data array is found, so a response without one leaves the
    /// previous list and flag unchanged.
    /// </summary>
    private static void fillInviteFriends(string fbdata)
    {
        var data = JObject.Parse(fbdata);
        if (data["data"] == null)
        {
            Debug.Log("error fill invite friends " + fbdata);
            return;
        }
        
        FacebookWrapper.NonInstalledFriends.Clear();

        foreach (var item in data["data"])
        {
            string id = String.Empty;
            // The id is read as a string, and if that conversion throws it is read as a long and
            // formatted, so string and numeric ids both end up as strings.
            try
            {
                id = (string)item["id"];
            }
            catch
            {
                id = ((long)item["id"]).ToString();
            }

            // An item without a picture.data.url path makes this chain throw, leaving only the
            // items added before it in the list.
            Assets.Cysavan.AdventureFramework.Social.InvitableFriend invitableFriend = new Assets.Cysavan.AdventureFramework.Social.InvitableFriend() { 
                Id = id,
                Name = (string)item["first_name"], 
                PictureUrl = (string)item["picture"]["data"]["url"] };

            FacebookWrapper.NonInstalledFriends.Add(invitableFriend);
        }
        
        // True when the response held an empty data array.
        FacebookWrapper.FoundNoInvitableFriends = FacebookWrapper.NonInstalledFriends.Count == 0;
    }

    /// <summary>
    /// Rebuilds friendsList from the data array of a friends response, mapping id to first name;
    /// ids are read the same way as in fillInviteFriends.
    /// </summary>
    private static void fillFriends(string fbdata, Dictionary<string,string> friendsList)
    {
        var data = JObject.Parse(fbdata);
        if (data["data"] == null)
        {
            return;
        }
        
        friendsList.Clear();

        foreach (var item in data["data"])
        {
            string name = (string)item["first_name"];
            string id = string.Empty;
            try
            {
                id = (string)item["id"];
            }
            catch
            {
                id = ((long)item["id"]).ToString();
            }
            // Dictionary.Add throws on an id already present, so a repeated id stops the loop at
            // that item.
            friendsList.Add(id, name);
        }
    }

    /// <summary>
    /// Uploads the PNG bytes as a multipart form with the file name title plus ".png" and the
    /// message; the result goes to customCallback, or to Callback when none is given.
    /// </summary>
    public static void PostPhoto(byte[] screenshot, string title, string message, FacebookDelegate customCallback = null)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", screenshot, title + ".png");
        wwwForm.AddField("message", message);
        FB.API("me/photos", Facebook.HttpMethod.POST, customCallback ?? Callback, wwwForm);
    }
    public static void TagFriendInPost(string postId, string friendId)
    {
        // Posts to the post's tags edge with the friend id as the to parameter.
        FB.API(postId + "/tags?to=" + friendId , Facebook.HttpMethod.POST, Callback);
    }
    /// <summary>
    /// The app_non_users filter limits the request dialog to people who do not use the app yet;
    /// maxRecipients is passed through as given, and the data argument is an empty JSON object.
    /// </summary>
    public static void InviteFriends(string dialogueTitle, string fbMessage, int? maxRecipients = null)
    {
        List<object> filters = new List<object>();
        filters.Add("app_non_users");
        FB.AppRequest(fbMessage, null, filters, null, maxRecipients, "{}", dialogueTitle, Callback);
    }
    /// <summary>
    /// Posts a link to another user's feed through PostToFeedEx, with the media and action
    /// arguments left empty.
    /// </summary>
    public static void PostLinkToFriend(string toId, string link, string linkName, string linkCaption, string linkDescription,string pictureURL, FacebookDelegate callback)
    {
        PostToFeedEx(toId, link, linkName, linkCaption, linkDescription, pictureURL, string.Empty, string.Empty, string.Empty, callback);
    }

    /// <summary>
    /// Same as PostLinkToFriend but with an empty target id.
    /// </summary>
    public static void PostLinkToFeed(string link, string linkName, string linkCaption, string linkDescription, string pictureURL, FacebookDelegate callback)
    {
        PostToFeedEx(string.Empty, link, linkName, linkCaption, linkDescription, pictureURL, string.Empty, string.Empty, string.Empty, callback);
    }

    public static void PostToFeedEx(string toId, string link, string linkName, string linkCaption, string linkDescription, string pictureURL, string mediaSource, string actionName, string actionLink, FacebookDelegate callback)
    {
        FB.Feed(toId, link, linkName, linkCaption, linkDescription, pictureURL, mediaSource, actionName, actionLink, String.Empty, null, callback);
    }
    /// <summary>
    /// Sends a request to the given ids with no filters, data or title.
    /// </summary>
    public static void SendAppRequest(string[] toId, string message, FacebookDelegate onCallback)
    {
        FB.AppRequest(message, toId, null, null, null, String.Empty, String.Empty, onCallback);
    }
	//Request Management
    public static void DeleteAllAppRequests()
    {
        // Fetches the player's pending app requests; RequestInfoCallback then deletes each one.
        FB.API("/" + FB.UserId + "/apprequests", Facebook.HttpMethod.GET, RequestInfoCallback);
    }

    private static void RequestInfoCallback(FBResult result)
    {

        if (!String.IsNullOrEmpty(result.Error))
        {
            return;
        }


        // Each id in the data array gets its own DELETE call; all results go to Callback, so only
        // the last one to arrive remains in lastResponse.
        var myRequests = JObject.Parse(result.Text);
        if (myRequests["data"] == null)
        {
            return;
        }

        foreach (var item in myRequests["data"])
        {
            DeleteAppRequest((string)item["id"]);
        }
    }

    public static void DeleteAppRequest(string requestId)
    {
        FB.API("/" + requestId, Facebook.HttpMethod.DELETE, Callback);
    }
}
