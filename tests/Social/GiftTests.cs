/*
 * Covers two GiftManager flows. In the first, a second player sends three gifts to a first, and
 * the first relaunches from its data folder. The gift banner then announces them through NewGifts
 * and accepts them, raising flower dust, a boost and an avatar head. In the second, Squirrly's
 * lives gift is given twice but yields one pending entry and a twelve-hour wait. Tapping the
 * banner restores the fifth life both locally and on the server.
 */
using System.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Social
{
    public class GiftTests
    {
        [Fact]
        public void GiftsSentByAPlayerArePendingForTheRecipientAndTheBannerAcceptsThemForTheirContent()
        {
            AdventureFrameworkGrandWizard recipient = SocialScene.NewPlayer();
            long recipientId = recipient.user.UserId;
            string recipientDevice = Application.persistentDataPath;
            // Signing in the sender makes it the current player, so the three gifts below go out
            // from the sender.
            long senderId = SocialScene.NewPlayer().user.UserId;
            GiftManager.SendGift(recipientId, GiftTypes.FlowerDust, 250);
            GiftManager.SendGift(recipientId, GiftTypes.ExtraMoves, 1);
            GiftManager.SendGift(recipientId, GiftTypes.Head, (int)AvatarHead.PIRATE);

            // Again clears the in-memory pending gifts before relaunching, so the gifts that
            // follow come from the server.
            recipient = SocialScene.Again(recipientDevice);
            GiftInfo[] announced = null;
            // The handler is hooked before the banner is built so the first announcement is
            // caught, and it is unhooked in finally.
            GiftManager.NewGiftsEventHandler onNew = gifts => announced = gifts.ToArray();
            GiftManager.NewGifts += onNew;
            try
            {
                SocialScene.GiftBanner();
                Assert.True(GameHost.RunUntil(() => announced != null, 2));
            }
            finally
            {
                GiftManager.NewGifts -= onNew;
            }

            // Types are sorted by enum value, so the expected array is in that order.
            Assert.Equal(new[] { GiftTypes.FlowerDust, GiftTypes.ExtraMoves, GiftTypes.Head }, announced.Select(g => (GiftTypes)g.GiftType).OrderBy(t => t));
            Assert.All(announced, g => Assert.Equal(senderId, g.From));
            // The sender is no Facebook friend, so the banner accepts each gift without showing it.
            Assert.True(GameHost.RunUntil(() => recipient.user.FlowerDust == 1250 && BoostManager.BoostCount(GameBoost.EXTRA_MOVES) == 1 && AvatarService.Head.Contains((int)AvatarHead.PIRATE), 3));
            Assert.Empty(GiftManager.PendingGifts);
        }

        [Fact]
        public void SquirrlysFreeLifeComesOnceInTwelveHoursAndTheBannerShowsItUntilTapped()
        {
            AdventureFrameworkGrandWizard player = SocialScene.NewPlayer();
            LifeManager.ConsumeLife(1, false);
            // One life used takes the player from 5 to 4, leaving room for the gift.
            Assert.True(GameHost.RunUntil(() => player.user.CurrentLives == 4, 2));

            GiftManager.GiveGiftFromSquirrly(GiftTypes.Lives);
            GiftManager.GiveGiftFromSquirrly(GiftTypes.Lives);
            // The second call adds no entry: there is one pending gift, keyed -1.
            Assert.Equal(-1, GiftManager.PendingGifts.Keys.Single());
            Assert.False(GiftManager.AskAFriendCooldown());
            // The range allows for time passed since the gift was given.
            Assert.InRange(GiftManager.TimeUntilNextGiftTime.TotalHours, 11.9, 12);

            GiftPopup banner = SocialScene.GiftBanner();
            Assert.True(GameHost.RunUntil(() => banner.friendName.text == "squirrly", 3));
            Assert.Equal("Lives_ONE", banner.giftIcon.spriteName);
            Assert.NotNull(banner.friend.GetComponent<UITexture>().mainTexture);

            banner.AcceptGift();
            Assert.Equal(5, LifeManager.Instance.Lives);
            Assert.Empty(GiftManager.PendingGifts);
            Assert.True(GameHost.RunUntil(() => (int)GameHost.ServerReply("User/GetUserInfo/")["CurrentLives"] == 5, 2));
        }
    }
}
