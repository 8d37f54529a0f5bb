using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Utils;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Functions;
using Xcam.Technologies;
using Common;

namespace Xcam.Emissions
{
    /// <summary>
    /// Base for greenhouse gases. Each per-period net value is pushed to the gas's market as
    /// demand.
    /// </summary>
    public abstract class Emission : IParsable, INamed, IVisitable, IInterpolatable, IRoundTrippable
    {
        internal const double CVRT_TG_MT = 0.001;     //!< Convert TgC to MTc

        protected string _name;
        protected string _emissionsUnit;       //!< Units of CO2 equivalence emissions for this technology
        protected Marketplace _marketplace;
        protected CachedMarket _cachedMarket;

        //! emissions vector for GHG
        //! Net emissions of GHG, positive is emissions, negative is sequestration
        protected PeriodVector<double> _emissions = new PeriodVector<double>();

        //! Amount captured and sequestered (negative nominal value).
        protected PeriodVector<double> _emissionsSequestered = new PeriodVector<double>();


        //! Return name 
        public string Name => _name;

        //! Return emissions Units
        public string EmissionsUnit => _emissionsUnit;

        //! Get net emissions
        public PeriodVector<double> Emissions => _emissions;
        public PeriodVector<double> EmissionsSequestered => _emissionsSequestered;

        //! Return string containing name and type, used primarily for diagnostics
        public override string ToString()
        {
            return string.Format("{0}: {1}", GetType().Name, _name);
        }

        public static bool IsGhgNode(string nodeName)
        {
            return (nodeName == CO2Emission.XmlNameStatic) || (nodeName == NonCO2Emission.XmlNameStatic);
        }

        //! Return a new instance of the desired emission type
        public static Emission Create(string nodeName)
        {
            if (nodeName == CO2Emission.XmlNameStatic)
                return new CO2Emission();
            else if (nodeName == NonCO2Emission.XmlNameStatic)
                return new NonCO2Emission();
            else
                return null;
        }

        public virtual void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode curr in aNode.ChildNodes)
            {
                // Whitespace text nodes are skipped so they are not reported as unknown.
                if (curr.Name == "#text") continue;
                if (curr.Name == "emissions-unit")
                {
                    _emissionsUnit = XmlHelper.GetValue<string>(curr);
                }
                else
                {
                    // Let the derived type process the node.
                    bool processed = ParseDerivedClassXml(curr);
                    if (!processed)
                    {
                        XmlHelper.ProcessUnknownNode(this, curr.Name);
                    }
                }
            }
        }

        //! Return the value of this ghg. Not named calcGHG() since each derived version has a different signature (different passed params).
        internal abstract double GetGHGValue(string regionName, List<IInput> inputs, List<IOutput> outputs, ICaptureComponent sequestrationDevice, int period);

        protected abstract bool ParseDerivedClassXml(XmlNode node);

        // return whether the specified XML node is used for defining driver information for GHG's
        private bool IsEmissionsDriverNode(string nodeName)
        {
            return (nodeName == InputDriver.XmlNameStatic
                    || nodeName == OutputDriver.XmlNameStatic
                    || nodeName == InputOutputDriver.XmlNameStatic);
        }

        internal virtual void CompleteInit(string regionName, string sectorName, Info techInfo, Marketplace marketplace)
        {
            _marketplace = marketplace;

            // Registers the sector as depending on this gas's market in the same region.
            marketplace.DependencyFinder.AddDependency(sectorName, regionName, _name, regionName, false);
        }

        internal virtual Emission Clone()
        {
            // MemberwiseClone shares the marketplace and cached market with the source. Only the
            // result vectors are replaced.
            Emission cloneEmission = MemberwiseClone() as Emission;

            // Need to reset the _emissions and _emissionsSequestered.
            cloneEmission._emissions = new PeriodVector<double>();
            cloneEmission._emissionsSequestered = new PeriodVector<double>();

            return cloneEmission;
        }

        internal virtual void InitCalc(string regionName, Info localInfo, int period)
        {
            // Requires CompleteInit first, which sets _marketplace. It must run every period
            // before CalcEmission uses the cached market.
            _cachedMarket = _marketplace.LocateMarket(_name, regionName, period);
        }

        protected void AddEmissionsToMarket(string regionName, int period)
        {
            // Adds, not sets, this period's net emissions to the market demand. Calling it twice
            // for a period counts the emissions twice.
            _cachedMarket.AddToDemand(_name, regionName, "Emissions", "", "", _emissions[period], 1, 1, 1, period, _marketplace, false);
        }

        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitGHG(this, period);
            visitor.EndVisitGHG(this, period);
        }

        public virtual void DoInterpolations(int year, int previousYear, int nextYear, IInterpolatable previousInput, IInterpolatable nextInput) { }

        internal abstract void CalcEmission(string regionName, List<IInput> inputs, List<IOutput> outputs, GDP gdp, ICaptureComponent sequestrationDevice, int period);

        internal abstract void CopyGHGParameters(Emission prevGHG);

        internal double GetEmission(int period)
        {
            // Fails the assert for a period beyond the vector length.
            Util.Assert(period < Emissions.Length);
            return _emissions[period];
        }

        internal abstract string XmlName { get; }
    }
}
