// Replaces the Facebook SDK's namespace Facebook: the request method and the callback delegates.
namespace Facebook
{
    /// <summary>HTTP method of a Graph API call.</summary>
    public enum HttpMethod { GET, POST, DELETE }

    /// <summary>Callback of a Facebook call.</summary>
    public delegate void FacebookDelegate(FBResult result);

    /// <summary>Called when FB.Init is done.</summary>
    public delegate void InitDelegate();

    /// <summary>Called when the SDK hides or shows the game.</summary>
    public delegate void HideUnityDelegate(bool isUnityShown);
}
