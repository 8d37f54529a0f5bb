using System;
using System.Collections.Generic;
using Xcam.Utils;  // for XmlHelper
using Xcam.Containers;


namespace Xcam.Functions
{
    /// <summary>
    /// Trade demand: set abroad, so it does not follow domestic output. Each good's demand is its
    /// coefficient (the base trade) times its price to its price elasticity.
    /// </summary>
    class TradeDemandFunction : DemandFunction
    {
        /// <summary>
        /// Example: coefficient 30, price 4 and price elasticity -0.5 give 15.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0.0, double alphaZero = 0, double sigma = 0,
                                          double IBT = 0, IInput parentInput = null)
        {
            return SetDemands(inputs, input => input.GetCoefficient(aPeriod)
                                          * Math.Pow(input.GetPricePaid(regionName, aPeriod), input.GetPriceElasticity(aPeriod)),
                              subsecShare, techShare, regionName, aPeriod);
        }
    }
}
