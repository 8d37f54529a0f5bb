using System.Xml;

using Xcam.Utils;
using Xcam.Containers;

namespace Xcam.Climates
{
    /// <summary>
    /// Placeholder climate model that sets the minimum required variables.
    /// </summary>
    internal class MagiccModel : IClimateModel, IParsable
    {
        public static string XmlNameStatic { get { return "MagiccModel"; } }

        /// <summary>
        /// The start year for the carbon model.
        /// </summary>
        public virtual int CarbonModelStartYear { get { return 1705; } }

        public virtual void ParseXml( XmlNode aNode )
        {}

        public virtual void CompleteInit()
        {}

        public virtual void Accept( IVisitor visitor, int period )
        {}

        /// <summary>
        /// Name string used for the 1980s net deforestation value.
        /// </summary>
        public static string NetDefor80sName { get { return "netDef80s"; } }
    }
}
