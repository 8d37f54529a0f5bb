/*
 * Holds the building level of a building technology: floor space per period, shell and price data,
 * and the service inputs nested under it. ParseXml fills these from XML. CompleteInit then sets up
 * the internal-gains trial market, resolves the production function by name, initializes the
 * children sorted by name and fills gaps in the period vectors. Each period, InitCalc reads
 * subregional population and income and rebuilds the child cache. The coefficient, cost and demand
 * methods forward to every child and call the function with that cache and this node as parent,
 * and the function calls back for internal gains, building size and income.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class BuildingNodeInput : INestedInput
    {
        /// <summary>
        /// Market whose trial supply gives the building's internal gains; stays empty unless the
        /// XML sets it, and is passed to both CreateTrialSupplyMarket and GetTrialSupply.
        /// </summary>
        private string _internalGainsMarketname = "";
        /// <summary>
        /// Children from XML, either BuildingServiceInput or ThermalBuildingServiceInput elements,
        /// each parsed through ParseContainerNode keyed on their "name" attribute.
        /// </summary>
        private List<INestedInput> _nestedInputs = new List<INestedInput>();
        /// <summary>
        /// Floor space per period; XML values hold through the final calibration period, and later
        /// periods are written by SetPhysicalDemand.
        /// </summary>
        private PeriodVector<MyValue> _buildingSizes = new PeriodVector<MyValue>();
        /// <summary>
        /// Read back as the price elasticity by GetPriceElasticity.
        /// </summary>
        private PeriodVector<MyValue> _priceExponents = new PeriodVector<MyValue>();
        private PeriodVector<MyValue> _shellConductance = new PeriodVector<MyValue>();
        private PeriodVector<MyValue> _floorToSurfaceRatio = new PeriodVector<MyValue>();
        /// <summary>
        /// Records the last value GetInternalGains read from the market, so PresentDataTable can
        /// show it.
        /// </summary>
        private PeriodVector<double> _internalGainsTrialSupply = new PeriodVector<double>(0.001); // not part of state
        /// <summary>
        /// Price paid per period; SetPrice, SetPricePaid and CalcLevelizedCost all write here, and
        /// GetPrice, GetPricePaid and GetLevelizedCost read it.
        /// </summary>
        private PeriodVector<double> _prices = new PeriodVector<double>();

        /// <summary>
        /// Internal gains divided by building size, refreshed on each GetInternalGains call.
        /// </summary>
        private PeriodVector<double> _internalGainsPerSquareMeter = new PeriodVector<double>();
        /// <summary>
        /// Same children as _nestedInputs, typed as the IInput list the function takes; InitCalc
        /// rebuilds it each period.
        /// </summary>
        private List<IInput> _childInputsCache = new List<IInput>();
        private string _name;
        private string _functionType;
        private string _internalGainsUnit;
        /// <summary>
        /// Resolved from _functionType in CompleteInit; InitCalc asserts it is set.
        /// </summary>
        private IFunction _function;
        private SatiationDemandFunction _satiationDemandFunction;
        /// <summary>
        /// Copied from the technology info in InitCalc and exposed through SubregionalPopulation
        /// and SubregionalIncome.
        /// </summary>
        private double _currentSubregionalPopulation;
        private double _currentSubregionalIncome;

        public static string XmlNameStatic { get { return "building-node-input"; } }
        public string Name { get { return _name; } }
        public string XmlReportingName { get { return XmlNameStatic; } }
        protected Marketplace _marketplace;

        public virtual string GetMarketName(string regionName) {
            return regionName;
        }

        /// <summary>
        /// Each known child element adds a nested input, sets a string or inserts a per-period
        /// value. Any other element name goes to ProcessUnknownNode.
        /// </summary>
        public virtual void ParseXml(XmlNode aNode) {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode curr in aNode.ChildNodes) {
                if (curr.Name == BuildingServiceInput.XmlNameStatic) {
                    XmlHelper.ParseContainerNode<INestedInput, BuildingServiceInput>(curr, _nestedInputs, "name");
                }
                else if (curr.Name == ThermalBuildingServiceInput.XmlNameStatic) {
                    XmlHelper.ParseContainerNode<INestedInput, ThermalBuildingServiceInput>(curr, _nestedInputs, "name");
                }
                else if (curr.Name == "prodDmdFnType") {
                    _functionType = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "base-building-size") {
                    XmlHelper.InsertValueIntoList(curr, _buildingSizes);
                }
                else if (curr.Name == "price-exponent") {
                    XmlHelper.InsertValueIntoList(curr, _priceExponents);
                }
                else if (curr.Name == "shell-conductance") {
                    XmlHelper.InsertValueIntoList(curr, _shellConductance);
                }
                else if (curr.Name == "floor-to-surface-ratio") {
                    XmlHelper.InsertValueIntoList(curr, _floorToSurfaceRatio);
                }
                else if (curr.Name == "internal-gains-market-name") {
                    _internalGainsMarketname = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "internal-gains-unit") {
                    _internalGainsUnit = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == SatiationDemandFunction.XmlNameStatic) {
                    XmlHelper.ParseSingleNode<SatiationDemandFunction>(curr, ref _satiationDemandFunction, "name");
                }
                else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        public double GetCalibrationQuantity(int period) {
            return 0;
        }

        /// <summary>
        /// The marketplace is stored first because GetInternalGains later reads trial supply
        /// through it.
        /// </summary>
        public virtual void CompleteInit(string regionName, string sectorName, string subsectorName, string techName, Info techInfo, Marketplace marketplace) {
            _marketplace = marketplace;
            Info internalGainsInfo = new Info(techInfo, _internalGainsMarketname);
            internalGainsInfo.SetString("output-unit", _internalGainsUnit); // in case no market exists
            // The dependency of the technology on the trial market is registered only when the
            // call returns true.
            if (SectorUtil.CreateTrialSupplyMarket(regionName, _internalGainsMarketname, internalGainsInfo, "", marketplace)) {
                string trialName = SectorUtil.GetTrialMarketName(_internalGainsMarketname);
                marketplace.DependencyFinder.AddDependency(techName, regionName, trialName, regionName, true);
            }

            // With no prodDmdFnType in the XML, _function stays null and the assertion in InitCalc
            // fails.
            if (!string.IsNullOrEmpty(_functionType)) {
                _function = FunctionManager.GetFunction(_functionType);
            }

            // Sorting by name fixes the child order, and so the cache order, whatever order the
            // XML used.
            _nestedInputs.Sort(new NameComparer());
            foreach (INestedInput curr in _nestedInputs) {
                curr.CompleteInit(regionName, sectorName, subsectorName, techName, techInfo, marketplace);
            }

            // Price exponents are filled with the next-available helper, while the other three
            // vectors are interpolated.
            SectorUtil.FillMissingPeriodVectorInterpolated(_buildingSizes);
            SectorUtil.FillMissingPeriodVectorNextAvailable(_priceExponents);
            SectorUtil.FillMissingPeriodVectorInterpolated(_shellConductance);
            SectorUtil.FillMissingPeriodVectorInterpolated(_floorToSurfaceRatio);
        }

        /// <summary>
        /// The children are cloned and the per-period vectors copied, so the clone and the
        /// original do not change each other. The satiation function is shared.
        /// </summary>
        public virtual IInput Clone() {
            var clone = MemberwiseClone() as BuildingNodeInput;
            clone._nestedInputs = new List<INestedInput>();
            foreach (INestedInput curr in _nestedInputs) {
                clone._nestedInputs.Add(curr.Clone() as INestedInput);
            }
            // The cache is emptied rather than copied because it pointed at the original's
            // children; InitCalc refills it from the cloned list.
            clone._childInputsCache = new List<IInput>();
            clone._buildingSizes = _buildingSizes.Clone();
            clone._priceExponents = _priceExponents.Clone();
            clone._shellConductance = _shellConductance.Clone();
            clone._floorToSurfaceRatio = _floorToSurfaceRatio.Clone();
            clone._internalGainsTrialSupply = _internalGainsTrialSupply.Clone();
            clone._prices = _prices.Clone();
            clone._internalGainsPerSquareMeter = _internalGainsPerSquareMeter.Clone();
            return clone;
        }

        public virtual void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade, Info techInfo, int period) {
            // Requires CompleteInit to have resolved the function before any period is calculated.
            Util.Assert(_functionType != null && _function != null);
            _currentSubregionalPopulation = techInfo.GetDouble("subregional-population", true);
            _currentSubregionalIncome = techInfo.GetDouble("subregional-income", true);

            // Clearing and refilling after each child's InitCalc keeps the cache in step with
            // _nestedInputs; without the clear it would grow by one copy of every child per
            // period.
            _childInputsCache.Clear();
            foreach (INestedInput curr in _nestedInputs) {
                curr.InitCalc(regionName, sectorName, isNewInvestmentPeriod, isTrade, techInfo, period);
                _childInputsCache.Add(curr);
            }
        }

        public double GetCoefficient(int period) {
            return 0;
        }

        public double GetCO2EmissionsCoefficient(string ghgName, int period) {
            return 0;
        }

        public bool HasTypeFlag(InputType type) {
            return false;
        }

        public void SetCoefficient(double coefficient, int period) {
        }

        /// <summary>
        /// The region is ignored; price is kept per period only.
        /// </summary>
        public double GetPrice(string regionName, int period) {
            return _prices[period];
        }

        public void SetPrice(string regionName, double price, int period) {
            _prices[period] = price;
        }

        public void Initialize() {
        }

        /// <summary>
        /// BuildingServiceFunction treats this as the floor area that turns per-area service into
        /// total service.
        /// </summary>
        public virtual double GetPhysicalDemand(int period) {
            return _buildingSizes[period];
        }

        public virtual PeriodVector<MyValue> PhysicalDemands { get { return _buildingSizes; } }
        
        public void Accept(IVisitor visitor, int period) {
            visitor.StartVisitBuildingNodeInput(this, period);
            foreach (INestedInput curr in _nestedInputs) {
                curr.Accept(visitor, period);
            }
            visitor.EndVisitBuildingNodeInput(this, period);
        }

        /// <summary>
        /// Income elasticity is fixed at 1; price elasticity comes from the price-exponent vector.
        /// </summary>
        public virtual double GetIncomeElasticity(int period) {
            return 1;
        }
        
        public virtual double GetPriceElasticity(int period) {
            return _priceExponents[period];
        }
        
        public virtual double GetTechChange(int period) {
            return 0; // currently not supported 
        }

        /// <summary>
        /// Writes only after the final calibration period, so calibrated building sizes from XML
        /// are kept. The shares and the region are ignored.
        /// </summary>
        public virtual void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName,  
                                              int period) {
            if (period > Modeltime.Instance.FinalCalibrationPeriod) {
                _buildingSizes[period] = physicalDemand;
            }
        }

        public virtual void ResetCalcLevelizedCostFlag() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Children are updated before the function reads their prices paid from the cache, and the
        /// function's sum becomes this node's price for the period.
        /// </summary>
        public virtual void CalcLevelizedCost(string regionName, string sectorName, int period, double alphaZero) {
            foreach (INestedInput input in _nestedInputs) {
                input.CalcLevelizedCost(regionName, sectorName, period, alphaZero);
            }

            double pricePaid = _function.CalcLevelizedCost(_childInputsCache, regionName, sectorName, period, alphaZero, 0, this);
            SetPricePaid(pricePaid, period);
        }

        void SetPricePaid(double pricePaid, int period) {
            _prices[period] = pricePaid;
        }

        /// <summary>
        /// Children go first, then the function calibrates each child's coefficient from its base
        /// service and this building size.
        /// </summary>
        public virtual void CalcCoefficient(string regionName, string sectorName, int period) {
            foreach (INestedInput input in _nestedInputs) {
                input.CalcCoefficient(regionName, sectorName, period);
            }
            _function.CalcCoefficient(_childInputsCache, 0, regionName, sectorName, period, 0, 0, 0, this);
        }

        public virtual void CalcPricePaid(string regionName, string sectorName, MoreSectorInfo moreSectorInfo, 
            List<Emission> ghgs, ICaptureComponent sequestrationDevice, int lifetimeYears, int period) {
            throw new NotImplementedException();
        }

        public double SubregionalIncome { get { return _currentSubregionalIncome; } }

        public virtual double GetPricePaid(string regionName, int period) {
            return _prices[period];
        }

        public virtual double CalcInputDemand(string regionName, string sectorName,
                                              int period, double physicalOutput, double utilityParameterA, double alphaZero) {
            // The function computes the total over all services and itself sets each child's
            // physical demand before the children are called below; the function's total is what
            // is returned.
            double demand = _function.CalcDemand(_childInputsCache, physicalOutput, regionName, sectorName, 1, 1, 1, period, utilityParameterA, alphaZero, 0, 0, this);
            foreach (INestedInput input in _nestedInputs) {
                input.CalcInputDemand(regionName, sectorName, period, input.GetPhysicalDemand(period), utilityParameterA, alphaZero); // technically this doesn't come into play as the sectors don't do valuations
            }
            return demand;
        }

        public SatiationDemandFunction SatiationDemandFunction { get { return _satiationDemandFunction; } }

        public double SubregionalPopulation {
            get { return _currentSubregionalPopulation; }
        }

        /// <summary>
        /// Reads the trial supply, records it and its per-area value, and returns the raw supply.
        /// For example, a supply of 50 over a building size of 200 records 0.25 per square meter.
        /// </summary>
        internal double GetInternalGains(string regionName, int period) {
            double trial = SectorUtil.GetTrialSupply(regionName, _internalGainsMarketname, period, _marketplace);
            _internalGainsTrialSupply[period] = trial;
            _internalGainsPerSquareMeter[period] = trial / _buildingSizes[period];
            return trial;
        }

        public void CopyParam(IInput input, int period) {
            Util.Assert(false); // should never get here, should not be part of a copy block that calls this
        }

        /// <summary>
        /// These overloads copy nothing into any other input type.
        /// </summary>
        public virtual void CopyParamsInto(EnergyInput input, int period) {
        }

        public virtual void CopyParamsInto(NonEnergyInput input, int period) {
        }

        public virtual void CopyParamsInto(RenewableInput input, int period) {
        }

        public void CopyParamsInto(InputSubsidy input, int period) {
        }

        public void CopyParamsInto(InputTax input, int period) {
        }

        public void CopyParamsInto(InputOMVar input, int period) {
        }

        public void CopyParamsInto(InputOMFixed input, int period) {
        }

        public virtual void CopyParamsInto(InputCapital input, int period) {
        }

        public virtual void CopyParamsInto(NodeInput input, int period) {
        }

        public virtual void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousInput, 
            IInterpolatable nextInput) {
        }

        internal MyValue GetShellConductance(int period) {
            return _shellConductance[period];
        }

        internal MyValue GetFloorToSurfaceRatio(int period) {
            return _floorToSurfaceRatio[period];
        }

        public virtual double GetCurrencyDemand(int period) {
            return 0;
        }

        public virtual double GetCarbonContent(int period) {
            return 0;
        }

        public virtual double GetLevelizedCost(string regionName, string sectorName, int period) {
            return _prices[period];
        }

        public List<INestedInput> NestedInputs { get { return _nestedInputs; } }

        public PeriodVector<MyValue> BuildingSizes { get { return _buildingSizes; } }

        public PeriodVector<MyValue> PriceExponent { get { return _priceExponents; } }

        public PeriodVector<MyValue> ShellConductance { get { return _shellConductance; } }

        public PeriodVector<MyValue> FloorToSurfaceRatio { get { return _floorToSurfaceRatio; } }

        public PeriodVector<double> InternalGainsTrialSupply { get { return _internalGainsTrialSupply; } }

        public PeriodVector<double> InternalGainsPerSquareMeter { get { return _internalGainsPerSquareMeter; } }

        public PeriodVector<double> Prices { get { return _prices; } }
        
        /// <summary>
        /// Adds one row per period vector, labelling the first with the node name and type. The
        /// per-square-meter internal gains are not added.
        /// </summary>
        public virtual void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period) {
            table.AddRow(_buildingSizes, new string[] {this.Name + " [" + this.GetType().Name + "]", "[building size" });
            table.AddRow(_priceExponents, new string[] { "", "<price exponent" });
            table.AddRow(_shellConductance, new string[] { "", "<shell conductance" });
            table.AddRow(_floorToSurfaceRatio, new string[] { "", "<floor to surface ratio" });
            table.AddRow(_internalGainsTrialSupply, new string[] { "", "internal gains trial supply" });
            table.AddRow(_prices, new string[] { "", "price" });
        }
    }
}
