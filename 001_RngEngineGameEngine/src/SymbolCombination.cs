/*
 * A symbol id with its counted occurrences on a line and how many of them were wildcards.
 */
namespace RngEngine.GameEngine
{
    public class SymbolCombination
    {
        public SymbolCombination(int symbolId, int amount, int wildCards)
        {
            this.SymbolId = symbolId;
            this.Amount = amount;
            this.WildCards = wildCards;
        }

        public int SymbolId;
        public int Amount;
        public int WildCards;
    }
}
