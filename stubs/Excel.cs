// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel). Excel does not run on these machines and no
// registry serves its interop assembly, so this is a plain in-memory sheet with only the members that
// ZenreRa.excelDataTableExporter calls, and what a caller needs to make a sheet and read it back.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlConsolidationFunction
    {
        xlSum = -4157
    }

    public enum XlSummaryRow
    {
        xlSummaryBelow = 1
    }

    public class Application
    {
        public Window ActiveWindow { get; } = new Window();
    }

    public class Window
    {
        public int SplitRow { get; set; }
        public bool FreezePanes { get; set; }
    }

    public class Font
    {
        public object Bold { get; set; }
        public object Color { get; set; }
    }

    public class Interior
    {
        public object Color { get; set; }
    }

    public class Worksheet
    {
        internal const int lastRow = 1048576;
        internal const int lastColumn = 16384;

        private Dictionary<(int, int), object> p_cells = new();
        private Dictionary<(int, int, int, int), Range> p_ranges = new();

        public Application Application { get; } = new Application();

        //Each Subtotal that Excel was asked for; Subtotal does not rework the sheet
        public List<(int GroupBy, XlConsolidationFunction Function, object TotalList, object Replace, object PageBreaks, XlSummaryRow SummaryBelowData)> Subtotals { get; } = new();

        public Range Cells
        {
            get
            {
                return this.range(1, 1, lastRow, lastColumn);
            }
        }
        public Range Columns
        {
            get
            {
                return this.Cells;
            }
        }
        public Range get_Range(object cell1, object cell2)
        {
            int[] first = position(cell1);
            int[] last = position(cell2);
            return this.range(first[0], first[1], last[0], last[1]);
        }
        //The same address always gives the same Range, so what is set through one reads back through another
        internal Range range(int top, int left, int bottom, int right)
        {
            Range range;
            if (!this.p_ranges.TryGetValue((top, left, bottom, right), out range))
            {
                range = new Range(this, top, left, bottom, right);
                this.p_ranges.Add((top, left, bottom, right), range);
            }
            return range;
        }
        internal object getCell(int row, int column)
        {
            object value;
            this.p_cells.TryGetValue((row, column), out value);
            return value;
        }
        internal void setCell(int row, int column, object value)
        {
            this.p_cells[(row, column)] = value;
        }
        //Row and column of an A1-style name; Excel reads its letters in either case
        private static int[] position(object cell)
        {
            string name = cell.ToString().ToUpperInvariant();
            int letters = 0;
            int column = 0;
            while (Char.IsLetter(name[letters]))
            {
                column = column * 26 + name[letters] - 'A' + 1;
                letters++;
            }
            return new int[] { Int32.Parse(name.Substring(letters)), column };
        }
    }

    public class Range
    {
        private Worksheet p_worksheet;
        private int p_top;
        private int p_left;
        private int p_bottom;
        private int p_right;

        internal Range(Worksheet worksheet, int top, int left, int bottom, int right)
        {
            this.p_worksheet = worksheet;
            this.p_top = top;
            this.p_left = left;
            this.p_bottom = bottom;
            this.p_right = right;
        }
        /// <summary>
        /// Every address has its own Font and Interior, so styling B2:F2 does not show on B2 here,
        /// whereas Excel applies a range's formatting to its cells.
        /// </summary>
        public Font Font { get; } = new Font();
        public Interior Interior { get; } = new Interior();
        public object NumberFormat { get; set; }
        public double ColumnWidth { get; set; }

        public Range Columns
        {
            get
            {
                return this;
            }
        }
        //[row, column] is a cell of the range; [column, Type.Missing] is the whole of a column
        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get
            {
                if (ColumnIndex == Type.Missing)
                {
                    // Gives the whole sheet column even for a range that starts below row 1,
                    // whereas Excel's Columns[n] keeps to the range's own rows.
                    int wholeColumn = this.p_left + Convert.ToInt32(RowIndex) - 1;
                    return this.p_worksheet.range(1, wholeColumn, Worksheet.lastRow, wholeColumn);
                }
                int row = this.p_top + Convert.ToInt32(RowIndex) - 1;
                int column = this.p_left + Convert.ToInt32(ColumnIndex) - 1;
                return this.p_worksheet.range(row, column, row, column);
            }
            set
            {
                this.p_worksheet.setCell(this.p_top + Convert.ToInt32(RowIndex) - 1, this.p_left + Convert.ToInt32(ColumnIndex) - 1, value);
            }
        }
        //Set: fills the block from the top-left cell; read: the top-left cell's value
        public object Value2
        {
            get
            {
                return this.p_worksheet.getCell(this.p_top, this.p_left);
            }
            set
            {
                object[,] block = (object[,])value;
                for (int row = 0; row < block.GetLength(0); row++)
                {
                    for (int column = 0; column < block.GetLength(1); column++)
                    {
                        this.p_worksheet.setCell(this.p_top + row, this.p_left + column, block[row, column]);
                    }
                }
            }
        }
        //Each column of the range gets the width of the longest text that the range holds in it
        public void AutoFit()
        {
            for (int column = this.p_left; column <= this.p_right; column++)
            {
                int width = 0;
                for (int row = this.p_top; row <= this.p_bottom; row++)
                {
                    width = Math.Max(width, Convert.ToString(this.p_worksheet.getCell(row, column)).Length);
                }
                this.p_worksheet.range(1, column, Worksheet.lastRow, column).ColumnWidth = width;
            }
        }
        public void Subtotal(int GroupBy, XlConsolidationFunction Function, object TotalList, object Replace, object PageBreaks, XlSummaryRow SummaryBelowData)
        {
            this.p_worksheet.Subtotals.Add((GroupBy, Function, TotalList, Replace, PageBreaks, SummaryBelowData));
        }
    }
}
