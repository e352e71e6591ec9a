// Replaces DataPA.Utils.QueryEngine, the reporting program's query library, which no registry serves.
// Written from how ZenreRa.excelDataTableExporter calls it: fields with their data types and formats,
// and a query whose Excel export properties hold the subtotals to apply.
using System.Collections.Generic;

namespace DataPA.Utils.QueryEngine
{
    public class Field
    {
        public string Label { get; set; }
        public string DataType { get; set; }
        public string Format { get; set; }
    }

    public class Fields
    {
        private List<Field> p_fields = new List<Field>();

        public int Count
        {
            get
            {
                return this.p_fields.Count;
            }
        }
        //1-based, as the exporter reads it
        public Field this[int index]
        {
            get
            {
                return this.p_fields[index - 1];
            }
        }
        public void Add(Field field)
        {
            this.p_fields.Add(field);
        }
        //1-based position of the field with that label, 0 when no field has it
        public int labelindex(string label)
        {
            return this.p_fields.FindIndex(field => field.Label == label) + 1;
        }
    }

    public class Query
    {
        public Fields DisplayFields { get; set; }
        public ExcelExportProperties ExcelExportProperties { get; set; }
    }

    public class ExcelExportProperties
    {
        public List<SubTotalDefinition> Totals { get; set; } = new List<SubTotalDefinition>();

        public class SubTotalDefinition
        {
            public string GroupColumn { get; set; }
            public string SumColumn { get; set; }
        }
    }
}
