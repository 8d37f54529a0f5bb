/*
 * Models a non-energy cost input whose price is a parsed per-unit cost and whose coefficient
 * defaults to 1. ParseXml reads the name, input-cost and tech-change, and CompleteInit seeds the
 * adjusted-cost vector from that cost. InitCalc then resets the current period's cost and sets its
 * coefficient to 1, so SetPrice or SetCoefficient changes last only until the next InitCalc for
 * that period. It reports no physical demand or elasticities, and when parameters are copied it
 * carries a coefficient forward by one period. GetParameters and PresentDataTable expose the cost
 * and tech change for editing and reporting.
 */
using MathNet.Numerics;
using Common;
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Functions
{
    public class NonEnergyInput : XcamInput
    {
        /// <summary>
        /// The parsed cost; each InitCalc restarts the per-period adjusted cost from it.
        /// </summary>
        private MyValue _cost;
        private MyValue _techChange;
        /// <summary>
        /// Per-period price and coefficient, read by GetPrice and GetCoefficient, which assert that
        /// the period was set.
        /// </summary>
        private PeriodVector<MyValue> _adjustedCosts = new PeriodVector<MyValue>();
        private PeriodVector<MyValue> _adjustedCoefficients = new PeriodVector<MyValue>();

        public NonEnergyInput() { }
        public NonEnergyInput(string name) { _name = name; }

        public static string XmlNameStatic { get { return "minicam-non-energy-input"; } }
        public override string XmlName { get { return XmlNameStatic; } }

        public override string XmlReportingName { get { return "input-non-energy"; } }

        public override void ParseXml(XmlNode inputNode)
        {
            _name = XmlHelper.GetAttr<string>(inputNode, "name");

            // The rest of the system depends on NonEnergyInput having a name
            // that's an empty string rather than null.
            if (_name == null)
            {
                _name = "";
            }

            foreach (XmlNode currNode in inputNode.ChildNodes)
            {
                if (currNode.Name == "input-cost")
                    _cost = XmlHelper.GetValue<double>(currNode);
                else if (currNode.Name == "tech-change")
                    _techChange = XmlHelper.GetValue<double>(currNode);
                else
                    XmlHelper.ProcessUnknownNode(this, currNode.Name);
            }
        }


        public override void CompleteInit(string regionName, string sectorName, string subsectorName, string techName,
                                          Xcam.Containers.Info techInfo, Marketplace marketplace)
        {
            // Seeds the adjusted costs from the parsed cost; the names and the market place are
            // not used.
            _adjustedCosts.Assign(_cost);
        }

        public override double GetCalibrationQuantity(int period)
        {
            return -1d;
        }

        #region IInput Implementation

        public override IInput Clone()
        {
            // A clone shares the parsed cost and tech change but gets fresh, empty per-period
            // vectors. GetPrice and GetCoefficient therefore assert for a period until it is
            // filled again.
            var clone = MemberwiseClone() as NonEnergyInput;
            clone._adjustedCosts = new PeriodVector<MyValue>();
            clone._adjustedCoefficients = new PeriodVector<MyValue>();
            return clone;
        }

        public override void InitCalc(string regionName, string sectorName, 
                                      bool isNewInvestmentPeriod, bool isTrade,
                                      Info techInfo, int period)
        {
            // Each InitCalc discards any price or coefficient set earlier for this period.
            _adjustedCosts[period] = _cost;
            _adjustedCoefficients[period] = 1.0;
        }

        public override double GetCoefficient(int period)
        {
            Util.Assert(_adjustedCoefficients[period].IsInited, "GetCoefficient", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\NonEnergyInput.cs");
            return _adjustedCoefficients[period];
        }

        public override double GetCO2EmissionsCoefficient(string ghgName, int period)
        {
            return 0;
        }

        public override bool HasTypeFlag(InputType type)
        {
            // True when the requested flags share any bit with Material or Capital, so a combined
            // query such as Material | Energy also matches.
            return ( type & (InputType.Material | InputType.Capital) ) != 0;
        }

        public override void SetCoefficient(double coefficient, int period)
        {
            _adjustedCoefficients[period] = coefficient;
        }

        public override double GetPrice(string regionName, int period)
        {
            Util.Assert(_adjustedCosts[period].IsInited, "GetPrice", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\NonEnergyInput.cs");
            return _adjustedCosts[period];
        }

        public override void SetPrice(string regionName, double price, int period)
        {
            _adjustedCosts[period] = price;
        }

        public override double GetPhysicalDemand(int period)
        {
            // Non-energy inputs report no physical demand, and SetPhysicalDemand below discards
            // whatever it is given.
            return 0;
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

        #endregion

        #region Iinput

        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName, int period)
        {
        }

        #endregion

        #region IClonable Implementation

        public override void CopyParam(IInput input, int period)
        {
            input.CopyParamsInto(this, period);
        }

        public override void CopyParamsInto(NonEnergyInput input, int period)
        {
            // Requires period > 0 because it reads the previous period. For period 3, input's
            // coefficient for 3 becomes this input's coefficient for 2. Costs are not copied.
            Util.Assert ((period > 0), "CopyParamsInto", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\NonEnergyInput.cs");
            input._adjustedCoefficients[period] = _adjustedCoefficients[period - 1];
        }


        #endregion

        public override void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousItem, IInterpolatable nextItem)
        {
            // Both neighbours must be NonEnergyInput; otherwise the as casts yield null and
            // reading _cost throws. Only the cost is interpolated, not the tech change or the
            // adjusted vectors.
            NonEnergyInput prev = previousItem as NonEnergyInput;
            NonEnergyInput next = nextItem as NonEnergyInput;
            _cost = Util.LinearInterpolateY(year, previousYear, nextYear, prev._cost, next._cost);
        }

        public double Cost {
            get {
                return _cost;
            }
            set {
                _cost = value;
            }
        }
        public PeriodVector<MyValue> AdjustedCosts {
            get {
                return _adjustedCosts;
            }
        }
            //ITechnologyReporting Implementation
        public override void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
            // The scalar cost and tech change go under the NonEnergy label, while the vintage
            // table receives the whole per-period vectors of adjusted cost and coefficient.
            string postfix = "NonEnergy";
            table.SetData( period, (double)_cost, 
                postfix, "<Cost");
            table.SetData( period, (double)_techChange, 
                postfix, "<TechChange");
            vintageTable.AddRow( _adjustedCosts, 
                postfix, "Adj cost" );
            vintageTable.AddRow( _adjustedCoefficients, 
                "", "Adj coef" );
        }

        public override List<ParameterDef> GetParameters (int period, string outputUnit, string priceUnit)
        {
            List<ParameterDef> resultList = new List<ParameterDef>();

            // Each entry's XmlName matches an element that ParseXml reads, and ParentXml and
            // ParentName tie the entry to this input. Only the cost entry carries the price unit.
            ParameterDef currencyDef = new ParameterDef ();
            currencyDef.IsEditable = true;
            currencyDef.Unit = priceUnit;
            currencyDef.Category = Category;
            

            // invisible currency def for connecting dialog to this input.
            currencyDef.ParentXml = XmlName;
            currencyDef.ParentName = Name;
            
            currencyDef.XmlName = "input-cost";
            currencyDef.DisplayName = "<";
            currencyDef.Value = (double) _cost;
            resultList.Add(currencyDef);

            currencyDef = new ParameterDef ();
            currencyDef.IsEditable = true;
            currencyDef.Category = this.Category;

            // invisible currency def for connecting dialog to this input.
            currencyDef.ParentXml = this.XmlName;
            currencyDef.ParentName = this.Name;

            currencyDef.XmlName = "tech-change";
            currencyDef.DisplayName = "<";
            currencyDef.Value = (double) _techChange;
            resultList.Add(currencyDef);
       
             return resultList;
        }

    }
}
