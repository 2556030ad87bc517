/*
 * Tests buying coin packs through the coin window. Both tests open the window for a fresh
 * signed-in player, take its first pack, which must be the 40-coin one, and click it. With the
 * test purchase switches on, one credit of 40 coins lands and a replay of the same purchase is
 * refused. With the switches off, clicks only raise the purchase-fail event, and once billing is
 * reported unsupported, opening the window shows an error popup. Static events and switches are
 * set before each test and undone in finally blocks, so later tests start unchanged.
 */
using System;
using Backend;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    public class CoinPackTests
    {
        /// <summary>Signs in, opens the coin window as the shop does and gives back its smallest pack's button.</summary>
        private static GameObject OpenTheCoinWindow(out CoinWindow window)
        {
            EconomyScene.SignInToTheFirstLevel();
            EconomyScene.SoundPlayer();
            ShopManager.Init();
            window = EconomyScene.CoinWindow();
            EngineHost.RunFrame();
            // Navigating through History is how the shop opens this window, and after it the pack
            // frames exist under frameParent.
            History.Instance.PushHistory(new NavigateCoinWindow(window));
            CoinPackContainer first = window.frameParent.GetComponentInChildren<CoinPackContainer>();
            Assert.Equal(40, first.coins);
            Assert.Equal("40 coins", first.amountText.text);
            return first.gameObject;
        }

        [Fact]
        public void APaidPackCreditsItsCoinsOnceAndTheSameTransactionAgainIsRefused()
        {
            GooglePurchase paid = null;
            int failed = 0;
            Action<GooglePurchase> keep = p => paid = p;
            ShopManager.ShopManagerEventHandler fail = () => failed++;
            GoogleIABManager.purchaseSucceededEvent += keep;
            ShopManager.OnCoinsPurchaseFail += fail;
            GoogleIAB.TestPurchasesSucceed = true;
            GameServer.TestPurchasesSucceed = true;
            try
            {
                CoinWindow window;
                GameObject pack = OpenTheCoinWindow(out window);

                pack.SendMessage("OnClick");
                // A new player starts with 500 coins, so 500 + 40 = 540 shows that the pack was
                // credited once.
                Assert.True(GameHost.RunUntil(() => AdventureFrameworkGrandWizard.Instance.user.Coins == 540, 2));
                Assert.Equal("android.flowerpop.coins.40", paid.productId);
                // This is the clone of the BoughtCoins template, whose text '+% coins' becomes
                // '+40 coins' with the pack's amount.
                Assert.Equal("+40 coins", GameObject.Find("BoughtCoins(Clone)").GetComponent<TextMesh>().text);

                // Raising the event again with the same purchase object replays one transaction.
                // It must end in the fail event and leave 540 in memory, in UserPrefs and on the
                // server.
                GoogleIABManager.purchaseSucceededEvent(paid);
                Assert.True(GameHost.RunUntil(() => failed == 1, 2));
                Assert.Equal(540, AdventureFrameworkGrandWizard.Instance.user.Coins);
                Assert.Equal(540, UserPrefs.GetInt("Coins"));
                Assert.Equal(540, (int)GameHost.ServerReply("User/GetUserInfo/")["Coins"]);
            }
            finally
            {
                GoogleIAB.TestPurchasesSucceed = false;
                GameServer.TestPurchasesSucceed = false;
                GoogleIABManager.purchaseSucceededEvent -= keep;
                ShopManager.OnCoinsPurchaseFail -= fail;
            }
        }

        [Fact]
        public void AnUnpaidPackGivesNoCoinsAndWithBillingUnavailableTheWindowShowsThePurchaseError()
        {
            int failed = 0;
            ShopManager.ShopManagerEventHandler fail = () => failed++;
            ShopManager.OnCoinsPurchaseFail += fail;
            try
            {
                CoinWindow window;
                GameObject pack = OpenTheCoinWindow(out window);

                pack.SendMessage("OnClick");
                Assert.True(GameHost.RunUntil(() => failed == 1, 1));
                pack.SendMessage("OnClick");
                Assert.True(GameHost.RunUntil(() => failed == 2, 1));
                // A condition that never holds just lets 0.3 seconds of frames pass, so a late
                // credit would show up in the checks below.
                GameHost.RunUntil(() => false, 0.3f);
                Assert.Equal(500, AdventureFrameworkGrandWizard.Instance.user.Coins);
                Assert.Equal(500, (int)GameHost.ServerReply("User/GetUserInfo/")["Coins"]);
                Assert.Null(GameObject.Find("BoughtCoins(Clone)"));
                Assert.Null(UnityEngine.Object.FindObjectOfType<NotificationPopupView>());

                GoogleIABManager.billingNotSupportedEvent("Billing is not available on this device");
                Assert.False(ShopManager.CanPurchase());
                History.Instance.PushHistory(new NavigateCoinWindow(window));
                NotificationPopupView error = UnityEngine.Object.FindObjectOfType<NotificationPopupView>();
                Assert.Equal("Purchase failed", error.Title.text);
                Assert.Equal("The coins could not be bought. Please try again later.", error.Description.text);
                Assert.Equal("SadSquirrel", error.Sprite.spriteName);
            }
            finally
            {
                // Raising the supported event restores billing for the tests that follow; the ?.
                // skips the call when nothing is subscribed.
                GoogleIABManager.billingSupportedEvent?.Invoke();
                ShopManager.OnCoinsPurchaseFail -= fail;
            }
        }
    }
}
