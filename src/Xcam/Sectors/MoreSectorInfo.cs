using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Marker type with no members of its own; it is passed to subsector InitCalc and may be null
    /// there.
    /// </summary>
    public class MoreSectorInfo : IRoundTrippable, IParsable
    {
        public static string XmlNameStatic { get { return "moreSectorInfo"; } }

        /// <summary>
        /// The type holds no values, so any child element is unknown.
        /// </summary>
        public virtual void ParseXml( System.Xml.XmlNode aNode )
        {
            foreach( System.Xml.XmlNode node in aNode.ChildNodes )
            {
                XmlHelper.ProcessUnknownNode( this, node.Name );
            }
        }
    }
}
