using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace SmartBRANELORInterface
{
    /// <summary>
    /// Typed DataSet holding the column mappings of a SMART report: one row per SMART column name, with the BRANELOR
    /// name it maps to, its data type, its flags and the index of the report column it was found in.
    /// </summary>
    public class ReportColMappingsDS : DataSet
    {
        private readonly ColumnMappingsDataTable columnMappings;

        public ReportColMappingsDS()
        {
            DataSetName = "ReportColMappingsDS";
            columnMappings = new ColumnMappingsDataTable();
            // Adding the table makes it part of this DataSet, so it is written and read with it.
            Tables.Add(columnMappings);
        }

        public ColumnMappingsDataTable ColumnMappings
        {
            get
            {
                return columnMappings;
            }
        }

        public class ColumnMappingsDataTable : DataTable, IEnumerable<ColumnMappingsRow>
        {
            /// <summary>
            /// Rows reach their fields through these column objects rather than by column name.
            /// </summary>
            internal readonly DataColumn BRANELORNameColumn;
            internal readonly DataColumn SMARTNameColumn;
            internal readonly DataColumn ColumnDataTypeColumn;
            internal readonly DataColumn ToGetIDColumn;
            internal readonly DataColumn ToGetResultsColumn;
            internal readonly DataColumn ToConvertToMSecsColumn;
            internal readonly DataColumn ReportColumnIndexColumn;

            public ColumnMappingsDataTable() : base("ColumnMappings")
            {
                BRANELORNameColumn = Columns.Add("BRANELORName", typeof(string));
                SMARTNameColumn = Columns.Add("SMARTName", typeof(string));
                ColumnDataTypeColumn = Columns.Add("ColumnDataType", typeof(string));
                ToGetIDColumn = Columns.Add("ToGetID", typeof(bool));
                ToGetResultsColumn = Columns.Add("ToGetResults", typeof(bool));
                ToConvertToMSecsColumn = Columns.Add("ToConvertToMSecs", typeof(bool));
                ReportColumnIndexColumn = Columns.Add("ReportColumnIndex", typeof(int));
                // -1 marks a mapping not (yet) found among the report's columns.
                ReportColumnIndexColumn.DefaultValue = -1;
            }

            public ColumnMappingsRow NewColumnMappingsRow()
            {
                // NewRow creates its row through NewRowFromBuilder below, so the cast always
                // holds.
                return (ColumnMappingsRow)NewRow();
            }

            public void AddColumnMappingsRow(ColumnMappingsRow row)
            {
                // No key or unique constraint is defined, so several rows with the same SMART name
                // can be added. A row made by another table is rejected by Rows.Add.
                Rows.Add(row);
            }

            /// <summary>
            /// Rows still holds deleted rows until AcceptChanges, and reading a field of such a row
            /// throws.
            /// </summary>
            public IEnumerator<ColumnMappingsRow> GetEnumerator()
            {
                foreach (DataRow row in Rows)
                {
                    yield return (ColumnMappingsRow)row;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ColumnMappingsRow(builder);
            }

            /// <summary>
            /// DataTable uses this type for the typed row arrays it creates.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(ColumnMappingsRow);
            }
        }

        public class ColumnMappingsRow : DataRow
        {
            private readonly ColumnMappingsDataTable table;

            internal ColumnMappingsRow(DataRowBuilder builder) : base(builder)
            {
                // The owning table is resolved once here so the properties can reach its column
                // fields.
                table = (ColumnMappingsDataTable)Table;
            }

            /// <summary>
            /// Only ReportColumnIndex has a default. Until they are set, the other columns hold
            /// DBNull, and their getters throw InvalidCastException.
            /// </summary>
            public string BRANELORName
            {
                get { return (string)this[table.BRANELORNameColumn]; }
                set { this[table.BRANELORNameColumn] = value; }
            }

            public string SMARTName
            {
                get { return (string)this[table.SMARTNameColumn]; }
                set { this[table.SMARTNameColumn] = value; }
            }

            public string ColumnDataType
            {
                get { return (string)this[table.ColumnDataTypeColumn]; }
                set { this[table.ColumnDataTypeColumn] = value; }
            }

            public bool ToGetID
            {
                get { return (bool)this[table.ToGetIDColumn]; }
                set { this[table.ToGetIDColumn] = value; }
            }

            public bool ToGetResults
            {
                get { return (bool)this[table.ToGetResultsColumn]; }
                set { this[table.ToGetResultsColumn] = value; }
            }

            public bool ToConvertToMSecs
            {
                get { return (bool)this[table.ToConvertToMSecsColumn]; }
                set { this[table.ToConvertToMSecsColumn] = value; }
            }

            public int ReportColumnIndex
            {
                // A row whose index was never set reads back as -1.
                get { return (int)this[table.ReportColumnIndexColumn]; }
                set { this[table.ReportColumnIndexColumn] = value; }
            }
        }
    }
}
