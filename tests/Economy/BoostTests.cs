using Tests.Game;
using Xunit;

namespace Tests.Economy
{
    public class BoostTests
    {
        [Fact]
        public void BoostsAreGrantedRefreshedAndConsumedOnTheServerAndUnlockAfterTheirLevel()
        {
            GameHost.SignIn();

            BoostManager.AddBoostOnLine(3, GameBoost.EXTENDED_GUIDE);
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) == 3, 2));
            BoostManager.InitialRefresh();
            Assert.Equal(0, BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE));
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) == 3, 2));

            Assert.True(BoostManager.ConsumeBoost(GameBoost.EXTENDED_GUIDE));
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) == 2, 2));
            Assert.False(BoostManager.ConsumeBoost(GameBoost.TWO_NUTS));
            Assert.Equal(2, EconomyScene.ServerBoost(GameBoost.EXTENDED_GUIDE));
            Assert.Equal(0, EconomyScene.ServerBoost(GameBoost.TWO_NUTS));

            Assert.Equal(GameBoost.EXTENDED_GUIDE, BoostManager.UnlockForLevel(3));
            Assert.Equal(GameBoost.EXTRA_MOVES, BoostManager.UnlockForLevel(9));
            Assert.Equal(GameBoost.NONE, BoostManager.UnlockForLevel(4));
            Assert.False(BoostManager.IsUnlocked(GameBoost.EXTENDED_GUIDE));
            LevelService.UpdateLevel(3, 1, 900);
            Assert.True(BoostManager.IsUnlocked(GameBoost.EXTENDED_GUIDE));
            Assert.False(BoostManager.IsUnlocked(GameBoost.LARGE_BUCKET));
        }
    }
}
