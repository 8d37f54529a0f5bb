using System.Collections.Generic;
using Xcam.Utils;  // for XmlHelper
using Xcam.Containers;


namespace Xcam.Functions
{
    /// <summary>
    /// Linear expenditure (utility) demand: each good's coefficient is its subsistence quantity
    /// and its income elasticity its marginal budget share, so the demand is the subsistence
    /// quantity plus its share of the income (the consumption argument) left after all
    /// subsistence spending, over its price.
    /// </summary>
    class UtilityDemandFunction : DemandFunction
    {
        /// <summary>
        /// Example: subsistence 10 and 5, shares 0.6 and 0.4, prices 1 and 2, income 100 leave
        /// 80, so the demands are 10 + 48 = 58 and 5 + 16 = 21.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0.0, double alphaZero = 0, double sigma = 0,
                                          double IBT = 0, IInput parentInput = null)
        {
            double subsistenceCost = 0;
            foreach (IInput input in inputs)
            {
                subsistenceCost += input.GetCoefficient(aPeriod) * input.GetPricePaid(regionName, aPeriod);
            }
            double supernumeraryIncome = consumption - subsistenceCost;

            return SetDemands(inputs, input => input.GetCoefficient(aPeriod)
                                          + input.GetIncomeElasticity(aPeriod) * supernumeraryIncome / input.GetPricePaid(regionName, aPeriod),
                              subsecShare, techShare, regionName, aPeriod);
        }
    }
}
