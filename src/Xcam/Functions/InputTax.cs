/*
 * Connects a technology to a tax market named by this input's name. CompleteInit records a
 * dependency between the owning sector and that market and keeps the marketplace and sector name,
 * so it must run before prices or demands are used. The price is the market price itself. Each
 * demand set on the input is added to the market's demand under the label InputTax, converted to a
 * share of sector demand when the market is share-based. Coefficients stay at 1 because
 * SetCoefficient does nothing.
 */
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class InputTax : XcamInput
    {
        /// <summary>
        /// Physical demand is written only by SetPhysicalDemand, and GetPhysicalDemand asserts that
        /// it was written for the period.
        /// </summary>
        PeriodVector<MyValue>
            _adjustedCoefficients = new PeriodVector<MyValue>(),
            _physicalDemand = new PeriodVector<MyValue>();

        /// <summary>
        /// The owning sector, whose demand is the denominator for share-based markets.
        /// </summary>
        string _sectorName;

        public InputTax()
        {
            // Filling every period with 1 lets GetCoefficient's assertion pass even before
            // InitCalc runs.
            _adjustedCoefficients.Assign(1.0f);
        }

        public static string XmlNameStatic => "input-tax";

        public override string XmlName => XmlNameStatic;

        public override string XmlReportingName => XmlNameStatic;

        public override void ParseXml(XmlNode aNode)
        {
            // Only the name attribute is read; every child element is passed to
            // ProcessUnknownNode.
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == "#text")
                    continue;
                XmlHelper.ProcessUnknownNode(this, node.Name);
            }
        }

        public override void CompleteInit(string regionName, string sectorName, string subsectorName, string techName,
            Info techInfo, Marketplace marketplace)
        {
            marketplace.DependencyFinder.AddDependency(sectorName, regionName, _name, regionName);
            _sectorName = sectorName; // save for later
            _marketplace = marketplace; // save for serving expected price later
        }

        public override void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade,
            Info techInfo, int period)
        {
            _adjustedCoefficients[period] = 1f;
        }

        public override IInput Clone()
        {
            InputTax clone = MemberwiseClone() as InputTax;
            // A fresh coefficient vector is refilled with 1 as in the constructor, and demand
            // starts empty; the marketplace and sector name carry over from the original.
            clone._adjustedCoefficients = new PeriodVector<MyValue>();
            clone._adjustedCoefficients.Assign(1.0f);
            clone._physicalDemand = new PeriodVector<MyValue>();
            return clone;
        }

        public override double GetCalibrationQuantity(int period)
        {
            return -1; // tax has no calibration quantity
        }

        public override double GetCoefficient(int period)
        {
            Util.Assert(_adjustedCoefficients[period].IsInited);
            return _adjustedCoefficients[period];
        }

        public override double GetCO2EmissionsCoefficient(string ghgName, int period)
        {
            return 0; // tax does not produce any emissions
        }

        public override bool HasTypeFlag(InputType type)
        {
            return (type & InputType.Tax) != 0;
        }

        public override void SetCoefficient(double coefficient, int period)
        {
            // no-op
        }

        public override double GetPrice(string regionName, int period)
        {
            // Unlike the subsidy input, the market price is passed through without a sign change.
            return _marketplace.GetPrice(_name, regionName, period);
        }

        public override void SetPrice(string regionName, double price, int period)
        {
            // No op, marketplace price always returned
        }

        public override double GetPhysicalDemand(int period)
        {
            Util.Assert(_physicalDemand[period].IsInited);
            return _physicalDemand[period];
        }

        public override double GetIncomeElasticity(int period)
        {
            return 0; // tax has no income elasticity
        }

        public override double GetPriceElasticity(int period)
        {
            return 0; // tax has no price elasticity
        }

        public override double GetTechChange(int period)
        {
            return 0; // tax has no tech change
        }

        /// <summary>
        /// A share-based market gets the quantity as a fraction of sector demand; a sector demand
        /// of zero gives a share of zero.
        /// </summary>
        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare,
            string regionName, int period)
        {
            Info marketInfo = _marketplace.GetMarketInfo(_name, regionName);
            if (marketInfo != null && marketInfo.HasValue("isShareBased") &&
                marketInfo.GetBool("isShareBased"))
            {
                double sectorDemand = _marketplace.GetDemand(_sectorName, regionName, period);
                // Example: a quantity of 12 with sector demand 48 becomes 0.25.
                physicalDemand = sectorDemand != 0 ? physicalDemand / sectorDemand : 0;
            }

            _physicalDemand[period] = physicalDemand;
            // The converted value is stored and added to the tax market's demand, the counterpart
            // of the subsidy input adding to supply.
            _marketplace.AddToDemand(_name, regionName, "InputTax", _physicalDemand[period], period);
        }

        public override void CopyParam(IInput input, int period)
        {
            input.CopyParamsInto(this, period);
        }

        public override double GetCarbonContent(int period)
        {
            return 0;
        }

        public override List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit)
        {
            return new List<ParameterDef>();
        }
    }
}
