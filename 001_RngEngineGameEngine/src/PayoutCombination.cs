/*
 * Holds, for one symbol, the multiplier for each symbol count and which counts are exclusive, both
 * keyed by count.
 */
using System.Collections;

namespace RngEngine.GameEngine
{
    public class PayoutCombination
    {
        /// <param name="symbol">Symbol ID</param>
        /// <param name="amount">Amount of symbols in row</param>
        /// <param name="multiplier">Multiplier used for given note</param>
        /// <param name="exclusive">Is this payout exclusive</param>
        public PayoutCombination(int symbol, int amount, decimal multiplier, bool exclusive)
        {
            this.Symbol = symbol;
            // Hashtable.Add throws if the same count is added twice for this symbol.
            _multipliers.Add(amount, multiplier);
            if (exclusive)
            {
                _exclusive.Add(amount, true);
            }
        }

        public int Symbol;

        internal Hashtable _multipliers = new Hashtable();
        internal Hashtable _exclusive = new Hashtable();

        public decimal GetMultiplier(int amount)
        {
            if (!_multipliers.ContainsKey(amount))
            {
                // Counts with no configured multiplier pay 0, which the pay table treats as no
                // win.
                return 0;
            }

            return (decimal)_multipliers[amount];
        }

        public bool IsExclusive(int amount)
        {
            // Counts not marked exclusive are absent from the table, so this returns false for
            // them.
            return _exclusive.ContainsKey(amount);
        }
    }
}
