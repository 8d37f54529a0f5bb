/*
 * Models an input with no price or cost whose only state is a per-period physical demand.
 * SetPhysicalDemand writes that demand, and GetPhysicalDemand and PhysicalDemands read it back.
 * The input has a fixed coefficient of 1, a price of 0, and zero elasticities and tech change, and
 * it counts as an energy input in type queries. From XML it accepts only a name, passing every
 * child element to ProcessUnknownNode. Initialization and pricing calls leave it unchanged.
 */
using System.Collections.Generic;
using System.Xml;
using Xcam.Utils;
using Xcam.Markets;
using Xcam.Emissions;
using Xcam.Sectors;
using Xcam.Containers;
using Xcam.Technologies;
using Common;

namespace Xcam.Functions
{
    public class RenewableInput : XcamInput
    {
        /// <summary>
        /// Indexed by period; the only value this input stores apart from its name.
        /// </summary>
        private PeriodVector<MyValue> _physicalDemands = new PeriodVector<MyValue>();

        public RenewableInput() { }
        public RenewableInput(string name) { _name = name; }

        public static string XmlNameStatic { get { return "renewable-input"; } }
        public override string XmlName { get { return XmlNameStatic; } }

        public override string XmlReportingName { get { return "input-renewable"; } }

        public override void ParseXml(XmlNode inputNode)
        {
            _name = XmlHelper.GetAttr<string>( inputNode, "name" );
            foreach ( XmlNode currNode in inputNode.ChildNodes ) {
                XmlHelper.ProcessUnknownNode( this, currNode.Name );
            }
        }

        public override void CompleteInit(string regionName, string sectorName, string subsectorName, string techName,
                                          Xcam.Containers.Info techInfo, Marketplace marketplace)
        {
        }

        public override double GetCalibrationQuantity(int period)
        {
            return -2;
        }

        #region IInput Implementation

        public override IInput Clone()
        {
            // A clone starts with an empty demand vector instead of sharing the original's.
            var clone = MemberwiseClone() as RenewableInput;
            clone._physicalDemands = new PeriodVector<MyValue>();
            return clone;
        }

        public override void InitCalc(string regionName, string sectorName, 
                                      bool isNewInvestmentPeriod, bool isTrade,
                                      Info techInfo, int period)
        {
        }

        public override double GetCoefficient(int period)
        { 
            // renewable input is not a subsector-level input
            return 1;
        }

        public override double GetCO2EmissionsCoefficient(string ghgName, int period)
        {
            return 0;
        }

        public override bool HasTypeFlag(InputType type)
        {
            // Matches any query whose flags include the Energy bit.
            return ( type & InputType.Energy ) != 0;
        }

        public override void SetCoefficient(double coefficient, int period)
        {
            // Setting a coefficient triggers the assert; the coefficient stays 1.
            Util.Assert( false, "SetCoefficient", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Functions\\RenewableInput.cs" );
        }

        public override double GetPrice(string regionName, int period)
        {
            return 0;
        }

        /// <summary>
        /// The price stays 0 whatever value is passed.
        /// </summary>
        public override void SetPrice(string regionName, double price, int period)
        {
        }

        public override double GetPhysicalDemand(int period)
        {
            return _physicalDemands[period];
        }

        public override PeriodVector<MyValue> PhysicalDemands { get { return _physicalDemands; } }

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
            return 0;
        }

        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName, int period)
        {
            // The shares and the region are ignored; the demand is stored as given, for this
            // period only.
            _physicalDemands[period] = physicalDemand;
        }

        #endregion

        #region IClonable Implementation

        public override void CopyParam(IInput input, int period)
        {
            // Double dispatch: the argument's CopyParamsInto overload for RenewableInput does the
            // copying. For a NodeInput argument that overload does nothing.
            input.CopyParamsInto(this, period);
        }

        #endregion

        //ITechnologyReporting Implementation
        public override void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
            // The label includes the input name, for example "Renewable[wind]", and only the
            // demand vector is reported.
            string postfix = string.Format( "Renewable[{0}]", _name );
            vintageTable.AddRow( _physicalDemands,
                postfix, "Demand" );
        }

        public override List<ParameterDef> GetParameters (int period, string outputUnit, string priceUnit)
        {
            // No editable parameters are offered for this input.
            return new List<ParameterDef>();
        }
    }
}
