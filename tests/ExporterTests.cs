/*
 * Checks excelDataTableExporter against a Worksheet that keeps cells, formats and window settings
 * in memory and records Subtotal calls without changing any cells. Export writes an optional
 * header row and the table from a starting cell, styles and freezes that header, formats each
 * column by its field's data type and returns the data block without the header. applySubTotals
 * turns each subtotal definition into one Subtotal call, finding columns by 1-based label
 * positions. The Worksheet hands out one Range per address, so tests compare ranges with
 * Assert.Same and read formats back through fresh lookups.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using DataPA.Utils.QueryEngine;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenreRa.Tests
{
    public class ExporterTests
    {
        /// <summary>
        /// Two rows of three columns (string, int, double) shared by the tests, so any data block
        /// is two rows by three columns.
        /// </summary>
        private static DataTable table()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Region");
            table.Columns.Add("Quantity", typeof(int));
            table.Columns.Add("Price", typeof(double));
            table.Rows.Add("North", 5, 2.5);
            table.Rows.Add("South", 12, 10.25);
            return table;
        }

        [Fact]
        public void ExportWithLabelsStylesTheHeaderAndFreezesBelowIt()
        {
            Excel.Worksheet sheet = new Excel.Worksheet();
            // With labels the header takes row 3 from B3, and the two data rows fill rows 4 and 5
            // across B to D, giving B4:D5.
            Excel.Range range = new excelDataTableExporter(sheet, table(), true, "B3", new Fields()).export();

            // Same rather than Equal works because Worksheet.range caches one Range per address.
            Assert.Same(sheet.get_Range("B4", "D5"), range);
            Assert.Equal("Region", sheet.get_Range("B3", "B3").Value2);
            // C5 is the second data row's Quantity, kept as the int 12.
            Assert.Equal(12, sheet.get_Range("C5", "C5").Value2);
            Excel.Range header = sheet.get_Range("B3", "D3");
            Assert.Equal(true, header.Font.Bold);
            Assert.Equal(Color.White, header.Font.Color);
            Assert.Equal(Color.FromArgb(66, 68, 70), header.Interior.Color);
            // SplitRow 3 is the header's row, so the panes freeze everything down to and including
            // the header.
            Assert.Equal(3, sheet.Application.ActiveWindow.SplitRow);
            Assert.True(sheet.Application.ActiveWindow.FreezePanes);
            // 8 is the length of the header "Quantity", longer than the "5" and "12" beneath it in
            // column C.
            Assert.Equal(8, (double)sheet.Columns[3, Type.Missing].ColumnWidth);
        }

        [Fact]
        public void ExportWithoutLabelsStartsTheDataAtTheStartingCellUnfrozen()
        {
            Excel.Worksheet sheet = new Excel.Worksheet();
            // The window starts split and frozen, so the asserts below show that an export without
            // labels resets both.
            sheet.Application.ActiveWindow.SplitRow = 4;
            sheet.Application.ActiveWindow.FreezePanes = true;

            Excel.Range range = new excelDataTableExporter(sheet, table(), false, "C2", new Fields()).export();

            // With no header the data begins at C2 itself: two rows by three columns is C2:E3.
            Assert.Same(sheet.get_Range("C2", "E3"), range);
            Assert.Equal("North", sheet.get_Range("C2", "C2").Value2);
            Assert.Equal(0, sheet.Application.ActiveWindow.SplitRow);
            Assert.False(sheet.Application.ActiveWindow.FreezePanes);
        }

        [Fact]
        public void StartingCellTakesValidNamesAndIgnoresOthers()
        {
            Excel.Worksheet sheet = new Excel.Worksheet();
            // "1A" puts the digit first and is not an A1 name, so the constructor is expected to
            // fall back to A1.
            excelDataTableExporter exporter = new excelDataTableExporter(sheet, table(), true, "1A", new Fields());
            Assert.Equal("A1", exporter.startingCell);

            // AA10 is set first so that each bad name after it can be shown to leave it unchanged.
            exporter.startingCell = "AA10";
            // Digits before letters, no row number, a letter after the row, and a sign: each must
            // be ignored.
            foreach (string name in new string[] { "1A", "A", "A1B", "A-1" })
            {
                exporter.startingCell = name;
            }
            exporter.export();

            Assert.Equal("AA10", exporter.startingCell);
            // The header landing at AA10 shows export used the last accepted name.
            Assert.Equal("Region", sheet.get_Range("AA10", "AA10").Value2);
        }

        /// <summary>
        /// The data starts one row below the starting cell and spans three columns: Y is column 25,
        /// and 25 + 2 = 27 is AA; AX is 50, and 52 is AZ; lower-case "b2" reads as B2.
        /// </summary>
        [Theory]
        [InlineData("Y1", "Y2", "AA3")]
        [InlineData("AX5", "AX6", "AZ7")]
        [InlineData("b2", "B3", "D4")]
        public void ColumnNamesCrossLetterBoundariesInEitherCase(string startingCell, string firstDataCell, string lastDataCell)
        {
            Excel.Worksheet sheet = new Excel.Worksheet();
            Excel.Range range = new excelDataTableExporter(sheet, table(), true, startingCell, new Fields()).export();

            Assert.Same(sheet.get_Range(firstDataCell, lastDataCell), range);
        }

        [Fact]
        public void ColumnsAreFormattedByTheirFieldsDataType()
        {
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            // Seven fields against a three-column table, so formats follow the fields rather than
            // the table's columns; every field carries "#,##0.00", which only decimal and double
            // are expected to keep.
            string[] dataTypes = { "integer", "decimal", "double", "character", "date", "datetime", "datetime-tz" };
            // Integer expects no format, character "@" (text), and the date types the current
            // culture's patterns followed by ";@".
            string[] expected = { null, "#,##0.00", "#,##0.00", "@", format.ShortDatePattern + ";@", format.FullDateTimePattern + ";@", format.FullDateTimePattern + ";@" };
            Excel.Worksheet sheet = new Excel.Worksheet();
            Fields fields = new Fields();
            foreach (string dataType in dataTypes)
            {
                fields.Add(new Field { DataType = dataType, Format = "#,##0.00" });
            }
            // Starting at B1 puts field i in sheet column i + 2, which the loop below reads.
            new excelDataTableExporter(sheet, table(), true, "B1", fields).export();

            for (int i = 0; i < dataTypes.Length; i++)
            {
                Assert.Equal(expected[i], sheet.Columns[i + 2, Type.Missing].NumberFormat);
            }
        }

        [Fact]
        public void SubTotalsAskExcelForOneSubtotalPerDefinitionByLabelPositions()
        {
            Excel.Worksheet sheet = new Excel.Worksheet();
            Fields fields = new Fields();
            foreach (string label in new string[] { "Region", "Quantity", "Price" })
            {
                fields.Add(new Field { Label = label, DataType = "integer" });
            }
            // This constructor takes no label flag or starting cell; the asserts below depend only
            // on the labels' positions.
            excelDataTableExporter exporter = new excelDataTableExporter(sheet, table(), fields);
            Excel.Range range = exporter.export();
            Query query = new Query { DisplayFields = fields, ExcelExportProperties = new ExcelExportProperties() };
            // Region is label 1, Quantity 2 and Price 3, so the first definition should give
            // GroupBy 1 with TotalList { 3 }.
            query.ExcelExportProperties.Totals.Add(new ExcelExportProperties.SubTotalDefinition { GroupColumn = "Region", SumColumn = "Price" });
            query.ExcelExportProperties.Totals.Add(new ExcelExportProperties.SubTotalDefinition { GroupColumn = "Quantity", SumColumn = "Price" });

            exporter.applySubTotals(range, query);

            Assert.Equal(2, sheet.Subtotals.Count);
            var first = sheet.Subtotals[0];
            Assert.Equal(1, first.GroupBy);
            Assert.Equal(Excel.XlConsolidationFunction.xlSum, first.Function);
            Assert.Equal(new int[] { 3 }, first.TotalList);
            // Only the first call replaces existing subtotals; the second passes false so its
            // subtotals are added alongside the first.
            Assert.Equal(true, first.Replace);
            Assert.Equal(false, first.PageBreaks);
            Assert.Equal(Excel.XlSummaryRow.xlSummaryBelow, first.SummaryBelowData);
            Assert.Equal(2, sheet.Subtotals[1].GroupBy);
            Assert.Equal(false, sheet.Subtotals[1].Replace);
        }

        [Fact]
        public void SubTotalsAskNothingWithoutDefinitions()
        {
            Excel.Worksheet sheet = new Excel.Worksheet();
            Excel.Range range = sheet.get_Range("A2", "C3");
            // applySubTotals needs no sheet or table from the exporter here; the range comes from
            // its own sheet.
            excelDataTableExporter exporter = new excelDataTableExporter();

            // A null query, null properties, a null Totals list and an empty one must each ask for
            // nothing and throw nothing.
            exporter.applySubTotals(range, null);
            exporter.applySubTotals(range, new Query());
            exporter.applySubTotals(range, new Query { ExcelExportProperties = new ExcelExportProperties { Totals = null } });
            exporter.applySubTotals(range, new Query { ExcelExportProperties = new ExcelExportProperties() });

            Assert.Empty(sheet.Subtotals);
        }

        [Fact]
        public void ExportRefusesWithoutDataTableOrWorksheet()
        {
            // Assert.Throws<Exception> passes only for exactly System.Exception, so a derived
            // exception type would fail; the messages are checked as well.
            Exception noTable = Assert.Throws<Exception>(() => new excelDataTableExporter(new Excel.Worksheet(), null, new Fields()).export());
            Assert.Equal("Datatable is nothing", noTable.Message);
            Exception noSheet = Assert.Throws<Exception>(() => new excelDataTableExporter(null, table(), new Fields()).export());
            Assert.Equal("Worksheet is nothing", noSheet.Message);
        }
    }
}
