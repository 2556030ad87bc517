/*
 * Runs the GameEngine against fixed-stop RNG modules and checks the stop matrix, line payouts and
 * total win of each spin. The first test loads a one-row pay table once from a file path and once
 * from XML text cached under a fresh name. The second test checks that module keys are tried in
 * order until one works, and that a request with no key gets the default key. The last test checks
 * that the health check reports one line per registered module.
 */
using System;
using System.IO;
using RngEngine.GameEngine;
using RngEngine.GameEngine.Interfaces;
using Xunit;

namespace Tests.Library
{
    public class GameEngineTests
    {
        private const string Line1 = "<line id=\"1\"><cell col=\"*\" row=\"0\" /></line>";
        private const string ThreeOnes = "<c symbol=\"1\" amount=\"3\">5</c>";

        [Fact]
        public void SpinsFromAPayTableFileAndFromXmlCachedUnderAName()
        {
            string xml = TestPayTables.Xml(1, true, Line1, ThreeOnes);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, xml);
            var engine = new GameEngine(new IRngModule[] { new FixedModule("fixed", new[] { 1, 1, 1, 4, 5 }) }, "fixed");

            RngResponse fromFile = engine.GenerateResult(new RngRequest(path, new[] { 1 }, 2m, null));
            // This overload takes the XML text itself plus a fresh GUID as the cache name, and the
            // test expects exactly the same result as the file form.
            RngResponse fromText = engine.GenerateResult(new RngRequest(xml, new[] { 1 }, 2m, null), Guid.NewGuid().ToString());

            foreach (var response in new[] { fromFile, fromText })
            {
                Assert.Equal(new[] { 1, 1, 1, 4, 5 }, Array.ConvertAll(response.Matrix, column => column[0]));
                var payout = Assert.Single(response.LinePayouts);
                Assert.Equal(1, payout.WinningSymbol);
                Assert.Equal(3, payout.Count);
                // The combination multiplier 5 times the stake 2 gives 10.
                Assert.Equal(10m, response.TotalWin);
            }
            File.Delete(path);
            // Assert.Throws matches the exact type, so a missing file must surface as a base
            // Exception rather than a subclass such as FileNotFoundException.
            Assert.Throws<Exception>(() => engine.GenerateResult(new RngRequest(path, new[] { 1 }, 2m, null)));
        }

        [Fact]
        public void FallsBackAcrossModulesAndUsesTheDefaultKey()
        {
            string xml = TestPayTables.Xml(1, true, Line1, ThreeOnes);
            var engine = new GameEngine(new IRngModule[] { new BrokenModule(), new FixedModule("fixed", new[] { 1, 1, 1, 0, 0 }) }, "fixed");

            // The keys run broken (its spin throws), then missing (not registered), then fixed,
            // which pays 5 times stake 1 = 5.
            var request = new RngRequest(xml, new[] { 1 }, 1m, "broken");
            request.RngModuleKeys.Add("missing");
            request.RngModuleKeys.Add("fixed");
            Assert.Equal(5m, engine.GenerateResult(request, Guid.NewGuid().ToString()).TotalWin);

            // Another failure writing the error log at the same time does not stop the fallback.
            using (File.Open(@"c:\rng-error.log", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                var whileLogged = new RngRequest(xml, new[] { 1 }, 1m, "broken");
                whileLogged.RngModuleKeys.Add("fixed");
                Assert.Equal(5m, engine.GenerateResult(whileLogged, Guid.NewGuid().ToString()).TotalWin);
            }

            var onlyBroken = new RngRequest(xml, new[] { 1 }, 1m, "broken");
            // When no requested key leads to a working module, the engine throws with this fixed
            // message.
            var error = Assert.Throws<Exception>(() => engine.GenerateResult(onlyBroken, Guid.NewGuid().ToString()));
            Assert.Equal("None of the selected RNG modules are available.", error.Message);

            var noKeys = new RngRequest(xml, new[] { 1 }, 1m, null);
            // A null key falls back to the engine's default, and the test expects that key to be
            // written into the request's own key list.
            Assert.Equal(5m, engine.GenerateResult(noKeys, Guid.NewGuid().ToString()).TotalWin);
            Assert.Equal(new[] { "fixed" }, noKeys.RngModuleKeys);
        }

        [Fact]
        public void HealthCheckHasOneLinePerModule()
        {
            // The empty stop array is never spun, because the health check only asks each module
            // for its health-check number.
            var engine = new GameEngine(new IRngModule[] { new BrokenModule(), new FixedModule("fixed", new int[0]) }, "fixed");

            // TrimEnd drops the trailing newline, so splitting yields exactly one entry per
            // module.
            string[] lines = engine.GetHealthcheckMessage().TrimEnd().Split(Environment.NewLine);

            Assert.Equal(2, lines.Length);
            Assert.Contains(lines, l => l.Contains("key: broken, generated random number 7"));
            Assert.Contains(lines, l => l.Contains("key: fixed, generated random number 42"));
        }
    }
}
