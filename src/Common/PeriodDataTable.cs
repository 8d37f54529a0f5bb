using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// A display table with one column for each model period. Rows are labelled by a group label
    /// (Column0) and a row label (Column1); an empty group label means the group of the row above.
    /// </summary>
    public class PeriodDataTable
    {
        private readonly List<PeriodDataRow> _rows = new List<PeriodDataRow>();

        public List<PeriodDataRow> Rows { get { return _rows; } }

        /// <summary>Appends an empty row with the labels.</summary>
        public PeriodDataRow AddRow(params string[] labels)
        {
            PeriodDataRow row = new PeriodDataRow();
            row.SetLabels(labels);
            _rows.Add(row);
            return row;
        }

        /// <summary>Appends a row filled from the vector.</summary>
        public PeriodDataRow AddRow<T>(TimeVector<T> values, params string[] labels)
        {
            PeriodDataRow row = AddRow(labels);
            for (int period = 0; period < values.Length && period < row.PeriodData.Length; period++)
            {
                row.PeriodData[period] = values[period];
            }
            return row;
        }

        /// <summary>Writes one cell, in the row with these labels (created if it is not there).</summary>
        public void SetData(int period, double value, params string[] labels)
        {
            PeriodDataRow found = null;
            string group = null;
            foreach (PeriodDataRow row in _rows)
            {
                if (!string.IsNullOrEmpty(row.Column0)) group = row.Column0;
                if (row.Column1 == (labels.Length > 1 ? labels[1] : null)
                    && (labels[0] == "" || labels[0] == group))
                {
                    found = row;
                }
            }
            (found ?? AddRow(labels)).SetData(period, value);
        }
    }

    /// <summary>One row of a PeriodDataTable; the cells hold numbers or text.</summary>
    public class PeriodDataRow
    {
        public string Column0 { get; set; }
        public string Column1 { get; set; }
        public string Column2 { get; set; }
        public string Column3 { get; set; }
        public string Column4 { get; set; }
        public string Column5 { get; set; }
        public string Column6 { get; set; }
        public string Column7 { get; set; }
        public string Unit { get; set; }

        public object[] PeriodData { get; } = new object[Xcam.Utils.Modeltime.Instance.MaxPeriod];

        internal void SetLabels(string[] labels)
        {
            string[] columns = new string[8];
            for (int i = 0; i < labels.Length && i < columns.Length; i++) columns[i] = labels[i];
            Column0 = columns[0]; Column1 = columns[1]; Column2 = columns[2]; Column3 = columns[3];
            Column4 = columns[4]; Column5 = columns[5]; Column6 = columns[6]; Column7 = columns[7];
        }

        public void SetData(int period, double value)
        {
            PeriodData[period] = value;
        }
    }

    /// <summary>A free-form report row.</summary>
    public class GenericDataRow
    {
        public object Column0 { get; set; }
        public object Column1 { get; set; }
        public object Column2 { get; set; }
        public object Column3 { get; set; }
        public object Column4 { get; set; }
        public object Column5 { get; set; }
        public object Column6 { get; set; }
        public object Column7 { get; set; }
        public object Column8 { get; set; }
        public object Column9 { get; set; }
    }

    /// <summary>Describes a parameter that a host can show or edit.</summary>
    public class ParameterDef
    {
        public string Category { get; set; }
        public string DisplayName { get; set; }
        public bool IsEditable { get; set; }
        public string ParentName { get; set; }
        public string ParentXml { get; set; }
        public string Unit { get; set; }
        public double Value { get; set; }
        public string XmlName { get; set; }
    }
}
