/*
 * Writes a DataTable onto an Excel worksheet through the Office interop API, optionally with a
 * styled header row, then autofits, freezes panes and sets number formats per field type. Callers
 * supply the worksheet, table, fields and a starting cell such as "C5" by constructor or
 * properties, then call export. export copies the rows into a two-dimensional array and assigns it
 * to a range in a single write. The range it returns can be passed to applySubTotals to add Excel
 * subtotals defined by a query. Private helpers convert between column letters and 1-based column
 * numbers to parse and build cell addresses.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Excel = Microsoft.Office.Interop.Excel;
using DataPA.Utils.QueryEngine;
using System.Drawing;
using System.Globalization;


namespace ZenreRa
{
    class excelDataTableExporter
    {
        private Excel.Worksheet p_worksheet;
        private DataTable p_datatable;
        /// <summary>
        /// Field definitions indexed from 1, one per exported column in order; export reads them
        /// from 1 to Count, so they must be set before export runs.
        /// </summary>
        private DataPA.Utils.QueryEngine.Fields p_fields = null;

        private bool p_includeLabels = true;
        /// <summary>
        /// Default address, kept whenever a new value fails validStartingCell in the five-argument
        /// constructor or the startingCell setter.
        /// </summary>
        private string p_startingCell = "A1";

        public excelDataTableExporter() {}
        public excelDataTableExporter(Excel.Worksheet worksheet, DataTable dataTable, 
        DataPA.Utils.QueryEngine.Fields fields)
        {
            this.p_worksheet = worksheet;
            this.p_datatable = dataTable;
            this.p_fields = fields;
        }
        public excelDataTableExporter(Excel.Worksheet worksheet, DataTable dataTable, 
        bool includeLabels, string startingCell, DataPA.Utils.QueryEngine.Fields fields)
        {
            this.p_worksheet = worksheet;
            this.p_datatable = dataTable;
            this.p_fields = fields;

            this.p_includeLabels = includeLabels;

            // An invalid address is ignored without any error, leaving the default "A1".
            if (this.validStartingCell(startingCell))
            {
                this.p_startingCell = startingCell;
            }
        }
        public Excel.Worksheet worksheet
        {
            get
            {
                return this.p_worksheet;
            }
            set
            {
                this.p_worksheet = value;
            }
        }
        public bool includeLabels
        {
            get
            {
                return this.p_includeLabels;
            }
            set
            {
                this.p_includeLabels = value;
            }
        }
        public string startingCell
        {
            get
            {
                return this.p_startingCell;
            }
            set
            {
                if (this.validStartingCell(value))
                {
                    this.p_startingCell = value;
                }
            }
        }
        /// <summary>
        /// Accepts letters followed by at least one digit: "B3" passes, while "3B", "B" and "B3C"
        /// fail. The first character is read by index, so an empty string throws instead of
        /// returning false.
        /// </summary>
        private bool validStartingCell(string startingCell)
        {
            //Cannot start with Digit
            if (!Char.IsLetter(startingCell.ToCharArray()[0]))
            {
                return false;
            }

            bool digitFlag = false;
            foreach (Char character in startingCell)
            {
                //Contains only Alpha Numeric
                if (!Char.IsLetterOrDigit(character))
                {
                    return false;
                }

                //After First digit, All must be digit (Column followed by row)
                if (digitFlag)
                {
                    if (!Char.IsDigit(character))
                    {
                        return false;
                    }
                }
                else
                {
                    if (Char.IsDigit(character))
                    {
                        digitFlag = true;
                    }
                }
            }

            return digitFlag;
        }
        public DataTable dataTable
        {
            get
            {
                return this.p_datatable;
            }
            set
            {
                this.p_datatable = value;
            }
        }
        public DataPA.Utils.QueryEngine.Fields fields
        {
            get
            {
                return this.p_fields;
            }
            set
            {
                this.p_fields = value;
            }
        }
        /// <summary>
        /// Throws if the table or worksheet is unset. The returned range covers only the data rows,
        /// not the header row.
        /// </summary>
        public Excel.Range export()
        {
            if (this.dataTable == null)
            {
                throw new Exception("Datatable is nothing");
            }
            if (this.worksheet == null)
            {
                throw new Exception("Worksheet is nothing");
            }

            //Put Datatable into an array
            object[,] input = new object[dataTable.Rows.Count, dataTable.Columns.Count];
            // Filling an object[rows, cols] first lets the whole block be written with one Value2
            // assignment instead of one interop call per cell.
            int cols = dataTable.Columns.Count;
            for (int row = 0; row < dataTable.Rows.Count; row++)
            {
                DataRow dr = dataTable.Rows[row];
                for (int col = 0; col < cols; col++)
                {
                    input[row, col] = dr[col];
                }
            }

            //Get destination range
            int startingRow = this.rowFromName(this.startingCell);

            // For starting cell "C5", startingRow is 5 and startColDelta is 3; startRowDelta moves
            // to 6 when the labels take row 5.
            int startRowDelta = startingRow;
            int startColDelta = this.colFromName(this.startingCell);

            //Insert Data Labels
            if (this.includeLabels)
            {
                //we put the labels in the starting cell and the row below so we place it in a row less
                this.writeLabels(startingRow, startColDelta);
                startRowDelta = startRowDelta + 1;
            }

            // With 10 rows and 4 columns starting at C6, endRow is 15 and endCol is 6, so the data
            // fills C6:F15.
            int endRow = startRowDelta + this.dataTable.Rows.Count - 1;
            int endCol = startColDelta + this.dataTable.Columns.Count - 1;
            string destinationCell = cellName(endRow, endCol);

            Excel.Range range = this.worksheet.get_Range(cellName(startRowDelta, startColDelta), destinationCell);

            // The array's dimensions match the range size because of the end-cell arithmetic
            // above.
            range.Value2 = input;

            //Autosize
            worksheet.get_Range(cellName(startingRow, startColDelta), destinationCell).Columns.AutoFit();

            //Freeze Panes
            if (this.includeLabels)
            {
                // SplitRow equals the header row number, so with labels at row 5, rows 1 through 5
                // stay frozen; this acts on the application's active window, whatever sheet it
                // shows.
                worksheet.Application.ActiveWindow.SplitRow = startingRow;
                worksheet.Application.ActiveWindow.FreezePanes = true;
            }
            else
            {
                // Without labels, any existing split or freeze in the active window is cleared.
                worksheet.Application.ActiveWindow.SplitRow = 0;
                worksheet.Application.ActiveWindow.FreezePanes = false;
            }


            //Column Formatting
            for (int i = 1; i < this.p_fields.Count + 1; i++)
            {
                // Field i describes sheet column startColDelta + i - 1, so field 1 lands in the
                // first exported column; data types not listed keep their current format.
                Field field = this.p_fields[i];
                switch (field.DataType) 
                {
                    //default Excel formatting
                    case "integer":break;

                    case "decimal":
                    case "double":        
                        // Whole worksheet columns are formatted, not just the exported range,
                        // using the field's own format string.
                        worksheet.Columns[startColDelta + i - 1, Type.Missing].NumberFormat = field.Format;
                        break;

                    case "character":
                        // "@" is Excel's text format, so values are shown as entered.
                        worksheet.Columns[startColDelta + i - 1, Type.Missing].NumberFormat = "@";
                        break;

                    case "date":
                        // The culture's date pattern plus ";@" gives a date section and a text
                        // section, so text values in the column display unchanged.
                        worksheet.Columns[startColDelta + i - 1, Type.Missing].NumberFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + ";@";
                        break;

                    case "datetime":                        
                    case "datetime-tz":
                        worksheet.Columns[startColDelta + i - 1, Type.Missing].NumberFormat = CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern + ";@";
                        break;
                }
            }            
            return range;
        }
        /// <summary>
        /// Writes each DataColumn name across the given row starting at column col, then styles
        /// that span. The styled range starts at p_startingCell, which export parsed into these
        /// same row and column values.
        /// </summary>
        private void writeLabels(int row, int col)
        {
            if (this.dataTable == null)
            {
                throw new Exception("Datatable is nothing");
            }
            if (this.worksheet == null)
            {
                throw new Exception("Worksheet is nothing");
            }

            for (int c = 0; c < this.dataTable.Columns.Count; c++)
            {
                this.worksheet.Cells[row, c + col] = this.dataTable.Columns[c].ColumnName;
            }

            //Style the header
            Excel.Range headerrange;
            headerrange = this.worksheet.get_Range(p_startingCell, cellName(row, col + this.dataTable.Columns.Count - 1));
            
            headerrange.Font.Bold = true;

            // Dark grey fill behind white bold text.
            headerrange.Interior.Color = Color.FromArgb(66, 68, 70);
            headerrange.Font.Color = Color.White;

        }
        /// <summary>
        /// Does nothing unless the query carries at least one subtotal definition. Each definition
        /// turns its group and sum column labels into column numbers through
        /// DisplayFields.labelindex, then calls Range.Subtotal, which puts a sum below each group.
        /// </summary>
        public void applySubTotals(Excel.Range range, DataPA.Utils.QueryEngine.Query query)
        {
            if (query == null) return;
            if (query.ExcelExportProperties == null) return;
            if (query.ExcelExportProperties.Totals == null) return;
            if (query.ExcelExportProperties.Totals.Count == 0) return;
            
            Boolean replace = true;
            Boolean pageBreaks = false;
            
            //foreach to seek on each and every Totals definition 
            foreach (DataPA.Utils.QueryEngine.ExcelExportProperties.SubTotalDefinition Total in query.ExcelExportProperties.Totals)
            { 
                //seek through each Column for finding matching columns (grpbyColNumber, SumbyColNumber)
               int grpbyColNumber = query.DisplayFields.labelindex(Total.GroupColumn);
                int SumbyColNumber = query.DisplayFields.labelindex(Total.SumColumn);
                range.Subtotal(grpbyColNumber, Excel.XlConsolidationFunction.xlSum, new int[] { SumbyColNumber }, replace, pageBreaks, Excel.XlSummaryRow.xlSummaryBelow);
                // Only the first Subtotal call replaces existing subtotals; later ones are added
                // on top, so every definition stays visible.
                replace = false;
            }
        }
        /// <summary>
        /// Builds an A1-style address: row 15, column 6 gives "F15".
        /// </summary>
        private string cellName(int row, int column)
        {
            string colName = this.ToHexavigesimal(column);
            return colName + row.ToString();
        }

        /// <summary>
        /// Keeps only the digits, so "C5" gives 5; Convert.ToInt32 throws if there are none, which
        /// validStartingCell rules out for stored addresses.
        /// </summary>
        private int rowFromName(string cellname)
        {
            StringBuilder sbrow = new StringBuilder();
            foreach (char c in cellname)
            {
                if (Char.IsDigit(c)) sbrow.Append(c);
            }
            return Convert.ToInt32(sbrow.ToString());
        }
        /// <summary>
        /// Keeps only the letters, so "AB12" yields column 28.
        /// </summary>
        private int colFromName(string cellname)
        {
            StringBuilder sb = new StringBuilder();

            foreach (char c in cellname)
            {
                if (Char.IsLetter(c)) sb.Append(c);
            }
            return FromHexavigesimal(sb.ToString());
        }
        /// <summary>
        /// Case-insensitive base-26 decoding with A=1. For "AB", the reversed string is "BA": index
        /// 1 'A' adds 1*26 and index 0 'B' adds 2, giving 28.
        /// </summary>
        private int FromHexavigesimal(string s)
        {
            // Step 0: Reverse the string.
            char[] chars = s.ToCharArray();
            Array.Reverse(chars);
            s = new string(chars);

            int result = 0;

            // Step 1: Loop through each character, multiplying its value by 26 to the power of "character index"
            // (where the index starts at 0).

            for (int i = s.Length - 1; i >= 0; i--)
            {
                char c = s[i];

                result += toInt(c) * (int)Math.Pow(26, i);
            }

            return result;
        }
        /// <summary>
        /// Base-26 encoding with no zero digit, the inverse of FromHexavigesimal. For 28, the
        /// remainder 2 gives 'B', 28/26 leaves 1, then 'A' is prepended, giving "AB".
        /// </summary>
        private string ToHexavigesimal(int i)
        {
            StringBuilder sb = new StringBuilder();

            // The loop stops at 26 or below, so a final value of 26 becomes 'Z' instead of needing
            // another digit.
            for (; i > 26; i /= 26)
            {
                int curCharVal = i % 26;

                // A zero remainder means the digit is Z (26), so 26 is subtracted before dividing:
                // 52 becomes 26, then 1, giving "AZ".
                if (curCharVal == 0)
                {
                    i -= 26;
                    sb.Insert(0, 'Z');
                }
                else
                {
                    sb.Insert(0, toChar(curCharVal));
                }
            }

            return sb.Insert(0, toChar(i)).ToString();
        }
        /// <summary>
        /// Shifts a column name by offset columns: "AB" plus 2 gives 28+2=30, which is "AD".
        /// </summary>
        private string Increment(string s, int offset)
        {
            return ToHexavigesimal(FromHexavigesimal(s) + offset);
        }
        private char toChar(int i)
        {
            // Adding 64 maps 1 to 'A' and 26 to 'Z'.
            return ((char)(i + 64));
        }
        private static int toInt(char c)
        {
            // Upper-casing first lets lowercase letters decode to the same values 1 to 26.
            return (Char.ToUpperInvariant(c) - 64);
        }
    }
}
