/*
 * Tests flower dust spent while offline. The first test adds 2000 dust online, relaunches, spends
 * one spin's cost before sign-in and expects the server to end at 2000. The second spends two
 * spins from only 1000 and expects 1000 to stay, with no error logged.
 */
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    public class FlowerDustTests
    {
        [Fact]
        public void DustAddedOnlineReachesTheServerAndASpinsCostKeptWhileOfflineIsSpentThereOnSignIn()
        {
            GameHost.SignIn();
            FlowerDustManager.AddDust(2000);
            // A new player starts with 1000 dust, so 1000 + 2000 = 3000.
            Assert.True(GameHost.RunUntil(() => FlowerDustManager.Instance.TotalDust == 3000, 2));

            AdventureFrameworkGrandWizard wizard = EconomyScene.Relaunch();
            FlowerDustManager.UseDustOffline(SlotManager.SPIN_COST);
            // The offline spend is kept as a negative amount under cachedDust, and -1000 here is
            // the cost of one spin.
            Assert.Equal(-1000, PlayerPrefs.GetInt("cachedDust", 0));
            EconomyScene.RunUntilSignedIn(wizard);

            // 3000 - 1000 = 2000 once the cache has been spent on the server and reset to 0.
            Assert.True(GameHost.RunUntil(() => FlowerDustManager.Instance.TotalDust == 2000 && PlayerPrefs.GetInt("cachedDust", 0) == 0, 2));
            Assert.Equal(2000, (int)GameHost.ServerReply("User/GetUserInfo/")["FlowerDust"]);
        }

        [Fact]
        public void OfflineSpinsCostingMoreDustThanTheServerHoldsAreRefusedAndTheServerTotalStays()
        {
            GameHost.SignIn();
            AdventureFrameworkGrandWizard wizard = EconomyScene.Relaunch();
            FlowerDustManager.UseDustOffline(SlotManager.SPIN_COST);
            FlowerDustManager.UseDustOffline(SlotManager.SPIN_COST);
            EconomyScene.RunUntilSignedIn(wizard);

            Assert.True(GameHost.RunUntil(() => FlowerDustManager.Instance.TotalDust == 1000 && PlayerPrefs.GetInt("cachedDust", 0) == 0, 2));
            GameHost.RunUntil(() => false, 0.3f);
            Assert.Equal(1000, FlowerDustManager.Instance.TotalDust);
            Assert.Equal(1000, (int)GameHost.ServerReply("User/GetUserInfo/")["FlowerDust"]);
            Assert.DoesNotContain(GameHost.Log, line => line.StartsWith("Error"));
        }
    }
}
