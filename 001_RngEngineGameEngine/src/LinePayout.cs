/*
 * One winning result on a line: amount, symbol count, symbol, payout type and exclusivity.
 */
namespace RngEngine.GameEngine
{
    public class LinePayout
    {
        public int LineId;
        public decimal Amount;
        public int Count;
        public int? WinningSymbol = null;
        public BonusSymbol BonusSymbol;
        public PayoutType PayoutType;
        public bool IsExclusive;
    }
}
