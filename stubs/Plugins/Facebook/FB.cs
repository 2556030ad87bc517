// Replaces the Facebook SDK's FB: a sign-in service, so nobody is ever logged in.
using System.Collections.Generic;
using Facebook;
using UnityEngine;

/// <summary>
/// Facebook with nobody logged in: Init calls back on the next frame, as the SDK does once it has
/// initialised; Login and every request call back at once with an error result.
/// </summary>
public static class FB
{
    /// <summary>Runs Init's callback in its first Update, then goes.</summary>
    private sealed class InitCallback : MonoBehaviour
    {
        internal InitDelegate onInitComplete;

        private void Update()
        {
            Destroy(gameObject);
            onInitComplete();
        }
    }

    public static bool IsLoggedIn
    {
        get { return false; }
    }

    public static string UserId
    {
        get { return string.Empty; }
    }

    public static string AccessToken
    {
        get { return string.Empty; }
    }

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        GameObject callback = new GameObject("FB.Init");
        Object.DontDestroyOnLoad(callback);
        callback.AddComponent<InitCallback>().onInitComplete = onInitComplete;
    }

    public static void Login(string scope = "", FacebookDelegate callback = null)
    {
        Fail(callback, "Login cancelled: Facebook is not available");
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback = null, WWWForm formData = null)
    {
        Fail(callback, "Not logged in");
    }

    public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
    {
        Fail(callback, "Not logged in");
    }

    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
    {
        Fail(callback, "Not logged in");
    }

    static void Fail(FacebookDelegate callback, string error)
    {
        if (callback != null)
        {
            callback(new FBResult { Error = error });
        }
    }
}
