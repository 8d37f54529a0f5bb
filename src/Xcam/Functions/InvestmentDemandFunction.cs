using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Adds nothing beyond DemandFunction; all behaviour is inherited.
    /// </summary>
    class InvestmentDemandFunction : DemandFunction
    {
    }
}
