using Xcam.Containers;
using Xcam.Markets;

namespace Xcam.Functions
{
    /// <summary>
    /// Adds nothing to DemandFunction; it exists as its own registered type.
    /// </summary>
    class GovernmentDemandFunction : DemandFunction
    {
    }
}
