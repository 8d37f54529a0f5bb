using System;
using System.Collections.Generic;
using Common;
using Xcam.Containers;
using Xcam.Sectors;
using Xcam.Utils;  // for XmlHelper

namespace Xcam.Functions
{
    /// <summary>
    /// Demand that scales with output and falls with price: each input's demand is its coefficient
    /// times the output over alphaZero, times its price to the power of its price elasticity.
    /// </summary>
    class XcamPriceElasticityFunction : ProductionFunction
    {
        /// <summary>
        /// Example: coefficient 0.5, output 100, price 4, elasticity -0.5 and alphaZero 1 give 25.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName, double shutdownCoef, double subsecShare, double techShare, int aPeriod, double capitalStock = 0, double alphaZero = 0, double sigma = 0, double IBT = 0, IInput parentInput = null)
        {
            double totalDemand = 0;
            foreach (IInput input in inputs)
            {
                double demand = input.GetCoefficient(aPeriod) * consumption / alphaZero
                                * Math.Pow(input.GetPricePaid(regionName, aPeriod), input.GetPriceElasticity(aPeriod));
                input.SetPhysicalDemand(demand, subsecShare, techShare, regionName, aPeriod);
                totalDemand += demand;
            }
            return totalDemand;
        }

        /// <summary>
        /// Price of one unit of output, the same as CalcCosts.
        /// </summary>
        public override double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period, double alphaZero, double sigma, IInput parentInput)
        {
            return CalcCosts(inputs, regionName, alphaZero, period);
        }

        /// <summary>
        /// Sets each child's coefficient so that CalcDemand gives back its current demand per unit
        /// of the parent's demand at an alphaZero of 1, which it returns. The parent is parentInput
        /// when given, else the first entry of inputs.
        /// </summary>
        public override double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName, int period, double sigma = 0, double TBT = 0, double capitalStock = 0, IInput parentInput = null)
        {
            IInput parent = parentInput ?? inputs[0];
            double output = parent.GetPhysicalDemand(period);
            for (int i = parentInput == null ? 1 : 0; i < inputs.Count; i++)
            {
                double priceFactor = Math.Pow(inputs[i].GetPricePaid(regionName, period), inputs[i].GetPriceElasticity(period));
                inputs[i].SetCoefficient(inputs[i].GetPhysicalDemand(period) / (output * priceFactor), period);
            }
            return 1;
        }
    }
}
