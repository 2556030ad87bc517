/// <summary>
/// Changes queued by LateUploadManager while offline.
/// </summary>
public enum LateUploadEventType
{
    USE_COINS,
    UNLOCK_BODY,
    UNLOCK_HEAD,
    WIN_BOOST,
    USE_BOOST,
}
