/*
 * Represents one node of a nested input tree. It holds named child inputs, a production or demand
 * function chosen by name, and two parsed elasticity values, and it combines its children's prices
 * and demands through that function. ParseXml must run first. CompleteInit then resolves the
 * function, sets the working sigma, and sorts and initializes the children, and InitCalc rebuilds
 * each period the child list that the function reads. Prices flow upward, because
 * CalcLevelizedCost finishes every child before pricing the node, while CalcInputDemand and
 * CalcCoefficient recurse downward through the same children. Only the node named "root" keeps its
 * computed coefficient and skips repeated price calculation until its flag is cleared.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class NodeInput : INestedInput
    {
        public NodeInput() { }

        public static string XmlNameStatic            { get { return "nodeInput"; } }
        /// <summary>
        /// Used in the row header written by PresentDataTable, so a subclass overriding it changes
        /// the reported label.
        /// </summary>
        public virtual string XmlReportingName  { get { return XmlNameStatic; } }

        /// <summary>
        /// INestedInput must have a name in order to be in a NameSearchableContainer of INestedInputs
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Here every region maps to a market with the region's own name; subclasses may override
        /// this.
        /// </summary>
        public virtual string GetMarketName(string regionName)
        {
            return regionName;
        }

        /// <summary>
        /// Reads the name attribute and the child elements. Each buildingNodeInput child is parsed
        /// into the nested-input list keyed by its name attribute, and Sigma1 and Sigma2 fill the
        /// new and old capital sigma. Any other element is handed to ProcessUnknownNode.
        /// </summary>
        public virtual void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode currNode in aNode.ChildNodes)
            {
                if (currNode.Name == BuildingNodeInput.XmlNameStatic)
                    XmlHelper.ParseContainerNode<INestedInput, BuildingNodeInput>(currNode, _nestedInputs, "name");
                else if (currNode.Name == "prodDmdFnType")
                    _prodDmdFnType = XmlHelper.GetValue<string>( currNode );
                else if (currNode.Name == "Sigma1")
                    _sigmaNewCapital = XmlHelper.GetValue<double>( currNode );
                else if (currNode.Name == "Sigma2")
                    _sigmaOldCapital = XmlHelper.GetValue<double>(currNode);
                else
                    XmlHelper.ProcessUnknownNode(this, currNode.Name);
            }
        }

        public virtual double GetCalibrationQuantity(int period)
        {
            // A node reports a calibration quantity of 0 for every period.
            return 0d;
        }

        #region IInput Implementation

        public virtual void CompleteInit(string regionName, string sectorName, string subsectorName, string techName,
                                         Xcam.Containers.Info techInfo, Marketplace marketplace)
        {
            // The market place is stored, and the same one is passed to every child below.
            _marketplace = marketplace;

            // Without a parsed prodDmdFnType no function is resolved, and the assert in InitCalc
            // then fails.
            if (!string.IsNullOrEmpty(_prodDmdFnType))
            {
                _prodDmdFn = FunctionManager.GetFunction(_prodDmdFnType);
                // For the utility demand function, a market named after the sector is created in
                // the region, so sector "building" gives "building-utility". It is flagged to
                // solve in every period only when CreateMarket returns true and calibration is
                // inactive.
                if (_prodDmdFnType == "UtilityDemandFunction")
                {
                    string utilityMarketName = sectorName + "-utility";
                    if (marketplace.CreateMarket(regionName, regionName, utilityMarketName, MarketType.Normal)
                        && Configuration.Instance.IsCalibrationActive == false)
                    {
                        for (int period = 0; period < Modeltime.Instance.MaxPeriod; ++period)
                        {
                            //calibration curve might overwrite this
                            marketplace.SetMarketToSolve(utilityMarketName, regionName, period);
                        }
                    }
                }
            }

            // The working sigma always starts from the Sigma1 value; in this class Sigma2 is only
            // carried along by CopyParamsInto.
            _currentSigma = _sigmaNewCapital;

            // Children are sorted by name before their own CompleteInit runs, which fixes the
            // order of the child list the function sees later.
            _nestedInputs.Sort(new Xcam.Utils.NameComparer());

            foreach (INestedInput nestedInput in _nestedInputs)
            {
                nestedInput.CompleteInit(regionName, sectorName, subsectorName, techName, techInfo, marketplace);
            }
        }

        public virtual IInput Clone()
        {
            // MemberwiseClone copies field references, so the function, the market place and the
            // parsed values are shared. The child list is rebuilt from clones of each child, which
            // keeps the copy's subtree separate, and the child cache stays empty until InitCalc.
            var clone = MemberwiseClone() as NodeInput;
            clone._nestedInputs = new List<INestedInput>();
            clone._childInputsCache = new List<IInput>();
            foreach (INestedInput nestedInput in _nestedInputs)
            {
                clone._nestedInputs.Add(nestedInput.Clone() as INestedInput);
            }
            return clone;
        }

        public virtual void InitCalc(string regionName, string sectorName, 
                                     bool isNewInvestmentPeriod, bool isTrade,
                                     Info techInfo, int period)
        {
            // Requires that CompleteInit resolved a function from a parsed type name.
            Util.Assert(_prodDmdFnType != null && _prodDmdFn != null, "InitCalc", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\NodeInput.cs");

            // The cache is rebuilt on every call from the current children, so children that
            // CopyParamsInto adds or removes are seen only after the next InitCalc.
            _childInputsCache.Clear();
            foreach (INestedInput nestedInput in _nestedInputs)
            {
                nestedInput.InitCalc(regionName, sectorName,
                                     isNewInvestmentPeriod, isTrade,
                                     techInfo, period);
                _childInputsCache.Add(nestedInput);
            }
            // Clearing the flag lets the root compute its price again in the new period.
            _nodePriceSet = false;
        }

        public virtual double GetCoefficient(int period)
        {
            // Asserts that the coefficient was set, either by Initialize for non-root nodes, by
            // CalcCoefficient for the root, or by SetCoefficient or CopyParamsInto.
            Util.Assert(_alphaCoef.IsInited, "GetCoefficient", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\NodeInput.cs");
            return _alphaCoef;
        }

        public virtual double GetCO2EmissionsCoefficient(string ghgName, int period)
        {
            return 0;
        }

        public bool HasTypeFlag(InputType type)
        {
            // Returns false for every type.
            return false;
        }

        public virtual void SetCoefficient(double coefficient, int period)
        {
            _alphaCoef = coefficient;
        }

        /// <summary>
        /// Region and period are ignored; a node holds one price for all periods.
        /// </summary>
        public virtual void SetPrice(string regionName, double price, int period)
        {
            _pricePaid = price;
        }

        public virtual double GetPrice(string regionName, int period)
        {
            return _pricePaid;
        }

        public virtual void Initialize()
        {
            // Initializes the children first, then sums their period-0 physical demand into this
            // node's demand. A child node contributes its own summed currency demand, so totals
            // build from the bottom up: children with demands 2 and 3 give 5.
            double currencyDemand = 0d;
            foreach (INestedInput nestedInput in _nestedInputs)
            {
                nestedInput.Initialize();
                currencyDemand += nestedInput.GetPhysicalDemand(0);
            }
            _nodeCurrencyDemand = currencyDemand;

            // Non-root nodes start at price 1 and coefficient 1. The root's values come from
            // CalcLevelizedCost and CalcCoefficient.
            if (_name != "root")
            {
                _pricePaid = 1.0;
                _alphaCoef = 1.0;
            }
        }

        public virtual double GetPhysicalDemand(int period)
        {
            return GetCurrencyDemand(period);
        }

        /// <summary>
        /// A node's physical demand is its currency demand, so the demand handed down by the
        /// parent's function becomes the output that drives this node's own children.
        /// </summary>
        public virtual void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName, int period)
        {
            // The shares, the region and the period are ignored; one value is held for all
            // periods.
            _nodeCurrencyDemand = physicalDemand;
        }

        /// <summary>
        /// Nodes keep no per-period demand vector and return null.
        /// </summary>
        public virtual PeriodVector<MyValue> PhysicalDemands { get { return null; } }

        /// <summary>
        /// Writes this node's price, coefficient and demand.
        /// </summary>
        public virtual void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
            // For a node named "root" the header is "root [nodeInput]".
            string rowHeader = _name + " [" + XmlReportingName + "]";
            table.SetData(period, _pricePaid, rowHeader, "price");
            table.SetData(period, _alphaCoef, rowHeader, "<Coef");
            table.SetData(period, _nodeCurrencyDemand, rowHeader, "demand");
        }

        /// <summary>
        /// Visits in pre-order, with start and end calls bracketing all descendants of this node.
        /// </summary>
        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitNodeInput(this, period);
            foreach (INestedInput nestedInput in _nestedInputs)
            {
                nestedInput.Accept(visitor, period);
            }
            visitor.EndVisitNodeInput(this, period);
        }

        #endregion

        #region INestedInput Implementation

        public virtual void ResetCalcLevelizedCostFlag()
        {
            _nodePriceSet = false;
        }

        public virtual void CalcLevelizedCost(string regionName, string sectorName, int period, double alphaZero)
        {
            // Only the root ever sets this flag, so only repeated calls on the root are skipped,
            // until InitCalc or ResetCalcLevelizedCostFlag clears it. Nested nodes recompute on
            // every call.
            if (_nodePriceSet)
            {
                return;
            }

            // Children are priced first so that the function reads their updated prices.
            foreach (INestedInput nestedInput in _nestedInputs)
            {
                nestedInput.CalcLevelizedCost(regionName, sectorName, period, alphaZero);
            }

            // Reads the child cache filled by InitCalc and passes no parent input.
            double pricePaid = _prodDmdFn.CalcLevelizedCost(_childInputsCache, regionName, sectorName, period, alphaZero, _currentSigma, null);

            SetPricePaid(pricePaid, period);

            // if this is the root node, set this node to avoid multiple calculation
            if (_name == "root")
            {
                _nodePriceSet = true;
            }

            // The period-0 price is kept as the base price, and CopyParamsInto carries it over.
            if (period == 0)
            {
                _basePricePaid = pricePaid;
            }

        }

        /// <summary>
        /// Overridable hook for storing the computed price; the period is ignored here.
        /// </summary>
        protected virtual void SetPricePaid(double pricePaid, int period)
        {
            _pricePaid = pricePaid;
        }

        public virtual double GetPricePaid(string regionName, int period)
        {
            return _pricePaid;
        }

        public virtual void CalcCoefficient(string regionName, string sectorName, int period)
        {
            // The list passed to the demand function has this node first, then its children. The 0
            // passed below is the unused consumption argument.
            var inputs = new List<IInput>();
            inputs.Add(this);
            foreach (INestedInput nestedInput in _nestedInputs)
            {
                nestedInput.CalcCoefficient(regionName, sectorName, period);
                inputs.Add(nestedInput);
            }
            
            // note that IBT for nested nodes is ignored from now on
            double coef = _prodDmdFn.CalcCoefficient(inputs, 0, regionName, sectorName, period, _currentSigma);

            // Children compute their own coefficients first. The result is stored only on the
            // root, so nested nodes keep the 1.0 from Initialize unless it is set elsewhere.
            if (_name == "root")
            {
                _alphaCoef = coef;
            }
        }

        /// <summary>
        /// Does nothing for nodes, whose price comes from CalcLevelizedCost.
        /// </summary>
        public virtual void CalcPricePaid(string regionName, string sectorName,
                                          MoreSectorInfo moreSectorInfo,
                                          List<Xcam.Emissions.Emission> ghgs,
                                          ICaptureComponent sequestrationDevice,
                                          int lifetimeYears, int period)
        {
        }

        public virtual double CalcInputDemand(string regionName, string sectorName, int period, double physicalOutput, double utilityParameterA, double alphaZero)
        {
            // Asks the function for this node's demand from its child cache and the given output.
            // It passes 1.0 for the shutdown coefficient, subsector share and tech share, then
            // utilityParameterA, alphaZero, the working sigma and this node's price.
            double result = _prodDmdFn.CalcDemand(_childInputsCache,
                                                  physicalOutput,
                                                  regionName,
                                                  sectorName,
                                                  1.0, 1.0, 1.0, period, 
                                                  utilityParameterA, alphaZero,
                                                  _currentSigma,
                                                  _pricePaid,
                                                  null);
            // recursively collect input demands for nested inputs.
            foreach (INestedInput nestedInput in _nestedInputs)
            {
                // Runs after the function call, so each child recurses with whatever physical
                // demand it reports at that point. The children's results are discarded, and only
                // this node's result is returned.
                nestedInput.CalcInputDemand(regionName, sectorName, period, nestedInput.GetPhysicalDemand(period),                                                                                                     utilityParameterA, alphaZero);
            }

            return result;
        }

        public virtual void CopyParam(IInput input, int period)
        {
            // Double dispatch: the argument copies its parameters into this node through the
            // overload that matches this node's type.
            input.CopyParamsInto(this, period);
        }

        public virtual void CopyParamsInto(NodeInput input, int period)
        {
            // Copies from this node into input, which must carry the same name. The function
            // object is shared, not cloned.
            Util.Assert(_name == input.Name, "CopyParamsInto", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\NodeInput.cs");
            input._alphaCoef = _alphaCoef;
            input._pricePaid = _pricePaid;
            input._sigmaNewCapital = _sigmaNewCapital;
            input._sigmaOldCapital = _sigmaOldCapital;
            input._currentSigma = _currentSigma;
            input._prodDmdFnType = _prodDmdFnType;
            input._prodDmdFn = _prodDmdFn;
            input._basePricePaid = _basePricePaid;
            input._alphaUtilityParam = _alphaUtilityParam;
            input._betaUtilityParam = _betaUtilityParam;

            // The child sets are then matched by name. Matching children receive this node's child
            // parameters, input children with no match here are removed, and children of this node
            // missing from input are cloned and appended. Example: this {a, b} and input {b, c}
            // leave input as {b, a}, with b updated from this node's b.
            List<INestedInput> deleteList = new List<INestedInput>();
            foreach (INestedInput nestedInput in input._nestedInputs)
            {
                INestedInput childInput = FindChildInputByName(nestedInput.Name);
                if (childInput != null)
                {
                    // nestedInput.CopyParam(childInput) makes childInput copy into nestedInput, so
                    // data flows from this node's child into input's child.
                    nestedInput.CopyParam(childInput, period);
                }
                else
                {
                    deleteList.Add(nestedInput);
                }
            }

            foreach (INestedInput deletion in deleteList)
            {
                input._nestedInputs.Remove(deletion);
            }

            foreach (INestedInput nInput in _nestedInputs)
            {
                if (input.FindChildInputByName(nInput.Name) == null)
                {
                    input._nestedInputs.Add(nInput.Clone() as INestedInput);
                }
            }

            foreach (INestedInput deletion in deleteList)
            {
                input._nestedInputs.Remove(deletion);
            }
        }

        private INestedInput FindChildInputByName(string name)
        {
            // Linear search that returns the first child whose name is exactly equal, or null if
            // none matches.
            foreach (INestedInput nestedInput in _nestedInputs)
            {
                if (nestedInput.Name == name)
                {
                    return nestedInput;
                }
            }
            return null;
        }

        /// <summary>
        /// Copying from a node into these non-node input types leaves them unchanged.
        /// </summary>
        public virtual void CopyParamsInto(EnergyInput input, int period)
        {
        }

        public virtual void CopyParamsInto(NonEnergyInput input, int period)
        {
        }

        public virtual void CopyParamsInto(RenewableInput input, int period)
        {
        }

        public virtual void CopyParamsInto(InputSubsidy input, int period)
        {
        }

        public virtual void CopyParamsInto(InputTax input, int period)
        {
        }

        public virtual void CopyParamsInto(InputOMVar input, int period)
        {
        }

        public virtual void CopyParamsInto(InputOMFixed input, int period)
        {
        }

        public virtual void CopyParamsInto(InputCapital input, int period)
        {
        }

        /// <summary>
        /// Nodes have nothing to interpolate.
        /// </summary>
        public virtual void DoInterpolations(int year, int previousYear, int nextYear, 
                                             IInterpolatable previousInput, IInterpolatable nextInput)
        {
        }

        public virtual double GetCurrencyDemand(int period)
        {
            // Asserts that demand was set by Initialize or SetPhysicalDemand.
            Util.Assert(_nodeCurrencyDemand.IsInited, "GetCurrencyDemand", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\NodeInput.cs");
            return _nodeCurrencyDemand;
        }

        public virtual double GetCarbonContent(int period)
        {
            // Carbon content is not defined for a node, so calling this triggers the assert.
            Util.Assert(false, "GetCarbonContent", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\NodeInput.cs");
            return 0;
        }

        public virtual double GetPriceElasticity(int period)
        {
            // Returned as the price elasticity, and its partner below as the income elasticity. In
            // this class both fields are assigned only by CopyParamsInto.
            return _alphaUtilityParam;
        }

        public virtual double GetIncomeElasticity(int period)
        {
            return _betaUtilityParam;
        }

        public virtual double GetTechChange(int period)
        {
            return _techChange;
        }

        public List<INestedInput> NestedInputs
        {
            get
            {
                // Returns the live child list, not a copy, so changes made by callers alter the
                // tree directly.
                return _nestedInputs;
            }
        }

        #endregion

        #region NestedInput Implementation
            

        public virtual double GetLevelizedCost(string regionName, string sectorName, int period)
        {
            // A node's levelized cost is its stored price paid.
            return _pricePaid;
        }

        #endregion

        #region Fields

        private string _name;
        private string _prodDmdFnType;
        /// <summary>
        /// Sigma passed to every function call, set from Sigma1 in CompleteInit.
        /// </summary>
        private double _currentSigma;
        private double _basePricePaid;
        /// <summary>
        /// Set only for the root after pricing; InitCalc and ResetCalcLevelizedCostFlag clear it.
        /// </summary>
        private bool _nodePriceSet;
        private MyValue _sigmaNewCapital;
        private MyValue _sigmaOldCapital;
        /// <summary>
        /// These MyValue fields carry an IsInited state that the asserts in GetCoefficient and
        /// GetCurrencyDemand check.
        /// </summary>
        private MyValue _alphaCoef;
        private MyValue _pricePaid;
        private MyValue _nodeCurrencyDemand;
        private MyValue _techChange;
        private IFunction _prodDmdFn;
        private Marketplace _marketplace;
        private double _alphaUtilityParam;
        private double _betaUtilityParam;
        private List<INestedInput> _nestedInputs = new List<INestedInput>();
        /// <summary>
        /// Snapshot of the children taken by InitCalc and handed to the function for price and
        /// demand.
        /// </summary>
        private List<IInput> _childInputsCache = new List<IInput>();

        #endregion
    }
}
