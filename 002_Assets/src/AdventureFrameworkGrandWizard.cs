/*
 * Persistent singleton that drives startup: it authenticates the device or Facebook user with the
 * backend, loads user info, friends and levels, and loads the next scene in the background.
 * Facebook wrapper events call authenticateAtStart, which resets the shared startup flags and
 * calls AuthenticateUser; the reply passes through OnUserAuthenticated,
 * OnUserAuthenticatedAtStart, RefreshUserInfo, userInfoLoaded and OnUserInfoLoadedAtStart to
 * ContinueLoadLevels. Update ends startup once levels are loaded or preloadTimeout runs out, via
 * launchGame, or forceStartWithoutAuthentication when no token was obtained; both set
 * preloadingDone, which lets the preload coroutine activate the scene.
 */
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.AdventureFramework.Android;
using Assets.Cysavan.AdventureFramework.NotificationPopup;
using Assets.Cysavan.AdventureFramework.NotificationPopup.NotificationPopupItems;
using Assets.Cysavan.AdventureFramework.RealTimeLogger;
using Assets.Cysavan.AdventureFramework.Social;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AdventureFrameworkGrandWizard : SweetMonoBehaviour
{
    /// <summary>
    /// Progress points added to backendLoadingPercent after each finished backend step
    /// (authentication and the friends reply); loadingPercent is the plain sum of this and the
    /// scene-load share.
    /// </summary>
    public const float percentPerBackendRequest = 8.3f;
    public UserDetails user;

    public bool IsAuthenticated = false;
    public bool IsFacebook { get { return FacebookWrapper.IsFacebookConnected; } }

    public string AuthToken;
    public Hashtable TokenJSON;

    public TextMesh debugText;
    /// <summary>
    /// Seconds left before Update stops waiting and starts the game; setPreloadText resets it to
    /// MAX_TIME_TO_LOAD and the auth steps set it to 11.
    /// </summary>
    private float preloadTimeout = MAX_TIME_TO_LOAD;
    private const float MAX_TIME_TO_LOAD = 5.5f;
    private float asyncLoadingPercent;
    [HideInInspector]
    public float backendLoadingPercent;
    [HideInInspector]
    public float loadingPercent { get { return asyncLoadingPercent + backendLoadingPercent; } }
    private string sceneToLoad = "locker_room";

    [HideInInspector]
    public bool HasShownFacebookPopup = false;

    /// <summary>
    /// Base URL for every backend request built here, copied from AdventureSettings in Awake of the
    /// first instance.
    /// </summary>
    public static string Endpoint = String.Empty;
    private static string hostName = String.Empty;

    /// <summary>
    /// Set when a partial user-info refresh gets HTTP 401; a duplicate instance created on the
    /// loadScreen scene then restarts authentication on the surviving instance and clears it.
    /// </summary>
    public static bool WasInvalidToken = false;

    private static AdventureFrameworkGrandWizard instance;
    /// <summary>
    /// Returns the cached instance, else looks up a GameObject named exactly
    /// "AdventureFrameworkGrandWizard" and caches its component; null when no such object exists
    /// yet.
    /// </summary>
    public static AdventureFrameworkGrandWizard Instance
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }

            GameObject g = GameObject.Find("AdventureFrameworkGrandWizard");
            if (g == null)
            {
                return null;
            }

            instance = g.GetComponent<AdventureFrameworkGrandWizard>();
            return instance;
        }
    }

    private bool hasLoadedLevels = false;
    private bool preloadingDone = false;
    private bool firstRun = false;
    private FacebookProfileImageLoader facebookProfileImageLoader = new FacebookProfileImageLoader();

    private static IRealTimeLogger realTimeLogger;
    public IRealTimeLogger RealTimeLogger { get { return realTimeLogger; } }

    private int facebookLoginRetries = 0;

    /// <summary>
    /// True while one startup flow runs; authenticateAtStart refuses to start another, and
    /// OnLevelWasLoaded clears it once a scene other than loadScreen is loaded.
    /// </summary>
    private bool authFlowStarted;

    public event EventHandler<UserAuthenticatedEventArgs> UserAuthenticated;
    public event EventHandler UserInfoLoaded;

    public IRealTimeLogger CustomLogger = null;

    public bool HasPlayedALevelThisSession = false;

    private bool hasSentToken;
    private bool hasAskedForToken;

    public int MinutesBetweenLives = 20;

    /// <summary>
    /// Stops lives tracking, HTTP requests and coroutines before disposing the shop and closing the
    /// metrics session. The invite-prompt key moves from "first" to "second" only for
    /// Facebook-connected players still at "first".
    /// </summary>
    public void OnApplicationQuit()
    {
        LifeManager.Instance.shutDown = true;
        HTTP.Request.ShouldQuit = true;
        StopAllCoroutines();
        if (IsFacebook && UserPrefs.GetString("LastTimeInvitePrompt", "first") == "first")
        {
            UserPrefs.SetString("LastTimeInvitePrompt", "second");
        }
        ShopManager.Dispose();

        MetricsManager.SessionEnd();
    }

    /// <summary>
    /// Pausing closes the metrics session and saves prefs; resuming counts as a new retention
    /// start.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            MetricsManager.SessionEnd();
        }
        else
        {
            MetricsManager.RetentionGameStart();
        }
            
        if (IsFacebook && UserPrefs.GetString("LastTimeInvitePrompt", "first") == "first")
        {
            UserPrefs.SetString("LastTimeInvitePrompt", "second");
        }
        if (pause)
        {
            UserPrefs.Save();
        }
    }
    
    private void preloadSocketpolicy()
    {
    }

    void Awake()
    {
        // A false result means this is a duplicate whose GameObject is already queued for
        // destruction; it only touches shared state and never reinitialises.
        if (!SetupSingleton())
        {
            // A duplicate appears when the scene holding this object is loaded again; pending HTTP
            // callbacks are dropped, and a 401 seen earlier restarts authentication on the
            // original instance.
            if (Application.loadedLevelName == "loadScreen")
            {
                StopAllCoroutines();
                if (HTTP.ResponseCallbackDispatcher.Singleton != null)
                {
                    HTTP.ResponseCallbackDispatcher.Singleton.ClearAllPendingRequests();
                }
                if(WasInvalidToken)
                {
                    instance.authenticateAtStart();
                    WasInvalidToken = false;
                }
            }
            return;
        }
        // Everything from here runs only on the first surviving instance.
        user = new UserDetails();
        user.FillFromUserPrefs();
        Endpoint = AdventureSettings.Endpoint;
        hostName = AdventureSettings.HostName;
        // Handlers are registered before FacebookWrapper.Init so events raised once initialisation
        // runs reach this object; login, connect and friends results all drive the startup flow.
        FacebookWrapper.OnFacebookLoginSuccess += OnFacebookLoginSuccess;
        FacebookWrapper.OnFacebookLoginCanceled += OnFacebookLoginCanceled;
        FacebookWrapper.OnFacebookLoginFailed += OnFacebookLoginFailed;
        FacebookWrapper.OnFacebookConnectSuccess += OnFacebookConnectSuccess;
        FacebookWrapper.OnFacebookConnectFailed += OnFacebookConnectFailed;
        FacebookWrapper.OnFacebookFriendsLoaded += OnFacebookFriendsLoaded;
        FacebookWrapper.Init();
        Assets.Cysavan.AdventureFramework.i18n.TextResource.Init(new Assets.Cysavan.AdventureFramework.i18n.ResourceLoader().LoadTextResource("en-us"));

        AvatarService.LoadFromUserPrefs();
        AchievementManager.Setup();

        TargetFramerateHelper.DetermineCurrentFramerate();

        // The TCP logger is created only when metrics enable it; otherwise RealTimeLogger is left
        // unset.
        if (MetricsManager.UseTcpLogger)
            realTimeLogger = new RealTimeAsyncTcpLogger(8125, AdventureSettings.StatsdServer);

        CustomLogger = new RealTimeAdjust();

        UserPrefs.SetString("dawnOwlHasFlown", "false");

        MetricsManager.RetentionGameStart();
        ResourceHandler.Init();
    }

    /// <summary>
    /// Fire-and-forget POST of the auth token and stored MobileId (device id as fallback), with up
    /// to two retries; no callback reads the reply.
    /// </summary>
    public void SendDisconnectFacebookUser()
    {
        Hashtable args = new Hashtable(2);
        args.Add("Token", AuthToken);
        args.Add("UniqueId", PlayerPrefs.GetString("MobileId", SystemInfo.deviceUniqueIdentifier));
        HTTP.Request request = new HTTP.Request("POST", Endpoint + "User/DisconnectFacebookMobileUser/", args) { maximumRetryCount = 2 };
        request.Send();
    }

    void sendPushTokenToServer()
    {
    }

    /// <summary>
    /// Starts the preload coroutine at most once per startup flow, since authenticateAtStart is
    /// what clears startedPreloading. In the editor it does nothing outside loadScreen.
    /// </summary>
    private void startPreloading()
    {
        if ((Application.isEditor) && Application.loadedLevelName != "loadScreen")
        {
            return;
        }

        if (startedPreloading)
        {
            return;
        }

        // A player with no level yet skips the locker room: world 1 level 1 is recorded,
        // game_scene becomes the target, and launchGame runs at once so the scene activates as
        // soon as resources finish loading.
        if (user.CurrentLevel <= 0)
        {
            UserPrefs.SetInt("LastPlayedWorld", 1);
            UserPrefs.SetInt("LastPlayedLevel", 1);
            LevelData.levelIndexToLoad = 1;
            LevelData.bgToInherit = BackgroundType.EPIC_FOREST;
            LevelData.AttemptCount = 1;
            sceneToLoad = "game_scene";

            MetricsManager.ProgressionLevelStarted(1, LevelData.AttemptCount, 0, new int[0]);

            // Set before launchGame, whose own startPreloading call then returns early instead of
            // starting a second coroutine.
            startedPreloading = true;
            StartCoroutine(preload());
            launchGame();
            return;
        }
        startedPreloading = true;
        StartCoroutine(preload());
    }

    /// <summary>
    /// Besides showing the stage, gives each new stage a fresh 5.5 s timeout; with no debugText
    /// neither happens.
    /// </summary>
    private void setPreloadText(string str)
    {
        if (debugText == null)
        {
            return;
        }
        debugText.text = str;
        preloadTimeout = MAX_TIME_TO_LOAD;
    }

    /// <summary>
    /// Pending authentication request; while it is not done, AuthenticateUser and
    /// authenticateAtStart both return without doing anything.
    /// </summary>
    HTTP.Request authReq = null;

    /// <summary>
    /// Posts one of three authentication requests and routes the reply to OnUserAuthenticated. A
    /// request still in flight makes the call a no-op, so the handlers passed in are not installed.
    /// The handlers replace, rather than add to, any existing subscribers of UserAuthenticated and
    /// UserInfoLoaded.
    /// </summary>
    public void AuthenticateUser(EventHandler<UserAuthenticatedEventArgs> onUserAuthenticatedEventHandler, EventHandler onUserInfoLoadedEventHandler)
    {
        if(authReq != null && !authReq.isDone)
            return;

        AuthToken = string.Empty;
        IsAuthenticated = false;

        // MobileId is stored on first use, so later requests read the saved value.
        if (!PlayerPrefs.HasKey("MobileId"))
        {
            PlayerPrefs.SetString("MobileId", SystemInfo.deviceUniqueIdentifier);
        }

        // Native builds and the editor authenticate with MobileId, adding the Facebook id and
        // access token when logged in; the web player sends the Facebook user id as UniqueId
        // instead.
        if (!Application.isWebPlayer || Application.isEditor)
        {
            if (FB.IsLoggedIn)
            {
                Hashtable args = new Hashtable(3);
                args.Add("UniqueId", PlayerPrefs.GetString("MobileId", SystemInfo.deviceUniqueIdentifier));
                args.Add("FacebookId", FB.UserId);
                args.Add("AccessToken", FB.AccessToken);
                authReq = new HTTP.Request("POST", Endpoint + "User/AuthenticateFacebookMobileUser/", args) { maximumRetryCount = 2 };
            }
            else
            {
                Hashtable args = new Hashtable(1);
                args.Add("UniqueId", PlayerPrefs.GetString("MobileId", SystemInfo.deviceUniqueIdentifier));
                authReq = new HTTP.Request("POST", Endpoint + "User/AuthenticateMobileUser/", args) { maximumRetryCount = 2 };
            }
        }
        else
        {
            Hashtable args = new Hashtable(2);
            args.Add("UniqueId", FB.UserId);
            args.Add("AccessToken", FB.AccessToken);
            authReq = new HTTP.Request("POST", Endpoint + "User/AuthenticateFacebookUser/", args) { maximumRetryCount = 2 };
        }
        UserAuthenticated = onUserAuthenticatedEventHandler;
        UserInfoLoaded = onUserInfoLoadedEventHandler;
        authReq.Send(OnUserAuthenticated, 3000);
    }

    void OnUserAuthenticated(HTTP.Request request)
    {
        // A missing response returns without raising UserAuthenticated, so the startup flow waits
        // for Update's timeout.
        if (request.response == null)
        {
            return;
        }
        JSONObject json = new JSONObject(request.response.Text);
        // Success is false for an empty body, one containing "exception" in any case, or one
        // without a token.
        bool userAuthenticated = !(String.IsNullOrEmpty(request.response.Text) || request.response.Text.ToLower().Contains("exception")) && json["Token"] != null;
        if (!userAuthenticated)
        {
            if (UserAuthenticated != null)
            {
                UserAuthenticated(this, new UserAuthenticatedEventArgs() { Success = false });
            }
            return;
        }
        // The token is kept both as a string and as TokenJSON, the request body that
        // RefreshUserInfo reuses.
        AuthToken = json["Token"].str;

        if (FB.IsLoggedIn)
        {
            user.FacebookId = FB.UserId;
        }
        TokenJSON = new Hashtable(1);
        TokenJSON.Add("Token", AuthToken);
        IsAuthenticated = true;

        LateUploadManager.SyncStats();

        // Raised before RefreshUserInfo sends, so during startup the handler's LifeManager.Init
        // comes before the user-info reply is applied.
        if (UserAuthenticated != null)
        {
            UserAuthenticated(this, new UserAuthenticatedEventArgs() { Success = userAuthenticated });
        }

        RefreshUserInfo();
    }

    /// <summary>
    /// Returns null before authentication. fullRefresh routes the reply to userInfoLoaded, which
    /// also runs first-run preloading; otherwise it goes to userInfoRefreshLoaded, the only path
    /// that checks for a 401.
    /// </summary>
    public HTTP.Request RefreshUserInfo(bool fullRefresh = true)
    {
        if (!IsAuthenticated)
            return null;

        HTTP.Request req = new HTTP.Request("POST", Endpoint + "User/GetUserInfo/", TokenJSON) { maximumRetryCount = 2 };

        if (fullRefresh)
            req.Send(userInfoLoaded, 3000);
        else
            req.Send(userInfoRefreshLoaded, 3000);

        return req;
    }

    void userInfoRefreshLoaded(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
        // The user info is not applied; WasInvalidToken lets the next Awake of a duplicate on
        // loadScreen restart authentication.
        if (request.response.status == 401)
        {
            WasInvalidToken = true;
            NotificationPopupManager.Show(new InvalidTokenErrorPopup());
            return;
        }

        JSONObject json = new JSONObject(request.response.Text);
        FillUserInfo(json);

        if (UserInfoLoaded != null)
        {
            UserInfoLoaded(this, new System.EventArgs());
        }
    }

    /// <summary>
    /// On the first reply of a flow FillUserInfo runs while firstRun is still false, so it switches
    /// prefs to the user id and syncs lives; only then is firstRun set, so preloading and push
    /// registration happen once per flow.
    /// </summary>
    void userInfoLoaded(HTTP.Request request)
    {
        if (request.response == null)
        {
            return;
        }
        JSONObject json = new JSONObject(request.response.Text);
        FillUserInfo(json);

        AvatarService.GetAvailableAvatars();

        if (!firstRun)
        {
            firstRun = true;
            startPreloading();
            GCM notificationHandler = this.GetComponent<GCM>();
            // Push registration is requested only when no token is stored yet and a GCM component
            // sits on this object.
            if (string.IsNullOrEmpty(user.AndroidPushToken) && notificationHandler != null)
                notificationHandler.Register();
        }

        if (UserInfoLoaded != null)
        {
            UserInfoLoaded(this, new System.EventArgs());
        }
    }

    /// <summary>
    /// Offline fallback: fills the user from saved prefs, starts lives and boosts, and launches.
    /// Setting hasLoadedLevels also makes OnUserAuthenticatedAtStart ignore a late auth reply and
    /// ContinueLoadLevels skip the level download.
    /// </summary>
    void forceStartWithoutAuthentication()
    {
        startPreloading();
        backendLoadingPercent = 50;
        Instance.user.FillFromUserPrefs();
        LifeManager.Instance.Init(MinutesBetweenLives);
        BoostManager.InitialRefresh();
        setPreloadText("Authentication failed");
        hasLoadedLevels = true;
        launchGame();
    }

    /// <summary>
    /// The string argument is ignored; grants three balls and resumes play.
    /// </summary>
    public void MovesBought(string s)
    {
        LevelData.MainHUD.AddBalls(3);
        GameStateContainer.currentState = GameState.RUNNING;
    }

    public void RefreshBoosts(string s)
    {
        BoostManager.Refresh();
    }

    /// <summary>
    /// Overload that performs the partial refresh; the string argument is ignored.
    /// </summary>
    public void RefreshUserInfo(string s)
    {
        RefreshUserInfo(false);
    }

    /// <summary>
    /// Applies server user data and reconciles it with local state. On the first reply of a flow
    /// (firstRun false) prefs switch to the user id. If the client holds fewer lives than the
    /// server, the difference is consumed so both agree on the client count: client 3, server 5
    /// gives ConsumeLife(2) and CurrentLives 3, assuming the sync left the client at 3. Later fills
    /// without such a gap sync and adopt the client count.
    /// </summary>
    public void FillUserInfo(JSONObject json)
    {
        if (Instance.user == null)
        {
            return;
        }
        Instance.user.FillFromJSON(json);

        if (!firstRun)
        {
            UserPrefs.ChangeToNewId(user.UserId.ToString());
        }

        //Taking care of lives
        if (LifeManager.Instance.Lives < Instance.user.CurrentLives)
        {
            Debug.Log("less lives on client than on server " + LifeManager.Instance.Lives + " vs " + Instance.user.CurrentLives);
            if (!firstRun)
                LifeManager.Instance.SyncLivesSinceLastTime(true);
            int livesToConsume = Instance.user.CurrentLives - LifeManager.Instance.Lives;
            Instance.user.CurrentLives = LifeManager.Instance.Lives;
            LifeManager.ConsumeLife(livesToConsume, true);
        }
        else if (firstRun)
        {
            LifeManager.Instance.SyncLivesSinceLastTime(true);
            Instance.user.CurrentLives = LifeManager.Instance.Lives;
        }
        LifeManager.Instance.SetCurrentLives(Instance.user.CurrentLives, Instance.user.SecondsToLife, Instance.user.MaxLives);

        //Taking care of level Progression
        if (Instance.user.CurrentLevel > UserPrefs.GetInt("CurrentLevel", 0))
        {
            UserPrefs.SetInt("CurrentLevel", Instance.user.CurrentLevel);
        }
        else
        {
            Instance.user.CurrentLevel = UserPrefs.GetInt("CurrentLevel", 0);
        }
    }

    /// <summary>
    /// Rebuilt by FriendUserInfoLoaded from the friends reply; GetFriendByUserId searches it
    /// linearly and returns null when no id matches.
    /// </summary>
    public List<UserDetails> Friends = new List<UserDetails>();

    public UserDetails GetFriendByUserId(long userId)
    {
        foreach (UserDetails friend in Friends)
        {
            if (friend.UserId == userId)
                return friend;
        }
        return null;
    }

    public void SetUsername(string name)
    {
        if (user != null)
        {
            user.Name = name;
        }
    }


    /// <summary>
    /// Reply handler for LoadFriendsInfo. Progress rises even when the response is missing. The
    /// list is cleared and rebuilt only when the reply has a Friends field; each field is optional,
    /// and missing ones keep UserDetails defaults.
    /// </summary>
    public void FriendUserInfoLoaded(HTTP.Request request)
    {
        backendLoadingPercent += percentPerBackendRequest;

        // parse the friends data
        if (request.response != null)
        {
            JSONObject json = new JSONObject(request.response.Text);
            if (json["Friends"] != null)
            {
                Friends.Clear();
                foreach (JSONObject j in json["Friends"].list)
                {
                    UserDetails ud = new UserDetails();

                    if (j["LevelNumber"] != null)
                    {
                        ud.CurrentLevel = (int)j["LevelNumber"].n;
                    }
                    if (j["FlowerDust"] != null)
                    {
                        ud.FlowerDust = (int)j["FlowerDust"].n;
                    }
                    if (j["FacebookId"] != null)
                    {
                        ud.FacebookId = j["FacebookId"].str;
                    }
                    if (j["UserId"] != null)
                    {
                        ud.UserId = (long)j["UserId"].n;
                    }

                    if (j["AvatarTexture"] != null)
                    {
                        ud.AvatarTexture = (int)j["AvatarTexture"].n;
                    }
                    if (j["AvatarHead"] != null)
                    {
                        ud.AvatarHead = (int)j["AvatarHead"].n;
                    }
                    if (j["AvatarBody"] != null)
                    {
                        ud.AvatarBody = (int)j["AvatarBody"].n;
                    }
                    if (j["AvatarExtra"] != null)
                    {
                        ud.AvatarExtra = (int)j["AvatarExtra"].n;
                    }

                    // Names come from the Facebook friends dictionary keyed by Facebook id, and
                    // the image URL from a template whose "#fbid" placeholder takes that id.
                    if (FacebookWrapper.IsFacebookConnected)
                    {
                        ud.Name = FacebookWrapper.Friends[ud.FacebookId];
                        ud.UserImage = FacebookWrapper.FacebookImageURL.Replace("#fbid", ud.FacebookId);
                    }

                    Friends.Add(ud);
                }

                OnFriendsInfoLoaded(); //The rest is done here
            }
        }
        else
        {
            Debug.Log("load friendsdata FAILED" + request.response);
        }
    }

    /// <summary>
    /// Starts the level download once per flow; Update then waits for LevelService.Loading to clear
    /// before launching. It is also reached on every later user-info reply, where hasLoadedLevels
    /// makes it a no-op.
    /// </summary>
    public void ContinueLoadLevels()
    {
        if (!hasLoadedLevels)
        {
            setPreloadText("Loading Levels");
            hasLoadedLevels = true;
            LevelService.GetServerContent();
        }
    }

    /// <summary>
    /// First instance wins: a later copy destroys its own GameObject and returns false.
    /// DontDestroyOnLoad keeps the winner across scene changes, which is why reloading loadScreen
    /// creates duplicates.
    /// </summary>
    private bool SetupSingleton()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return false;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        return true;
    }

    void FixedUpdate()
    {
    }

    /// <summary>
    /// Per-frame pump for profile images and popups, then the startup watchdog, which stops running
    /// after preloadingDone. Startup ends as soon as levels are loaded and LevelService is idle, or
    /// when preloadTimeout reaches zero, whichever comes first; without a token it falls back to
    /// forceStartWithoutAuthentication.
    /// </summary>
    void Update()
    {
        facebookProfileImageLoader.Update();

        NotificationPopupManager.Update();

        // In the editor, preloading starts once a Facebook login exists, without waiting for user
        // info.
        if (Application.isEditor && !startedPreloading && FB.IsLoggedIn)
        {
            startPreloading();
        }

        if (preloadingDone)
        {
            return;
        }

        if (hasLoadedLevels && !LevelService.Loading)
        {
            if (!IsAuthenticated)
            {
                forceStartWithoutAuthentication();
            }
            else
            {
                launchGame();
            }
            return;
        }
        preloadTimeout -= Time.deltaTime;

        if (preloadTimeout <= 0)
        {
            if (!IsAuthenticated)
            {
                forceStartWithoutAuthentication();
            }
            else
            {
                launchGame();
            }
        }
    }

    /// <summary>
    /// startPreloading is called first so the preload coroutine exists before preloadingDone
    /// releases it. The lives watch coroutine starts once per process, guarded by the static
    /// hasWatch; in the editor outside loadScreen it passes 1 to LifeManager.Init instead of
    /// MinutesBetweenLives.
    /// </summary>
    void launchGame()
    {
        startPreloading();
        preloadingDone = true;

        if (Application.isEditor && Application.loadedLevelName != "loadScreen")
        {
            if (!LifeManager.hasWatch)
            {
                LifeManager.Instance.Init(1);
                LifeManager.hasWatch = true;
                StartCoroutine(LifeManager.Instance.Watch());
            }
            return;
        }

        if (!LifeManager.hasWatch)
        {
            LifeManager.Instance.Init(MinutesBetweenLives);
            LifeManager.hasWatch = true;
            StartCoroutine(LifeManager.Instance.Watch());
        }
    }

    /// <summary>
    /// Reports resource loading as progress, then loads the target scene in the background without
    /// activating it until preloadingDone.
    /// </summary>
    IEnumerator preload()
    {
        bool hasPro = true;
        // remainingLoad fixes the span at the start; from 0 the value runs from -10 to 90, so
        // progress 0.5 gives 100 - 100 - 10 + 50 = 40.
        float remainingLoad = 100f - asyncLoadingPercent;

        while (ResourceHandler.IsLoading)
        {
            yield return null;
            asyncLoadingPercent = 100f - remainingLoad - 10f + Mathf.Lerp(0f, remainingLoad, ResourceHandler.progress);
        }

        if (hasPro)
        {
            AsyncOperation load = Application.LoadLevelAsync(sceneToLoad);
            // The scene loads in the background but does not replace the current one until
            // activation is allowed below.
            load.allowSceneActivation = false;
            while (!preloadingDone)
            {
                yield return null;
            }
            // Set to 100 so that one frame passes with progress complete before the scene
            // switches.
            asyncLoadingPercent = 100f;
            yield return null;
            load.allowSceneActivation = true;
        }
        else
        {
            while (!preloadingDone)
            {
                yield return null;
            }
            asyncLoadingPercent = 100f;
            yield return null;
            Application.LoadLevel(sceneToLoad);
        }
    }

    /// <summary>
    /// Leaving loadScreen clears authFlowStarted, so a later return there, such as after a Facebook
    /// login, can run the startup flow again.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        GameStateContainer.currentState = GameState.RUNNING;

        if (Application.loadedLevelName != "loadScreen")
        {
            authFlowStarted = false;
        }
    }

    public bool TryLoadFriendImage(FacebookProfileImage image)
    {
        return facebookProfileImageLoader.TryLoadImage(image);
    }

    /// <summary>
    /// Records the connection, returns to loadScreen when elsewhere, and restarts the startup flow,
    /// which now authenticates with Facebook.
    /// </summary>
    void OnFacebookLoginSuccess()
    {
        UserPrefs.SetInt("fbConnected", 1);

        if (Application.loadedLevelName != "loadScreen")
        {
            Application.LoadLevel("loadScreen");
        }
        authenticateAtStart();
    }

    /// <summary>
    /// Clears the connection flag; authentication restarts only while on loadScreen.
    /// </summary>
    void OnFacebookLoginCanceled()
    {
        UserPrefs.SetInt("fbConnected", 0);

        if (Application.loadedLevelName == "loadScreen")
        {
            authenticateAtStart();
        }
    }

    void OnFacebookLoginFailed()
    {
        if (Application.loadedLevelName == "loadScreen")
        {
            authenticateAtStart();
        }

         NotificationPopupManager.Show(new FacebookErrorPopup());
    }

    void OnFacebookConnectSuccess()
    {
        facebookLoginRetries = 0;
        authenticateAtStart();
    }

    /// <summary>
    /// One automatic retry without publish permission happens when the player was connected before,
    /// no retry has happened since the last success, and the network is reachable. A further
    /// failure shows an error popup, and every path other than the retry continues authentication.
    /// </summary>
    void OnFacebookConnectFailed()
    {
        if (UserPrefs.GetInt("fbConnected") == 1 && facebookLoginRetries == 0 && Application.internetReachability != NetworkReachability.NotReachable)
        {
            FacebookWrapper.FacebookConnectWithoutPublishPermission();
            facebookLoginRetries++;
        }
        else if (UserPrefs.GetInt("fbConnected") == 1)
        {
            NotificationPopupManager.Show(new FacebookErrorPopup());
            authenticateAtStart();
        }
        else
        {
            authenticateAtStart();
        }
    }

    void OnFacebookFriendsLoaded()
    {
        LoadFriendsInfo();
    }

    private bool startedPreloading = false;
    /// <summary>
    /// Entry point of the startup flow, refused while one runs or while an auth request is pending.
    /// It resets all shared startup state so loadScreen can run from scratch; preloadTimeout is set
    /// to 11 after setPreloadText has set it to 5.5. With no network it goes straight to the
    /// offline fallback.
    /// </summary>
    void authenticateAtStart()
    {
        if (authFlowStarted) return;

        if(authReq != null && !authReq.isDone)
            return;

        authFlowStarted = true;
        startedPreloading = false;
        AvatarService.LoadFromUserPrefs();
        setPreloadText("Authenticating");
        preloadTimeout = 11;
        asyncLoadingPercent = 0;
        backendLoadingPercent = 0;
        LevelService.ClearLevelScores();
        hasLoadedLevels = false;
        preloadingDone = false;
        firstRun = false;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            forceStartWithoutAuthentication();
        }
        else
        {
            AuthenticateUser(OnUserAuthenticatedAtStart, OnUserInfoLoadedAtStart);
        }
    }

    /// <summary>
    /// Ignored once levels count as loaded, for example after the offline fallback already ran. A
    /// failure falls back to starting without authentication. On success the friends load starts
    /// only when Facebook is connected, and its reply arrives through OnFacebookFriendsLoaded. The
    /// 11 s timeout set here is brought back to 5.5 s by the setPreloadText calls that follow, when
    /// debugText exists.
    /// </summary>
    void OnUserAuthenticatedAtStart(object sender, UserAuthenticatedEventArgs e)
    {
        if (hasLoadedLevels)
        {
            return;
        }

        if (!e.Success)
        {
            forceStartWithoutAuthentication();
            return;
        }

        backendLoadingPercent += percentPerBackendRequest;
        preloadTimeout = 11;
        if (FacebookWrapper.IsFacebookConnected)
        {
            setPreloadText("Loading friends");
            FacebookWrapper.RunFacebookLoggedIn(true);
            FacebookWrapper.LoadFriends();
        }
        LifeManager.Instance.Init(MinutesBetweenLives);
        setPreloadText("Loading User Info");
    }

    /// <summary>
    /// Raised on every user-info reply for as long as these handlers stay installed;
    /// ContinueLoadLevels runs its download only once.
    /// </summary>
    void OnUserInfoLoadedAtStart(object sender, EventArgs e)
    {
        preloadTimeout = 11;
        Instance.ContinueLoadLevels();
    }

    /// <summary>
    /// Runs after Friends has been rebuilt from the backend reply, then requests pending gifts and
    /// in-game requests.
    /// </summary>
    void OnFriendsInfoLoaded()
    {
        FacebookWrapper.FillFriendsOnLevelPositions();
        
        GiftManager.GetPendingGifts();
        IngameRequestManager.GetPendingRequests();
    }

    /// <summary>
    /// Sends every Facebook friend id, taken from the keys of FacebookWrapper.Friends, with the
    /// token; FriendUserInfoLoaded receives the reply and names friends from the same dictionary.
    /// </summary>
    private void LoadFriendsInfo()
    {
        ArrayList FriendsIdArray = new ArrayList();
        foreach (var pair in FacebookWrapper.Friends)
        {
            FriendsIdArray.Add(pair.Key);
        }
        Hashtable args = new Hashtable(2);
        args.Add("Token", Instance.AuthToken);
        args.Add("FriendsId", FriendsIdArray);
        HTTP.Request request = new HTTP.Request("POST", Endpoint + "Social/GetFriendsInfoFacebook/", args) { maximumRetryCount = 2 };
        request.Send(Instance.FriendUserInfoLoaded, 3000);
    }
}
