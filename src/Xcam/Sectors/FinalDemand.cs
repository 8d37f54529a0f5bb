/*
 * Abstract contract for a region's final demands: parsing, one-time market setup in CompleteInit,
 * per-period InitCalc and SetFinalDemand, visiting, an energy-weighted price, and a Clone that the
 * concrete demand makes independent of the original.
 */
using System.Xml;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Base class for the final demands of a region.
    /// </summary>
    public abstract class FinalDemand : IParsable, IVisitable, INamed, IRoundTrippable
    {
        public abstract string Name { get; }

        public abstract void ParseXml(XmlNode node);

        public abstract void Accept(IVisitor visitor, int period);

        internal abstract void InitCalc(string regionName, GDP gdp, Demographic demographic, int period);

        internal abstract void CompleteInit(string regionName, Info regionInfo, Marketplace marketplace);

        internal abstract double GetWeightedEnergyPrice(string regionName, int period, Marketplace marketplace);

        internal abstract void SetFinalDemand(string regionName, Demographic demographic, GDP gdp, int period, Marketplace marketplace);

        internal abstract FinalDemand Clone();
    }
}
