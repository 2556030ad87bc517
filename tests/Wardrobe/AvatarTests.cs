/*
 * Checks that avatar pieces claimed from seasonal gift chests reach the server, whether the player
 * is signed in or not yet. It also checks that a new data directory sharing only the device id
 * loads them from the server and keeps them, and that outfit and head values name loadable views.
 * The first test is one sequence: each stage relies on what earlier stages stored on the device or
 * the server.
 */
using System;
using System.IO;
using System.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Wardrobe
{
    public class AvatarTests
    {
        /// <summary>
        /// Asks the server for the avatar lists on every call and looks for the id in the named
        /// list ("Head" or "Body"), so polling it inside RunUntil sees an upload land.
        /// </summary>
        private static bool ServerOwns(string list, int id)
        {
            return GameHost.ServerReply("User/GetAvatars/")[list].ToObject<int[]>().Contains(id);
        }

        [Fact]
        public void OutfitsClaimedOnlineOrBeforeSignInReachTheServerAndALaterDeviceLoadsAndKeepsThem()
        {
            WardrobeScene.SignInToTheLockerRoom();
            string device = Application.persistentDataPath;

            // Online: the Halloween chest is opened, then its outfit claimed, and sent at once.
            HalloweenPopup halloween = WardrobeScene.ChestPopup<HalloweenPopup>();
            halloween.Show();
            Assert.True(halloween.IsOpen);
            halloween.OpenChest();
            // The first OpenChest opens the chest; the second, called once the button's collider
            // is enabled again, claims outfit 16 for both head and body.
            Assert.True(GameHost.RunUntil(() => halloween.Button.collider.enabled, 2));
            halloween.OpenChest();
            Assert.Contains(16, AvatarService.Head);
            Assert.Contains(16, AvatarService.Body);
            Assert.True(GameHost.RunUntil(() => ServerOwns("Head", 16) && ServerOwns("Body", 16), 2));
            Assert.True(GameHost.RunUntil(() => !halloween.gameObject.activeSelf, 1));

            // Before sign-in: the Christmas head is queued, then uploaded once signed in.
            AdventureFrameworkGrandWizard wizard = GameHost.Start(device);
            ChristmasPopup christmas = WardrobeScene.ChestPopup<ChristmasPopup>();
            christmas.Show();
            christmas.OpenChest();
            christmas.OpenChest();
            // The claim comes before sign-in finishes, so head 23 is only queued locally, as the
            // log line shows, and reaches the server after authentication.
            Assert.False(wizard.IsAuthenticated);
            Assert.Contains(23, AvatarService.Head);
            Assert.Contains("late upload UNLOCK_HEAD : 23", GameHost.Log);
            Assert.True(GameHost.RunUntil(() => wizard.IsAuthenticated && ServerOwns("Head", 23), 3));

            // The same device id with no data of its own loads the outfits from the server...
            string newDevice = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(newDevice);
            // Only the device id file is copied, so the new directory shares the player's identity
            // but holds no outfits of its own; right after start, head 23 is absent.
            File.Copy(Path.Combine(device, "device-id.txt"), Path.Combine(newDevice, "device-id.txt"));
            GameHost.Start(newDevice);
            Assert.DoesNotContain(23, AvatarService.Head);
            Assert.True(GameHost.RunUntil(() => AvatarService.Head.Contains(16) && AvatarService.Head.Contains(23) && AvatarService.Body.Contains(16), 3));

            // ...and keeps them for its next start, before it signs in.
            wizard = GameHost.Start(newDevice);
            Assert.False(wizard.IsAuthenticated);
            // The lists are sorted, so the check ignores the order in which pieces were stored.
            Assert.Equal(new[] { 0, 7, 16, 23 }, AvatarService.Head.OrderBy(h => h));
            Assert.Equal(new[] { 0, 16 }, AvatarService.Body.OrderBy(b => b));
        }

        [Fact]
        public void EveryOutfitAndHeadNamesItsView()
        {
            Assert.Equal("Avatar/Dress_Icecream", AvatarOutfit.ICECREAM.ToResourceName());
            Assert.Equal("Avatar/Hair_Santa", AvatarHead.SANTA.ToResourceName());
            // Every value from each ToList must load as a GameObject under its resource name.
            Assert.All(AvatarOutfit.BASIC.ToList(), o => Assert.NotNull(ResourceHandler.Load(o.ToResourceName()) as GameObject));
            Assert.All(AvatarHead.STD.ToList(), h => Assert.NotNull(ResourceHandler.Load(h.ToResourceName()) as GameObject));
        }
    }
}
