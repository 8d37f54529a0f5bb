using System;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Markets;

namespace Xcam.Functions
{
    /// <summary>
    /// Household demand: each good's demand is its coefficient times income (the consumption
    /// argument) to its income elasticity, times its price to its price elasticity.
    /// </summary>
    class HouseholdDemandFunction : DemandFunction
    {
        /// <summary>
        /// Example: coefficient 2, income 100, income elasticity 0.5, price 4, price elasticity
        /// -0.5 give 2 * 10 * 0.5 = 10.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0.0, double alphaZero = 0, double sigma = 0,
                                          double IBT = 0, IInput parentInput = null)
        {
            return SetDemands(inputs, input => input.GetCoefficient(aPeriod)
                                          * Math.Pow(consumption, input.GetIncomeElasticity(aPeriod))
                                          * Math.Pow(input.GetPricePaid(regionName, aPeriod), input.GetPriceElasticity(aPeriod)),
                              subsecShare, techShare, regionName, aPeriod);
        }
    }
}
