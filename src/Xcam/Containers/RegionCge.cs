/*
 * A region variant that adds no XML elements of its own, so the base parser reports anything it
 * does not recognize.
 */
using Xcam.Utils;
using System.Xml;

namespace Xcam.Containers
{
    public class RegionCGE : Region
    {
        public static string XmlNameStatic => "regionCGE";

        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            return false;
        }

        internal override void UpdateAllOutputContainers(int period)
        {
        }
    }
}
