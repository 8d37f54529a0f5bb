/*
 * Turns a base-year energy service into a demand for each period and posts it to the marketplace.
 * Parsing collects base service, per-period price and income elasticities, an optional
 * final-energy consumer and a choice of demand function. CompleteInit then fills in the defaults
 * and the missing elasticities. For each period, SetFinalDemand copies base service in calibration
 * periods. After them, it scales the previous period's pre-technology-change demand by a price and
 * income multiplier and divides by the consumer's cumulative efficiency gain. The result goes to
 * the market named after this demand, and to its final-energy market when a consumer exists.
 */
using Common;
using System;
using System.Xml;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    public class EnergyFinalDemand : FinalDemand
    {
        private string _name;
        /// <summary>
        /// Base service by period, which is read as the demand in every calibration period.
        /// </summary>
        private Common.PeriodVector<double> _baseService = new PeriodVector<double>();
        private PeriodVector<MyValue> _priceElasticity = new PeriodVector<MyValue>();
        private PeriodVector<MyValue> _incomeElasticity = new PeriodVector<MyValue>();
        /// <summary>
        /// Demand posted to the market: the pre-technology-change demand divided by the consumer's
        /// cumulative technology change, when there is a consumer.
        /// </summary>
        private PeriodVector<double> _serviceDemands = new PeriodVector<double>();
        /// <summary>
        /// Demand before efficiency gains. Each later period grows from this vector rather than
        /// from _serviceDemands, so the technology change is not compounded twice.
        /// </summary>
        private PeriodVector<double> _preTechChangeServiceDemand = new PeriodVector<double>();
        /// <summary>
        /// Optional; when it is null, no technology change is applied and no final-energy market
        /// demand is added.
        /// </summary>
        private FinalEnergyConsumer _finalEnergyConsumer;
        /// <summary>
        /// Chosen in ParseDerivedClassXml, or defaulted to TotalGDPDemandFunction in CompleteInit.
        /// </summary>
        private IDemandFunction _demandFunction;

        public EnergyFinalDemand()
        {
        }

        public static string XmlNameStatic
        {
            get { return "energy-final-demand"; }
        }

        public override string Name
        {
            get { return _name; }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", GetType().Name, _name);
        }

        /// <summary>
        /// Period vectors and owned objects are cloned so that a copy can be solved without
        /// changing the original; a null consumer or demand function stays null in the copy.
        /// </summary>
        internal override FinalDemand Clone()
        {
            var clone = this.MemberwiseClone() as EnergyFinalDemand;
            clone._baseService = this._baseService.Clone();
            clone._priceElasticity = this._priceElasticity.Clone();
            clone._incomeElasticity = this._incomeElasticity.Clone();
            clone._serviceDemands = this._serviceDemands.Clone();
            clone._preTechChangeServiceDemand =this._preTechChangeServiceDemand.Clone();
            clone._finalEnergyConsumer = this._finalEnergyConsumer != null ? this._finalEnergyConsumer.Clone() : null;
            clone._demandFunction = this._demandFunction != null ? this._demandFunction.Clone() : null;
            return clone;
        }

        public override void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string> (aNode, "name");
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == "base-service")
                {
                    // A year of 0 stores the value straight into period 0; other years are handed
                    // to XmlHelper.InsertValueIntoList.
                    if (XmlHelper.GetAttr<int>(node, "year") == 0)
                    {
                        _baseService[0] = XmlHelper.GetValue<double>(node);
                    }
                    else
                    {
                        XmlHelper.InsertValueIntoList<double>(node, _baseService);
                    }
                }
                else if (node.Name == "price-elasticity")
                {
                    XmlHelper.InsertValueIntoList(node, _priceElasticity);
                }
                else if (node.Name == "income-elasticity")
                {
                    XmlHelper.InsertValueIntoList(node, _incomeElasticity);
                }
                else if (node.Name == FinalEnergyConsumer.XmlNameStatic)
                {
                    // _name is already set from the attribute above, so the consumer's
                    // final-energy market name is built from it before the node's contents are
                    // parsed.
                    _finalEnergyConsumer = new FinalEnergyConsumer(_name);
                    XmlHelper.ParseSingleNode<FinalEnergyConsumer>(node, ref _finalEnergyConsumer, "name");
                }
                else if (!this.ParseDerivedClassXml(node))
                {
                    XmlHelper.ProcessUnknownNode(this, node.Name);
                }
            }
        }

        /// <summary>
        /// Hook for extra child nodes, which subclasses can override. It returns true when it
        /// consumed the node, so ParseXml skips unknown-node handling.
        /// </summary>
        protected virtual bool ParseDerivedClassXml(XmlNode node)
        {
            if (node.Name == "perCapitaBased")
            {
                if (XmlHelper.GetValue<bool>(node))
                {
                    // true selects the per-capita demand function and false the total-GDP one;
                    // without this node CompleteInit picks total GDP.
                    _demandFunction = new PerCapitaGDPDemandFunction();
                }
                else
                {
                    _demandFunction = new TotalGDPDemandFunction();
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        internal override void CompleteInit(string regionName, Info regionInfo, Marketplace marketplace)
        {
            if (this._demandFunction == null)
            {
                this._demandFunction = new TotalGDPDemandFunction();
            }

            // A negative period-0 base service is logged and replaced by 1.0 in both vectors, so
            // later periods still have a positive base to scale.
            if (_baseService[0] < 0)
            {
                string message = string.Format("Zero base service for demand sector {0} in region {1}.",
                    _name, regionName);
                Logger.Default.Log(Logger.Level.Debug, message);
                _baseService[0] = 1.0;
                _preTechChangeServiceDemand[0] = 1.0;
            }
            else
            {
                _preTechChangeServiceDemand[0] = _baseService[0];
            }

            var modeltime = Modeltime.Instance;
            // Fills each missing elasticity after calibration with the next period that has one,
            // or else with the previous period. For example, with calibration ending at 3, a
            // maximum period of 10 and a value given only for period 6, periods 4 and 5 copy 6,
            // and 7 to 9 each copy their predecessor, which carries 6's value forward.
            for (int period = modeltime.FinalCalibrationPeriod + 1; period < modeltime.MaxPeriod; ++period)
            {
                if (!this._incomeElasticity[period].IsInited)
                {
                    int nextInitedPeriod = period + 1;
                    while (nextInitedPeriod < modeltime.MaxPeriod && !this._incomeElasticity[nextInitedPeriod].IsInited)
                    {
                        ++nextInitedPeriod;
                    }

                    if (nextInitedPeriod == modeltime.MaxPeriod)
                    {
                        // no initialized value found.
                        nextInitedPeriod = period - 1;
                    }

                    this._incomeElasticity[period] = this._incomeElasticity[nextInitedPeriod];
                }

                if (!this._priceElasticity[period].IsInited)
                {
                    int nextInitedPeriod = period + 1;
                    while (nextInitedPeriod < modeltime.MaxPeriod && !this._priceElasticity[nextInitedPeriod].IsInited)
                    {
                        ++nextInitedPeriod;
                    }

                    if (nextInitedPeriod == modeltime.MaxPeriod)
                    {
                        // no initialized value found.
                        nextInitedPeriod = period - 1;
                    }

                    this._priceElasticity[period] = this._priceElasticity[nextInitedPeriod];
                }
            }

            // The consumer creates its final-energy market here and seeds it, so this has to run
            // before any period's SetFinalDemand.
            if (_finalEnergyConsumer != null)
            {
                _finalEnergyConsumer.CompleteInit(regionName, _name, marketplace);
            }
        }

        internal override void InitCalc(string regionName, GDP gdp, Demographic demographic, int period)
        {
        }

        internal override void SetFinalDemand(string regionName, Demographic demographic, GDP gdp, int period, Marketplace marketplace)
        {
            CalcFinalDemand(regionName, demographic, gdp, period, marketplace);
            // The same period's service demand is added to the demand of the market named after
            // this final demand.
            marketplace.AddToDemand(_name, regionName, "", (MyValue)_serviceDemands[period], period, true);
            // The final-energy market, whose supply is the calibrated final energy, takes the
            // demand as its demand.
            if (_finalEnergyConsumer != null)
            {
                marketplace.AddToDemand(SectorUtil.CreateTFEMarketName(_name), regionName, "", (MyValue)_serviceDemands[period], period, true);
            }
        }

        private double CalcFinalDemand(string regionName, Demographic demographic, GDP gdp, int period, Marketplace marketplace)
        {
            // Calibration periods take the base service directly, with no elasticity or technology
            // change applied.
            if (period <= Modeltime.Instance.FinalCalibrationPeriod)
            {
                _serviceDemands[period] = _baseService[period];
                this._preTechChangeServiceDemand[period] = _baseService[period];
                return _serviceDemands[period];
            }

            if (_finalEnergyConsumer != null)
            {
                // This refreshes the current period's AEEI from the final-energy market price
                // before CalcTechChange reads it below.
                _finalEnergyConsumer.UpdateAEEI(regionName, period, marketplace);
            }

            // For example, a previous pre-change demand of 100 and a scaler of 1.1 give 110. A
            // non-positive previous demand gives 0, and that then stays 0 in every later period.
            _serviceDemands[period] = _preTechChangeServiceDemand[period - 1] > 0 ?
                _preTechChangeServiceDemand[period - 1] * CalcMacroScaler(regionName, demographic, gdp, period, marketplace) : 0;
            Util.Assert(_serviceDemands[period] >= 0);
            _preTechChangeServiceDemand[period] = _serviceDemands[period];
            if (_finalEnergyConsumer != null)
            {
                // Continuing the example, a cumulative technology change of 1.05 turns 110 into
                // about 104.76 service demand.
                _serviceDemands[period] /= _finalEnergyConsumer.CalcTechChange(period);
            }

            return _serviceDemands[period];
        }

        private double CalcMacroScaler(string regionName, Demographic demographic, GDP gdp, int period, Marketplace marketplace)
        {
            // The price ratio compares this period with the previous one; period 0 compares with
            // itself.
            int priceIndex = 0;
            if (period > 0)
            {
                priceIndex = period - 1;
            }

            double priceRatio = SectorUtil.CalcPriceRatio(regionName, _name, priceIndex, period, marketplace);
            
            // A ratio that is not a valid number is treated as no price change.
            if (!Util.IsValidNumber(priceRatio))
            {
                priceRatio = 1.0;
            }

            // Ratios below SectorUtil.DemandPriceThreshold are clamped before the elasticity is
            // applied. When clamping happened and the elasticity is non-zero,
            // SectorUtil.AdjustDemandForNegativePrice then gets the unclamped ratio.
            double adjustedPriceRatio = Math.Max(priceRatio, SectorUtil.DemandPriceThreshold);
            double result = _demandFunction.CalcDemand(demographic, gdp, (double)this._priceElasticity[period], 
                (double)this._incomeElasticity[period], adjustedPriceRatio, period);
            if (priceRatio < adjustedPriceRatio && (double)this._priceElasticity[period] != 0)
            {
                result = SectorUtil.AdjustDemandForNegativePrice(result, priceRatio);
            }

            return result;
        }

        /// <summary>
        /// The visitor sees this demand through paired start and end calls, general before
        /// specific, and the consumer is not visited.
        /// </summary>
        public override void Accept(IVisitor visitor, int period)
        {
            // visit this without visiting sub nodes
            visitor.StartVisitFinalDemand(this, period);
            visitor.StartVisitEnergyFinalDemand(this, period);
            visitor.EndVisitEnergyFinalDemand(this, period);
            visitor.EndVisitFinalDemand(this, period);
        }

        internal override double GetWeightedEnergyPrice(string regionName, int period, Marketplace marketplace)
        {
            // Demands without a consumer add nothing to the weighted price.
            if (_finalEnergyConsumer == null)
            {
                return 0;
            }

            double price = marketplace.GetPrice(_name, regionName, period, true);
            Util.Assert(price != Marketplace.NoMarketPrice);

            // The current period's price is weighted by the period-0 service demand.
            return price * _serviceDemands[0];
        }

        /// <summary>
        /// Calculate demand given the ratio of the current price to previous price ( priceRatio ).
        /// </summary>
        /// <param name="pop">Population</param>
        /// <param name="prevPop">Population of the previous time step.</param>
        /// <param name="gdp">GDP in this time step.</param>
        /// <param name="prevGdp">GDP of the previous time step.</param>
        public double TryCalcDemand(string regionName, double pop, double prevPop, double gdp, double prevGdp, 
            double priceElasticity, double incomeElasticity, int period, Marketplace marketplace)
        {
            // Same price handling as CalcMacroScaler, but population, GDP and elasticities come
            // from the caller. It reads period − 1, so period must be at least 1.
            double priceRatio = SectorUtil.CalcPriceRatio(regionName, _name, period - 1, period, marketplace);
            if (!Util.IsValidNumber(priceRatio))
            {
                priceRatio = 1.0;
            }

            double adjustedPriceRatio = Math.Max(priceRatio, SectorUtil.DemandPriceThreshold);
            double unscaledDemand = _demandFunction.CalcDemand(pop, prevPop, gdp, prevGdp, priceElasticity, incomeElasticity, adjustedPriceRatio, period);

            // The negative-price check uses the stored price elasticity for the period, not the
            // priceElasticity argument.
            if (priceRatio < adjustedPriceRatio && (double)this._priceElasticity[period] != 0)
            {
                unscaledDemand = SectorUtil.AdjustDemandForNegativePrice(unscaledDemand, priceRatio);
            }

            // Scales by the previous pre-change demand without dividing by technology change, and
            // stores nothing.
            return this._preTechChangeServiceDemand[period - 1] * unscaledDemand;
        }

        /// <summary>
        /// These properties return the live vectors, so changes made through them alter this
        /// object.
        /// </summary>
        public PeriodVector<double> BaseService
        {
            get { return this._baseService; }
        }

        public PeriodVector<double> ServiceDemands
        {
            get { return this._serviceDemands; }
        }

        public PeriodVector<MyValue> PriceElasticity
        {
            get { return this._priceElasticity; }
        }

        public PeriodVector<MyValue> IncomeElasticity
        {
            get { return this._incomeElasticity; }
        }

        public PeriodVector<double> PreTechChangeServiceDemand
        {
            get { return this._preTechChangeServiceDemand; }
        }

        public FinalEnergyConsumer Consumer
        {
            get { return this._finalEnergyConsumer; }
        }

        public IDemandFunction DemandFunction
        {
            get { return this._demandFunction; }
        }
    }
}
