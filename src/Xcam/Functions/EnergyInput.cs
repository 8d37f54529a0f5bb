/*
 * Models one energy input of a technology, bought from a named market. ParseXml reads the
 * coefficient (as efficiency or intensity), the elasticities, tech change, calibration and market
 * name. CompleteInit then defaults the market to the region, registers the dependency and seeds
 * the per-period coefficients. InitCalc must run for a period before prices or demand are used,
 * because it fills the CO2 coefficient and the cached market. SetPhysicalDemand then records
 * demand and carbon content for that period and adds the demand to the market.
 */
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;
using System.Xml;
using System.Collections.Generic;
using Common;
using System;

namespace Xcam.Functions
{
    public class EnergyInput: XcamInput
    {
        /// <summary>
        /// Multiplies the market price in GetPrice. It stays 1 unless "price-unit-conversion" is
        /// read.
        /// </summary>
        private MyValue _priceUnitConversionFactor = 1;
        /// <summary>
        /// Stays uninitialised unless "calibrated-value" is read, and its IsInited flag drives
        /// GetCalibrationQuantity and GetParameters.
        /// </summary>
        private MyValue _calibrationInput;
        /// <summary>
        /// These are the per-period working coefficients. They are seeded in CompleteInit,
        /// refreshed in InitCalc and changed by SetCoefficient, and they are what GetCoefficient
        /// returns.
        /// </summary>
        private PeriodVector<MyValue> _adjustedCoefficients = new PeriodVector<MyValue>();
        private PeriodVector<MyValue> _physicalDemand = new PeriodVector<MyValue>();
        private PeriodVector<MyValue> _carbonContent = new PeriodVector<MyValue>();

        private string _marketName;
        private MyValue _CO2Coefficient;
        private MyValue _techChange;
        private MyValue _incomeElasticity;
        /// <summary>
        /// Holds either an Efficiency or an Intensity, depending on which XML element was read. It
        /// is null when neither was read.
        /// </summary>
        private ICoefficient _coefficient;

        /// <summary>
        /// Set by InitCalc for the current period. GetPrice and SetPhysicalDemand call through it,
        /// so they need InitCalc to have run first.
        /// </summary>
        private CachedMarket _cachedMarket;

        /// <summary>
        /// Captured in CompleteInit and passed to the market with each demand, so that demand can
        /// be attributed to the buying technology.
        /// </summary>
        private string _demandingSectorName;
        private string _demandingSubsecName;
        private string _demandingTechName;

        public EnergyInput()
        {
        }

        /// <summary>
        /// A convenience constructor so things like tests don't
        /// have to manually set up all these hard-to-set-up fields.
        /// </summary>
        public EnergyInput(string name, string market, double coefficient)
        {
            _name = name;
            _marketName = market;
            _coefficient = new Intensity(coefficient);
        }
        public static string XmlNameStatic => "minicam-energy-input";

        public override string XmlName => XmlNameStatic;

        public override string XmlReportingName =>
            "input-energy";

        public string DemandingSectorName => _demandingSectorName;

        public string DemandingTechName => _demandingTechName;

        public override void ParseXml(XmlNode inputNode)
        {
            _name = XmlHelper.GetAttr<string>(inputNode, "name");
            // Elements are handled in order, so a later efficiency or intensity element replaces
            // an earlier one, and the last one read wins.
            foreach (XmlNode node in inputNode.ChildNodes)
            {
                if (node.Name == Efficiency.XmlNameStatic)
                {
                    _coefficient = new Efficiency(XmlHelper.GetValue<double>(node));
                }
                else if (node.Name == Intensity.XmlNameStatic)
                {
                    _coefficient = new Intensity(XmlHelper.GetValue<double>(node));
                }
                else if (node.Name == "income-elasticity")
                {
                    _incomeElasticity = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "calibrated-value")
                {
                    _calibrationInput = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "tech-change")
                {
                    _techChange = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "price-unit-conversion")
                {
                    _priceUnitConversionFactor = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "market-name")
                {
                    _marketName = XmlHelper.GetValue<string>(node);
                }
                else if (node.Name == "flag")
                {
                    SetFlagsByName(XmlHelper.GetValue<string>(node));
                }
                else
                {
                    // Any other element, including text nodes, goes to the unknown-node handler.
                    XmlHelper.ProcessUnknownNode(this, node.Name);
                }
            }
        }
        public override void CompleteInit(string regionName, string sectorName, string subsecName, string techName,
            Info techInfo, Marketplace marketplace)
        {
            _marketplace = marketplace;
            _region = regionName;
            // Market defaults to the region name.
            if (string.IsNullOrEmpty(_marketName))
            {
                _marketName = regionName;
            }
            // The dependency is registered under the resolved market name, so the region default
            // above must be applied before this call.
            marketplace.DependencyFinder.AddDependency(sectorName, regionName, _name, _marketName);

            // With no read-in coefficient, the input uses 1. For an Efficiency of 0.5,
            // CompleteInit on it yields 2.
            double coefficient = 1;
            if (_coefficient != null)
            {
                _coefficient.CompleteInit();
                coefficient = _coefficient.Coefficient;
            }

            // Records the starting coefficient once, after any efficiency reset. Later edits
            // through the Coefficient property do not change it.
            OriginalCoefficient = coefficient;
            _adjustedCoefficients.Assign(coefficient);
            InitializeTypeFlags();

            _demandingSectorName = sectorName;
            _demandingSubsecName = subsecName;
            _demandingTechName = techName;
        }

        /// <summary>
        /// The period is ignored. -1 means no calibrated value was read.
        /// </summary>
        public override double GetCalibrationQuantity(int period)
        {
            return _calibrationInput.IsInited ? _calibrationInput : -1;
        }

        public override IInput Clone()
        {
            // A memberwise copy shares reference fields with the original, so every per-period
            // vector and the coefficient object are replaced below. The marketplace and
            // cached-market references stay shared.
            EnergyInput clone = this.MemberwiseClone() as EnergyInput;
            // Clear the calibration input.
            clone._calibrationInput = new MyValue();
            // Give the clone its own copy of the coefficient.
            if (_coefficient != null)
            {
                clone._coefficient = _coefficient.Clone();
            }
            // Reset period values.
            clone._physicalDemand = new PeriodVector<MyValue>();
            clone._carbonContent = new PeriodVector<MyValue>();
            clone._adjustedCoefficients = new PeriodVector<MyValue>();
            return clone;
        }
        public override void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade,
            Info techInfo, int period)
        {
            Util.Assert(!string.IsNullOrEmpty(regionName));
            // Demand for the period restarts at zero, and SetPhysicalDemand overwrites it later.
            _physicalDemand[period] = 0;
            _CO2Coefficient = FunctionUtil.GetCO2Coef(_marketName, _name, period, _marketplace);
            // A read-in or interpolated coefficient object overrides any value set earlier for
            // this period. Without one, an earlier value is kept and 1 is used only if nothing is
            // there yet.
            if (_coefficient != null)
            {
                _adjustedCoefficients[period] = _coefficient.Coefficient;
            }
            else if (!_adjustedCoefficients[period].IsInited)
            {
                _adjustedCoefficients[period] = 1;
            }
            _cachedMarket = _marketplace.LocateMarket(_name, _marketName, period);
        }

        public override double GetCoefficient(int period)
        {
            // Fails if neither CompleteInit, InitCalc nor SetCoefficient has given this period a
            // value.
            Util.Assert(_adjustedCoefficients[period].IsInited);
            return _adjustedCoefficients[period];
        }

        public override double GetCO2EmissionsCoefficient(string ghgName, int period)
        {
            // The gas name is ignored, and the CO2 coefficient filled by InitCalc is always
            // returned.
            Util.Assert(_CO2Coefficient.IsInited);
            return _CO2Coefficient;
        }

        public override void InitializeTypeFlags()
        {
            _typeFlags |= InputType.Energy;
        }

        public override string GetMarketName(string regionName)
        {
            return _marketName;
        }

        public override void SetCoefficient(double coefficient, int period)
        {
            Util.Assert(coefficient >= 0);
            _adjustedCoefficients[period] = coefficient;
        }
        public override double GetPrice(string regionName, int period)
        {
            // For example, a conversion factor of 2 and a market price of 3 give 6. This needs the
            // market cached by InitCalc for the period.
            return _priceUnitConversionFactor * _cachedMarket.GetPrice(_name, _marketName, period);
        }

        public override void SetPrice(string regionName, double price, int period)
        {
            // base does nothing.
        }

        public override double GetPhysicalDemand(int period)
        {
            // -1 signals that no demand has been recorded for the period.
            if (!_physicalDemand[period].IsInited)
            {
                return -1;
            }
            Util.Assert(_physicalDemand[period].IsInited);
            return _physicalDemand[period];
        }

        public override PeriodVector<MyValue> PhysicalDemands => _physicalDemand;

        public override double GetIncomeElasticity(int period)
        {
            return _incomeElasticity;
        }

        public override double GetPriceElasticity(int period)
        {
            return 0;
        }

        public override double GetTechChange(int period)
        {
            return _techChange;
        }

        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare,
            string regionName, int period)
        {
            _physicalDemand[period] = physicalDemand;
            // Carbon content is demand times the CO2 coefficient from InitCalc, so a demand of 10
            // with a coefficient of 0.02 gives 0.2.
            _carbonContent[period] = physicalDemand * _CO2Coefficient;
            // The market receives the demand together with the subsector and technology shares and
            // this period's adjusted coefficient.
            _cachedMarket.AddToDemand(_name, _marketName, _demandingSectorName, _demandingSubsecName,
                _demandingTechName, _physicalDemand[period], subsecShare, techShare, _adjustedCoefficients[period],
                period, _marketplace);
        }
        /// <summary>
        /// This is double dispatch: the argument's CopyParamsInto runs with this input as its
        /// target, so data flows from the argument into this object.
        /// </summary>
        public override void CopyParam(IInput input, int period)
        {
            input.CopyParamsInto(this, period);
        }
        /// <summary>
        /// Here this is the source and the argument is the target. A target that already has a
        /// coefficient keeps it. A target without one gets a clone of the source's coefficient, or
        /// an intensity of 1 when the source has none, so the two never share an object.
        /// </summary>
        public override void CopyParamsInto(EnergyInput input, int period)
        {
            Util.Assert(period > 0);
            if (input._coefficient == null)
            {
                input._coefficient = _coefficient == null ? new Intensity(1) : _coefficient.Clone();
            }
        }
        /// <summary>
        /// Interpolates the coefficient linearly between the neighbouring years and stores it as an
        /// intensity, so a read-in efficiency becomes an intensity here. Nothing changes when the
        /// previous or next input has no coefficient.
        /// </summary>
        public override void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousItem,
            IInterpolatable nextItem)
        {
            EnergyInput previousInput = previousItem as EnergyInput;
            EnergyInput nextInput = nextItem as EnergyInput;
            if(previousInput._coefficient != null && nextInput._coefficient != null)
            {
                // For example, year 2015 between 2010 with a coefficient of 2 and 2020 with 4
                // gives 3. Efficiencies enter as their reciprocals through Coefficient.
                double interpolatedCoefficient = Util.LinearInterpolateY(year, previousYear, nextYear,
                previousInput._coefficient.Coefficient, nextInput._coefficient.Coefficient);
                this._coefficient = new Intensity(interpolatedCoefficient);
            }
            
        }
        public override double GetCarbonContent(int period)
        {
            // Filled by SetPhysicalDemand, so the value is uninitialised for a period with no
            // demand set yet.
            return _carbonContent[period];
        }

        public string DisplayName => "Energy[" + _name + "]";
        public override void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
            string rowHeader = DisplayName;

            // GetCalibrationQuantity ignores its period, so the single read-in calibration value
            // (or -1) is shown in every period.
            table.SetData(period, GetCalibrationQuantity(0), rowHeader, "(CalInput");
            table.SetData(period, GetCoefficient(period), rowHeader, "<Coef");
            table.SetData(period, _CO2Coefficient, rowHeader, "CO2Coef");
            table.SetData(period, _carbonContent[period], rowHeader, "carbon-content");
            vintageTable.AddRow(_physicalDemand, rowHeader, "Demand");
            vintageTable.AddRow(_adjustedCoefficients, "", "<Coef");
            vintageTable.AddRow(_carbonContent, "", "CarbonContent");
        }
        /// <summary>
        /// The getter returns 0 when no coefficient object exists, unlike CompleteInit, which falls
        /// back to 1. The setter writes through an existing object, so an Efficiency stores
        /// 1/value, and it also overwrites the adjusted coefficients with the new value.
        /// </summary>
        public double Coefficient
        {
            get => _coefficient == null? 0 : _coefficient.Coefficient;
            set
            {
                if (_coefficient == null)
                {
                    _coefficient = new Intensity(value);
                }
                else
                {
                    _coefficient.Coefficient = value;
                }
                _adjustedCoefficients.Assign(value);
            }
        }

        public double OriginalCoefficient { get; private set; }
        /// <summary>
        /// Builds the editable and display parameters for one period. GetCoefficient needs the
        /// period's adjusted coefficient, and GetPrice needs the market cached by InitCalc.
        /// </summary>
        public override List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit)
        {
            List<ParameterDef> results = new List<ParameterDef>();

            bool isCarSector = XcamSectorUtil.IsTransportationSector(_demandingSectorName);

            // A unit is given only for transportation sectors. Other sectors leave the coefficient
            // unit empty.
            string unit = isCarSector ? "BTU/km" : "";
            double coefficient = GetCoefficient(period);
            ParameterDef def = new ParameterDef
            {
                IsEditable = true,
                Unit = unit,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "coefficient",
                DisplayName = "<", 
                Value = coefficient
            };

            results.Add(def);
            // Add in efficiency for auto sectors.
            if (isCarSector)
            {
                // Convert from BTU/km to km/liter
                double efficiency = 1 / coefficient / 3.0849586333918e-05;

                // The read-only efficiency is the reciprocal of the coefficient scaled by the
                // fixed factor above. A coefficient of 0 makes it infinite.
                def = new ParameterDef
                {
                    IsEditable = false,
                    Unit = "km/liter",
                    Category = Category,
                    DisplayName = "efficiency",
                    Value = efficiency
                };
                results.Add(def);
            }
            def = new ParameterDef
            {
                IsEditable = true,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "income-elasticity",
                DisplayName = "<",
                Value = _incomeElasticity
            };
            results.Add(def);
            def = new ParameterDef
            {
                IsEditable = true,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "tech-change",
                DisplayName = "<",
                Value = _techChange
            };
            results.Add(def);

            double price = GetPrice(_region, period);
            def = new ParameterDef
            {
                IsEditable = false,
                Unit = priceUnit,
                Category = Category,
                DisplayName = "price",
                Value = price
            };

            results.Add(def);

            // The calibration entry is added only when a calibrated value was read.
            if (_calibrationInput.IsInited)
            {
                double calibration = _calibrationInput;
                def = new ParameterDef
                {
                    IsEditable = false,
                    Unit = outputUnit,
                    Category = Category,
                    DisplayName = "[calibrated-value",
                    Value = calibration
                };
                results.Add(def);
            }
            return results;
        }
    }
}
