/*
 * Connects a technology to a subsidy market named by this input's name. CompleteInit records a
 * dependency between the owning sector and that market and keeps the marketplace and sector name,
 * so it must run before prices or demands are used. The price is the negative of the market price.
 * Each demand set on the input is added to the market as supply, converted to a share of sector
 * demand when the market is share-based. Coefficients stay at 1 because SetCoefficient does
 * nothing.
 */
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class InputSubsidy : XcamInput
    {
        /// <summary>
        /// Coefficients start at 1.0. Physical demand is written only by SetPhysicalDemand, and
        /// GetPhysicalDemand asserts that it was written for the period.
        /// </summary>
        PeriodVector<MyValue>
            _adjustedCoefficients = new PeriodVector<MyValue>(1.0),
            _physicalDemand = new PeriodVector<MyValue>();

        /// <summary>
        /// The owning sector, whose demand is the denominator for share-based markets.
        /// </summary>
        string _sectorName;

        public static string XmlNameStatic => "input-subsidy";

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
            InputSubsidy clone = MemberwiseClone() as InputSubsidy;
            // The clone keeps the marketplace and sector name but gets fresh vectors, with
            // coefficients at 1.0 again and no demand recorded.
            clone._adjustedCoefficients = new PeriodVector<MyValue>(1.0);
            clone._physicalDemand = new PeriodVector<MyValue>();
            return clone;
        }

        public override double GetCalibrationQuantity(int period)
        {
            return -1; // subsidy has no calibration quantity
        }

        public override double GetCoefficient(int period)
        {
            Util.Assert(_adjustedCoefficients[period].IsInited);
            return _adjustedCoefficients[period];
        }

        public override void SetCoefficient(double coefficient, int period)
        {
            // no-op
        }

        public override double GetCO2EmissionsCoefficient(string ghgName, int period)
        {
            return 0; // subsidy does not produce any emissions
        }

        public override bool HasTypeFlag(InputType type)
        {
            return (type & InputType.Subsidy) != 0;
        }

        public override double GetPrice(string regionName, int period)
        {
            // Example: a market price of 5 gives a price of -5, which lowers the technology's
            // cost.
            return -_marketplace.GetPrice(_name, regionName, period);
        }

        public override void SetPrice(string regionName, double price, int period)
        {
            // No op, negative of market price always returned
        }

        public override double GetPhysicalDemand(int period)
        {
            Util.Assert(_physicalDemand[period].IsInited);
            return _physicalDemand[period];
        }

        public override double GetIncomeElasticity(int period)
        {
            return 0; // subsidy has no income elasticity
        }

        public override double GetPriceElasticity(int period)
        {
            return 0; // subsidy has no price elasticity
        }

        public override double GetTechChange(int period)
        {
            return 0; // subsidy has no tech change
        }

        /// <summary>
        /// When the market is share-based, the quantity is divided by total sector demand, so it is
        /// reported as a share. A zero sector demand gives a share of zero.
        /// </summary>
        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare,
            string regionName, int period)
        {
            Info marketInfo = _marketplace.GetMarketInfo(_name, regionName);
            if (marketInfo != null && marketInfo.HasValue("isShareBased") &&
                marketInfo.GetBool("isShareBased"))
            {
                double sectorDemand = _marketplace.GetDemand(_sectorName, regionName, period);
                // Example: a quantity of 30 with sector demand 200 becomes 0.15.
                physicalDemand = sectorDemand != 0 ? physicalDemand / sectorDemand : 0;
            }

            _physicalDemand[period] = physicalDemand;
            // The converted value is both stored and passed to the market, and it goes in as
            // supply, where the tax input adds to demand.
            _marketplace.AddToSupply(_name, regionName, _physicalDemand[period], period);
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
