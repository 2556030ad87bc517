using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Wardrobe
{
    public class WardrobeTests
    {
        // Screen points (bottom-left origin) inside the wardrobe's tap zones to the right of the avatar.
        private static readonly Vector3 RightHead = new Vector3(890, 470, 0);
        private static readonly Vector3 RightBody = new Vector3(890, 230, 0);

        /// <summary>A tap: pressed for a frame, released, then the player looks a moment.</summary>
        private static void Tap(Vector3 point)
        {
            EngineHost.SetPointer(point, true);
            EngineHost.RunFrame();
            EngineHost.SetPointer(point, false);
            EngineHost.RunFrame();
            GameHost.RunUntil(() => false, 0.5f);
        }

        [Fact]
        public void TheWardrobeDressesOwnedPiecesSellsALockedOneAndOnCloseSavesWhatIsOwnedForTheNextStart()
        {
            AdventureFrameworkGrandWizard wizard = WardrobeScene.SignInToTheLockerRoom();
            long userId = wizard.user.UserId;
            global::Wardrobe wardrobe = WardrobeScene.Wardrobe();
            wardrobe.avatarSystem.Scale = 1.5f;
            EngineHost.RunFrame();
            // As the locker room does when its camera reaches the wardrobe.
            wardrobe.OpenWardrobe();
            Avatar avatar = wardrobe.avatarSystem;

            Tap(RightHead);
            Assert.Equal(7, avatar.SelectedHead);
            Assert.False(wardrobe.HeadLocks[1].activeSelf);
            // The scene's Scale is applied once, however often pieces change.
            Assert.Equal(Vector3.one * 1.5f, avatar.transform.localScale);

            // The next dress is locked and sold in the shop: shown with its name and price.
            Tap(RightBody);
            Assert.StartsWith("Dress_Surfer", avatar.currentBody.name);
            Assert.True(wardrobe.BodyLocks[1].activeSelf);
            Assert.Equal("Surfer Outfit", wardrobe.TextFrameBody[2].transform.Find("Frame_Text").GetComponent<TextMesh>().text);
            Assert.Equal("180", wardrobe.TextFrameBody[2].transform.Find("CoinText").GetComponent<TextMesh>().text);
            wardrobe.BuyOutfitBody();
            Assert.True(wardrobe.ConfirmPopup.gameObject.activeSelf);
            wardrobe.ConfirmPopup.transform.Find("BuyButton").gameObject.SendMessage("OnClick");
            Assert.Contains((int)AvatarOutfit.SURFER, AvatarService.Body);
            Assert.Equal((int)AvatarOutfit.SURFER, avatar.SelectedBody);
            Assert.True(GameHost.RunUntil(() => wizard.user.Coins == 320 && !wardrobe.ConfirmPopup.gameObject.activeSelf, 2));

            // A locked dress only tried on is taken off on closing, for the one worn on opening.
            Tap(RightBody);
            Assert.StartsWith("Dress_Lumberjack", avatar.currentBody.name);
            Assert.Equal("Win this in the Dream Machine!", wardrobe.TextFrameBody[0].transform.Find("Frame_Text").GetComponent<TextMesh>().text);
            wardrobe.Close();
            Assert.True(GameHost.RunUntil(() => !wardrobe.gameObject.activeSelf, 2));
            Assert.Equal(7, wardrobe.MainAvatar.SelectedHead);
            Assert.Equal((int)AvatarOutfit.BASIC, wardrobe.MainAvatar.SelectedBody);
            Assert.True(GameHost.RunUntil(() => (int)GameHost.ServerReply("User/GetUserInfo/")["AvatarHead"] == 7, 2));

            wizard = GameHost.Start(Application.persistentDataPath);
            Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && wizard.user.UserId == userId && !LevelService.Loading, 5));
            Assert.Equal(7, wizard.user.AvatarHead);
            Assert.Equal((int)AvatarOutfit.BASIC, wizard.user.AvatarBody);
            Assert.Contains((int)AvatarOutfit.SURFER, AvatarService.Body);
        }
    }
}
