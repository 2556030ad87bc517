/*
 * Drives boosts through a signed-in game and the server. The first test grants, refreshes and
 * spends a boost, clears the in-memory counts to mimic a relaunch, then checks which level unlocks
 * which boost. The second buys a boost, records results up to its unlock, ticks it in level 12's
 * popup, and checks it is applied and spent when the level starts.
 */
using System.Linq;
using System.Reflection;
using Tests.Game;
using Tests.Gameplay;
using Tests.World;
using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    public class BoostTests
    {
        [Fact]
        public void BoostsAreGrantedRefreshedAndConsumedOnTheServerAndUnlockAfterTheirLevel()
        {
            GameHost.SignIn();

            // The grant goes through the server, so the count is polled for up to two seconds
            // rather than read at once.
            BoostManager.AddBoostOnLine(3, GameBoost.EXTENDED_GUIDE);
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) == 3, 2));
            // The refresh empties the local count at once and refills it from the server, hence 0
            // right after it and 3 again later.
            BoostManager.InitialRefresh();
            Assert.Equal(0, BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE));
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) == 3, 2));

            Assert.True(BoostManager.ConsumeBoost(GameBoost.EXTENDED_GUIDE));
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) == 2, 2));
            // A boost that was never granted cannot be spent: ConsumeBoost answers false and the
            // server keeps 0 for it.
            Assert.False(BoostManager.ConsumeBoost(GameBoost.TWO_NUTS));
            Assert.Equal(2, EconomyScene.ServerBoost(GameBoost.EXTENDED_GUIDE));
            Assert.Equal(0, EconomyScene.ServerBoost(GameBoost.TWO_NUTS));

            // A new start asks for a count before any refresh: not signed in, the stored counts answer at once.
            typeof(BoostManager).GetField("Boosts", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            EconomyScene.Relaunch();
            Assert.Equal(2, BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE));

            // Only levels that carry an unlock name a boost; level 4 answers NONE.
            Assert.Equal(GameBoost.EXTENDED_GUIDE, BoostManager.UnlockForLevel(3));
            Assert.Equal(GameBoost.EXTRA_MOVES, BoostManager.UnlockForLevel(9));
            Assert.Equal(GameBoost.NONE, BoostManager.UnlockForLevel(4));
            Assert.False(BoostManager.IsUnlocked(GameBoost.EXTENDED_GUIDE));
            // The boost tied to level 3 counts as unlocked only once level 3 has a result;
            // LARGE_BUCKET stays locked.
            LevelService.UpdateLevel(3, 1, 900);
            Assert.True(BoostManager.IsUnlocked(GameBoost.EXTENDED_GUIDE));
            Assert.False(BoostManager.IsUnlocked(GameBoost.LARGE_BUCKET));
        }

        [Fact]
        public void ABoostBoughtInTheShopAndChosenBeforeALevelAfterItUnlocksIsAppliedWhenTheLevelStarts()
        {
            EconomyScene.SignInToTheFirstLevel();
            ShopTests.Buy(EconomyScene.ConfirmPopup(), ProductID.Consumable_Two_Balls, 495);
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.TWO_BALLS) == 1, 2));
            // Owning a boost does not unlock it; the results for levels 1 to 11 below do.
            Assert.False(BoostManager.IsUnlocked(GameBoost.TWO_BALLS));
            for (int level = 1; level <= 11; level++)
            {
                LevelService.UpdateLevel(level, 3, 2000);
            }
            Assert.True(BoostManager.IsUnlocked(GameBoost.TWO_BALLS));
            // The map opens on the world of the level after the last one played.
            UserPrefs.SetInt("LastPlayedLevel", 11);

            MainMenu menu = WorldScene.Load();
            WorldScene.Button(12).gameObject.SendMessage("OnClick");
            Assert.True(GameHost.RunUntil(() => menu.popup.gameObject.activeSelf, 2), "the level popup did not open");
            // Single also checks that the popup shows exactly one TWO_BALLS checkbox; it throws on
            // none or on several.
            BoostCheckbox twoBalls = menu.popup.GetComponentsInChildren<BoostCheckbox>().Single(b => b.BoostType == GameBoost.TWO_BALLS);
            Assert.NotNull(twoBalls.transform.Find("Icon"));
            twoBalls.GetComponentInChildren<UICheckbox>().gameObject.SendMessage("OnClick");
            Assert.True(BoostHandler.Instance.IsBoostActive(GameBoost.TWO_BALLS));

            // The popup's StartLevel loads the scene; Enter builds its objects on that load and
            // waits until the cannon is ready.
            LevelData data = GameScene.Enter(menu.popup.StartLevel);
            // One more ball may be in play at once; the boost is spent, here and on the server.
            Assert.Equal(data.mapSettings.MaxBallsAtOnce + 1, data.NumBallsAliveAtOnce);
            Assert.Contains(GameBoost.TWO_BALLS, data.UsedBoosts);
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.TWO_BALLS) == 0, 2));
            Assert.Equal(0, EconomyScene.ServerBoost(GameBoost.TWO_BALLS));
        }
    }
}
