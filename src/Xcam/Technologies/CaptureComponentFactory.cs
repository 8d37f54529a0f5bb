namespace Xcam.Technologies
{
    using XmlNode = System.Xml.XmlNode;

    /// <summary>
    /// Factory class for generating capture components.
    /// </summary>
    internal class CaptureComponentFactory
    {
        /// <summary>
        /// Check if the node containing XML data is of a capture component type.
        /// </summary>
        /// <param name="xmlName"> A string specifying the XML name of the element.
        /// </param>
        /// <returns> Whether the name is one of the known capture component types.
        /// </returns>
        public static bool IsOfType(string xmlName)
        {
            // This list must stay in step with the branches in CreateAndParse, or a name accepted
            // here would yield null there.
            return xmlName == PowerPlantCaptureComponent.XmlNameStatic
                || xmlName == StandardCaptureComponent.XmlNameStatic
                || xmlName == NonEnergyUseCaptureComponent.XmlNameStatic;
        }

        /// <summary>
        /// Creates a new capture componenet and parses the corresponding data node.
        /// </summary>
        /// <param name="node"> The XML node to construct from.
        /// </param>
        /// <returns> Capture component that has been parsed.
        /// </returns>
        /// <seealso cref="Xcam.Technologies.StandardCaptureComponent.ParseXml" />
        /// <seealso cref="Xcam.Technologies.PowerPlantCaptureComponent.ParseXml" />
        /// <seealso cref="Xcam.Technologies.NonEnergyUseCaptureComponent.ParseXml" />
        public static ICaptureComponent CreateAndParse(XmlNode node)
        {
            ICaptureComponent retval = null;

            if (node.Name == PowerPlantCaptureComponent.XmlNameStatic)
            {
                retval = new PowerPlantCaptureComponent();
            }
            else if (node.Name == StandardCaptureComponent.XmlNameStatic)
            {
                retval = new StandardCaptureComponent();
            }
            else if (node.Name == NonEnergyUseCaptureComponent.XmlNameStatic)
            {
                retval = new NonEnergyUseCaptureComponent();
            }

            // An unrecognised node name returns null without parsing. Callers should check
            // IsOfType first or test the result for null.
            if (retval != null)
            {
                retval.ParseXml(node);
            }
            return retval;
        }
    }
}
