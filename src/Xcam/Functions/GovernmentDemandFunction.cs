using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Markets;

namespace Xcam.Functions
{
    /// <summary>
    /// Government demand: the budget (the consumption argument) is spent in fixed shares, the
    /// coefficients, so each good's demand is its share of the budget over its price.
    /// </summary>
    class GovernmentDemandFunction : DemandFunction
    {
        /// <summary>
        /// Example: coefficient 0.25, budget 100 and price 5 give 5.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0.0, double alphaZero = 0, double sigma = 0,
                                          double IBT = 0, IInput parentInput = null)
        {
            return SetDemands(inputs, input => input.GetCoefficient(aPeriod) * consumption / input.GetPricePaid(regionName, aPeriod),
                              subsecShare, techShare, regionName, aPeriod);
        }
    }
}
