/*
 * Spins a pay table from the command line with a caller-supplied RNG: SystemRandomModule draws one
 * stop per reel strip, and Main parses file, lines and stake, gives the module and its Key to
 * GameEngine, then prints the matrix row by row, each line payout, the total win and the
 * health-check text.
 */
using System;
using System.Linq;
using RngEngine.GameEngine;
using RngEngine.GameEngine.Interfaces;

namespace RngEngine.Example
{
    /// <summary>
    /// A caller's own RNG module: one stop per reel, drawn over the length of that reel's strip.
    /// </summary>
    public class SystemRandomModule : IRngModule
    {
        private readonly Random random = new Random();

        public string Key { get { return "system-random"; } }

        public int[] GetRandomNumber(RngRequest request, PayTable payTable)
        {
            // random.Next(n) yields 0 to n-1, so a 20-symbol strip gives a stop from 0 to 19.
            return payTable.Matrix.Select(strip => random.Next(strip.Length)).ToArray();
        }

        public long GetHealthcheckRandomNumber()
        {
            return random.Next();
        }
    }

    /// <summary>
    /// Spins a pay-table file: dotnet run -- [file] [lines, e.g. 1,2,3] [stake].
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : "paytable.xml";
            // Lines are comma-separated integers; "1,5" gives {1, 5}, and a non-numeric entry
            // makes int.Parse throw.
            int[] lines = (args.Length > 1 ? args[1] : "1,2,3").Split(',').Select(int.Parse).ToArray();
            // Invariant culture lets "0.50" parse the same on any locale.
            decimal stake = args.Length > 2 ? decimal.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture) : 1m;

            var module = new SystemRandomModule();
            var engine = new GameEngine.GameEngine(new IRngModule[] { module }, module.Key);
            RngResponse response = engine.GenerateResult(new RngRequest(file, lines, stake, null));

            Console.WriteLine("Matrix (one row per line of the screen):");
            // Matrix holds one array per column, so row r takes element r of each column.
            for (int r = 0; r < response.Matrix[0].Length; r++)
            {
                Console.WriteLine("  " + string.Join(" ", response.Matrix.Select(column => column[r])));
            }
            foreach (LinePayout payout in response.LinePayouts)
            {
                Console.WriteLine("Line {0}: symbol {1} x{2} pays {3} ({4}{5})", payout.LineId, payout.WinningSymbol, payout.Count,
                    payout.Amount, payout.PayoutType, payout.BonusSymbol != null ? ", " + payout.BonusSymbol.Name : "");
            }
            Console.WriteLine("TotalWin: " + response.TotalWin);
            Console.Write("Health check:" + Environment.NewLine + engine.GetHealthcheckMessage());
        }
    }
}
