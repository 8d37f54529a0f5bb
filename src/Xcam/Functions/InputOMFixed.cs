/*
 * Models a fixed operating-and-maintenance cost as an input of a technology. ParseXml reads the
 * annual fixed cost and a tech-change rate. CompleteInit then reads the technology's capacity
 * factor, turns the annual cost into a cost per unit of energy, and writes it as the price of
 * every period. InitCalc sets the period's coefficient to 1, and GetCoefficient and GetPrice
 * assert that their period was set, so these three calls must come first. DoInterpolations can
 * fill the scalars for an in-between year from two neighbours.
 */
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class InputOMFixed : XcamInput
    {
        /// <summary>
        /// Coefficients are written per period by InitCalc, SetCoefficient and CopyParamsInto.
        /// Costs are filled for every period by CompleteInit and can be replaced per period by
        /// SetPrice. Their MyValue entries track whether they were set, which the getters assert.
        /// </summary>
        TimeVector<MyValue>
            _adjustedCoefficients = new PeriodVector<MyValue>(),
            _adjustedCosts = new PeriodVector<MyValue>();

        /// <summary>
        /// Read from the technology's info in CompleteInit rather than from this input's XML, and
        /// used only to derive the levelized cost and for reporting.
        /// </summary>
        private double _capacityFactor;
        /// <summary>
        /// _OMFixed and _techChange come from XML, while _levelizedOMFixedCost is derived in
        /// CompleteInit or taken from the neighbours in DoInterpolations.
        /// </summary>
        private MyValue _techChange, _OMFixed, _levelizedOMFixedCost;

        /// <summary>
        /// Setting this after CompleteInit changes only the raw value; the levelized cost and the
        /// per-period prices keep what CompleteInit computed.
        /// </summary>
        public double OMFixed
        {
            get { return _OMFixed; }
            set { _OMFixed = value; }
        }

        /// <summary>
        /// Holds the value OM-fixed had when CompleteInit ran, so later changes through OMFixed
        /// leave it as it was.
        /// </summary>
        public double OriginalOMFixed { get; private set; }

        public static string XmlNameStatic => "input-OM-fixed";

        public override string XmlName => XmlNameStatic;

        public override string XmlReportingName => XmlNameStatic;

        public override void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            // Whitespace text nodes are skipped and any element other than the two known ones goes
            // to ProcessUnknownNode; a missing element leaves its field at its default.
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == "#text")
                    continue;
                if (node.Name == "OM-fixed")
                {
                    _OMFixed = XmlHelper.GetValue<double>(node);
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
            // The capacity factor must be in place before the levelized cost is computed on the
            // next line.
            _capacityFactor = techInfo.GetDouble("tech-capacity-factor");
            _levelizedOMFixedCost = CalcLevelizedOMFixedCost();
            _adjustedCosts.Assign(_levelizedOMFixedCost);
            OriginalOMFixed = _OMFixed;
        }

        /// <summary>
        /// Spreads the annual fixed cost over the energy produced in a year. For example, OM-fixed
        /// 100 with capacity factor 0.5 divides by HOURS_PER_YEAR (8766) * 0.5 * GJ_PER_KWH. A capacity factor of
        /// zero gives an infinite or NaN cost.
        /// </summary>
        private double CalcLevelizedOMFixedCost()
        {
            return _OMFixed / (FunctionUtil.HOURS_PER_YEAR * _capacityFactor * FunctionUtil.GJ_PER_KWH);
        }

        public override void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade,
            Info techInfo, int period)
        {
            // A neutral coefficient of 1 for the period; GetCoefficient asserts unless this,
            // SetCoefficient or CopyParamsInto has written it first.
            _adjustedCoefficients[period] = 1f;
        }

        public override IInput Clone()
        {
            InputOMFixed clone = MemberwiseClone() as InputOMFixed;
            // The memberwise copy keeps the parsed and derived scalars but would share the
            // vectors, so the clone gets empty ones; its prices stay unset until CompleteInit runs
            // on it.
            clone._adjustedCoefficients = new PeriodVector<MyValue>();
            clone._adjustedCosts = new PeriodVector<MyValue>();
            return clone;
        }

        public override double GetCalibrationQuantity(int period)
        {
            return -1;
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
            // OM-fixed has no emissions
            return 0;
        }

        public override bool HasTypeFlag(InputType type)
        {
            // A bit test, so a mask combining several input types matches whenever it includes
            // OM_Fixed.
            return (type & InputType.OM_Fixed) != 0;
        }

        public override double GetPrice(string regionName, int period)
        {
            Util.Assert(_adjustedCosts[period].IsInited);
            return _adjustedCosts[period];
        }

        public override void SetPrice(string regionName, double price, int period)
        {
            _adjustedCosts[period] = price;
        }

        public override double GetPhysicalDemand(int period)
        {
            // fixed OM has no physical demand
            return 0;
        }

        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare,
            string regionName, int period)
        {
            // no-op
        }

        public override double GetIncomeElasticity(int period)
        {
            // no-op
            return 0;
        }

        public override double GetPriceElasticity(int period)
        {
            // no-op
            return 0;
        }

        public override double GetTechChange(int period)
        {
            return _techChange;
        }

        public override void CopyParam(IInput input, int period)
        {
            // Double dispatch: the call lands in the argument's CopyParamsInto overload for
            // InputOMFixed, which copies the argument's previous-period coefficient into this
            // input.
            input.CopyParamsInto(this, period);
        }

        public override void CopyParamsInto(InputOMFixed input, int period)
        {
            // Period 0 has no previous period to copy from.
            Util.Assert(period > 0);
            input._adjustedCoefficients[period] = _adjustedCoefficients[period - 1];
        }

        public override void DoInterpolations(int year, int prevYear, int nextYear, IInterpolatable previousItem,
            IInterpolatable nextItem)
        {
            InputOMFixed prevOMInput = previousItem as InputOMFixed;
            InputOMFixed nextOMInput = nextItem as InputOMFixed;

            // Tech change is taken from the next item, not interpolated. Neighbours of another
            // type make the as-casts null, and the field reads then throw.
            _techChange = nextOMInput._techChange;
            _OMFixed = Util.LinearInterpolateY(year, prevYear, nextYear, prevOMInput._OMFixed, nextOMInput._OMFixed);
            // The levelized cost is interpolated from the neighbours' levelized costs rather than
            // recomputed from the interpolated OM-fixed and capacity factor, and the per-period
            // prices are left unchanged.
            _levelizedOMFixedCost = Util.LinearInterpolateY(year, prevYear, nextYear, prevOMInput._levelizedOMFixedCost,
                nextOMInput._levelizedOMFixedCost);
            _capacityFactor = Util.LinearInterpolateY(year, prevYear, nextYear, prevOMInput._capacityFactor,
                nextOMInput._capacityFactor);
        }

        public override void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
            string root = "OMFixed";
            // Current-period scalars go to the period table, while the whole cost and coefficient
            // vectors go to the vintage table as rows, the coefficient row under an empty root.
            table.SetData(period, _OMFixed, root, "<OM-fixed");
            table.SetData(period, _capacityFactor, root, "<capacity-factor");
            table.SetData(period, _levelizedOMFixedCost, root, "levelizedCost");

            vintageTable.AddRow(_adjustedCosts, root, "Cost");
            vintageTable.AddRow(_adjustedCoefficients, "", "Coef");
        }

        public override List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit)
        {
            List<ParameterDef> parameters = new List<ParameterDef>();
            // The two editable entries carry XmlName values equal to the element names ParseXml
            // reads, with this input as parent; the levelized cost entry is read-only and has no
            // parent XML.
            var omFixedDef = new ParameterDef
            {
                IsEditable = true,
                Unit = priceUnit,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "OM-fixed",
                DisplayName = "<",
                Value = _OMFixed
            };
            parameters.Add(omFixedDef);
            var techChangeDef = new ParameterDef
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
            parameters.Add(techChangeDef);

            var levelizedCostDef = new ParameterDef
            {
                IsEditable = false,
                Unit = priceUnit,
                Category = Category,
                DisplayName = "levelized-cost",
                Value = _levelizedOMFixedCost
            };
            parameters.Add(levelizedCostDef);
            return parameters;
        }
    }
}
