// Replaces Prime31's GoogleCloudMessaging: push registration. Registration yields no token here.
/// <summary>Push registration that never gets a token, so the success event is never raised.</summary>
public static class GoogleCloudMessaging
{
    public static void register(string senderId)
    {
    }
}
