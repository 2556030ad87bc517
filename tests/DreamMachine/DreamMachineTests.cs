/*
 * Tests the slot machine from end to end. They cover a server spin started from the button, local
 * spins against the default pay table, the prize helper's mapping of engine responses to prizes,
 * and the fall-back to a local spin when the server is unavailable. Each test starts the shared
 * host with GameHost.SignIn or Start, then sets dust balances and runs frames with RunUntil before
 * checking the results. Reels builds fake engine responses and Prize flattens a result into one
 * string, so a single assertion checks both the symbols and the prize.
 */
using System.Linq;
using RngEngine.GameEngine;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.DreamMachine
{
    public class DreamMachineTests
    {
        [Fact]
        public void TheSpinButtonSpinsOnTheServerShowsTheReelsAndAwardsThePrize()
        {
            GameHost.SignIn();
            FlowerDustManager.AddDust(1000);
            // Waits until the 1000 added brings the balance to 2000, so the 1000 asserted after
            // the click is 2000 less one spin's cost.
            Assert.True(GameHost.RunUntil(() => FlowerDustManager.Instance.TotalDust == 2000, 3));
            SlotMachine slot = MachineScene.Make();
            GameObject button = slot.machine.ButtonRenderer.gameObject;
            // Game time runs three times as fast, so the three seconds before each prize take one.
            Time.timeScale = 3;
            GameHost.RunUntil(() => false, 0.1f);

            // A new player's first spin gives five guides.
            button.SendMessage("OnClick");
            Assert.True(GameHost.RunUntil(() => slot.lastResult != null, 2));
            Assert.Equal(1000, FlowerDustManager.Instance.TotalDust);
            // The result is first stored on the machine and later cleared, and the reels and win
            // objects are checked only after it is back to null.
            Assert.True(GameHost.RunUntil(() => slot.lastResult == null, 2));
            Assert.Equal(new[] { "Boost", "Head", "Boost" }, slot.machine.reels.Select(r => r.activeObject.name));
            Assert.Equal(new[] { "ExtendedGuideIcon(Clone)" }, WinObjects(slot));
            Assert.True(GameHost.RunUntil(() => BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) == 5, 2));
        }

        [Fact]
        public void ALocalSpinCostsOneSpinAndPaysWhatThePayTableLineShows()
        {
            AdventureFrameworkGrandWizard wizard = GameHost.Start();
            AvatarService.AddBody(2);
            PayTable table = PayTable.GetFromString("dream-machine-test", ((TextAsset)Resources.Load("Paytables/default")).text);
            RngRequest line1 = new RngRequest(null, new[] { 1 }, 1, null);
            bool[] seen = new bool[3];

            // Runs 300 random spins so that a dust win, a boost win and a losing spin each appear
            // at least once, as the seen flags require.
            for (int spin = 0; spin < 300; spin++)
            {
                FlowerDustManager.Instance.TotalDust = 5000;
                RNGResult r = RNGHandler.Instance.Spin(wizard.user);

                // The balance is reset to 5000 before each spin, and a spin takes 1000 and adds
                // DustWin with a ceiling of 5000. So a win of 300 expects 4300 and a win of 2000
                // expects 5000.
                Assert.Equal(System.Math.Min(4000 + r.DustWin, 5000), FlowerDustManager.Instance.TotalDust);
                Assert.Equal(3, r.Symbols.Length);
                for (int c = 0; c < 3; c++)
                {
                    Assert.Contains(r.Symbols[c], table.Matrix[c]);
                    Assert.Contains(r.Symbols[c], new[] { 1, 2, 3, 6 });
                }
                // Each symbol is wrapped as a one-row column and scored on the table's first line,
                // and the payouts are summed to classify the spin.
                decimal pay = table.CheckLine(r.Symbols.Select(s => new[] { s }).ToArray(), table.Lines[0], line1).Sum(p => p.Amount);
                // A pay of 13000 is the head prize, over 99 is a dust win and 1 to 99 is a boost
                // amount. With no pay, a boost can only be the 3,2,3 body substitute, and anything
                // else must give no prize.
                if (pay == 13000)
                {
                    Assert.Equal(2, r.Head);
                }
                else if (pay > 99)
                {
                    Assert.Equal((int)pay, r.DustWin);
                    seen[0] = true;
                }
                else if (pay > 0)
                {
                    Assert.Equal((int)pay, r.BoostAmount);
                    Assert.InRange(r.Boost.Value, (int)GameBoost.EXTRA_MOVES, (int)GameBoost.EXTENDED_GUIDE);
                    seen[1] = true;
                }
                else if (r.Boost != null)
                {
                    // Three bodies draw the first world's body (2), already owned: five moves instead.
                    Assert.Equal(new[] { 3, 2, 3 }, r.Symbols);
                    Assert.Equal((int)GameBoost.EXTRA_MOVES, r.Boost);
                }
                else
                {
                    Assert.True(r.Head == null && r.Body == null && r.Extra == null && r.Texture == null && r.DustWin == 0);
                    seen[2] = true;
                }
            }
            Assert.Equal(new[] { true, true, true }, seen);
        }

        [Fact]
        public void ThePrizeHelperGivesEachKindOfPrizeAndOverridesTheFirstSpins()
        {
            AdventureFrameworkGrandWizard wizard = GameHost.Start();
            BoostManager.InitialRefresh();
            UserDetails user = wizard.user;

            // Until body 2 is owned: five guides while the player has at most two, then body 2.
            Assert.Equal("3,2,3 boost 3x5", Prize(RNGPrizeHelper.HandleRNGWin(user, Reels(2000, 6, 6, 6))));
            BoostManager.SetBoost(GameBoost.EXTENDED_GUIDE, 3);
            // With three guides the same override gives body 2, shown as 1,1,1 whatever was drawn.
            Assert.Equal("1,1,1 body 2", Prize(RNGPrizeHelper.HandleRNGWin(user, Reels(0, 6, 3, 6))));

            AvatarService.AddBody(2);
            Assert.Equal("6,3,6", Prize(RNGPrizeHelper.HandleRNGWin(user, Reels(0, 6, 3, 6))));
            FlowerDustManager.Instance.TotalDust = 1000;
            // Once body 2 is owned the overrides stop. A 300 win adds to the 1000 balance, giving
            // 1300 on both the result and the manager, and the drawn 3 is shown as 1.
            RNGResult dust = RNGPrizeHelper.HandleRNGWin(user, Reels(300, 6, 6, 3));
            Assert.Equal("6,6,1 dust 300", Prize(dust));
            Assert.Equal(1300, dust.FlowerDust);
            Assert.Equal(1300, FlowerDustManager.Instance.TotalDust);
            RNGResult boost = RNGPrizeHelper.HandleRNGWin(user, Reels(3, 3, 3, 3));
            Assert.InRange(boost.Boost.Value, (int)GameBoost.EXTRA_MOVES, (int)GameBoost.EXTENDED_GUIDE);
            Assert.Equal("3,3,3 boost " + boost.Boost + "x3", Prize(boost));
            Assert.Equal("2,2,2 head 2", Prize(RNGPrizeHelper.HandleRNGWin(user, Reels(13000, 2, 2, 2))));
            Assert.Equal("1,2,6 extra 0", Prize(RNGPrizeHelper.HandleRNGWin(user, Reels(15000, 1, 2, 6))));
            Assert.Equal("1,2,6 texture 0", Prize(RNGPrizeHelper.HandleRNGWin(user, Reels(12000, 1, 2, 6))));

            // An owned head or body of the world drawn turns into five buckets or five moves.
            AvatarService.AddHead(2);
            // Now that head 2 is owned, the 13000 head prize becomes five of boost 2 on reels
            // 3,2,3, and 14000 on 1,1,1 becomes five of boost 1.
            Assert.Equal("3,2,3 boost 2x5", Prize(RNGPrizeHelper.HandleRNGWin(user, Reels(13000, 2, 2, 2))));
            Assert.Equal("3,2,3 boost 1x5", Prize(RNGPrizeHelper.HandleRNGWin(user, Reels(14000, 1, 1, 1))));
        }

        [Fact]
        public void AServerSpinWithoutDustTakesTheServerBalanceAndOneWithoutReplySpinsLocally()
        {
            GameHost.SignIn();
            SlotMachine slot = MachineScene.Make();
            FlowerDustManager.UseDust(1000);
            Assert.True(GameHost.RunUntil(() => FlowerDustManager.Instance.TotalDust == 0, 3));

            // The server's dust is spent while the game still counts one spin's worth.
            FlowerDustManager.Instance.TotalDust = 1000;
            // The local total is set to 1000 without telling the server, yet the spin still ends
            // at 0 and shows no result.
            SlotManager.Spin(slot);
            Assert.True(GameHost.RunUntil(() => FlowerDustManager.Instance.TotalDust == 0, 3));
            Assert.Null(slot.lastResult);

            // With the server stopped, the spin runs locally, gives the 3,2,3 reels and charges
            // the 1000.
            GameHost.Server.Stop();
            try
            {
                FlowerDustManager.Instance.TotalDust = 1000;
                SlotManager.Spin(slot);
                Assert.True(GameHost.RunUntil(() => slot.lastResult != null, 3));
                Assert.Equal(new[] { 3, 2, 3 }, slot.lastResult.Symbols);
                Assert.Equal(0, FlowerDustManager.Instance.TotalDust);
            }
            finally
            {
                GameHost.Server.Start();
            }
        }

        /// <summary>The won items the machine shows.</summary>
        private static string[] WinObjects(SlotMachine slot)
        {
            return slot.machine.winObjectContainer.transform.Cast<Transform>().Select(t => t.name).ToArray();
        }

        /// <summary>The reels and the prize of a result, e.g. "3,2,3 boost 3x5".</summary>
        private static string Prize(RNGResult r)
        {
            // Each prize part appears only when it is set, and dust only when it is above 0, so a
            // spin without a prize reads as bare symbols such as "6,3,6".
            return string.Join(",", r.Symbols) + (r.Head != null ? " head " + r.Head : "") + (r.Body != null ? " body " + r.Body : "")
                + (r.Extra != null ? " extra " + r.Extra : "") + (r.Texture != null ? " texture " + r.Texture : "")
                + (r.Boost != null ? " boost " + r.Boost + "x" + r.BoostAmount : "") + (r.DustWin > 0 ? " dust " + r.DustWin : "");
        }

        /// <summary>An engine response whose reels stop on the given symbols and pay the given win.</summary>
        private static RngResponse Reels(decimal win, params int[] symbols)
        {
            return new RngResponse { TotalWin = win, Matrix = symbols.Select(s => new[] { s }).ToArray() };
        }
    }
}
