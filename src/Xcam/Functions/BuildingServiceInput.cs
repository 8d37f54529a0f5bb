/*
 * A single building service under a building node. It holds a base service amount per period, a
 * satiation demand function, and the last per-area service the function computed. Its price is
 * read from the marketplace market named after the input itself. It keeps no coefficient:
 * GetCoefficient returns 1, SetCoefficient discards its argument, and the thermal load is 1. All
 * three are virtual so a subclass can change them. SetPhysicalDemand is the point where its demand
 * reaches the marketplace. CompleteInit must run before any price or demand call, since those use
 * the stored marketplace.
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
    public class BuildingServiceInput : INestedInput
    {
        public static string XmlNameStatic { get { return "building-service-input"; } }

        protected string _name;
        /// <summary>
        /// Base service per period from "base-service"; CalcCoefficient reads it as the calibration
        /// target, and later periods are overwritten by SetPhysicalDemand.
        /// </summary>
        protected PeriodVector<MyValue> _serviceDemand = new PeriodVector<MyValue>();
        /// <summary>
        /// Per-area service written by BuildingServiceFunction.CalcDemand through
        /// SetServiceDensity.
        /// </summary>
        protected PeriodVector<double> _serviceDensity = new PeriodVector<double>();
        protected SatiationDemandFunction _satiationDemandFunction;
        /// <summary>
        /// Set in CompleteInit; GetPrice and SetPhysicalDemand use it.
        /// </summary>
        protected Marketplace _marketplace;

        public string Name { get { return _name; } }
        public virtual string XmlReportingName { get { return XmlNameStatic; } }

        public virtual string GetMarketName(string regionName) {
            return regionName;
        }

        public virtual void ParseXml(XmlNode aNode) {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode curr in aNode.ChildNodes) {
                if (curr.Name == "base-service") {
                    XmlHelper.InsertValueIntoList(curr, _serviceDemand);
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
            return -1;
        }

        public virtual void CompleteInit(string regionName, string sectorName, string subsectorName, string techName, Info techInfo, Marketplace marketplace) {
            _marketplace = marketplace;
            // Links the technology to this service's own market in the same region.
            marketplace.DependencyFinder.AddDependency(techName, regionName, _name, regionName, true);
        }

        /// <summary>
        /// The per-period vectors are copied so the clone and the original do not change each
        /// other. The satiation function is shared.
        /// </summary>
        public virtual IInput Clone() {
            var clone = MemberwiseClone() as BuildingServiceInput;
            clone._serviceDemand = _serviceDemand.Clone();
            clone._serviceDensity = _serviceDensity.Clone();
            return clone;
        }

        public virtual void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade, Info techInfo, int period) {
            Util.Assert(!String.IsNullOrEmpty(regionName));
        }

        public virtual double GetCoefficient(int period) {
            return 1;
        }

        public virtual void SetCoefficient(double coefficient, int period) {
        }

        public double GetCO2EmissionsCoefficient(string ghgName, int period) {
            return 0;
        }

        public bool HasTypeFlag(InputType type) {
            return false;
        }

        /// <summary>
        /// Ignores its arguments; the price always comes from the marketplace.
        /// </summary>
        public void SetPrice(string regionName, double price, int period) {
        }

        public double GetPrice(string regionName, int period) {
            // GetPricePaid returns this same market price, so the service density computed by the
            // function follows it.
            return _marketplace.GetPrice(_name, regionName, period, true);
        }

        public void Initialize() {
        }

        public virtual double GetPhysicalDemand(int period) {
            return _serviceDemand[period];
        }

        public virtual PeriodVector<MyValue> PhysicalDemands { get { return _serviceDemand; } }

        public void Accept(IVisitor visitor, int period) {
            visitor.StartVisitBuildingServiceInput(this, period);
            visitor.EndVisitBuildingServiceInput(this, period);
        }

        public virtual double GetIncomeElasticity(int period) {
            return 0; // currently not supported
        }

        public virtual double GetPriceElasticity(int period) {
            return 0; // currently not supported
        }

        public virtual double GetTechChange(int period) {
            return 0; // currently not supported 
        }

        /// <summary>
        /// In calibration periods the stored base value, not the argument, is what gets added to
        /// demand. Example: an argument of 120 against a base of 100 adds 100. After calibration
        /// the argument is stored and added.
        /// </summary>
        public virtual void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName, int period) {
            if (period > Modeltime.Instance.FinalCalibrationPeriod) {
                _serviceDemand[period] = physicalDemand;
            }

            _marketplace.AddToDemand(_name, regionName, "BuildingServiceInput", _serviceDemand[period], period, true);
            
        }

        public virtual void ResetCalcLevelizedCostFlag() {
            throw new NotImplementedException();
        }

        public virtual void CalcLevelizedCost(string regionName, string sectorName, int period, double alphaZero) {
            // nothing to do because price is fixed
        }

        public virtual void CalcCoefficient(string regionName, string sectorName, int period) {
        }

        public virtual void CalcPricePaid(string regionName, string sectorName, MoreSectorInfo moreSectorInfo, 
            List<Emission> ghgs, ICaptureComponent sequestrationDevice, int lifetimeYears, int period) {
        }

        public virtual double GetPricePaid(string regionName, int period) {
            return GetPrice(regionName, period);
        }

        public SatiationDemandFunction SatiationDemandFunction { get { return _satiationDemandFunction; } }

        /// <summary>
        /// Returns 0; this service's demand reaches the market through SetPhysicalDemand instead.
        /// </summary>
        public virtual double CalcInputDemand(string regionName, string sectorName, int period, double physicalOutput, 
            double utilityParameterA, double alphaZero)
        {
            return 0;
        }

        /// <summary>
        /// A load of 1 leaves demand per area as coefficient times density.
        /// </summary>
        internal virtual double CalcThermalLoad(BuildingNodeInput buildingInput, double internalGainsPerSqMeter, int period) {
            return 1;
        }

        internal void SetServiceDensity(double serviceDensity, int period) {
            _serviceDensity[period] = serviceDensity;
        }

        /// <summary>
        /// The satiation function object is shared with clones, so changing its level here also
        /// affects every clone.
        /// </summary>
        public void SetSatiationLevel(double satiationLevel) {
            _satiationDemandFunction.SetSatiationLevel(satiationLevel);
        }

        public virtual void CopyParam(IInput input, int period) {
            Util.Assert(false); // should never get here, should not be part of a copy block that calls this
        }

        public virtual void CopyParamsInto(EnergyInput input, int period) {
        }

        public virtual void CopyParamsInto(NonEnergyInput input, int period) {
        }

        public virtual void CopyParamsInto(RenewableInput input, int period) {
        }

        public virtual void CopyParamsInto(InputSubsidy input, int period) {
        }

        public virtual void CopyParamsInto(InputTax input, int period) {
        }

        public virtual void CopyParamsInto(InputOMVar input, int period) {
        }

        public virtual void CopyParamsInto(InputOMFixed input, int period) {
        }

        public virtual void CopyParamsInto(InputCapital input, int period) {
        }

        public virtual void CopyParamsInto(NodeInput input, int period) {
        }

        public virtual void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousInput, 
            IInterpolatable nextInput) {
        }

        public virtual double GetCurrencyDemand(int period) {
            return 0;
        }

        public virtual double GetCarbonContent(int period) {
            return 0;
        }

        public PeriodVector<double> ServiceDensity { get { return _serviceDensity; } }

        public virtual double GetLevelizedCost(string regionName, string sectorName, int period) {
            return 0;
        }

        /// <summary>
        /// Shows the runtime type with the name in brackets.
        /// </summary>
        public override string ToString() {
            return GetType().Name + " [" + _name + "]";
        }

        public virtual void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period) {
            throw new NotImplementedException();
        }
    }
}
