using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Declares no members of its own, so it behaves exactly as ProductionFunction.
    /// </summary>
    class LeontiefProductionFunction : ProductionFunction
    {
    }
}
