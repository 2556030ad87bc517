/*
 * Shows the result popup after the player beats a friend's score, filling a winner frame and a
 * loser frame from a Nemesis record and letting the player share a screenshot. Open stores the
 * Nemesis and pushes a NavigatePopup wrapping this popup onto History. OpenPopup, the screenshot
 * path, PhotoCallback and InitiatePush all read that stored nemesis, so Open must run first.
 * Sharing runs ShareClick, then TakeHiResShot, then a delayed Invoke, then a coroutine that
 * renders the popup camera to a PNG, posts it through FacebookWrapper, shows the hidden objects
 * again and pops History. PhotoCallback later tags the beaten friend in the post that was created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Cysavan.AdventureFramework;
using Facebook;
using Newtonsoft.Json.Linq;
using Assets.Cysavan.Extensions;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI.IngamePopups
{
    public class FriendBeatenPopup : SweetMonoBehaviour, IPopup
    {
        /// <summary>
        /// Objects hidden for the screenshot and shown again after the photo is posted.
        /// </summary>
        public GameObject[] disableObjects;
        /// <summary>
        /// Set just before the capture coroutine starts and cleared after the post; the coroutine
        /// only renders while it is true.
        /// </summary>
        bool takeHiResShot;
        Nemesis nemesis;
        public GameObject popupCamera;
        Camera screenShotCamera;
        int antiAliasing = 0;
        /// <summary>
        /// Capture size in pixels; TakeHiResShot may overwrite both with the screen size, and that
        /// change stays for later shares.
        /// </summary>
        public int resWidth = 1024;
        public int resHeight = 768;

        // Use this for initialization
        public void Awake ()
        {
            // The popup camera stays off until OpenPopup turns it on.
            popupCamera.SetActive(false);
        }
        /// <summary>
        /// Gets the Camera from popupCamera, adjusts the capture size, hides disableObjects and
        /// schedules the capture 0.95 seconds later.
        /// </summary>
        public void TakeHiResShot()
        { 
            screenShotCamera = popupCamera.GetComponent<Camera>();

          // Little fix for different resolutions
            if(Screen.width < resWidth || Screen.height == resHeight)
            {
                resWidth = Screen.width;
                resHeight = Screen.height;   
            }
            
            foreach(var disableObject in disableObjects)
            {
                disableObject.SetActive(false);
            }
            
            // Invoke finds the method by its name string, so this text must match the private
            // method's name exactly.
            Invoke("delayedScreenshot",.95f);
        }
        private void delayedScreenshot()
        {
            takeHiResShot = true;
            StartCoroutine(captureScreenshot());
        }
        IEnumerator captureScreenshot()
        {
            // Waits until the current frame has finished rendering before the capture runs.
            yield return new WaitForEndOfFrame();
            if(takeHiResShot)
            {
                // The camera renders into this 16-bit-depth texture instead of the screen, and the
                // texture is then made active so ReadPixels copies from it; both assignments are
                // undone before the texture is destroyed.
                RenderTexture rt = new RenderTexture(resWidth, resHeight, 16);
                screenShotCamera.targetTexture = rt;
                Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                screenShotCamera.Render();
                RenderTexture.active = rt;
                screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                screenShotCamera.targetTexture = null;
                RenderTexture.active = null;
                Destroy(rt);
                byte[] bytes = screenShot.EncodeToPNG();
                MetricsManager.SocialSelfie();
                // The caption's level text reads "level 7" for level 7 and "bonus level 3" for
                // level -3 through Mathf.Abs; level 0 takes the bonus branch and reads "bonus
                // level 0".
                FacebookWrapper.PostPhoto(bytes, 
                                          "Flowerpop Adventures", 
                                          string.Format("Sweet! {0} beat {1} on {2} - Play now on {3}", 
                                          AdventureFrameworkGrandWizard.Instance.user.Name, 
                                          nemesis.TheirScore.Username,
                                          nemesis.Level > 0 ? "level " + nemesis.Level : string.Format("bonus level {0}", Mathf.Abs(nemesis.Level)),
                                          AdventureSettings.FacebookAppURL),
                                          PhotoCallback);

                takeHiResShot = false;
                foreach(var disableObject in disableObjects)
                {
                    disableObject.SetActive(true);
                }
                // History is popped right after the post is sent, without waiting for
                // PhotoCallback.
                CloseClick();
            }
        }

        /// <summary>
        /// On success, parses the JSON reply and tags the beaten friend's Facebook id in the post
        /// whose id came back; an error result does nothing.
        /// </summary>
        void PhotoCallback(FBResult result) {
            if(string.IsNullOrEmpty(result.Error)) {
                var returnedObject = JObject.Parse(result.Text);

                FacebookWrapper.TagFriendInPost((string)returnedObject["id"], nemesis.TheirScore.FacebookId);
            }
            
        }
        
        /// <summary>
        /// The metrics call runs at once, while the capture happens about a second later.
        /// </summary>
        public void ShareClick()
        {
            
            TakeHiResShot();
            MetricsManager.SocialShare("friendbeaten");
        }
        void ShareComplete(FBResult result)
        {
            CloseClick();
        }
        public void CloseClick()
        {
            History.Instance.PopHistory();
        }
        /// <summary>
        /// Fades out, starts loading the world scene asynchronously, and hides this object.
        /// </summary>
        public void ClosePopup()
        {
            FadeManager.FadeOut(0.7f);
            Application.LoadLevelAsync("world");
            if(gameObject != null) 
            {
                NGUITools.SetActive(gameObject, false);
            }
            
        }
        public void OpenPopup()
        {
            popupCamera.SetActive(true); 
           
            // Unlike the share caption, this prints the raw level number, so a bonus level shows
            // as negative.
            gameObject.FindChildByName("InfoText").GetComponent<TextMesh>().text = string.Format("You beat {0} on level {1}", nemesis.TheirScore.Username, nemesis.Level);

            var loser = gameObject.FindChildByName("LoserFrame");
            loser.FindChildByName("Name").GetComponent<TextMesh>().text = nemesis.TheirScore.Username;
            loser.FindChildByName("Score").GetComponent<TextMesh>().text = nemesis.TheirScore.Score.ToString(CultureInfo.InvariantCulture);
            loser.FindChildByName("Rank").GetComponent<TextMesh>().text = nemesis.TheirRank.ToString(CultureInfo.InvariantCulture);
            loser.FindChildByName("FacebookImage").GetComponent<FriendImage>().SetImage(nemesis.TheirScore.FacebookId, false);
            // The friend is matched by Facebook id; when no match exists, the right avatar keeps
            // its default look and no BeatAFriend request is sent.
            UserDetails beatenFriend = AdventureFrameworkGrandWizard.Instance.Friends.FirstOrDefault(f => f.FacebookId.Equals(nemesis.TheirScore.FacebookId));
            if(beatenFriend != null)
            {
                var loserAvatar = gameObject.FindChildByName("Avatar_Right").FindChildByName("AvatarSystem").GetComponent<Avatar>();
                loserAvatar.SetAvatar(beatenFriend.AvatarTexture, beatenFriend.AvatarHead, beatenFriend.AvatarBody, beatenFriend.AvatarExtra);
                StartCoroutine(PlayDelayedAnimation(loserAvatar, "SadLoop"));
                InitiatePush(beatenFriend);
            }

            var winnerFrame = gameObject.FindChildByName("WinnerFrame");
            winnerFrame.FindChildByName("Name").GetComponent<TextMesh>().text = AdventureFrameworkGrandWizard.Instance.user.Name;
            winnerFrame.FindChildByName("Score").GetComponent<TextMesh>().text = nemesis.YourScore.ToString(CultureInfo.InvariantCulture);
            winnerFrame.FindChildByName("Rank").GetComponent<TextMesh>().text = nemesis.YourRank.ToString(CultureInfo.InvariantCulture);
            winnerFrame.FindChildByName("FacebookImage").GetComponent<FriendImage>().SetImage(AdventureFrameworkGrandWizard.Instance.user.FacebookId, false);
            var winnerAvatar = gameObject.FindChildByName("Avatar_Left").FindChildByName("AvatarSystem").GetComponent<Avatar>();
            StartCoroutine(PlayDelayedAnimation(winnerAvatar, "HappyLoop"));
        }

        public void Open(Nemesis nemesis)
        {
            this.nemesis = nemesis;
            var navigatePopup = new NavigatePopup(this);
            History.Instance.PushHistory(navigatePopup);
        }
        /// <summary>
        /// Waits 0.01 seconds, then sets up the animators and starts the named loop animation.
        /// </summary>
        public IEnumerator PlayDelayedAnimation(Avatar avatarSystem, string animationName)
        {
            yield return new WaitForSeconds(0.01f);
            avatarSystem.SetupAnimators();
            avatarSystem.SetAnimation(animationName, false, true);
        }
        
		// Update is called once per frame
		public void Update ()
        {
        }

        /// <summary>
        /// POSTs the auth token, level and the friend's user id to social/BeatAFriend, with at most
        /// two retries; the response is not read here.
        /// </summary>
        void InitiatePush(UserDetails friend)
        {
            Hashtable requestParams = new Hashtable()
            {
                {"Token", AdventureFrameworkGrandWizard.Instance.AuthToken},
                {"Level", nemesis.Level},
                {"FriendId", friend.UserId}
            };
            var request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + "social/BeatAFriend/", requestParams)
            {
				maximumRetryCount = 2
            };

            request.Send();
        }
    }
}
