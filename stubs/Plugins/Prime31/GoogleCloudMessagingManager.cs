// Replaces Prime31's GoogleCloudMessagingManager: the push registration event.
using System;

/// <summary>Raised with the push token on registration; the stand-in never raises it.</summary>
public static class GoogleCloudMessagingManager
{
    public static Action<string> registrationSucceededEvent;
}
