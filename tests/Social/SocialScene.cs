using Assets.Cysavan.Flowerpop.GUI.IngamePopups;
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

        /// <summary>The banner that slides in with a pending gift; tapping it accepts the gift.</summary>
        public static GiftPopup GiftBanner()
        {
            GameObject root = GameHost.Child(null, "GiftPopup", false);
            GiftPopup banner = root.AddComponent<GiftPopup>();
            banner.container = GameHost.Child(root, "Container");
            banner.friend = GameHost.Child(banner.container, "FriendImage").AddComponent<FriendImage>();
            banner.friend.gameObject.AddComponent<UITexture>();
            banner.friendName = GameHost.Child(banner.container, "FriendName").AddComponent<TextMesh>();
            banner.giftIcon = GameHost.Child(banner.container, "GiftIcon").AddComponent<UISprite>();
            root.SetActive(true);
            return banner;
        }

        /// <summary>The popup shown over the level complete popup when a friend was beaten.</summary>
        public static FriendBeatenPopup FriendBeatenPopup()
        {
            GameObject root = GameHost.Child(null, "FriendBeatenPopup", false);
            FriendBeatenPopup popup = root.AddComponent<FriendBeatenPopup>();
            popup.popupCamera = GameHost.Child(root, "PopupCamera");
            popup.popupCamera.AddComponent<Camera>();
            popup.disableObjects = new GameObject[0];
            GameHost.Child(root, "InfoText").AddComponent<TextMesh>();
            foreach (string frame in new[] { "LoserFrame", "WinnerFrame" })
            {
                GameObject f = GameHost.Child(root, frame);
                GameHost.Child(f, "Name").AddComponent<TextMesh>();
                GameHost.Child(f, "Score").AddComponent<TextMesh>();
                GameHost.Child(f, "Rank").AddComponent<TextMesh>();
                GameHost.Child(f, "FacebookImage").AddComponent<FriendImage>().gameObject.AddComponent<UITexture>();
            }
            foreach (string side in new[] { "Avatar_Right", "Avatar_Left" })
            {
                Avatar avatar = GameHost.Child(GameHost.Child(root, side), "AvatarSystem").AddComponent<Avatar>();
                avatar.isOwnUser = side == "Avatar_Left";
                avatar.Textures = new[] { new GameObject("AvatarTexture") };
                avatar.Extras = new GameObject[0];
            }
            return popup;
        }
    }
}
