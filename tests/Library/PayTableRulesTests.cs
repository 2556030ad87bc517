/*
 * Pins down pay-table rules through single spins of generated tables: reel wrap-around, run
 * counting with and without left-to-right matching, scatter lines, bonus payouts, exclusive
 * combinations and lines bound to one symbol. Row and Pay build the line and combination XML that
 * TestPayTables.Xml wraps into a five-reel table, and TestPayTables.Spin runs it with fixed stops.
 */
using RngEngine.GameEngine;
using Xunit;

namespace Tests.Library
{
    public class PayTableRulesTests
    {
        /// <summary>
        /// Builds a line whose one cell entry has col="*" at the given row, which the tests read as
        /// that row on every reel; extra adds attributes such as symbol.
        /// </summary>
        private static string Row(int id, int row, string extra = "")
        {
            return "<line id=\"" + id + "\"" + extra + "><cell col=\"*\" row=\"" + row + "\" /></line>";
        }

        private static string Pay(int symbol, int amount, decimal multiplier, bool exclusive = false)
        {
            // A combination of amount equal symbols paying multiplier; the exclusive attribute is
            // written only when asked for.
            return "<c symbol=\"" + symbol + "\" amount=\"" + amount + "\"" + (exclusive ? " exclusive=\"true\"" : "") + ">" + multiplier + "</c>";
        }

        [Fact]
        public void ReelWrapsPastTheStripEnd()
        {
            // With three rows, stop 9 shows 9 and then wraps to 0 and 1, while stop 8 shows 8, 9,
            // 0; each Matrix entry is one reel's rows from the top.
            RngResponse response = TestPayTables.Spin(TestPayTables.Xml(3, true, Row(1, 0), ""), new[] { 9, 8, 0, 0, 0 }, new[] { 1 });

            Assert.Equal(new[] { 9, 0, 1 }, response.Matrix[0]);
            Assert.Equal(new[] { 8, 9, 0 }, response.Matrix[1]);
        }

        [Fact]
        public void RunsCountTheLongestStreakWithWildcardsOrStopAtTheFirstMissLeftToRight()
        {
            string combos = Pay(1, 1, 1) + Pay(1, 3, 5);
            string wildcard = "<s id=\"8\" type=\"Cash\">WILDCARD</s>";

            // Without left-to-right matching, the row reads 1,8,1,2,1 and wildcard 8 joins the 1s
            // into a run of three, which pays 5 × stake 2 = 10 and names the wildcard as the bonus
            // symbol.
            var longest = TestPayTables.Spin(TestPayTables.Xml(1, false, Row(1, 0), combos, wildcard), new[] { 1, 8, 1, 2, 1 }, new[] { 1 }, 2m);
            var payout = Assert.Single(longest.LinePayouts);
            Assert.Equal(3, payout.Count);
            Assert.Equal(10m, payout.Amount);
            Assert.Equal("WILDCARD", payout.BonusSymbol.Name);

            // With left-to-right matching, the run of 1s stops at the 2 on reel two, so it counts
            // 1 and pays 1 × 2 = 2, even though reels three to five also hold three 1s.
            var leftToRight = TestPayTables.Spin(TestPayTables.Xml(1, true, Row(1, 0), combos), new[] { 1, 2, 1, 1, 1 }, new[] { 1 }, 2m);
            Assert.Equal(1, Assert.Single(leftToRight.LinePayouts).Count);
            Assert.Equal(2m, leftToRight.TotalWin);
        }

        [Fact]
        public void ScatterPaysOnceOnItsFreeLineTimesStakeAndRequestedLines()
        {
            string lines = Row(1, 0) + Row(2, 0) + Row(3, 0) + "<line id=\"10\" symbol=\"9\" free=\"1\"><cell col=\"*\" row=\"*\" /></line>";
            string scatter = "<s id=\"9\" type=\"Cash\" scatter=\"1\">SCATTER</s>";

            var response = TestPayTables.Spin(TestPayTables.Xml(1, false, lines, Pay(9, 3, 2), scatter), new[] { 9, 0, 9, 0, 9 }, new[] { 1, 2, 3 }, 0.5m);

            var payout = Assert.Single(response.LinePayouts);
            Assert.Equal(10, payout.LineId);
            Assert.Equal(3m, payout.Amount);
            Assert.Equal(3m, response.TotalWin);

            var freeLineRequested = TestPayTables.Spin(TestPayTables.Xml(1, false, lines, Pay(9, 3, 2), scatter), new[] { 9, 0, 9, 0, 9 }, new[] { 1, 10 }, 0.5m);
            Assert.Equal(10, Assert.Single(freeLineRequested.LinePayouts).LineId);

            // With no lines requested, the scatter is not paid either.
            var noLines = TestPayTables.Spin(TestPayTables.Xml(1, false, lines, Pay(9, 3, 2), scatter), new[] { 9, 0, 9, 0, 9 }, new int[0]);
            Assert.Empty(noLines.LinePayouts);
            Assert.Equal(0m, noLines.TotalWin);
        }

        [Fact]
        public void BonusPayoutsAreKeptButNotCountedInTotalWin()
        {
            string bonus = "<s id=\"7\" type=\"Bonus\">FREESPIN</s>";

            var response = TestPayTables.Spin(TestPayTables.Xml(1, true, Row(1, 0), Pay(7, 3, 10), bonus), new[] { 7, 7, 7, 0, 0 }, new[] { 1 }, 2m);

            var payout = Assert.Single(response.LinePayouts);
            Assert.Equal(PayoutType.Bonus, payout.PayoutType);
            // The bonus amount equals the multiplier 10 even with stake 2, and TotalWin leaves it
            // out.
            Assert.Equal(10m, payout.Amount);
            Assert.Equal(0m, response.TotalWin);
        }

        [Fact]
        public void OnlyTheTopExclusivePayoutIsKept()
        {
            string combos = Pay(1, 3, 5, true) + Pay(2, 3, 8, true) + Pay(5, 2, 1) + Pay(6, 2, 1);

            var response = TestPayTables.Spin(TestPayTables.Xml(2, true, Row(1, 0) + Row(2, 1), combos), new[] { 1, 1, 1, 5, 5 }, new[] { 1, 2 });

            var payout = Assert.Single(response.LinePayouts);
            Assert.Equal(2, payout.LineId);
            Assert.Equal(2, payout.WinningSymbol);
            Assert.Equal(8m, response.TotalWin);
        }

        [Fact]
        public void ALineBoundToASymbolPaysOnlyThatSymbol()
        {
            string combos = Pay(1, 3, 5) + Pay(2, 2, 3);

            var response = TestPayTables.Spin(TestPayTables.Xml(1, false, Row(5, 0, " symbol=\"2\""), combos), new[] { 1, 1, 1, 2, 2 }, new[] { 5 });

            var payout = Assert.Single(response.LinePayouts);
            Assert.Equal(2, payout.WinningSymbol);
            Assert.Equal(3m, response.TotalWin);
        }
    }
}
