using Xcam.Utils;  // for XmlHelper
using Xcam.Containers;


namespace Xcam.Functions
{
    /// <summary>
    /// Adds nothing to DemandFunction. It exists as a separate type name.
    /// </summary>
    class TradeDemandFunction : DemandFunction
    {
    }
}
