/*
 * Models a variable operating-and-maintenance cost as an input of a technology. ParseXml reads the
 * cost and a tech-change rate. CompleteInit converts the cost by dividing it by 1000 times
 * GJ_PER_KWH and writes the result as the price of every period. InitCalc sets the period's
 * coefficient to 1, and GetCoefficient and GetPrice assert that their period was set first. The
 * input reports no physical demand, emissions or elasticities.
 */
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class InputOMVar : XcamInput
    {
        /// <summary>
        /// Coefficients are written per period by InitCalc, SetCoefficient and CopyParamsInto;
        /// costs are filled for every period by CompleteInit and may be replaced per period by
        /// SetPrice.
        /// </summary>
        TimeVector<MyValue> _adjustedCoefficients = new PeriodVector<MyValue>();
        TimeVector<MyValue> _adjustedCosts = new PeriodVector<MyValue>();
        private MyValue _techChange, _OMVar;

        /// <summary>
        /// Setting Cost after CompleteInit leaves the per-period prices as they were computed.
        /// </summary>
        public double Cost
        {
            get { return _OMVar; }
            set { _OMVar = value; }
        }

        /// <summary>
        /// The value OM-var had when CompleteInit ran; later changes through Cost leave it
        /// unchanged.
        /// </summary>
        public double OriginalCost { get; private set; }

        public static string XmlNameStatic => "input-OM-var";

        public override string XmlName => XmlNameStatic;

        public override string XmlReportingName => XmlNameStatic;

        public override void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            // Whitespace text nodes are skipped and unknown elements go to ProcessUnknownNode; a
            // missing element leaves its field at its default.
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == "#text")
                    continue;
                if (node.Name == "OM-var")
                {
                    _OMVar = XmlHelper.GetValue<double>(node);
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
            double initCost = CalcOMVarCost();
            // Every period starts with the same converted cost as its price.
            _adjustedCosts.Assign(initCost);
            OriginalCost = _OMVar;
        }

        private double CalcOMVarCost()
        {
            // The conversion is this single division, with no capacity factor, so unlike the
            // fixed-cost input the price does not depend on the technology's info.
            return _OMVar / (1000d * FunctionUtil.GJ_PER_KWH);
        }

        public override void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade,
            Info techInfo, int period)
        {
            // A neutral coefficient of 1 for the period, which GetCoefficient's assertion needs
            // unless SetCoefficient or CopyParamsInto wrote it first.
            _adjustedCoefficients[period] = 1f;
        }

        public override IInput Clone()
        {
            InputOMVar clone = MemberwiseClone() as InputOMVar;
            // The memberwise copy would share the vectors, so the clone gets empty ones and keeps
            // only the scalars; its prices stay unset until CompleteInit runs on it.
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
            return 0;
        }

        public override bool HasTypeFlag(InputType type)
        {
            // A bit test, so a mask combining several input types matches whenever it includes
            // OM_Var.
            return (type & InputType.OM_Var) != 0;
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
            return 0;
        }

        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare,
            string regionName, int period)
        {
            // no-op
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
            // Double dispatch: the argument's CopyParamsInto overload for InputOMVar copies the
            // argument's previous-period coefficient into this input.
            input.CopyParamsInto(this, period);
        }

        public override void CopyParamsInto(InputOMVar input, int period)
        {
            input._adjustedCoefficients[period] = _adjustedCoefficients[period - 1];
        }

        public override void DoInterpolations(int year, int prevYear, int nextYear, IInterpolatable previousItem,
            IInterpolatable nextItem)
        {
            InputOMVar prevOMInput = previousItem as InputOMVar;
            InputOMVar nextOMInput = nextItem as InputOMVar;

            // Only tech change, taken from the next item, and OM-var, interpolated, are updated;
            // the per-period prices keep what CompleteInit wrote.
            _techChange = nextOMInput._techChange;
            _OMVar = Util.LinearInterpolateY(year, prevYear, nextYear, prevOMInput._OMVar, nextOMInput._OMVar);
        }

        public override void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
            // The period table gets the raw OM-var, and the vintage table gets the whole cost and
            // coefficient vectors as rows.
            table.SetData(period, _OMVar, "OMVar", "<OMvar");

            vintageTable.AddRow(_adjustedCosts, "OMVar", "Cost");
            vintageTable.AddRow(_adjustedCoefficients, "", "Coef");
        }

        public override List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit)
        {
            List<ParameterDef> parameters = new List<ParameterDef>();
            // The editable entries carry XmlName values equal to the element names ParseXml reads,
            // with this input as parent.
            var omVarDef = new ParameterDef
            {
                IsEditable = true,
                Unit = priceUnit,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "OM-var",
                DisplayName = "<",
                Value = _OMVar
            };
            parameters.Add(omVarDef);
            var techChangeDef = new ParameterDef
            {
                IsEditable = true,
                Unit = priceUnit,
                Category = Category,
                ParentXml = XmlName,
                ParentName = Name,
                XmlName = "tech-change",
                DisplayName = "<tech-change",
                Value = _techChange
            };
            parameters.Add(techChangeDef);

            // Reads the requested period's adjusted cost directly, without the IsInited assertion
            // GetPrice makes, so it reflects any SetPrice for that period.
            var calculatedDef = new ParameterDef
            {
                IsEditable = false,
                Unit = priceUnit,
                Category = Category,
                DisplayName = "levelized-cost",
                Value = _adjustedCosts[period]
            };
            parameters.Add(calculatedDef);
            return parameters;
        }
    }
}
