/*
 * Models a technology's capital cost input. ParseXml reads overnight cost, lifetime, fixed charge
 * rate and tech change. CompleteInit takes the capacity factor from the technology info, derives a
 * levelized cost and seeds every period's price with it. The coefficient is reset to 1 in each
 * InitCalc. The input carries no physical demand, elasticity or emissions, and interpolation fills
 * the intermediate periods from neighbouring items.
 */
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;
using Common;

namespace Xcam.Functions
{
    public class InputCapital : XcamInput
    {
        /// <summary>
        /// These stay uninitialised MyValues unless read from XML, interpolated or set through the
        /// matching properties.
        /// </summary>
        MyValue _capitalOvernight;
        MyValue _lifetimeCapital;
        protected MyValue _techChange;

        /// <summary>
        /// The capacity factor is not read from this input's XML; it comes from the technology info
        /// in CompleteInit.
        /// </summary>
        double _fixedChargeRate;
        double _capacityFactor;

        MyValue _levelizedCapitalCost;
        /// <summary>
        /// Set only through the Cost property. It is shown in the data table and is not used in any
        /// calculation here.
        /// </summary>
        MyValue _cost;

        /// <summary>
        /// Per-period prices and coefficients. GetPrice and GetCoefficient assert that the
        /// requested period has a value.
        /// </summary>
        PeriodVector<MyValue> _adjustedCosts = new PeriodVector<MyValue>();
        PeriodVector<MyValue> _adjustedCoefficients = new PeriodVector<MyValue>();

        public static string XmlNameStatic => "input-capital";

        public override string XmlReportingName => XmlNameStatic;

        public override string XmlName => XmlNameStatic;

        public override void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode node in aNode.ChildNodes)
            {
                // Whitespace text between elements is skipped rather than being reported as
                // unknown.
                if (node.Name == "#text")
                {
                    continue;
                }
                else if (node.Name == "capital-overnight")
                {
                    _capitalOvernight = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "lifetime-capital")
                {
                    _lifetimeCapital = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "fixed-charge-rate")
                {
                    _fixedChargeRate = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "tech-change")
                {
                    _techChange = XmlHelper.GetValue<double>(node);
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, node.Name);
                }
            }
        }

        public override void CompleteInit(string regionName, string sectorName, string subsectorName, string techName,
            Info techInfo, Marketplace marketplace)
        {
            // The capacity factor must be known before the levelized cost is computed on the next
            // line.
            _capacityFactor = techInfo.GetDouble("tech-capacity-factor",true);
            _levelizedCapitalCost = CalcLevelizedCapitalCost();
            
            // Every period starts with the same levelized cost as its price, until SetPrice
            // changes a period.
            _adjustedCosts.Assign(_levelizedCapitalCost);
            // Snapshots taken after parsing or interpolation. The property setters do not update
            // them later.
            OriginalCapitalOvernight = _capitalOvernight;
            OriginalFixedChargeRate = _fixedChargeRate;
            OriginalCapacityFactor = _capacityFactor;
        }
        /// <summary>
        /// Levelized cost is the fixed charge rate times the overnight cost, divided by the hours
        /// per year, capacity factor and energy-per-kWh constants. Doubling the capacity factor
        /// halves the result, and a capacity factor of 0 makes the double division infinite or NaN.
        /// </summary>
        double CalcLevelizedCapitalCost()
        {
            return _fixedChargeRate * _capitalOvernight /
    (FunctionUtil.HOURS_PER_YEAR * _capacityFactor * FunctionUtil.GJ_PER_KWH);
        }

        public override double GetCalibrationQuantity(int period)
        {
            // Capital is never calibrated, so this is always -1.
            return -1;
        }

        public override IInput Clone()
        {
            InputCapital clone = this.MemberwiseClone() as InputCapital;
            // Probably not needed, but clearing lists so the clone's
            // interpolation will make things right.
            clone._adjustedCosts = new PeriodVector<MyValue>();
            clone._adjustedCoefficients = new PeriodVector<MyValue>();
            return clone;
        }
        public override void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade,
            Info techInfo, int period)
        {
            // The coefficient is forced to 1 each period, which overwrites any value from
            // SetCoefficient or CopyParamsInto made before InitCalc.
            _adjustedCoefficients[period] = 1.0;
        }

        public override double GetCoefficient(int period)
        {
            Util.Assert(_adjustedCoefficients[period].IsInited);
            return _adjustedCoefficients[period];
        }

        public override void SetCoefficient(double coefficient, int period)
        {
            _adjustedCoefficients[period] = coefficient;
        }

        public override double GetCO2EmissionsCoefficient(string ghgName, int period)
        {
            return 0;
        }

        /// <summary>
        /// Only the Capital bit of the queried flags is tested, so any mask that includes Capital
        /// returns true.
        /// </summary>
        public override bool HasTypeFlag(InputType type)
        {
            return (type & InputType.Capital) != 0;
        }
        public override double GetPrice(string regionName, int period)
        {
            // A value exists only after CompleteInit seeds the costs or SetPrice sets this period.
            // A clone starts with empty costs.
            Util.Assert(_adjustedCosts[period].IsInited);
            return _adjustedCosts[period];
        }

        public override void SetPrice(string regionName, double price, int period)
        {
            _adjustedCosts[period] = price;
        }

        public override double GetPhysicalDemand(int period)
        {
            return 0;
        }


        /// <summary>
        /// No physical demand is tracked, so demand passed in is dropped and GetPhysicalDemand
        /// returns 0.
        /// </summary>
        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName, int period)
        {
        }

        public override double GetIncomeElasticity(int period)
        {
            return 0;
        }

        public override double GetPriceElasticity(int period)
        {
            return 0;
        }

        public override double GetTechChange(int period)
        {
            return _techChange;
        }

        public override void CopyParam(IInput input, int period)
        {
            input.CopyParamsInto(this, period);
        }
        /// <summary>
        /// This input is the source and the argument is the target: the target's coefficient for
        /// the period is copied from the source's previous period. The period must be at least 1.
        /// </summary>
        public override void CopyParamsInto(InputCapital input, int period)
        {
            input._adjustedCoefficients[period] = _adjustedCoefficients[period - 1];
        }

        /// <summary>
        /// Tech change is copied from the next item, not interpolated, and the fixed charge rate is
        /// left as it was. The levelized cost is interpolated directly rather than recomputed, and
        /// adjusted costs are not touched. For example, year 2015 between 2010 at an overnight cost
        /// of 1000 and 2020 at 1200 gives 1100.
        /// </summary>
        public override void DoInterpolations(int year, int prevYear, int nextYear,
            IInterpolatable previousItem, IInterpolatable nextItem)
        {
            InputCapital prevInput = previousItem as InputCapital;
            InputCapital nextInput = nextItem as InputCapital;
            _techChange = nextInput._techChange;
            _capitalOvernight = Util.LinearInterpolateY(year, prevYear, nextYear,
                prevInput._capitalOvernight, nextInput._capitalOvernight);

            _lifetimeCapital = Util.LinearInterpolateY(year, prevYear, nextYear,
                prevInput._lifetimeCapital, nextInput._lifetimeCapital);

            _levelizedCapitalCost = Util.LinearInterpolateY(year, prevYear, nextYear,
                prevInput._levelizedCapitalCost, nextInput._levelizedCapitalCost);

            _capacityFactor = Util.LinearInterpolateY(year, prevYear, nextYear,
                prevInput._capacityFactor, nextInput._capacityFactor);

        }
        /// <summary>
        /// The levelized cost and cost values shown are the stored fields, not freshly derived
        /// ones.
        /// </summary>
        public override void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
            string rowHeader = "input-capital";

            table.SetData(period, _capitalOvernight, rowHeader, "<capital-overnight");
            table.SetData(period, _lifetimeCapital,  rowHeader, "<lifetime-capital" );
            table.SetData(period, _fixedChargeRate,  rowHeader, "<fixed-charge-rate");
            table.SetData(period, _capacityFactor,   rowHeader, "<capacity-factor"  );
            table.SetData(period, _levelizedCapitalCost, rowHeader, "levelizedCost");
            table.SetData(period, _cost,                 rowHeader, "cost" );
            vintageTable.AddRow(_adjustedCosts,        rowHeader, "AdjCost");
            vintageTable.AddRow(_adjustedCoefficients, "",        "AdjCoef");
        }

        /// <summary>
        /// These setters change only the stored field. The levelized cost and the per-period costs
        /// keep their old values until CompleteInit runs again.
        /// </summary>
        public double CapitalOvernight
        {
            get => _capitalOvernight;
            set => _capitalOvernight = value;
        }
        public double LifetimeCapital
        {
            get => _lifetimeCapital;
            set => _lifetimeCapital = value;
        }
        public double CapacityFactor
        {
            get => _capacityFactor;
            set => _capacityFactor = value;
        }

        public double FixedChargeRate
        {
            get => _fixedChargeRate;
            set => _fixedChargeRate = value;
        }

        public double Cost
        {
            get => _cost;
            set => _cost = value;
        }

        /// <summary>
        /// Recorded in CompleteInit from the values at that moment, and readable afterwards for
        /// comparison with edited values.
        /// </summary>
        public double OriginalFixedChargeRate { get; private set; }

        public double OriginalCapitalOvernight { get; private set; }

        public double OriginalCapacityFactor { get; private set; }

        /// <summary>
        /// Lists the four editable inputs, each tagged with the price unit, followed by the
        /// read-only levelized cost.
        /// </summary>
        public override List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit)
        {
            List<ParameterDef> results = new List<ParameterDef>();
            ParameterDef def;
            def = new ParameterDef
            {
                IsEditable = true,
                Unit = priceUnit,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "capital-overnight",
                DisplayName = "<",
                Value = _capitalOvernight
            };
            results.Add(def);

            def = new ParameterDef
            {
                IsEditable = true,
                Unit = priceUnit,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "lifetime-capital",
                DisplayName = "<",
                Value = _lifetimeCapital
            };
            results.Add(def);

            def = new ParameterDef
            {
                IsEditable = true,
                Unit = priceUnit,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "fixed-charge-rate",
                DisplayName = "<",
                Value = _fixedChargeRate
            };

            results.Add(def);
            def = new ParameterDef
            {
                IsEditable = true,
                Unit = priceUnit,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "tech-change",
                DisplayName = "<",
                Value = _techChange
            };
            results.Add(def);

            // The levelized cost reported is the stored value, so edits to the fields above do not
            // show here until it is recomputed.
            def = new ParameterDef
            {
                IsEditable = false,
                Unit = priceUnit,
                Category = Category,
                DisplayName = "levelized-cost",
                Value = _levelizedCapitalCost
            };
            results.Add(def);
            return results;
        }
    }
}
