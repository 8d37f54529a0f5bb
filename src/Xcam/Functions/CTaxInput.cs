/*
 * Models a carbon tax input that adds a price but no physical demand. ParseXml reads the input's
 * name and its fuel carbon coefficient. CompleteInit keeps the marketplace and region and records
 * the dependency on the market of that name. GetPrice then multiplies that market's price by the
 * CO2 price and the coefficient, with fixed scaling. GetParameters reports the coefficient and
 * that price for editing and display. Demand, emissions and coefficient return fixed values and
 * the setters ignore their arguments, so solving never changes this input.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Technologies;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Policy;
using Xcam.Resources;
using Xcam.Sectors;
using Xcam.Utils;
using Common;

namespace Xcam.Functions
{
    /// <summary>
    /// Carbon tax input, priced as market price x CO2 price x fuel carbon coefficient.
    /// </summary>
    public class CTaxInput : XcamInput
    {
        public static string XmlNameStatic { get { return "ctax-input"; } }
        public override string XmlName { get { return XmlNameStatic; } }
        public override string XmlReportingName { get { return XmlNameStatic; } }
        /// <summary>
        /// Stays 0 when "fuel-C-coef" is absent, and then GetPrice returns 0 whatever the market
        /// prices are.
        /// </summary>
        private double _cachedCCoef = 0;

        /// <summary>
        /// The coefficient is a double, so each clone gets its own copy of it.
        /// </summary>
        public override IInput Clone() {
            // Shallow copy, so clones share the marketplace reference.
            return MemberwiseClone() as CTaxInput;
        }

        public override void CopyParam(IInput input, int period) {
        }

        public override void ParseXml( XmlNode aNode ) {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode curr in aNode.ChildNodes) {
                // Text and whitespace children are skipped so they do not reach
                // ProcessUnknownNode.
                if (curr.Name == "#text") {
                }
                else if (curr.Name == "fuel-C-coef") {
                    _cachedCCoef = XmlHelper.GetValue<double>(curr);
                }
                else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        public override void CompleteInit( string regionName, string sectorName, string subsectorName, string techName, Info techInfo, Marketplace marketplace) {
            _marketplace = marketplace;
            // Kept because GetParameters has no region argument of its own.
            _region = regionName;
            // The dependency is registered for the sector, not the technology.
            marketplace.DependencyFinder.AddDependency(sectorName, regionName, _name, regionName, true);
        }

        public override void InitCalc( string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade, Info techInfo, int period) {
            Util.Assert(!String.IsNullOrEmpty(regionName));
        }

        public override double GetCO2EmissionsCoefficient(string ghgName, int period) {
            return 0;
        }

        /// <summary>
        /// Together with the empty SetPhysicalDemand, this keeps the input from ever adding demand
        /// to a market.
        /// </summary>
        public override double GetPhysicalDemand(int period) {
            return 0;
        }

        public override double GetCarbonContent(int period) {
            return 0;
        }

        public override void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName, int period) {
        }

        /// <summary>
        /// Fixed at 1, and SetCoefficient ignores its argument, so calibration cannot scale this
        /// input.
        /// </summary>
        public override double GetCoefficient(int period) {
            return 1;
        }

        public override void SetCoefficient(double coefficient, int period) {
        }

        public override double GetPrice( string regionName, int period) {
            // Both prices are read on every call, so the result tracks whatever the markets hold
            // at that moment.
            double price = _marketplace.GetPrice(_name, regionName, period, true);
            double CO2price = _marketplace.GetPrice("CO2", regionName, period, false);

            // The tax is zero when either price equals 1e6.
            if (price!=Marketplace.NoMarketPrice && CO2price !=Marketplace.NoMarketPrice)
            {   
                // Example: 2 x 50 x 20 / 2.212 x 0.001 is about 0.904.
                return price * CO2price * _cachedCCoef/2.212 * 0.001;
            }
            else{
                return  0;
            }
        }
            
        public override void SetPrice( string regionName, double price, int period) {

        }

        /// <summary>
        /// -1 is the same value BuildingServiceInput uses for reporting no calibration quantity.
        /// </summary>
        public override double GetCalibrationQuantity(int period) {
            return -1;
         }

        public override bool HasTypeFlag(InputType type) {
            // Reports the Tax flag only.
            return ((type & InputType.Tax) != 0);
        }

        public override double GetIncomeElasticity(int period) {
            return 0; // currently not supported 
        }

        public override double GetPriceElasticity(int period) {
            return 0; // currently not supported 
        }

        public override double GetTechChange(int period) {
            return 0; // currently not supported 
        }

        public override void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period)
        {
        }


        /// <summary>
        /// Returns two entries in order: the coefficient, editable and tied back to the
        /// "fuel-C-coef" element of this input, then the current price.
        /// </summary>
        public override List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit)
        {
            List<ParameterDef> parameters = new List<ParameterDef>();
            ParameterDef param;

            param = new ParameterDef() { IsEditable = true, Category = this.Category, ParentXml = this.XmlName, ParentName = this.Name, XmlName = "fuel-C-coef", DisplayName = "<", Value = _cachedCCoef };
            parameters.Add(param);

            // Uses the region stored in CompleteInit, so this must run after initialization.
            double value = GetPrice(_region, period);
            // This entry has no XmlName and is not editable, so it is shown but maps back to no
            // XML element.
            param = new ParameterDef() { IsEditable = false, Unit=priceUnit, Category = this.Category, DisplayName = "price", Value = value };
            parameters.Add(param);

            return parameters;
        }
    }
}
