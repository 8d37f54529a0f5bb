/*
 * Builds a discrete-choice object from an XML node. The node's name picks either RelativeCostLogit
 * or AbsoluteCostLogit, and IsOfType accepts exactly those two names.
 */
using System.Xml;
using Xcam.Utils;

namespace Xcam.Functions
{
    class DiscreteChoiceFactory
    {
        public static bool IsOfType(string type)
        {
            return type == RelativeCostLogit.XmlNameStatic ||
                   type == AbsoluteCostLogit.XmlNameStatic;
        }

        public static IDiscreteChoice CreateFromXml(XmlNode node)
        {
            // Any node name other than the relative-cost one is parsed as AbsoluteCostLogit.
            // Callers should check IsOfType first so that a wrong node is not parsed as absolute
            // cost.
            if (node.Name == RelativeCostLogit.XmlNameStatic)
            {
                RelativeCostLogit dc = null;
                XmlHelper.ParseSingleNode(node, ref dc);
                return dc;
            }
            else // Should be absolute cost... don't worry about it.
            {
                AbsoluteCostLogit dc = null;
                XmlHelper.ParseSingleNode(node, ref dc);
                return dc;
            }

        }
    }
}
