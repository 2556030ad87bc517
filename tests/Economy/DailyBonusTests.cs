/*
 * Tests the first day's chest for a new player. The window should open and show Today and
 * Tomorrow, with day one unlocked and day five locked. A double click on Claim must give the
 * chest's 1000 dust only once, both in the game and on the server.
 */
using Newtonsoft.Json.Linq;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    public class DailyBonusTests
    {
        [Fact]
        public void TheFirstDaysChestIsClaimedOnTheServerAndGivesItsThousandDust()
        {
            EconomyScene.SignInToTheFirstLevel();
            EconomyScene.SoundPlayer();
            DailyBonus bonus = EconomyScene.DailyBonusWindow();
            EngineHost.RunFrame();

            Assert.True(bonus.ShouldOpen());
            bonus.Open();
            Assert.True(bonus.gameObject.activeSelf);
            Assert.Equal("Today", bonus.DayText[0].text);
            Assert.Equal("Tomorrow", bonus.DayText[1].text);
            Assert.False(bonus.Locks[0].activeSelf);
            Assert.True(bonus.Locks[4].activeSelf);

            // Time runs four times faster so the window's animations finish within the wait.
            Time.timeScale = 4;
            GameObject claim = bonus.transform.Find("ClaimButton").gameObject;
            claim.SendMessage("OnClick");
            claim.SendMessage("OnClick");
            // A new player holds 1000 dust, so a total of 2000 means exactly one claim of 1000;
            // the second click must not add more.
            Assert.True(GameHost.RunUntil(() => FlowerDustManager.Instance.TotalDust == 2000, 3));
            Assert.True(bonus.Checkmarks[0].activeSelf);
            Assert.True(bonus.Icons[0].activeSelf);
            Assert.False(claim.collider.enabled);
            GameHost.RunUntil(() => false, 0.3f);
            Assert.Equal(2000, FlowerDustManager.Instance.TotalDust);

            JObject server = GameHost.ServerReply("User/GetUserInfo/");
            Assert.Equal(2000, (int)server["FlowerDust"]);
            Assert.Equal(0, (int)server["DailyBonus"]);
        }
    }
}
