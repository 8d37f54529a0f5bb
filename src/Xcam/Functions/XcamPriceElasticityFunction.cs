using Common;
using Xcam.Containers;
using Xcam.Sectors;
using Xcam.Utils;  // for XmlHelper

namespace Xcam.Functions
{
    /// <summary>
    /// Implements IFunction with no members of its own.
    /// </summary>
    class XcamPriceElasticityFunction : IFunction
    {
    }
}
