using System.Collections.Generic;
using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Investment demand: the investment (the capitalStock argument) is spent in fixed shares, the
    /// coefficients, so each good's demand is its share of the investment over its price.
    /// </summary>
    class InvestmentDemandFunction : DemandFunction
    {
        /// <summary>
        /// Example: coefficient 0.4, capital stock 50 and price 2 give 10.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0.0, double alphaZero = 0, double sigma = 0,
                                          double IBT = 0, IInput parentInput = null)
        {
            return SetDemands(inputs, input => input.GetCoefficient(aPeriod) * capitalStock / input.GetPricePaid(regionName, aPeriod),
                              subsecShare, techShare, regionName, aPeriod);
        }
    }
}
