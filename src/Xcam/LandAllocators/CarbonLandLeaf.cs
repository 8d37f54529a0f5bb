using System.Xml;

namespace Xcam.LandAllocators
{
    class CarbonLandLeaf : LandLeaf
    {
        /// <summary>
        /// The leaf is created with an empty name.
        /// </summary>
        public CarbonLandLeaf(LandAllocatorItem parent) : base(parent, "") { }

        /// <summary>
        /// The XML name for this class.
        /// </summary>
        /// <remarks>
        /// This value should match the string specified in the XML input files
        /// </remarks>
        /// <value>The name that matches that which is used in the XML input files.</value>
        public new static string XmlNameStatic
        {
            get
            {
                return "CarbonLandLeaf";
            }
        }

        public override string XmlName
        {
            get
            {
                return XmlNameStatic;
            }
        }

        /// <summary>
        /// Every child node is accepted, so unknown XML elements never cause an error here.
        /// </summary>
        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            // Accept every node
            return true;
        }
    }
}
