/*
 * Loads profile pictures into FacebookProfileImage textures by checking an in-memory cache first,
 * then a PNG file under the persistent data path, and otherwise queueing a download. Update drains
 * the queue and runs at most ten downloads at a time as coroutines on
 * AdventureFrameworkGrandWizard.Instance. Each coroutine reports back through FileFetchSuccess or
 * FileFetchFailed, which take the id off the pending list and cache the result. Callers poll: the
 * first TryLoad call for an uncached id queues it and returns false, and a later call after the
 * fetch finishes returns the texture. Update must run regularly or nothing is fetched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.Social
{
    public class FacebookProfileImageLoader : IFacebookProfileImageLoaderCallbacks
    {
        /// <summary>
        /// Ids waiting to be fetched. TryLoad refuses ids already here or in pendingImages, so an
        /// id is never in both lists.
        /// </summary>
        private List<string> imageQue = new List<string>();
        /// <summary>
        /// Ids whose coroutine is running. Its count caps concurrent downloads in Update.
        /// </summary>
        private List<string> pendingImages = new List<string>();
        /// <summary>
        /// Invitable entries by id, so Update fetches them from PictureUrl instead of the graph
        /// URL.
        /// </summary>
        private Dictionary<string, FacebookProfileImage> invitableFacebookProfileImages = new Dictionary<string, FacebookProfileImage>();
        /// <summary>
        /// Results of finished fetches by id, including the placeholder texture for failures.
        /// </summary>
        private Dictionary<string, Texture2D> cachedImages = new Dictionary<string, Texture2D>();

        /// <summary>
        /// FetchImageCoroutine replaces #fbid with the id.
        /// </summary>
        private static string facebookImageURL = "http://graph.facebook.com/#fbid/picture?width=64&height=64";
        /// <summary>
        /// Appended directly after persistentDataPath, so it needs its leading slash.
        /// </summary>
        public static string imageFileLocation = "/tmp";

        private static Texture2D cachedImage;
        /// <summary>
        /// Loads the placeholder from Resources on first use and keeps it in the static field.
        /// </summary>
        private static Texture2D squirrlyImage
        {
            get
            {
                if (cachedImage == null)
                {
                    cachedImage = Resources.Load("SquirrlyFriendImage") as Texture2D;
                }
                return cachedImage;
            }
        }

        /// <summary>
        /// Warms the cache: a miss queues the fetch, and a hit stays in cachedImages for later
        /// calls.
        /// </summary>
        public void PreLoadImage(FacebookProfileImage image)
        {
            TryLoad(image);
        }

        /// <summary>
        /// On a hit the in-memory entry is dropped, so a later call for the same id rereads the
        /// disk file. A failed id, which has no file, would be queued again.
        /// </summary>
        public bool TryLoadImage(FacebookProfileImage image)
        {
            if (TryLoad(image))
            {
                cachedImages.Remove(image.FacebookId);
                return true;
            }
            return false;
        }

        public void Update()
        {
            // With ten ids pending, nothing new starts until a callback removes one from
            // pendingImages.
            while (pendingImages.Count < 10 && imageQue.Count > 0)
            {
                var fbid = imageQue.FirstOrDefault();
                // Null or empty ids are discarded without a fetch.
                if (!string.IsNullOrEmpty(fbid))
                {
                    FacebookProfileImage image;
                    if (invitableFacebookProfileImages.TryGetValue(fbid, out image))
                    {
                        FetchInvitableImage(image);
                        invitableFacebookProfileImages.Remove(fbid);
                    }
                    else
                    {
                        FetchImage(fbid);
                    }
                    imageQue.Remove(fbid);
                    pendingImages.Add(fbid);
                }
                else
                {
                    imageQue.Remove(fbid);
                }
            }
        }

        private bool TryLoad(FacebookProfileImage image)
        {
            // An id that is already queued or downloading returns false and leaves image.Texture
            // unchanged.
            if (imageQue.Contains(image.FacebookId) || pendingImages.Contains(image.FacebookId))
            {
                return false;
            }

            Texture2D cachedTexture;
            if (cachedImages.ContainsKey(image.FacebookId) && cachedImages.TryGetValue(image.FacebookId, out cachedTexture))
            {
                image.Texture = cachedTexture;
                return true;
            }
            // A disk hit is not added to cachedImages, so each call reads the file again.
            if (TryFetchLocally(image.FacebookId, out cachedTexture))
            {
                image.Texture = cachedTexture;
                return true;
            }
            if (image.IsInvitableFriend)
            {
                invitableFacebookProfileImages.Add(image.FacebookId, image);
            }

            imageQue.Add(image.FacebookId);
            return false;
        }

        private void SaveLocally(string facebookId, Texture2D texture)
        {
            string directoryLocation = string.Format("{0}{1}",
                                                     Application.persistentDataPath,
                                                     imageFileLocation);
            if (!Directory.Exists(directoryLocation))
            {
                Directory.CreateDirectory(directoryLocation);
            }
            string fileLocation = string.Format("{0}{1}/{2}",
                                                     Application.persistentDataPath,
                                                     imageFileLocation,
                                                     facebookId);
            // The file is named by the bare id, with no extension, matching the path
            // TryFetchLocally builds.
            File.WriteAllBytes(fileLocation, texture.EncodeToPNG());
        }

        private bool TryFetchLocally(string facebookId, out Texture2D texture)
        {
            string fileLocation = string.Format("{0}{1}/{2}",
                                                     Application.persistentDataPath,
                                                     imageFileLocation,
                                                     facebookId);
            if (File.Exists(fileLocation))
            {
                var imageBytes = File.ReadAllBytes(fileLocation);
                // LoadImage resizes the texture to the stored image, so the initial size does not
                // limit it.
                texture = new Texture2D(FacebookWrapper.FacebookImageSize, FacebookWrapper.FacebookImageSize);
                texture.LoadImage(imageBytes);
                return true;
            }
            texture = null;
            return false;
        }

        private void FetchInvitableImage(FacebookProfileImage image)
        {
            AdventureFrameworkGrandWizard.Instance.StartCoroutine(FetchInvitableImageCoroutine(image, this));
        }

        private void FetchImage(string facebookId)
        {
            AdventureFrameworkGrandWizard.Instance.StartCoroutine(FetchImageCoroutine(facebookId, this));
        }

        /// <summary>
        /// Copies the downloaded pixels into a new texture. Apply(true) uploads it and rebuilds its
        /// mipmaps.
        /// </summary>
        public static IEnumerator FetchInvitableImageCoroutine(FacebookProfileImage image, IFacebookProfileImageLoaderCallbacks loaderCallbacks)
        {
            WWW img = new WWW(image.PictureUrl);
            yield return img;
            if (string.IsNullOrEmpty(img.error))
            {
                Texture2D texture = new Texture2D(img.texture.width, img.texture.height);
                texture.SetPixels(img.texture.GetPixels());
                texture.Apply(true);
                loaderCallbacks.FileFetchSuccess(image.FacebookId, texture);
            }
            else
            {
                loaderCallbacks.FileFetchFailed(image.FacebookId);
            }
        }

        public static IEnumerator FetchImageCoroutine(string facebookId, IFacebookProfileImageLoaderCallbacks loaderCallbacks)
        {
            string url = facebookImageURL.Replace("#fbid", facebookId);
            // redirect=false makes the graph endpoint return JSON holding data.url instead of the
            // picture, so a second request fetches the image itself.
            WWW img = new WWW(url + "&redirect=false");
            yield return img;

            // The first request's error field is not checked. A failed request shows up only as
            // missing data in the parsed text.
            var json = new JSONObject(img.text);
            if (json["data"] == null)
            {
                loaderCallbacks.FileFetchFailed(facebookId);
            }
            else
            {
                var d = json["data"];
                if (d["url"] != null)
                {
                    string imgURL = string.Empty;
                    imgURL = d["url"].str;
                    img = new WWW(imgURL);
                    yield return img;

                    if (string.IsNullOrEmpty(img.error))
                    {
                        Texture2D texture = new Texture2D(img.texture.width, img.texture.height);
                        texture.SetPixels(img.texture.GetPixels());
                        texture.Apply(true);
                        loaderCallbacks.FileFetchSuccess(facebookId, texture);
                    }
                    else
                    {
                        loaderCallbacks.FileFetchFailed(facebookId);
                    }
                }
                else
                {
                    loaderCallbacks.FileFetchFailed(facebookId);
                }
            }
        }

        #region IFacebookProfileImageLoaderCallbacks Members

        /// <summary>
        /// Runs from the coroutine after its final yield. A success is kept both in memory and on
        /// disk.
        /// </summary>
        public void FileFetchSuccess(string facebookId, Texture2D texture)
        {
            pendingImages.Remove(facebookId);
            cachedImages.Add(facebookId, texture);
            SaveLocally(facebookId, texture);
        }

        public void FileFetchFailed(string facebookId)
        {
            pendingImages.Remove(facebookId);
            // Failures get the placeholder only in memory. Nothing is written to disk, so a new
            // loader fetches the id again.
            cachedImages.Add(facebookId, squirrlyImage);
        }

        #endregion
    }
}
