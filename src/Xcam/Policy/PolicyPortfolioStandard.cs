/*
 * Reads a portfolio standard policy from XML and turns it into a market in the marketplace,
 * addressed by the policy name and region. CompleteInit must follow parsing. It picks the market
 * type from the policy type, records the units and the policy type in the market info, and fixes
 * prices where a fixed tax is given. It then seeds each constrained period's supply or demand so
 * that it equals the constraint, marks those periods to solve and bounds their prices. InitCalc
 * and PostCalc do nothing.
 */
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Policy
{
    class PolicyPortfolioStandard : IParsable, INamed, IRoundTrippable
    {
        private string _name;

        /// <summary>
        /// Periods absent from the XML keep the -1.0 default; CompleteInit only acts on entries
        /// whose IsInited is true.
        /// </summary>
        private PeriodVector<MyValue> _constraint = new PeriodVector<MyValue>(-1.0); // Constraint is the supply or demand requirement in the market.
        private PeriodVector<MyValue> _fixedTax = new PeriodVector<MyValue>(-1.0); // Used with tax type policies to denote a fixed tax level not a matter of supply/demand.
        private PeriodVector<MyValue> _shareOfSectorOutput = new PeriodVector<MyValue>(-1.0);
        // minprice and max price are not scalars because they can vary over time.
        private PeriodVector<double> _minPrice = new PeriodVector<double>(0.0);
        /// <summary>
        /// Per-period price bounds passed to SectorUtil.SetSupplyBehaviorBounds; the defaults are 0
        /// and Util.LargeNumber.
        /// </summary>
        private PeriodVector<double> _maxPrice = new PeriodVector<double>(Util.LargeNumber);

        private string _market;
        private string _policyType;
        private string _priceUnits = "1975$/GJ";
        private string _outputUnits = "EJ_or_Share";

        /// <summary>
        /// When true, _shareOfSectorOutput replaces _constraint as the per-period target and the
        /// market info is flagged isShareBased.
        /// </summary>
        private bool _isShareBased;

        public static string XmlNameStatic { get { return "policy-portfolio-standard"; } }
        public string XmlName { get { return XmlNameStatic; } }
        public string Name { get { return _name; } }

        /// <summary>
        /// XML comments are skipped and unrecognised elements go to XmlHelper.ProcessUnknownNode; a
        /// repeated scalar element such as market overwrites the earlier value.
        /// </summary>
        public virtual void ParseXml(System.Xml.XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");

            foreach (System.Xml.XmlNode curr in aNode.ChildNodes)
            {
                if (curr.Name == "#comment")
                    continue;

                if (curr.Name == "market")
                {
                    _market = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "policyType")
                {
                    _policyType = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "isShareBased")
                {
                    _isShareBased = XmlHelper.GetValue<bool>(curr);
                }
                else if (curr.Name == "constraint")
                {
                    XmlHelper.InsertValueIntoList(curr, _constraint);
                }
                else if (curr.Name == "fixedTax")
                {
                    XmlHelper.InsertValueIntoList(curr, _fixedTax);
                }
                else if (curr.Name == "share-of-sector-output") 
                {
                    XmlHelper.InsertValueIntoList(curr, _shareOfSectorOutput);
                    // The range check reads the value separately; a share outside (0, 1] is logged
                    // as an error but stays stored.
                    double shareValue = XmlHelper.GetValue<double>(curr);
                    if (shareValue <= 0 || shareValue > 1)
                    {
                        Logger.Default.Log(Logger.Level.Error, "Output share for portfolio standard policy out of range (rate <= 0 or rate > 1).");
                    }
                }
                else if (curr.Name == "min-price")
                { 
                    XmlHelper.InsertValueIntoList<double>(curr, _minPrice);
                }
                else if (curr.Name == "max-price")
                { 
                    XmlHelper.InsertValueIntoList<double>(curr, _maxPrice);
                }
                else if (curr.Name == "price-unit")
                {
                    _priceUnits = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "output-unit")
                {
                    _outputUnits = XmlHelper.GetValue<string>(curr);
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
            return;
        }

        /// <summary>
        /// This method completes the construction of a fully initialized market.
        /// </summary>
        internal virtual void CompleteInit(string regionName, Marketplace marketplace)
        {
            var modelTime = Modeltime.Instance;

            // Any policyType other than tax or RES, including none, yields a subsidy market.
            MarketType mType = MarketType.Subsidy;
            if (_policyType == "tax")
            {
                mType = MarketType.Tax;
            }
            else if (_policyType == "RES")
            {
                mType = MarketType.Res;
            }
            else if (_policyType == "subsidy")
            {
                mType = MarketType.Subsidy;
            }
            marketplace.CreateMarket(regionName, _market, _name, mType);

            // The info is fetched for period 0 only.
            var marketInfo = marketplace.GetMarketInfo(_name, regionName, 0, true);
            marketInfo.SetString("price-unit", _priceUnits);
            marketInfo.SetString("output-unit", _outputUnits);
            marketInfo.SetString("policy-type", _policyType);

            // Every period starts unsolved, and a fixed tax only sets that period's price; a
            // period that also has a constraint is switched back to solving in the loop below.
            for (int per = 0; per < _fixedTax.Length; per++)
            {
                marketplace.UnsetMarketToSolve(_name, regionName, per);
                if (_fixedTax[per].IsInited)
                {
                    marketplace.SetPrice(_name, regionName, _fixedTax[per], per, true);
                }
            }

            var constraint = _constraint;
            if (_isShareBased)
            {
                constraint = _shareOfSectorOutput;
                marketInfo.SetBool("isShareBased", true);
            }

            // Starts at period 1, so a constraint given for period 0 is never applied.
            for (int i = 1; i < modelTime.MaxPeriod; i++)
            {
                if (constraint[i].IsInited)
                {
                    // Adding the constraint minus the current amount makes the total equal the
                    // constraint: a constraint of 5 with supply 2 adds 3.
                    double supply = marketplace.GetSupply(_name, regionName, i);
                    double demand = marketplace.GetDemand(_name, regionName, i);

                    if (_policyType == "tax")
                    {
                        // Use supply to ensure that market is greater than zero before we add anything.
                        marketplace.SetMarketToSolve(_name, regionName, i);
                        // Tax and RES markets carry the target on the supply side.
                        marketplace.AddToSupply(_name, regionName, new MyValue(constraint[i] - supply), i, false);
                    }
                    else if (_policyType == "RES")
                    {
                        // Use supply to ensure that market is greater than zero before we add anything.
                        marketplace.SetMarketToSolve(_name, regionName, i);
                        marketplace.AddToSupply(_name, regionName, new MyValue(constraint[i] - supply), i, false);
                    }
                    else
                    {
                        // Use demand to ensure that market is greater than zero before we add anything.
                        marketplace.SetMarketToSolve(_name, regionName, i);
                        // Subsidy and any other types carry the target on the demand side,
                        // adjusted against current demand.
                        marketplace.AddToDemand(_name, regionName, "PolicyPortfolioStandard", new MyValue(constraint[i] - demand), i, false);
                    }

                    // Set the supply behavior bounds here.
                    SectorUtil.SetSupplyBehaviorBounds(_name, regionName, _minPrice[i], _maxPrice[i], i, marketplace);
                }
            }
            return;
        }

        internal void PostCalc(string name, int period)
        {
            // nothing to do
        }

        internal void InitCalc(string name, int period)
        {

        }
    }
}
