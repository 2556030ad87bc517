/*
 * Builds a pay line from a line XML element: its id, an optional fixed symbol, an optional free
 * flag, and a per-column boolean mask of which result cells the line covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RngEngine.GameEngine
{
    public class Line
    {
        public int Id;
        public int? Symbol = null;
        public bool Free;
        public bool[][] Matrix;

        public Line() {}

        public Line(XElement xmlLine, int maxColumns, int maxRows)
        {
            Id = Convert.ToInt32(xmlLine.Attribute(@"id").Value);

            var symbol = xmlLine.Attributes("symbol")
                .FirstOrDefault();
            if (symbol != null)
                Symbol = Convert.ToInt32(symbol.Value);

            var free = xmlLine.Attributes(@"free")
                .FirstOrDefault();
            // The free attribute is read as an integer, so "0" is false and any other number is
            // true.
            if (free != null)
                Free = Convert.ToBoolean(Convert.ToInt32(free.Value));

            // Every descendant of the line element is taken as a cell and must carry col and row
            // attributes.
            XElement[] cells = xmlLine.Descendants().ToArray();
            List<int> cols = new List<int>();
            List<int> rows = new List<int>();

            // Columns that no cell touches stay null, and the pay table skips them when reading
            // symbols.
            Matrix = new bool[maxColumns][];
            foreach (XElement cell in cells)
            {
                cols = new List<int>();
                rows = new List<int>();

                string col = cell.Attribute("col").Value;
                string row = cell.Attribute("row").Value;

                // parse column mask
                if (col == "*")
                {
                    // add all columns
                    for (int i = 0; i < maxColumns; i++)
                    {
                        cols.Add(i);
                    }
                }
                else
                {
                    // add just a single column
                    cols.Add(Convert.ToInt32(col));
                }

                // parse row mask
                if (row == "*")
                {
                    // add all rows
                    for (int i = 0; i < maxRows; i++)
                    {
                        rows.Add(i);
                    }
                }
                else
                {
                    // add just a single row
                    rows.Add(Convert.ToInt32(row));
                }

                // set matrix
                foreach (int c in cols)
                {
                    // Cells sharing a column fill one array; e.g. col="*" row="1" with 5 columns
                    // and 3 rows marks row 1 in all five columns.
                    if (Matrix[c] == null)
                        Matrix[c] = new bool[maxRows];
                    foreach (int r in rows)
                    {
                        // A column or row index outside maxColumns or maxRows throws
                        // IndexOutOfRangeException.
                        Matrix[c][r] = true;
                    }
                }
            }
        }

    }
}
