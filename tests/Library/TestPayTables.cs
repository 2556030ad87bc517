using System;
using System.Linq;
using System.Text;
using RngEngine.GameEngine;
using RngEngine.GameEngine.Interfaces;

namespace Tests.Library
{
    /// <summary>
    /// Builds small pay tables: five reels whose strips are the symbols 0..9 in order, so a stop
    /// of s shows symbol s in the top row and s+1 (wrapping) below it.
    /// </summary>
    public static class TestPayTables
    {
        public static string Xml(int rows, bool leftToRight, string lines, string combinations, string symbols = "")
        {
            var xml = new StringBuilder();
            xml.AppendFormat("<paytable result-rows=\"{0}\" left-to-right=\"{1}\"><matrix>", rows, leftToRight ? "true" : "false");
            for (int c = 0; c < 5; c++)
            {
                xml.AppendFormat("<col id=\"{0}\">{1}</col>", c, string.Concat(Enumerable.Range(0, 10).Select(s => "<s>" + s + "</s>")));
            }
            xml.Append("</matrix><lines>").Append(lines).Append("</lines><combinations>").Append(combinations);
            xml.Append("</combinations><symbols>").Append(symbols).Append("</symbols></paytable>");
            return xml.ToString();
        }

        /// <summary>Spins XML text cached under a fresh name with fixed stops.</summary>
        public static RngResponse Spin(string xml, int[] stops, int[] lines, decimal stake = 1m)
        {
            var engine = new GameEngine(new IRngModule[] { new FixedModule("fixed", stops) }, "fixed");
            return engine.GenerateResult(new RngRequest(xml, lines, stake, null), Guid.NewGuid().ToString());
        }
    }

    /// <summary>Returns the same stops on every spin.</summary>
    public class FixedModule : IRngModule
    {
        private readonly int[] stops;

        public FixedModule(string key, int[] stops)
        {
            Key = key;
            this.stops = stops;
        }

        public string Key { get; private set; }

        public int[] GetRandomNumber(RngRequest request, PayTable payTable)
        {
            return stops;
        }

        public long GetHealthcheckRandomNumber()
        {
            return 42;
        }
    }

    /// <summary>Fails every spin.</summary>
    public class BrokenModule : IRngModule
    {
        public string Key { get { return "broken"; } }

        public int[] GetRandomNumber(RngRequest request, PayTable payTable)
        {
            throw new InvalidOperationException("module offline");
        }

        public long GetHealthcheckRandomNumber()
        {
            return 7;
        }
    }
}
