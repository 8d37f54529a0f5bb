using System.Collections.Generic;
using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Fixed proportions: each input's demand is its coefficient times the output over alphaZero,
    /// whatever the prices.
    /// </summary>
    class LeontiefProductionFunction : ProductionFunction
    {
        /// <summary>
        /// Example: coefficients 0.2 and 0.3, output 100 and alphaZero 1 give demands 20 and 30.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0, double alphaZero = 0, double sigma = 0, double IBT = 0,
                                          IInput parentInput = null)
        {
            double totalDemand = 0;
            foreach (IInput input in inputs)
            {
                double demand = input.GetCoefficient(aPeriod) * consumption / alphaZero;
                input.SetPhysicalDemand(demand, subsecShare, techShare, regionName, aPeriod);
                totalDemand += demand;
            }
            return totalDemand;
        }

        /// <summary>
        /// Price of one unit of output, the same as CalcCosts.
        /// </summary>
        public override double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period,
                                                 double alphaZero, double sigma, IInput parentInput)
        {
            return CalcCosts(inputs, regionName, alphaZero, period);
        }

        /// <summary>
        /// Sets each child's coefficient to its demand per unit of the parent's demand, and returns
        /// an alphaZero of 1. The parent is parentInput when given, else the first entry of inputs.
        /// </summary>
        public override double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName,
                                               int period, double sigma = 0, double TBT = 0, double capitalStock = 0,
                                               IInput parentInput = null)
        {
            IInput parent = parentInput ?? inputs[0];
            double output = parent.GetPhysicalDemand(period);
            for (int i = parentInput == null ? 1 : 0; i < inputs.Count; i++)
            {
                inputs[i].SetCoefficient(inputs[i].GetPhysicalDemand(period) / output, period);
            }
            return 1;
        }
    }
}
