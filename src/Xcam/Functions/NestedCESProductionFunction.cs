using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Declares no members of its own, so all behaviour comes from ProductionFunction.
    /// </summary>
    class NestedCESProductionFunction : ProductionFunction
    {
    }
}
