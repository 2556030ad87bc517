using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.Social
{
    /// <summary>
    /// Told when a profile image fetch ends.
    /// </summary>
    public interface IFacebookProfileImageLoaderCallbacks
    {
        void FileFetchSuccess(string facebookId, Texture2D texture);
        void FileFetchFailed(string facebookId);
    }
}
