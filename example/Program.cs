// The library's start: does the calling program's part, exporting a small sales table into a sheet from
// the Excel stand-in, with subtotals by region, and prints what the sheet then holds.
using System;
using System.Data;
using DataPA.Utils.QueryEngine;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenreRa
{
    class Program
    {
        static void Main()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Region");
            table.Columns.Add("Product");
            table.Columns.Add("Quantity", typeof(int));
            table.Columns.Add("Price", typeof(decimal));
            table.Columns.Add("Ordered", typeof(DateTime));
            table.Rows.Add("North", "Kettle", 12, 24.5m, new DateTime(2026, 3, 2));
            table.Rows.Add("North", "Toaster", 5, 39.99m, new DateTime(2026, 3, 9));
            table.Rows.Add("South", "Kettle", 7, 24.5m, new DateTime(2026, 4, 1));
            table.Rows.Add("South", "Blender", 3, 89m, new DateTime(2026, 4, 20));

            // Types are listed in column order, so dataTypes[i] describes table.Columns[i]; only
            // the decimal column gets a number format.
            string[] dataTypes = { "character", "character", "integer", "decimal", "date" };
            Fields fields = new Fields();
            for (int i = 0; i < dataTypes.Length; i++)
            {
                // Labels copy the column names so applySubTotals can later find "Region" and
                // "Quantity" by label.
                fields.Add(new Field { Label = table.Columns[i].ColumnName, DataType = dataTypes[i], Format = dataTypes[i] == "decimal" ? "#,##0.00" : null });
            }

            Excel.Worksheet sheet = new Excel.Worksheet();
            // true asks for a header row at B2, so the four rows and five columns of data should
            // fill B3:F6.
            excelDataTableExporter exporter = new excelDataTableExporter(sheet, table, true, "B2", fields);
            // The returned range is the data block without its header, which applySubTotals is
            // given.
            Excel.Range range = exporter.export();

            Query query = new Query { DisplayFields = fields, ExcelExportProperties = new ExcelExportProperties() };
            // Group by Region and sum Quantity; the Worksheet only records this call, so the cells
            // printed below are unchanged.
            query.ExcelExportProperties.Totals.Add(new ExcelExportProperties.SubTotalDefinition { GroupColumn = "Region", SumColumn = "Quantity" });
            exporter.applySubTotals(range, query);

            // Rows 2 to 2 + 4 = 6 cover the header and the four data rows; columns 2 to 6 are B to
            // F.
            for (int row = 2; row <= 2 + table.Rows.Count; row++)
            {
                for (int column = 2; column <= 6; column++)
                {
                    // (char)('A' + column - 1) turns 2 into 'B'; this holds only for single-letter
                    // columns.
                    Console.Write("{0}{1} {2,-22}", (char)('A' + column - 1), row, sheet.Cells[row, column].Value2);
                }
                Console.WriteLine();
            }
            Excel.Range header = sheet.get_Range("B2", "F2");
            Console.WriteLine("Header B2:F2: bold {0}, font {1}, fill {2}", header.Font.Bold, header.Font.Color, header.Interior.Color);
            for (int column = 2; column <= 6; column++)
            {
                // [column, Type.Missing] gives the whole column, the same cached Range the
                // exporter formatted, so its settings read back here.
                Excel.Range whole = sheet.Columns[column, Type.Missing];
                // NumberFormat stays null on a column that was never formatted.
                Console.WriteLine("Column {0}: NumberFormat {1}, ColumnWidth {2}", (char)('A' + column - 1), whole.NumberFormat ?? "(Excel's default)", whole.ColumnWidth);
            }
            Console.WriteLine("SplitRow {0}, FreezePanes {1}", sheet.Application.ActiveWindow.SplitRow, sheet.Application.ActiveWindow.FreezePanes);
            foreach (var call in sheet.Subtotals)
            {
                // The doubled braces print literal braces around the TotalList values.
                Console.WriteLine("Subtotal(GroupBy {0}, {1}, TotalList {{ {2} }}, Replace {3}, PageBreaks {4}, {5})",
                    call.GroupBy, call.Function, String.Join(", ", (int[])call.TotalList), call.Replace, call.PageBreaks, call.SummaryBelowData);
            }
        }
    }
}
