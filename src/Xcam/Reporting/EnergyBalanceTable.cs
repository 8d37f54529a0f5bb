/*
 * Collects an energy balance for one region by visiting its sectors, technologies, inputs and
 * outputs. It keeps two tables whose rows are sectors and technologies and whose columns are
 * energy names. Table holds physical values, with energy inputs negative and outputs positive;
 * ResultTable holds the same outputs but divides inputs by their coefficient. The visitor
 * callbacks share the current sector, technology and operating flag, so sector and technology
 * starts must come before the inputs and outputs they contain. Finish adds a Total row and logs
 * Table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Resources;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Reporting {
    class EnergyBalanceTable : DefaultVisitor {
        private string _regionName;
        private Logger _logger;
        private StorageTable _table = new StorageTable();
        private StorageTable _resultTable = new StorageTable();
        /// <summary>
        /// Set only while an operating technology under a sector is being visited; inputs and
        /// outputs are ignored while it is false.
        /// </summary>
        private bool _isTechOperating;
        private string _sector;
        private string _subsector;
        private string _tech;

        public EnergyBalanceTable(string regionName, Logger logger, bool printCondensed, bool includeNonCalValues) {
            _regionName = regionName;
            _logger = logger;
        }

        /// <summary>
        /// Row and column labels are read before Total is added, so the Total row is not summed
        /// into itself. Indented technology rows are skipped because their values were already
        /// added to their sector row. For example, a technology using -10 of coal also put -10 in
        /// its sector row, and Total counts it once. Only Table is written to the log, with the
        /// region name prefixed to the text.
        /// </summary>
        public override void Finish() {
            var rows = _table.GetRowLabels();
            var cols = _table.GetColLabels();

            _table.AddRow("Total");
            _resultTable.AddRow("Total");

            for (int colIdx = 0; colIdx < cols.Count; colIdx++) {
                var colStr = cols[colIdx];
                // The Total row's own running total already sums the other columns.
                if (colStr == "Total") {
                    continue;
                }
                double val = 0, val2 = 0;
                foreach (var row in rows) {
                    if (row.StartsWith(" ")) {
                        continue;
                    }
                    val += _table.GetValue(row, colStr);
                    val2 += _resultTable.GetValue(row, colStr);
                }
                _table.AddToType("Total", colStr, val);
                _resultTable.AddToType("Total", colStr, val2);
            }

            if (_logger != null) {
                StringWriter sw = new StringWriter();
                Write(sw);
                _logger.Log(Logger.Level.None, _regionName + sw.ToString().TrimEnd());
            }
        }

 
        /// <summary>
        /// The sector row is created even if no technology adds values, so an empty sector still
        /// prints a row.
        /// </summary>
        public override void StartVisitSector(Sector sector, int period) {
            _sector = sector.Name;
            _table.AddRow(_sector);
            _resultTable.AddRow(_sector);
        }

        public override void EndVisitSector(Sector sector, int period) {
            _sector = null;
        }

        public override void StartVisitSubsector(Subsector subsector, int period) {
            _subsector = subsector.Name;
        }

        public override void EndVisitSubsector(Subsector subsector, int period) {
            _subsector = null;
        }

        /// <summary>
        /// A technology named like its sector gets no row of its own and writes straight to the
        /// sector row. Any other name becomes an indented row whose values are also copied into the
        /// sector row.
        /// </summary>
        public override void StartVisitTechnology(Technology technology, int period) {
            if (string.IsNullOrEmpty(_sector)) {
                return;
            }

            if (technology.ProductionState[period].IsOperating) {
                _isTechOperating = true;
                _tech = technology.Name;
                if (_tech != _sector) {
                    _tech = "   _" + technology.Name;
                    _table.AddRow(_tech);
                    _resultTable.AddRow(_tech);
                }
            }
        }
        public override void EndVisitTechnology(Technology technology, int period) {
            _isTechOperating = false;
            _tech = null;
        }

        /// <summary>
        /// Energy input demand is stored as a negative value. ResultTable divides it by the
        /// coefficient, taking coefficients of zero or less as 1: a demand of 5 with coefficient
        /// 2.5 gives -5 in Table and -2 in ResultTable.
        /// </summary>
        public override void StartVisitMiniCAMInput(XcamInput input, int period) {
            if (_isTechOperating && input.HasTypeFlag(InputType.Energy)) {
                double physDem = -input.GetPhysicalDemand(period);
                _table.AddToType(_tech, input.Name, physDem);
                double coef = input.GetCoefficient(period);
                if (coef <= 0) {
                    coef = 1d;
                } 
                double finalDem = physDem/coef;

   
                _resultTable.AddToType(_tech, input.Name, finalDem);

                if (_tech.StartsWith(" ")) {
                    _table.AddToType(_sector, input.Name, physDem);
                    _resultTable.AddToType(_sector, input.Name, finalDem);
                }
            }

        }
        /// <summary>
        /// Outputs are positive and identical in both tables. The primary output goes in the column
        /// named after the sector, other outputs use their own names, and unnamed outputs are
        /// dropped.
        /// </summary>
        public override void StartVisitOutput(IOutput output, int period) {
          
            if (!_isTechOperating) {
                return;
            }

            double physOut = output.GetPhysicalOutput(period);

            if (output is PrimaryOutput) {
                _table.AddToType(_sector, _sector, physOut);
                _resultTable.AddToType(_sector, _sector, physOut);
                if (_tech.StartsWith(" ")) {
                    _table.AddToType(_tech, _sector, physOut);
                    _resultTable.AddToType(_tech, _sector, physOut);
                }
            } else if (!string.IsNullOrEmpty(output.Name)) {

                _table.AddToType(_sector, output.Name, physOut);
                _resultTable.AddToType(_sector, output.Name, physOut);

                if (_tech.StartsWith(" ")) {
                    _table.AddToType(_tech, output.Name, physOut);
                    _resultTable.AddToType(_tech, output.Name, physOut);
                }
            }


        }

        /// <summary>
        /// Sets the current subsector and technology to the sub-resource name; no row is added
        /// here.
        /// </summary>
        public override void StartVisitSubResource(SubResource subResource, int period) {
            _subsector = _tech = subResource.Name;
            var annualProduction = subResource.GetAnnualProd(period);
        }
 
        public override void StartVisitEnergyFinalDemand(EnergyFinalDemand energyFinalDemand, int period) {
            var finalDemandName = energyFinalDemand.Name + "-Final-Demand";
        }


        public override void StartVisitResource(Resource resource, int period) {
            _sector = resource.Name;
        }

        public override void EndVisitResource(Resource resource, int period) {
            _sector = null;
        }

        public override void EndVisitSubResource(SubResource subResource, int period) {
            _subsector = null;
            _tech = null;
        }

        public StorageTable Table {
            get {
                return _table;
            }
        }

        public StorageTable ResultTable {
            get {
                return _resultTable;
            }
        }

        internal void SaveToCSV(string path, bool collapseEmptyColumns) {
            using (StreamWriter sw = new StreamWriter(path)) {
                Write(sw);
            }
        }

        /// <summary>
        /// Writes Table as CSV: a header starting with a blank cell, then one line per row in
        /// insertion order. Each cell ends with a comma, zero prints as an empty cell, and values
        /// use G6 in the invariant culture, so 1234567.8 prints as 1.23457E+06.
        /// </summary>
        private void Write(TextWriter sw) {
            var rows = _table.GetRowLabels();
            var cols = _table.GetColLabels();
            {
                string line = " ,";
                foreach (string col in cols) {
                    line += col + ",";
                }
                sw.WriteLine(line);

                foreach (string row in rows) {
                    line = row + ",";
                    foreach (String col in cols) {
                        double val = _table.GetValue(row, col);
                        if (val != 0) {
                            line += string.Format(CultureInfo.InvariantCulture, "{0:G6},", val);
                        } else {
                            line += ",";
                        }
                    }
                    sw.WriteLine(line);
                }
            }
        }

    }

    /// <summary>
    /// Keeps rows in insertion order and columns in first-use order across all rows, with linear
    /// lookups by label. Each row tracks a running Total of everything added to it, and GetValue
    /// answers "Total" from that sum rather than from a cell.
    /// </summary>
    public class StorageTable {
        private class Item {
            internal string Label;
            internal double Value;

            internal Item(string label) {
                Label = label;
            }
        }

        private class Row {
            internal string Label;
            internal double Total;
            internal List<Item> Data = new List<Item>();

            internal Row(string label) {
                Label = label;
            }

            internal Item GetItem(string label) {

                foreach (var item in Data) {
                    if (item.Label == label) {
                        return item;
                    }
                }

                return null;
            }

            internal void AddValue(Item item, double value) {
                item.Value += value;
                Total += value;
            }

        }

        private class InternalTable {
            internal List<Row> Rows = new List<Row>();

        }


        private const int NO_ITEM_FOUND = -1;
        private List<string> _colLabels = new List<string>();
        private InternalTable _internalTable = new InternalTable();

        internal void AddColumn(string colLabel) {
            if (!_colLabels.Contains(colLabel)) {
                _colLabels.Add(colLabel);
            }
        }

        /// <summary>
        /// Adds an empty row only if the label is new. It adds no columns, so the row prints blank
        /// cells until values arrive.
        /// </summary>
        internal void AddRow(string rowLabel) {
            var row = GetRow(rowLabel);
            if (row == null) {
                row = new Row(rowLabel);
                _internalTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Creates the row and cell on first use and registers the column. Values for the same row
        /// and column accumulate, so adding 2 then -5 gives -3 in the cell and in the row Total.
        /// </summary>
        internal void AddToType(string rowLabel, string colLabel, double value) {
            var row = GetRow(rowLabel);
            if (row == null) {
                row = new Row(rowLabel);
                _internalTable.Rows.Add(row);
            }

            var item = row.GetItem(colLabel);
            if (item == null) {
                AddColumn(colLabel);

                item = new Item(colLabel);
                row.Data.Add(item);
            }
            row.AddValue(item, value);
        }

        private Row GetRow(string label) {

            foreach (var row in _internalTable.Rows) {
                if (row.Label == label) {
                    return row;
                }
            }
            return null;
        }


        internal List<string> GetRowLabels() {
            List<string> labels = new List<string>();

            foreach (var row in _internalTable.Rows) {
                labels.Add(row.Label);
            }
            return labels;
        }

        /// <summary>
        /// Returns a copy with "Total" appended when it is not already present, so callers can
        /// change the list without changing the table.
        /// </summary>
        internal List<string> GetColLabels() {
            var cols = new List<string>(_colLabels);
            if (!cols.Contains("Total")) {
                cols.Add("Total");
            }
            return cols;
        }

        /// <summary>
        /// A missing row or cell reads as 0, which Write prints as an empty cell.
        /// </summary>
        internal double GetValue(string rowLabel, string colLabel) {
            Row row = GetRow(rowLabel);
            if (row != null) {
                if (colLabel == "Total") {
                    return row.Total;
                }

                var item = row.GetItem(colLabel);
                if (item != null) {
                    return item.Value;
                }
            }

            return 0;
        }
    }
}
