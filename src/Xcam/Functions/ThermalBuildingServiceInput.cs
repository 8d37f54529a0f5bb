/*
 * Supplies a building service input whose per-period thermal load is degree days times the
 * building's shell conductance and floor-to-surface ratio, plus scaled internal gains. ParseXml
 * fills the base service, degree days, internal gains scalar and an optional satiation demand
 * function. CompleteInit interpolates degree days for missing periods. CalcThermalLoad computes
 * each period's load and records it in ThermalLoads.
 */
using System.Xml;
using Xcam.Containers;
using Xcam.Sectors;
using Xcam.Markets;
using Common;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class ThermalBuildingServiceInput : BuildingServiceInput
    {
        private MyValue _internalGainsScalar;
        private MyValue _coefficient;

        /// <summary>
        /// Degree days per period, read from XML; gaps are filled by interpolation in CompleteInit.
        /// </summary>
        private PeriodVector<MyValue> _degreeDays = new PeriodVector<MyValue>();       // Legacy code: represented with array "degree.days"
        /// <summary>
        /// Written only by CalcThermalLoad, one entry per calculated period.
        /// </summary>
        protected PeriodVector<double> _thermalLoads = new PeriodVector<double>();     // Legacy code: represented with array "tot.therm.serv"

        public double InternalGainsScalar => _internalGainsScalar;

        public PeriodVector<MyValue> DegreeDays => _degreeDays;
        public PeriodVector<double> ThermalLoads => _thermalLoads;

        // ------------- Constructors
        public ThermalBuildingServiceInput() : base() { }

        public static string XmlNameStatic => "thermal-building-service-input";

        public override string XmlReportingName => XmlNameStatic;

        public override void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode curr in aNode.ChildNodes)
            {
                if (curr.Name == "base-service")
                {
                    // Base-service values go into the inherited _serviceDemand vector.
                    XmlHelper.InsertValueIntoList(curr, _serviceDemand);
                }
                else if (curr.Name == "internal-gains-scalar")
                {
                    _internalGainsScalar = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "degree-days")
                {
                    XmlHelper.InsertValueIntoList(curr, _degreeDays);
                }
                else if (curr.Name == SatiationDemandFunction.XmlNameStatic)
                {
                    // Fills the inherited _satiationDemandFunction from this node.
                    XmlHelper.ParseSingleNode(curr, ref _satiationDemandFunction, "name");
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        public override void CompleteInit(string regionName, string sectorName, string subsectorName, string techName, Containers.Info techInfo, Markets.Marketplace marketplace)
        {
            base.CompleteInit(regionName, sectorName, subsectorName, techName, techInfo, marketplace);

            // Runs after the base initialisation and fills degree-day periods between parsed ones,
            // so that CalcThermalLoad's assertion can hold for those periods.
            SectorUtil.FillMissingPeriodVectorInterpolated(_degreeDays);
        }

        public override IInput Clone()
        {
            var clone = base.Clone() as ThermalBuildingServiceInput;
            // Replaces both vectors with their Clone() results, so the copy does not hold the same
            // vector objects as this input.
            clone._degreeDays = _degreeDays.Clone();
            clone._thermalLoads = _thermalLoads.Clone();
            return clone;
        }

        /// <summary>
        /// A single coefficient serves every period; the period argument is ignored.
        /// </summary>
        public override double GetCoefficient(int period)
        {
            return _coefficient;
        }

        public override void SetCoefficient(double coefficient, int period)
        {
            // A zero coefficient is rejected by assertion; any other value replaces the stored one
            // for all periods.
            Util.Assert(coefficient != 0.0);

            _coefficient = coefficient;
        }

        internal override double CalcThermalLoad(BuildingNodeInput buildingInput, double internalGainsPerSqMeter, int period)
        {
            Util.Assert(_degreeDays[period].IsInited, "ThermalBuoldingServiceInput.CalcThermalLoad1");
            Util.Assert(_internalGainsScalar.IsInited, "ThermalBuoldingServiceInput.CalcThermalLoad2");

            // Example: 2000 degree days, conductance 0.5, ratio 1.2, gains scalar 0.3 and internal
            // gains 100 give 2000 * 0.5 * 1.2 + 0.3 * 100 = 1230.
            double thermalLoad = _degreeDays[period] * buildingInput.GetShellConductance(period) * buildingInput.GetFloorToSurfaceRatio(period) + _internalGainsScalar * internalGainsPerSqMeter;
            _thermalLoads[period] = thermalLoad;

            return thermalLoad;
        }

    }
}
