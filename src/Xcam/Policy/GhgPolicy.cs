/*
 * Sets up a greenhouse-gas policy as a tax market in one region of the marketplace. A policy gets
 * its name, market region and per-period tax and constraint values from a constructor or from
 * ParseXml, and -1 marks a period with no value. CompleteInit must run after that. It creates the
 * market and fills gaps between known periods by linear interpolation. Then, for each period, it
 * either pins the price to the fixed tax or sets the market to solve toward the constraint.
 * IsApplicable picks the regions a policy covers, and Clone gives a copy with its own vectors.
 */
using System;
using System.Xml;

using Common;

using Xcam;
using Xcam.Containers;
using Xcam.Sectors;
using Xcam.Utils;
using Xcam.Markets;

namespace Xcam.Policy {
    class GhgPolicy : IParsable, INamed, IRoundTrippable {
        private string _name;
        private string _market;
        /// <summary>
        /// A period still at -1 after CompleteInit's interpolation counts as unconstrained, and the
        /// same holds for _fixedTax.
        /// </summary>
        private PeriodVector<double> _constraint = new PeriodVector<double>(-1);
        private PeriodVector<double> _fixedTax = new PeriodVector<double>(-1);

        public GhgPolicy(string name, string market) {
            _name = name;
            _market = market;
        }

        /// <summary>
        /// Stores the given vector reference itself, so the caller and this policy share it, and
        /// CompleteInit's interpolation writes into it.
        /// </summary>
        public GhgPolicy(string name, string market, PeriodVector<double> taxes) {
            _name = name;
            _market = market;
            _fixedTax = taxes;
        }

        #region IParsable Members

        public static string XmlNameStatic { get { return "ghgpolicy"; } }
        public string XmlName { get { return XmlNameStatic; } }

        /// <summary>
        /// The name attribute is read first. Comment nodes are skipped, and any child other than
        /// the three known names is passed to ProcessUnknownNode.
        /// </summary>
        public virtual void ParseXml(XmlNode aNode) {

            _name = XmlHelper.GetAttr<string>(aNode, "name");

            foreach (XmlNode node in aNode.ChildNodes) {
                if (node.Name == "#comment") {
                    continue;
                } else if (node.Name == "market") {
                    _market = XmlHelper.GetValue<string>(node);
                } else if (node.Name == "constraint") {
                    XmlHelper.InsertValueIntoList<double>(node, _constraint);
                } else if (node.Name == "fixedTax") {
                    XmlHelper.InsertValueIntoList<double>(node, _fixedTax);
                } else {
                    XmlHelper.ProcessUnknownNode(this, node.Name);
                }

            }
        }
        #endregion
        public string Name {
            get {
                return _name;
            }
        }

        public GhgPolicy() {

        }

        internal virtual void CompleteInit(string regionName, Marketplace marketplace) {
            var modeltime = Modeltime.Instance;
            marketplace.CreateMarket(regionName,_market, _name, MarketType.Tax);

            // The market is looked up by the policy name in the region it was created for; every
            // later marketplace call uses the same name and region pair.
            Info marketInfo = marketplace.GetMarketInfo(_name, regionName, 0, true);

            marketInfo.SetString("price-unit", "1990$/tC");
            marketInfo.SetString("output-unit", "MTC");
            // Fills each interior gap one period at a time. Period i is interpolated by year
            // between i-1 and the next period j that has a value, and once filled it serves as i-1
            // for the next step. With values 10, -1, -1, 40 and years 2005, 2010, 2015, 2020,
            // period 1 becomes 20 and then period 2 becomes 30.
            for (int i = 1; i < modeltime.MaxPeriod; i++) {
                if (_fixedTax[i] == -1 && _fixedTax[i-1] != -1) {
                    int j = i + 1;
                    for (; j < modeltime.MaxPeriod && _fixedTax[j] == -1; j++) {
                        ;
                    }

                    // When no later period has a value, the gap stays -1, so trailing periods keep
                    // no tax.
                    if (j < modeltime.MaxPeriod) {

                        _fixedTax[i] = Util.LinearInterpolateY(modeltime.PeriodToYear(i),
                                                               modeltime.PeriodToYear(i - 1),
                                                               modeltime.PeriodToYear(j),
                                                               _fixedTax[i - 1],
                                                               _fixedTax[j]);
                    }
                } if(_constraint[i] == -1 && _constraint[i-1] != -1) {
                    // The constraint is filled the same way, independently of whether the tax was
                    // filled in this period.
                    int j = i + 1;
                    for (; j < modeltime.MaxPeriod && _constraint[j] == -1; j++) {
                        ;
                    }

                    if (j < modeltime.MaxPeriod) {

                        _constraint[i] = Util.LinearInterpolateY(modeltime.PeriodToYear(i),
                                                               modeltime.PeriodToYear(i - 1),
                                                               modeltime.PeriodToYear(j),
                                                               _constraint[i - 1],
                                                               _constraint[j]);
                    }


                }
            }

            // A fixed tax wins over a constraint in the same period, and its price is pinned
            // rather than solved. Otherwise adding constraint minus current supply brings supply
            // up to the constraint; for example, 100 with a supply of 30 adds 70.
            for (int period = 0; period < modeltime.MaxPeriod; period++) {
                if (_fixedTax[period] != -1) {
                    marketplace.UnsetMarketToSolve(_name, regionName, period);
                    marketplace.SetPrice(_name, regionName, _fixedTax[period], period, true);
                } else if (_constraint[period] != -1) {
                    marketplace.SetMarketToSolve(_name, regionName, period);
                    MyValue constraint = new MyValue(_constraint[period] - marketplace.GetSupply(_name, regionName, period));
                    marketplace.AddToSupply(_name, regionName, constraint, period, false);
                }

                // These bounds are set for every period, including periods with neither a tax nor
                // a constraint.
                SectorUtil.SetSupplyBehaviorBounds(_name, regionName, 0, Util.LargeNumber, period, marketplace);
            }
        }
        /// <summary>
        /// A market of "global" applies to every region; otherwise the policy applies only to the
        /// region whose name equals the market.
        /// </summary>
        internal bool IsApplicable(string regionName) {
            return _market == "global" || _market == regionName;
        }

        internal GhgPolicy Clone() {
            // MemberwiseClone shares reference fields, so both vectors are replaced with their own
            // Clone results before the copy is returned.
            GhgPolicy newPolicy = MemberwiseClone() as GhgPolicy;

            newPolicy._constraint = _constraint.Clone();
            newPolicy._fixedTax = _fixedTax.Clone();
            return newPolicy;
        }

        public PeriodVector<double> Constraints { get { return _constraint; } }
    }
}
