/*
 * Tests the shop screen and buying through the confirm popup. The listing test builds the shop and
 * waits until every product with a nonzero category is shown. It then checks resource icons, and
 * that the Boosters tab scrolls the panel and retitles the header. The purchase tests open the
 * confirm popup through History, press Buy, and compare coins, lives, boosts, outfits and dust in
 * the game and on the server. An item that costs too much leaves the popup closed, and the coin
 * window states the shortfall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    public class ShopTests
    {
        /// <summary>Opens the confirm popup for the product as the shop's buttons do, presses Buy and waits for the server's coins.</summary>
        internal static void Buy(ConfirmPopup popup, ProductID product, int coinsAfter)
        {
            History.Instance.PushHistory(new NavigateConfirmPopup(popup, ProductFactory.GetShopItem(product)));
            Assert.True(popup.gameObject.activeSelf);
            popup.transform.Find("BuyButton").gameObject.SendMessage("OnClick");
            // The step is done only when the coins match and the popup has closed again, within 3
            // seconds.
            Assert.True(GameHost.RunUntil(() => AdventureFrameworkGrandWizard.Instance.user.Coins == coinsAfter && !popup.gameObject.activeSelf, 3));
        }

        [Fact]
        public void TheShopShowsEveryProductOfItsTabsWithItsIconAndATabScrollsToItsFirstProduct()
        {
            EconomyScene.SignInToTheFirstLevel();
            ShopGUI shop = EconomyScene.Shop();
            // Category 0 products are left out of the expected count.
            List<IProduct> listed = ProductFactory.GetAllItems().Where(p => p.Category != 0).ToList();
            Func<ShopItemContainer[]> shown = () => shop.draggableParent.GetComponentsInChildren<ShopItemContainer>();
            Assert.True(GameHost.RunUntil(() => shown().Length == listed.Count && !shop.isChanging, 3), "the shop showed " + shown().Length + " of " + listed.Count + " products");
            foreach (ShopItemContainer container in shown().Where(c => c.item.IconIsResource))
            {
                // Resource icons are instantiated under their entry, so each copy is named
                // IconPath plus (Clone).
                Assert.NotNull(container.transform.Find(container.item.IconPath + "(Clone)"));
            }

            ShopTab boosters = shop.GetComponentsInChildren<ShopTab>().Single(t => t.category == ShopItemCategory.BOOSTER);
            boosters.gameObject.SendMessage("OnClick");
            // The first booster is the highest one on screen, the one with the largest y position.
            Transform firstBooster = shown().Where(c => c.item.Category == (int)ShopItemCategory.BOOSTER).OrderByDescending(c => c.transform.position.y).First().transform;
            Assert.Equal(boosters, shop.selectedTab);
            // The panel's y must reach the booster's negated local y plus 340; for example, a
            // booster at local y -800 puts the panel at 1140.
            Assert.True(GameHost.RunUntil(() => Mathf.Approximately(shop.draggableParent.transform.localPosition.y, -firstBooster.localPosition.y + 340), 3), "the panel did not scroll to the boosters");
            Assert.True(GameHost.RunUntil(() => shop.header.title.text == "Boosters", 2));
        }

        [Fact]
        public void ConfirmedPurchasesTakeTheCoinsAndGrantABoostALifeAnOutfitAndDust()
        {
            AdventureFrameworkGrandWizard wizard = EconomyScene.SignInToTheFirstLevel();
            ConfirmPopup popup = EconomyScene.ConfirmPopup();
            // A life is used first so that buying lives has room below the five-life maximum.
            LifeManager.ConsumeLife(1, false);
            Assert.True(GameHost.RunUntil(() => wizard.user.CurrentLives == 4, 2));

            // Coins go 500 → 490 (extra moves, 10) → 484 (lives, 6) → 264 (pirate, 220) → 259
            // (dust, 5).
            Buy(popup, ProductID.Consumable_Extra_Moves, 490);
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.EXTRA_MOVES) == 1, 2));
            Buy(popup, ProductID.Consumable_Lives, 484);
            Assert.Equal(5, LifeManager.Instance.Lives);
            Buy(popup, ProductID.AvatarBody_Pirate, 264);
            Assert.Contains((int)AvatarOutfit.PIRATE, AvatarService.Body);
            Buy(popup, ProductID.FlowerDust_Small, 259);
            Assert.True(GameHost.RunUntil(() => FlowerDustManager.Instance.TotalDust == 2000, 2));

            Assert.Equal(259, UserPrefs.GetInt("Coins"));
            JObject server = GameHost.ServerReply("User/GetUserInfo/");
            Assert.Equal(259, (int)server["Coins"]);
            Assert.Equal(5, (int)server["CurrentLives"]);
            Assert.Equal(2000, (int)server["FlowerDust"]);
            Assert.Equal(1, EconomyScene.ServerBoost(GameBoost.EXTRA_MOVES));
            Assert.Contains(3, GameHost.ServerReply("User/GetAvatars/")["Body"].ToObject<int[]>());
        }

        [Fact]
        public void AnItemCostingMoreThanTheCoinsLeftIsNotBoughtAndTheCoinWindowSaysHowManyAreMissing()
        {
            AdventureFrameworkGrandWizard wizard = EconomyScene.SignInToTheFirstLevel();
            ShopManager.Init();
            CoinWindow window = EconomyScene.CoinWindow();
            ConfirmPopup popup = EconomyScene.ConfirmPopup();
            // 500 - 220 = 280, and the surfer body at 180 then leaves 100.
            Buy(popup, ProductID.AvatarBody_Pirate, 280);
            Buy(popup, ProductID.AvatarBody_Surfer, 100);

            History.Instance.PushHistory(new NavigateConfirmPopup(popup, ProductFactory.GetShopItem(ProductID.AvatarBody_Cat)));
            // The cat body does not open the popup. The notice reports 80 coins missing, so the
            // cat costs 180 against the 100 held.
            Assert.False(popup.gameObject.activeSelf);
            Assert.True(window.CoinsNotice.activeSelf);
            Assert.Equal("You need 80 more coins.", window.CoinsNoticeText.text);
            // Asking the shop directly gives the same NOT_ENOUGH_COINS outcome.
            Assert.Equal(ShopManager.PurchaseOutcome.NOT_ENOUGH_COINS, ShopManager.Instance.TryBuyItems(ProductFactory.GetShopItem(ProductID.AvatarBody_Cat)));

            // After 0.3 seconds of frames, no coins have been spent in the game or on the server.
            GameHost.RunUntil(() => false, 0.3f);
            Assert.Equal(100, wizard.user.Coins);
            Assert.Equal(100, (int)GameHost.ServerReply("User/GetUserInfo/")["Coins"]);
            Assert.DoesNotContain((int)AvatarOutfit.CAT, AvatarService.Body);
        }
    }
}
