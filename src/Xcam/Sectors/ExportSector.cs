/*
 * Supply sector whose Supply step calls SetOutput(0.0, 1.0, gdp, period) on each of its
 * subsectors. It is identified in XML as export-sector.
 */
using Common;
using Xcam.Containers;

namespace Xcam.Sectors
{
    /// <summary>
    /// Supply sector whose subsectors produce for export.
    /// </summary>
    class ExportSector : SupplySector
    {
        private PeriodVector<double> _fixedPrices = new PeriodVector<double>();

        public ExportSector(string regionName)
            : base(regionName)
        {
        }

        public static string XmlNameStatic
        {
            get { return "export-sector"; }
        }

        internal override string XmlName
        {
            get { return XmlNameStatic; }
        }

        /// <summary>
        /// Every subsector gets the same fixed arguments, whatever the market state is.
        /// </summary>
        internal override void Supply(GDP gdp, int period)
        {
            foreach (Subsector subsector in _subsectors)
            {
                subsector.SetOutput(0.0, 1.0, gdp, period);
            }
        }
    }
}
