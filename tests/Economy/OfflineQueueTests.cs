/*
 * Tests purchases made before sign-in. They must apply locally at once, reach the server on
 * sign-in, and not be sent again on a second launch.
 */
using System;
using Newtonsoft.Json.Linq;
using Tests.Game;
using Xunit;

namespace Tests.Economy
{
    public class OfflineQueueTests
    {
        /// <summary>Presses Buy on a new confirm popup for the product, as the shop's buttons do.</summary>
        private static void Buy(ProductID product)
        {
            // A new popup is made for each purchase.
            ConfirmPopup popup = EconomyScene.ConfirmPopup();
            History.Instance.PushHistory(new NavigateConfirmPopup(popup, ProductFactory.GetShopItem(product)));
            popup.transform.Find("BuyButton").gameObject.SendMessage("OnClick");
        }

        [Fact]
        public void PurchasesMadeBeforeSignInAreQueuedAndUploadedOnceWhenSignedIn()
        {
            GameHost.SignIn();
            // The relaunched game is not signed in yet, so the purchases below happen offline.
            AdventureFrameworkGrandWizard wizard = EconomyScene.Relaunch();
            Buy(ProductID.Consumable_Extra_Moves);
            Buy(ProductID.AvatarBody_Pirate);
            Buy(ProductID.FlowerDust_Small);
            // 500 coins less 10 for extra moves, 220 for the pirate body and 5 for small dust
            // leaves 265; dust goes from 1000 to 2000.
            Assert.Equal(265, UserPrefs.GetInt("Coins"));
            Assert.Contains((int)AvatarOutfit.PIRATE, AvatarService.Body);
            Assert.Equal(2000, FlowerDustManager.Instance.TotalDust);

            EconomyScene.RunUntilSignedIn(wizard);
            Assert.True(GameHost.RunUntil(() => wizard.user.Coins == 265 && BoostManager.BoostCount(GameBoost.EXTRA_MOVES) == 1, 2));
            Assert.Equal(265, UserPrefs.GetInt("Coins"));

            Action onTheServer = () =>
            {
                JObject server = GameHost.ServerReply("User/GetUserInfo/");
                Assert.Equal(265, (int)server["Coins"]);
                Assert.Equal(2000, (int)server["FlowerDust"]);
                Assert.Equal(1, EconomyScene.ServerBoost(GameBoost.EXTRA_MOVES));
                Assert.Contains(3, GameHost.ServerReply("User/GetAvatars/")["Body"].ToObject<int[]>());
            };
            onTheServer();
            // A second launch and sign-in must leave the server totals as they were, which shows
            // the queue is not uploaded twice.
            wizard = EconomyScene.Relaunch();
            EconomyScene.RunUntilSignedIn(wizard);
            GameHost.RunUntil(() => false, 0.5f);
            onTheServer();
        }
    }
}
