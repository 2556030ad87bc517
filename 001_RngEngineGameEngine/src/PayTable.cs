using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace RngEngine.GameEngine
{
    /// <summary>
    /// Reel strips, lines, payouts and bonus symbols parsed from XML, shared through a static cache
    /// keyed by name or path.
    /// </summary>
    public class PayTable
    {
        /// <summary>
        /// Read outside the lock; only writes happen under _cacheLock.
        /// </summary>
        private static Hashtable _payTables = new Hashtable();
        private static object _cacheLock = new object();

        internal Dictionary<int, PayoutCombination> _combinations = new Dictionary<int, PayoutCombination>();
        public BonusSymbol[] BonusSymbols; 
        public int? MaxMoves = null;

        public bool LeftToRight;
        public int Rows;
        /// <summary>
        /// One reel strip per column; each spin value is the strip index of the top visible row.
        /// </summary>
        public int[][] Matrix;
        public Line[] Lines;

        /// <summary>
        /// values holds one stop per column, so values.Length must not exceed Matrix.Length.
        /// </summary>
        public RngResponse Get(RngRequest rngRequest, int[] values)
        {
            RngResponse response = new RngResponse();
            int[][] result = new int[values.Length][];

            // build the result matrix
            for (int c = 0; c < values.Length; c++)
            {
                int[] column = new int[Rows];

                int rndnum = values[c];
                for (int r = 0; r < Rows; r++)
                {
                    int index = rndnum + r;
                    // Wraps once past the strip end: with a length of 20, a stop of 19 and 3 rows,
                    // the indices are 19, 0, 1. A stop that goes more than a full strip past the
                    // end still throws.
                    if (index >= Matrix[c].Length)
                    {
                        index = index - Matrix[c].Length;
                    }
                    column[r] = Matrix[c][index];
                }

                result[c] = column;
            }

            response.Matrix = result;

            // search matching lines
            var lineResults = new List<LinePayout>();

            var linesToCheck = new List<Line>();
            // With null or empty LineNumbers nothing is checked, free lines included, and the spin
            // pays nothing.
            if (rngRequest.LineNumbers != null && rngRequest.LineNumbers.Length > 0)
            {
                linesToCheck.AddRange((
                    from l in Lines
                    where rngRequest.LineNumbers.Contains(l.Id)
                    select l));

                // Free lines are added even when not requested; a free line that is also requested
                // is checked once.
                linesToCheck.AddRange((
                    from l in Lines
                    where l.Free && !rngRequest.LineNumbers.Contains(l.Id)
                    select l));
            }
                
            foreach (Line line in linesToCheck)
            {
                var lineResult = CheckLine(result, line, rngRequest);
                if (lineResult != null) lineResults.AddRange(lineResult);
            }

            // Keep only single exclusive payout with highest amount
            var topExclusive = (from p in lineResults where p.IsExclusive orderby p.Amount descending select p).FirstOrDefault();
            if (topExclusive != null)
                response.LinePayouts = new[] { topExclusive };
            else
                response.LinePayouts = lineResults.ToArray();

            // calculate total sum of returned cash payouts
            response.TotalWin = (from p in response.LinePayouts where p.PayoutType == PayoutType.Cash select p.Amount).Sum();

            return response;
        }

        public LinePayout[] CheckLine(int[][] matrix, Line line, RngRequest rngRequest)
        {
            return CheckLine(matrix, line, rngRequest, false);
        }

        /// <summary>
        /// simpleAggregate counts every occurrence of each symbol anywhere on the line, ignoring
        /// runs and wildcards.
        /// </summary>
        public LinePayout[] CheckLine(int[][] matrix, Line line, RngRequest rngRequest, bool simpleAggregate)
        {
            // get symbols from this line
            var lineSymbols = this.GetLineSymbolListFromMatrix(matrix, line);

            List<SymbolCombination> symbolCombinations;
            if (simpleAggregate)
            {
                symbolCombinations = GetSymbolCombinationListSimple(lineSymbols);
            } else
            {
                symbolCombinations = GetSymbolCombinationListStandard(lineSymbols);
            }

            return GetPayoutBySymbolCombinations(symbolCombinations, line, rngRequest).ToArray();
        }

        /// <summary>
        /// Get a list of symbols starting from and left-most column, going right, on all the rows defined in the Line matrix
        /// </summary>
        /// <param name="matrix">Matrix</param>
        /// <param name="line">Line</param>
        /// <returns></returns>
        private List<int> GetLineSymbolListFromMatrix(int[][] matrix, Line line)
        {
            // Order is column by column, then by row within a column, so multi-row lines
            // interleave rows.
            List<int> lineSymbols = new List<int>();

            // for each line, let's compare symbols (one by one) 
            // starting from left-most column, going right, and all the lines of this line.
            for (int c = 0; c < line.Matrix.Length; c++)
            {
                if (line.Matrix[c] != null)
                {
                    for (int r = 0; r < line.Matrix[c].Length; r++)
                    {
                        if (line.Matrix[c][r])
                        {
                            var symbol = matrix[c][r];
                            lineSymbols.Add(symbol);
                        }
                    }
                }
            }

            return lineSymbols;
        }

        /// <summary>
        /// Get a list of symbol combinations, which in turn will be payed out.
        /// </summary>
        /// <param name="lineSymbols">All the symbols across the lines.</param>
        /// <returns></returns>
        private List<SymbolCombination> GetSymbolCombinationListStandard(List<int> lineSymbols)
        {
            // For each distinct non-wildcard symbol, finds its longest run, with wildcards
            // extending runs of ordinary symbols.
            List<SymbolCombination> symbolCombinations = new List<SymbolCombination>();

            // extract all unique symbols and count the duplicates
            foreach (var symbol in lineSymbols.Distinct())
            {
                // If it's a wildCard, don't use it for main combination list.
                BonusSymbol bonus = GetBonusSymbol(symbol);
                bool isSymbol = bonus != null;

                // Wildcards are recognised only by this exact bonus Name.
                bool isWildCard = isSymbol && bonus.Name == "WILDCARD";
                // Scatters are counted by total occurrences on the line, not by consecutive runs.
                bool isScatter = isSymbol && bonus.Scatter;

                if (!isWildCard)
                {
                    // find longest streak of that symbol
                    SymbolCombination combination = new SymbolCombination(symbol, 0, 0);

                    int count = 0; // number of occurences for THIS symbol ID
                    int wildCards = 0; // number of wildcards for this sequence
                    for (int i = 0; i < lineSymbols.Count; i++)
                    {
                        int currentSymbol = lineSymbols[i];
                        if (!isScatter)
                        {
                            BonusSymbol currentBonus = GetBonusSymbol(currentSymbol);
                            bool currentIsSymbol = currentBonus != null;

                            bool currentIsWildCard = currentIsSymbol && currentBonus.Name == "WILDCARD";
                            // if symbol occurence is before a wildcard occurence, or the symbol itself, count occurence
                            if (currentSymbol == symbol || (currentIsWildCard && !isSymbol))
                            {
                                count++;

                                // If we came across a wildcard during the counting, increase wildCardCount
                                // Only do this if this symbol is not itself a wildcard.
                                if (currentIsWildCard)
                                {
                                    wildCards++;
                                }

                                continue;
                            }

                            // Always true here, because a matching symbol already continued above.
                            if (currentSymbol != symbol)
                            {
                                if (count > combination.Amount)
                                {
                                    // set longest streak for this symbol
                                    combination = new SymbolCombination(symbol, count, wildCards);
                                }

                                // reset the streak if symbol has changed and we should stop checking on the first occurence
                                count = 0;
                                wildCards = 0;

                                // If LTR is agreed upon, break after a missed symbol
                                if (LeftToRight)
                                {
                                    // With LeftToRight, only the run starting at the first
                                    // position counts; a leading run of A, A, B, A gives 2.
                                    break;
                                }
                            }
                        } else
                        {
                            if (currentSymbol == symbol)
                            {
                                count++;
                            }
                        }
                    }

                    // store last combination for this symbol
                    if (count > combination.Amount)
                    {
                        // set longest streak for this symbol
                        combination = new SymbolCombination(symbol, count, wildCards);
                    }

                    // Added even when the count is 0 and later pays nothing since no multiplier
                    // exists for 0.
                    symbolCombinations.Add(combination);
                }
            }

            return symbolCombinations;
        }

        /// <summary>
        /// Get a list of symbol combinations, which in turn will be payed out.
        /// </summary>
        /// <param name="lineSymbols">All the symbols across the lines.</param>
        /// <returns></returns>
        private List<SymbolCombination> GetSymbolCombinationListSimple(List<int> lineSymbols)
        {
            return (from s in lineSymbols
                    group s by s into a
                    let count = a.Count()
                    select new SymbolCombination(a.Key, count, 0)).ToList();
        }

        /// <summary>
        /// Returns every positive bonus payout plus at most one ordinary payout, the highest, for
        /// this line.
        /// </summary>
        private List<LinePayout> GetPayoutBySymbolCombinations(List<SymbolCombination> symbolCombinations, Line line, RngRequest rngRequest)
        {
            // We need to keep track of normal LinePayouts as well as special bonus-symbol LinePayouts
            // One of the special bonus-symbol LinePayouts should be returned each time one is triggered.
            // This is calculated furhter down in the method when building the return list.
            List<LinePayout> specialResults = new List<LinePayout>();
            List<LinePayout> results = new List<LinePayout>();

            // check each 
            foreach (var combination in symbolCombinations)
            {
                // only continue if we haven't specified a symbol, as well as the checked symbol lines up with the specified symbol (if any)
                if (line.Symbol != null && line.Symbol != combination.SymbolId)
                {
                    // A line bound to a symbol only pays that symbol.
                    continue;
                }

                // Try to get the payouts for this symbol or check if the symbol is a scatter
                PayoutCombination payoutCombination;

                // Symbols without any configured combination never pay.
                if (_combinations.TryGetValue(combination.SymbolId, out payoutCombination))
                {
                    // get multiplier
                    BonusSymbol bonusSymbol = GetBonusSymbol(combination.SymbolId);
                    decimal multiplier = payoutCombination.GetMultiplier(combination.Amount);
                    bool exclusive = payoutCombination.IsExclusive(combination.Amount);

                    // only continue if we have a multiplier > 0
                    if (bonusSymbol != null && multiplier > 0)
                    {
                        // Scatters are payed out once per slot, instead of once per line
                        if (!bonusSymbol.Scatter || line.Symbol != null)
                        {
                            // create new linePayout
                            LinePayout result = new LinePayout();
                            result.BonusSymbol = bonusSymbol;
                            result.LineId = line.Id;
                            result.PayoutType = bonusSymbol.PayoutType;
                            result.Amount = multiplier;
                            result.WinningSymbol = combination.SymbolId;
                            result.Count = combination.Amount;
                            result.IsExclusive = exclusive;

                            if (result.PayoutType == PayoutType.Cash)
                            {
                                // if scatter, return amount is multiplied by the amount of non-bonus-lines with the scatter
                                if (bonusSymbol.Scatter)
                                {
                                    // Scales by the requested line count; e.g. multiplier 2, stake
                                    // 0.5 and 10 lines give 10.
                                    result.Amount = result.Amount * rngRequest.Stake * rngRequest.LineNumbers.Length;
                                }
                                else
                                {
                                    // stake is the multiplier given for each line
                                    result.Amount = result.Amount * rngRequest.Stake;
                                }
                            }

                            // if we have a positive value, we have a winning line
                            if (result.Amount > 0)
                            {
                                specialResults.Add(result);
                            }
                        }
                    } else
                    {
                        // Standard LinePayout
                        LinePayout result = new LinePayout();
                        // Marks a win that used wildcards with a placeholder WILDCARD bonus
                        // carrying only the name.
                        result.BonusSymbol = (combination.WildCards > 0) ? new BonusSymbol { Name = "WILDCARD" } : null;
                        result.LineId = line.Id;
                        result.Amount = multiplier * rngRequest.Stake;
                        result.PayoutType = PayoutType.Cash;
                        result.WinningSymbol = combination.SymbolId;
                        result.Count = combination.Amount;
                        result.IsExclusive = exclusive;

                        // if we have a positive value, we have a winning line
                        if (result.Amount > 0)
                        {
                            results.Add(result);
                        }
                    }
                }
            }

            // Build super list, which includes all special LinePayouts
            List<LinePayout> superResults = new List<LinePayout>();
            superResults.AddRange(specialResults);

            // We only want to return one non-special result for each lineNumber.
            // If we have more, return the one with the highest multiplier.
            LinePayout highestPayout = (from p in results orderby p.Amount descending select p).FirstOrDefault();
            if (highestPayout != null)
            {
                superResults.Add(highestPayout);
            }

            return superResults;
        }

        public BonusSymbol GetBonusSymbol(int symbol)
        {
            // Linear scan per call; null when the symbol is not a bonus symbol.
            return (from s in BonusSymbols where s.Symbol == symbol select s).FirstOrDefault();
        }

        public decimal GetMultipler(int symbol, int amount)
        {
            PayoutCombination payoutCombination;
            if (_combinations.TryGetValue(symbol, out payoutCombination))
            {
                return payoutCombination.GetMultiplier(amount);
            }
            else
            {
                return 0;
            }
        }

        public static PayTable GetFromString(string name, string xml)
        {
            // The cache is checked twice: without the lock for speed, then under it so only one
            // instance is stored. XML is parsed inside the lock even when another thread has
            // cached it.
            if (!_payTables.ContainsKey(name))
            {
                PayTable payTable;
                lock (_cacheLock)
                {
                    using (TextReader stringReader = new StringReader(xml))
                    {
                        payTable = parsePayTable(stringReader);
                    }
                    if (!_payTables.ContainsKey(name))
                    {
                        _payTables.Add(name, payTable);
                    }
                }
            }

            // The first XML cached under a name is always returned; a later call with different
            // XML for the same name gets the old table.
            return _payTables[name] as PayTable;
        }

        public static PayTable GetFromPath(string path)
        {
            // Existence is checked on every call, so a deleted file throws even when its table is
            // cached.
            FileInfo info = new FileInfo(path);
            if (!info.Exists)
            {
                throw new Exception("File does not exist (\"" + path + "\").");
            }

            if (!_payTables.ContainsKey(path))
            {
                PayTable payTable;
                lock (_cacheLock)
                {
                    using (TextReader stringReader = new StreamReader(path))
                    {
                        payTable = parsePayTable(stringReader);
                    }
                    if (!_payTables.ContainsKey(path))
                    {
                        _payTables.Add(path, payTable);
                    }
                }
            }

            return _payTables[path] as PayTable;
        }

        private static PayTable parsePayTable(TextReader reader)
        {
            PayTable ret = new PayTable();
            XDocument xml;
            XmlReaderSettings readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Parse,
                XmlResolver = null,
                IgnoreWhitespace = true
            };
            using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
            {
                xml = XDocument.Load(xmlReader);
            }

            // parse settings
            XElement settings = xml.Descendants("paytable").First();

            ret.Rows = Convert.ToInt32(settings.Attribute("result-rows").Value);
            // Any value other than "true" (case-insensitive), or a missing attribute, means false.
            ret.LeftToRight = settings.Attribute("left-to-right") != null && settings.Attribute("left-to-right").Value.ToLower() == "true" ? true : false;

            // set max moves
            var maxMoves = settings.Attributes("max-moves").FirstOrDefault();
            if (maxMoves != null)
                ret.MaxMoves = Convert.ToInt32(maxMoves.Value);

            // parse matrix
            XElement matrix = settings.Descendants("matrix").First();
            XElement[] columns = matrix.Descendants("col").ToArray();
            ret.Matrix = new int[columns.Length][];

            foreach (XElement col in columns)
            {
                int columnId = Convert.ToInt32(col.Attribute("id").Value);
                XElement[] cells = col.Descendants().ToArray();
                // Column ids must lie in 0..count-1; a gap leaves a null strip that fails when
                // spun.
                ret.Matrix[columnId] = new int[cells.Length];

                for (int i = 0; i < cells.Length; i++)
                {
                    ret.Matrix[columnId][i] = Convert.ToInt32(cells[i].Value);
                }
            }

            // parse lines
            XElement linesElement = settings.Descendants("lines").First();

            // Lines are sized to the number of reel columns and the result-rows value.
            ret.Lines = linesElement.Descendants("line").Select(line => new Line(line, ret.Matrix.Length, ret.Rows)).ToArray();

            // parse payout combinations
            XElement combinations = settings.Descendants("combinations").First();

            // iterate through all combinations
            foreach (XElement combination in combinations.Descendants())
            {
                int symbol = Convert.ToInt32(combination.Attribute("symbol").Value);                
                int amount = Convert.ToInt32(combination.Attribute("amount").Value);                
                bool exclusive = combination.Attribute("exclusive") != null && combination.Attribute("exclusive").Value.ToLower() == "true" ? true : false;
                // en-US forces "." as the decimal separator whatever the server culture.
                decimal multiplier = Convert.ToDecimal(combination.Value, new CultureInfo("en-US"));

                PayoutCombination result;
                if (ret._combinations.TryGetValue(symbol, out result))
                {
                    // PayoutCombination with this symbol was found, so extend it with this amount
                    result._multipliers.Add(amount, multiplier);
                    if (exclusive)
                    {
                        result._exclusive.Add(amount, true);
                    }
                }
                else
                {
                    // PayoutCombination with this symbol and amount was not found, so create a new one
                    ret._combinations.Add(symbol, new PayoutCombination(symbol, amount, multiplier, exclusive));
                }
            }

            // parse symbols
            XElement symbols = settings.Descendants("symbols").First();

            List<BonusSymbol> fetchedBonusSymbols = new List<BonusSymbol>();
            // iterate through all symbols
            foreach (XElement symbol in symbols.Descendants())
            {
                string name = symbol.Value;
                int symbolId = Convert.ToInt32(symbol.Attribute("id").Value);
                // The type must match a PayoutType name exactly, otherwise Enum.Parse throws.
                PayoutType payoutType = (PayoutType)Enum.Parse(typeof(PayoutType), symbol.Attribute("type").Value);

                // Cater for existing files. Is property is optional.
                bool scatter = false;
                var symbolScatterAttribute = symbol.Attributes("scatter").FirstOrDefault();
                if (symbolScatterAttribute != null)
                    scatter = Convert.ToBoolean(Convert.ToInt32(symbolScatterAttribute.Value));

                BonusSymbol bonusSymbol = new BonusSymbol
                {
                    Name = name,
                    Symbol = symbolId,
                    Scatter = scatter,
                    PayoutType = payoutType
                };

                fetchedBonusSymbols.Add(bonusSymbol);
            }
            ret.BonusSymbols = fetchedBonusSymbols.ToArray();

            return ret;
        }
    }
}
