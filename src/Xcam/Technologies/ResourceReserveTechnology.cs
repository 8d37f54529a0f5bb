using System.Xml;
using Xcam.Containers;
using Xcam.LandAllocators;
using Xcam.Markets;

namespace Xcam.Technologies
{
    /// <summary>
    /// Technology of a reserve subresource. A vintage produces from the reserve it opened for the
    /// subresource's average production lifetime, which it takes as its lifetime unless one was
    /// read in.
    /// </summary>
    public class ResourceReserveTechnology : Technology
    {
        public ResourceReserveTechnology(string name, int year)
            : base(name, year)
        {
        }

        public static string XmlNameStatic
        {
            get { return "resource-reserve-technology"; }
        }

        public override string XmlName
        {
            get { return XmlNameStatic; }
        }

        /// <summary>
        /// Adds no elements beyond those of Technology.
        /// </summary>
        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            return false;
        }

        /// <summary>
        /// ReserveSubResource puts "average-production-lifetime" in the Info it hands down.
        /// </summary>
        public override void CompleteInit(string regionName, string sectorName, string subsectorName, Info subsectorInfo,
                                          LandAllocator landAllocator, Marketplace marketplace)
        {
            double avgProdLifetime = subsectorInfo.GetDouble("average-production-lifetime", false);
            if (_lifetimeYears == -1 && avgProdLifetime > 0)
            {
                _lifetimeYears = (int)avgProdLifetime;
            }
            base.CompleteInit(regionName, sectorName, subsectorName, subsectorInfo, landAllocator, marketplace);
        }
    }
}
