/*
 * Input for one spin: pay table path or XML, played lines, stake and the RNG module keys to try.
 */
using System.Collections.Generic;

namespace RngEngine.GameEngine
{
    public class RngRequest
    {       
        public RngRequest(string payTable, int[] lineNumbers, decimal stake, string forceByRngKey)
        {
            PayTable = payTable;
            LineNumbers = lineNumbers;
            Stake = stake;
            JackpotModifier = 1;

            // A forced key becomes the only entry; with none, the engine adds its default key.
            if (!string.IsNullOrEmpty(forceByRngKey))
            {
                RngModuleKeys.Add(forceByRngKey);
            }
        }

        public List<string> RngModuleKeys = new List<string>();

        public string PayTable;
        public int[] LineNumbers;
        public decimal Stake;
        public decimal JackpotModifier;
    }
}
