using System.Net.Http;
using System.Text;
using Assets.Cysavan.Flowerpop.GUI.IngamePopups;
using Newtonsoft.Json.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// Players of the social tests, each on a device of its own (a data folder) and signed in one
    /// after the other against the one server stand-in; and the gift banner and the friend-beaten
    /// popup as their scenes hold them (a scene is not written), with the fields the scripts read.
    /// </summary>
    public static class SocialScene
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>A new player signed in and past the load screen; like a fresh process, with no gifts or requests in memory.</summary>
        public static AdventureFrameworkGrandWizard NewPlayer()
        {
            return Again(null);
        }

        /// <summary>The player of that data folder launching the game again, until signed in and past the load screen.</summary>
        public static AdventureFrameworkGrandWizard Again(string dataFolder)
        {
            GiftManager.PendingGifts.Clear();
            IngameRequestManager.PendingRequests.Clear();
            AdventureFrameworkGrandWizard wizard = GameHost.Start(dataFolder);
            Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && wizard.user.UserId > 0 && !LevelService.Loading && Application.loadedLevelName != "loadScreen", 5));
            return wizard;
        }

        /// <summary>The server's reply to a route the game calls with only the signed-in player's token.</summary>
        public static JObject Server(string path)
        {
            string body = new JObject { ["Token"] = AdventureFrameworkGrandWizard.Instance.AuthToken }.ToString();
            HttpResponseMessage reply = client.PostAsync(AdventureFrameworkGrandWizard.Endpoint + path, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(reply.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The banner that slides in with a pending gift; tapping it accepts the gift.</summary>
        public static GiftPopup GiftBanner()
        {
            GameObject root = new GameObject("GiftPopup");
            root.SetActive(false);
            GiftPopup banner = root.AddComponent<GiftPopup>();
            banner.container = Child(root, "Container");
            banner.friend = Child(banner.container, "FriendImage").AddComponent<FriendImage>();
            banner.friend.gameObject.AddComponent<UITexture>();
            banner.friendName = Child(banner.container, "FriendName").AddComponent<TextMesh>();
            banner.giftIcon = Child(banner.container, "GiftIcon").AddComponent<UISprite>();
            root.SetActive(true);
            return banner;
        }

        /// <summary>The popup shown over the level complete popup when a friend was beaten.</summary>
        public static FriendBeatenPopup FriendBeatenPopup()
        {
            GameObject root = new GameObject("FriendBeatenPopup");
            root.SetActive(false);
            FriendBeatenPopup popup = root.AddComponent<FriendBeatenPopup>();
            popup.popupCamera = Child(root, "PopupCamera");
            popup.popupCamera.AddComponent<Camera>();
            popup.disableObjects = new GameObject[0];
            Child(root, "InfoText").AddComponent<TextMesh>();
            foreach (string frame in new[] { "LoserFrame", "WinnerFrame" })
            {
                GameObject f = Child(root, frame);
                Child(f, "Name").AddComponent<TextMesh>();
                Child(f, "Score").AddComponent<TextMesh>();
                Child(f, "Rank").AddComponent<TextMesh>();
                Child(f, "FacebookImage").AddComponent<FriendImage>().gameObject.AddComponent<UITexture>();
            }
            foreach (string side in new[] { "Avatar_Right", "Avatar_Left" })
            {
                Avatar avatar = Child(Child(root, side), "AvatarSystem").AddComponent<Avatar>();
                avatar.isOwnUser = side == "Avatar_Left";
                avatar.Textures = new[] { new GameObject("AvatarTexture") };
                avatar.Extras = new GameObject[0];
            }
            return popup;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject g = new GameObject(name);
            g.transform.parent = parent.transform;
            return g;
        }
    }
}
