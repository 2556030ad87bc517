/*
 * Tracks the player's lives, the UTC time the next life is due and the lives cap, and saves them
 * in UserPrefs under CurrentLives, NextLifeAt and MaxLives. Init loads the saved state and catches
 * up on lives earned while away. The Watch coroutine then checks once a second and grants a life
 * once the due time has passed: with a server refresh when the player is signed in and online, or
 * through the offline catch-up otherwise. ConsumeLife and AddLife change the count through
 * UpdateLives, which clamps it to 0..maxLives, and report to the server's life endpoints.
 * SetCurrentLives writes server-supplied values directly.
 */
using System;
using System.Collections;
using HTTP;
using UnityEngine;

public class LifeManager
{
    /// <summary>
    /// Never below 5 after Init, SetCurrentLives or UpdateLives, since each of them raises a
    /// smaller value to 5.
    /// </summary>
    public int maxLives = 5;
    private int currentLives;
    /// <summary>
    /// UTC moment the next life is due. It is written with the invariant culture so that Init can
    /// parse it back on any device locale.
    /// </summary>
    private DateTime nextLifeAt;

    private static string baseUrl = "life/";
    private static LifeManager instance;
    public static bool hasWatch;

    private int minutesBetweenLives = 20;
    /// <summary>
    /// Setting this ends the Watch loop at its next check, after the current one-second wait.
    /// </summary>
    public bool shutDown;

    /// <summary>
    /// Latest refresh started by Watch, kept so that the next pass can tell whether it is still in
    /// flight.
    /// </summary>
    private Request refreshRequest;

    /// <summary>
    /// Created on first access; the static methods below act on this single instance.
    /// </summary>
    public static LifeManager Instance
    {
        get { return instance ?? (instance = new LifeManager ()); }
    }

    public bool LifeWasConsumed { get; set; }

    public bool HasLives
    {
        get { return currentLives > 0; }
    }

    public int Lives
    {
        get { return currentLives; }
    }

    public bool HasMaxLives
    {
        get { return currentLives >= maxLives; }
    }

    /// <summary>
    /// Refreshed by Watch each second and by SetCurrentLives. It can be briefly negative, because
    /// Watch only grants a life once it is more than a second overdue.
    /// </summary>
    public TimeSpan TimeUntilNextLife { get; private set; }

    public void Init (int minutesBetweenLives)
    {
        // A zero or negative interval falls back to 20 minutes.
        this.minutesBetweenLives = minutesBetweenLives > 0 ? minutesBetweenLives : 20;
        maxLives = UserPrefs.GetInt ("MaxLives", 5);
        if (maxLives < 5) maxLives = 5;

        currentLives = UserPrefs.GetInt ("CurrentLives", 5);
        // Without a saved value, the next life is due one interval from now.
        nextLifeAt = UserPrefs.HasKey ("NextLifeAt") ? DateTime.Parse (UserPrefs.GetString ("NextLifeAt", DateTime.UtcNow.AddMinutes (minutesBetweenLives).ToString (System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture) : DateTime.UtcNow.AddMinutes (minutesBetweenLives);
        // Applying a zero change clamps the saved count to the cap and, if the player is full,
        // restarts the countdown.
        UpdateLives (0);
        // Without firstRun this returns at once when the player is signed in and online, so
        // offline catch-up only happens here for signed-out or offline players.
        SyncLivesSinceLastTime ();
        UserPrefs.SetString ("NextLifeAt", nextLifeAt.ToString (System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Adds lives locally. With sendToServer it also posts the auth token to the AddLife endpoint,
    /// with up to two retries, and ignores the reply.
    /// </summary>
    public static void AddLife (int amount = 1, bool sendToServer = false)
    {
        DateTime now = DateTime.UtcNow;
        if (now.AddSeconds (-10) > Instance.nextLifeAt)
        {
            Instance.nextLifeAt.AddSeconds (5);
        }

        Instance.UpdateLives (amount);

        if (sendToServer)
        {
            Hashtable data = new Hashtable (1);
            data.Add ("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
            Request request = new Request ("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "AddLife/", data) {
                                  maximumRetryCount = 2 };
            request.Send (ignoreCallback);
        }

    }

    /// <summary>
    /// Spends lives locally. When the player is signed in and online it also posts the token and
    /// amount to ConsumeLives, and the reply refreshes user info unless ignoreResponse is set.
    /// </summary>
    public static void ConsumeLife (int amount = 1, bool ignoreResponse = false)
    {
        // While the player is full, UpdateLives keeps pushing nextLifeAt ahead, so restarting it
        // here makes the regeneration countdown begin when the first life is spent.
        if (instance.currentLives == instance.maxLives)
        {
            instance.UpdateNextLifeTime ();
        }

        // With ignoreResponse the local count is left as it is and only the server is told.
        if (!ignoreResponse)
        {
            Instance.UpdateLives (-amount);
        }

        // Signed out or offline, the local change stands and nothing is sent.
        if (!AdventureFrameworkGrandWizard.Instance.IsAuthenticated || Application.internetReachability == NetworkReachability.NotReachable)
        {
                        return;
        }

        Hashtable data = new Hashtable (2);
        data.Add ("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        data.Add ("Amount", amount);

        Request request = new Request ("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "ConsumeLives/", data) { maximumRetryCount = 2 };
        if (ignoreResponse)
        {
            request.Send (ignoreCallback);
        }
        else
        {
            request.Send (userinfoResponse);
        }
    }

    private static void ignoreCallback (Request request)
    {
    }

    /// <summary>
    /// A missing or empty reply leaves state unchanged; otherwise the JSON body is handed to
    /// FillUserInfo.
    /// </summary>
    private static void userinfoResponse (Request request)
    {
        if (request.response == null)
        {
            return;
        }

        if (string.IsNullOrEmpty (request.response.Text))
        {
            return;
        }

        JSONObject jsonObj = new JSONObject (request.response.Text);
        AdventureFrameworkGrandWizard.Instance.FillUserInfo (jsonObj);
        if (Instance != null)
        {
            Instance.SetFullLivesNotification ();
        }
    }

    /// <summary>
    /// Overwrites local state with server values. The lives value is saved as given without
    /// clamping, and a cap below 5 is raised to 5.
    /// </summary>
    public void SetCurrentLives (int lives, int secondsToNextLife, int maxLives)
    {
        if (maxLives < 5) maxLives = 5;

        this.maxLives = maxLives;
        UserPrefs.SetInt ("MaxLives", maxLives);
        UserPrefs.SetInt ("CurrentLives", lives);
        currentLives = lives;
        nextLifeAt = DateTime.UtcNow.AddSeconds (secondsToNextLife + 2); // Added two seconds to make sure there lifes don't come sooner than server time
        TimeUntilNextLife = nextLifeAt - DateTime.UtcNow;
        UserPrefs.SetString ("NextLifeAt", nextLifeAt.ToString (System.Globalization.CultureInfo.InvariantCulture));

        SetFullLivesNotification ();
    }

    /// <summary>
    /// Meant to run as a Unity coroutine. Each pass waits at least one second, and a pass that
    /// grants a life waits one more.
    /// </summary>
    public IEnumerator Watch ()
    {
        while (!shutDown)
        {
            // Do refresh if next life is more than 1 second overdue
            // An overdue of 1 second is to counteract rendezvous latency issues
            if (DateTime.UtcNow.AddSeconds (-1) > nextLifeAt)
            {
                if(AdventureFrameworkGrandWizard.Instance.IsAuthenticated && Application.internetReachability != NetworkReachability.NotReachable) {

                    // If the previous refresh is still running, this waits one second, once,
                    // before starting another.
                    if (refreshRequest != null && !refreshRequest.isDone && !shutDown)
                    {
                        yield return new WaitForSeconds(1);
                    }
                    refreshRequest = AdventureFrameworkGrandWizard.Instance.RefreshUserInfo (false);

                    // The life is granted locally at once and the timer restarted, without waiting
                    // for the refresh to return.
                    UpdateLives (1);
                    UpdateNextLifeTime ();

                    yield return new WaitForSeconds (1);
                } else {
                    // When offline or signed out, the elapsed-time catch-up decides how many lives
                    // to add.
                    SyncLivesSinceLastTime ();
                    yield return new WaitForSeconds (1);
                }
            }
            TimeUntilNextLife = nextLifeAt - DateTime.UtcNow;

            yield return new WaitForSeconds (1);

        }
    }


    /// <summary>
    /// Example: with 4 lives and a cap of 5, a modifier of 3 gives 5 and a modifier of -10 gives 0.
    /// The result is saved immediately.
    /// </summary>
    public void UpdateLives (int modifier)
    {
        if (maxLives < 5) maxLives = 5;
        currentLives = Math.Min (maxLives, Math.Max (currentLives + modifier, 0));
        UserPrefs.SetInt ("CurrentLives", currentLives);
        // At full lives the next-life time moves to one interval from now, so it keeps moving
        // ahead for as long as the player stays full.
        if (HasMaxLives)
        {
            UpdateNextLifeTime ();
        }
        SetFullLivesNotification ();
    }

    /// <summary>
    /// Grants the lives earned since nextLifeAt from elapsed time alone. Signed-in online players
    /// skip this unless firstRun forces it.
    /// </summary>
    public void SyncLivesSinceLastTime (bool firstRun = false)
    {
        if(!firstRun &&  AdventureFrameworkGrandWizard.Instance.IsAuthenticated && Application.internetReachability != NetworkReachability.NotReachable)
            return;

        // Check time since last time
        TimeSpan expiredTime = DateTime.UtcNow - nextLifeAt;
        // Example with 20-minute interval and 50 minutes overdue: 3 lives (due 50, 30 and 10
        // minutes ago) are added and the next is due in 3*20-50 = 10 minutes.
        if (expiredTime.TotalMinutes >= minutesBetweenLives)
        {
            // Whole intervals past the first overdue life; one more is added for the life that was
            // due at nextLifeAt itself.
            int hearsToAdd = (int)Math.Floor (expiredTime.TotalMinutes / minutesBetweenLives);
            UpdateLives (hearsToAdd + 1);

            // Time left until the next life, kept above zero and at most one interval.
            double leftOverDuration = (hearsToAdd + 1) * minutesBetweenLives - expiredTime.TotalMinutes;
            if (leftOverDuration <= 0)
            {
                leftOverDuration = minutesBetweenLives;
            }
            else if (leftOverDuration > minutesBetweenLives)
            {
                leftOverDuration = minutesBetweenLives;
            }
            // This overwrites any timer restart that UpdateLives made when it reached the cap.
            nextLifeAt = DateTime.UtcNow.AddMinutes (leftOverDuration);
            UserPrefs.SetString ("NextLifeAt", nextLifeAt.ToString (System.Globalization.CultureInfo.InvariantCulture));
        }
        else if (expiredTime.TotalMinutes >= 0)
        {
            // Example with a 20-minute interval: 5 minutes overdue adds one life and sets the next
            // one 15 minutes from now.
            UpdateLives (1);

            double leftOverDuration = minutesBetweenLives - expiredTime.TotalMinutes;
            if (leftOverDuration <= 0)
            {
                leftOverDuration = minutesBetweenLives;
            }
            nextLifeAt = DateTime.UtcNow.AddMinutes (leftOverDuration);
            UserPrefs.SetString ("NextLifeAt", nextLifeAt.ToString (System.Globalization.CultureInfo.InvariantCulture));
        }
        else if (DateTime.UtcNow.AddSeconds (-1) >= nextLifeAt)
        {
            UpdateLives (1);
            nextLifeAt = DateTime.UtcNow.AddMinutes (minutesBetweenLives);
            UserPrefs.SetString ("NextLifeAt", nextLifeAt.ToString (System.Globalization.CultureInfo.InvariantCulture));
        }

        SetFullLivesNotification ();
    }

    /// <summary>
    /// Restarts the countdown at one full interval from now and saves it.
    /// </summary>
    private void UpdateNextLifeTime ()
    {
        nextLifeAt = DateTime.UtcNow.AddMinutes (minutesBetweenLives);
        UserPrefs.SetString ("NextLifeAt", nextLifeAt.ToString (System.Globalization.CultureInfo.InvariantCulture));

        SetFullLivesNotification ();
    }

    private void SetFullLivesNotification ()
    {
    }
}
