/*
 * Contract for objects that read their settings from an XML node.
 */
using System.Xml;

namespace Xcam.Utils
{
    public interface IParsable
    {
        void ParseXml(XmlNode node);
    }
}
