using XmlNode = System.Xml.XmlNode;

namespace Xcam.Solutions
{
    /// <summary>
    /// Factory class for generating solution info filters.
    /// </summary>
    internal class SolutionInfoFilterFactory
    {
        /// <summary>
        /// Check if the XML name is one of the known solution info filter types.
        /// </summary>
        public static bool IsOfType(string xmlName)
        {
            // This list must stay in step with the branches in CreateFromString.
            return xmlName == SolvableNRSolutionInfoFilter.XmlNameStatic
                || xmlName == SolvableSolutionInfoFilter.XmlNameStatic
                || xmlName == UnsolvedSolutionInfoFilter.XmlNameStatic;
        }

        /// <summary>
        /// Creates the filter whose XML name is given; an unknown name returns null.
        /// </summary>
        public static ISolutionInfoFilter CreateFromString(string filterName)
        {
            ISolutionInfoFilter retval = null;

            if (filterName == SolvableNRSolutionInfoFilter.XmlNameStatic)
            {
                retval = new SolvableNRSolutionInfoFilter();
            }
            else if (filterName == SolvableSolutionInfoFilter.XmlNameStatic)
            {
                retval = new SolvableSolutionInfoFilter();
            }
            else if (filterName == UnsolvedSolutionInfoFilter.XmlNameStatic)
            {
                retval = new UnsolvedSolutionInfoFilter();
            }
            return retval;
        }

        /// <summary>
        /// Creates a filter from the node's name and parses the node. An unrecognised name
        /// returns null without parsing.
        /// </summary>
        public static ISolutionInfoFilter CreateAndParse(XmlNode node)
        {
            ISolutionInfoFilter retval = CreateFromString(node.Name);
            if (retval != null)
            {
                retval.ParseXml(node);
            }
            return retval;
        }
    }
}
