/*
 * Checks the life-request round trip between two players, each on its own data folder. The asker
 * sends a request, and the friend relaunches to find it in PendingRequests. The friend answers it
 * through a GiftBoxInfo row, and the asker relaunches to find one Lives gift from the friend.
 * Relaunching through SocialScene.Again clears both in-memory queues, so each check reads what the
 * server returns.
 */
using System.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Social
{
    public class RequestTests
    {
        [Fact]
        public void ARequestForALifeReachesTheFriendOnceAndAnsweringItSendsTheLifeBack()
        {
            AdventureFrameworkGrandWizard friend = SocialScene.NewPlayer();
            long friendId = friend.user.UserId;
            string friendDevice = Application.persistentDataPath;
            AdventureFrameworkGrandWizard asker = SocialScene.NewPlayer();
            long askerId = asker.user.UserId;
            string askerDevice = Application.persistentDataPath;
            IngameRequestManager.SendRequest(friendId, GiftTypes.Lives, 1);

            SocialScene.Again(friendDevice);
            IngameRequestManager.GetPendingRequests();
            Assert.True(GameHost.RunUntil(() => IngameRequestManager.PendingRequests.Count > 0, 2));
            GiftInfo request = IngameRequestManager.PendingRequests.Values.Single();
            Assert.Equal(askerId, request.From);
            Assert.Equal(GiftTypes.Lives, (GiftTypes)request.GiftType);
            Assert.Equal(1, request.GiftValue);

            // The friend answers it as a row of the send-gift popup does.
            GiftBoxInfo row = new GiftBoxInfo("Asker", null, request, request.From);
            // The row takes the request's id so Send answers that request; afterwards it is gone
            // from the friend's pending requests.
            row.SetID(request.GiftId);
            row.Send();
            Assert.Empty(IngameRequestManager.PendingRequests);

            SocialScene.Again(askerDevice);
            GiftManager.GetPendingGifts();
            Assert.True(GameHost.RunUntil(() => GiftManager.PendingGifts.Count > 0, 2));
            // Single also proves the life came back only once.
            GiftInfo gift = GiftManager.PendingGifts.Values.Single();
            Assert.Equal(friendId, gift.From);
            Assert.Equal(GiftTypes.Lives, (GiftTypes)gift.GiftType);
            Assert.Equal(1, gift.GiftValue);
        }
    }
}
