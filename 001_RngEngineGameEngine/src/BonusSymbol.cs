/*
 * Pay-table symbol entry: id, name, scatter flag and payout type.
 */
namespace RngEngine.GameEngine
{
    public class BonusSymbol
    {
        public int Symbol;
        public string Name;
        public bool Scatter;
        internal PayoutType PayoutType;
    }
}
