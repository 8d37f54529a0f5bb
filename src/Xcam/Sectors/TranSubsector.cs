/*
 * Transport subsector that can add a time cost to its price. When addTimeValue is set, GetPrice
 * returns the base price plus the value of travel time per unit of service, derived from GDP per
 * capita, a time-value multiplier and the mode's speed. CompleteInit fills gaps in the speed and
 * multiplier vectors, and InitCalc replaces a non-positive speed with 1 and records population
 * before the base initialization runs. Each generalized-price call stores the time value it adds,
 * which TimeValue exposes.
 */
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Sectors
{
    public class TranSubsector : Subsector
    {
        private PeriodVector<double> _serviceOutputs;
        private PeriodVector<MyValue> _speed = new PeriodVector<MyValue>();
        private PeriodVector<double> _population = new PeriodVector<double>();
        private PeriodVector<double> _popDenseElasticity = new PeriodVector<double>();
        private double _popDensity = 1;
        private PeriodVector<double> _timeValue = new PeriodVector<double>();
        private bool _addTimeValue;
        private PeriodVector<MyValue> _timeValueMult = new PeriodVector<MyValue>(1d);

        public TranSubsector(string regionName, string sectorName) : base(regionName, sectorName)
        {
        }

        public static new string XmlNameStatic
        {
            get { return "tranSubsector"; }
        }

        public override string XmlName => XmlNameStatic;

        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            if (node.Name == "addTimeValue")
            {
                // Any nonzero integer turns the time value on.
                _addTimeValue = XmlHelper.GetValue<int>(node) != 0;
            }
            else if (node.Name == "speed")
            {
                XmlHelper.InsertValueIntoList(node, _speed);
            }
            else if (node.Name == "popDenseElasticity")
            {
                XmlHelper.InsertValueIntoList(node, _popDenseElasticity);
            }
            else if (node.Name == "time-value-multiplier")
            {
                XmlHelper.InsertValueIntoList(node, _timeValueMult);
            }
            else
            {
                return false;
            }

            return true;
        }

        internal override void InitCalc(NationalAccount nationalAccount, Demographic demographic,
            MoreSectorInfo moreSectorInfo, int period)
        {
            // Guards the division by speed in GetTimeValue; the reset writes 1 back for this
            // period, so later calls for the same period find 1 and log nothing.
            if (_speed[period] <= 0.0)
            {
                _speed[period] = 1;
                var msg = $"Speed was zero or negative in subsector: {this._name} in region {this._regionName}. Reset to 1.";
                Logger.Default.Log(Logger.Level.Error, msg);
            }

            // Population is recorded before the base initialization runs.
            _population[period] = demographic.GetTotal(period);
            base.InitCalc(nationalAccount, demographic, moreSectorInfo, period);
        }

        public override double GetPrice(GDP gdp, int period)
        {
            // Without the flag the base price is returned and _timeValue isn't updated.
            return _addTimeValue ? GetGeneralizedPrice(gdp, period) : base.GetPrice(gdp, period);
        }

        private double GetGeneralizedPrice(GDP gdp, int period)
        {
            // Each call overwrites the stored time value for the period, so TimeValue shows the
            // value from the latest price calculation.
            _timeValue[period] = GetTimeValue(gdp, period);
            return base.GetPrice(gdp, period) + _timeValue[period];
        }

        /// <summary>
        /// Example: an approximate GDP per capita of 5 becomes 5000, a multiplier of 1 and the
        /// division by 2000 give 2.5, and a speed of 50 gives 0.05 per unit.
        /// </summary>
        private double GetTimeValue(GDP gdp, int period)
        {
            // gdpPerCap is in 75$/person
            var gdpPerCap = gdp.GetApproxGDPperCap(period) * 1000;
            // time value of in gdpPerCap/person/year
            var timeValue = gdpPerCap * _timeValueMult[period] / 2000;
            // divide by speed to get $/person-km
            timeValue /= _speed[period];
            return timeValue;
        }


        internal override void CompleteInit(Info sectorInfo, LandAllocator landAllocator,
            Marketplace marketplace)
        {
            base.CompleteInit(sectorInfo, landAllocator, marketplace);

            // Runs after base.CompleteInit and fills the missing periods of speed and of the
            // multiplier.
            SectorUtil.FillMissingPeriodVectorInterpolated(_speed);
            SectorUtil.FillMissingPeriodVectorInterpolated(_timeValueMult);
        }

        public override void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitSubsector(this, period);
            // Visitors get both the generic subsector calls and the transport-specific ones,
            // closed in reverse order around the technology containers.
            visitor.StartVisitTranSubsector(this, period);

            foreach (var container in _techContainers)
            {
                container.Accept(visitor, period);
            }

            visitor.EndVisitTranSubsector(this, period);
            visitor.EndVisitSubsector(this, period);
        }

        public PeriodVector<MyValue> Speed => _speed;
        public PeriodVector<MyValue> TimeValueMult => _timeValueMult;
        public PeriodVector<double> TimeValue => _timeValue;
        public bool AddTimeValue => _addTimeValue;
    }
}
