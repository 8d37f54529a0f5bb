using System.Collections.Generic;
using Xcam.Utils;  // for XmlHelper
using Xcam.Containers;
using Xcam.Sectors;
using Xcam.Functions;

namespace Xcam.Functions
{
    /// <summary>
    /// Fixed-proportion production. Each input's demand is its coefficient times income, scaled by
    /// alphaZero.
    /// </summary>
    class XcamLeontiefProductionFunction : IFunction
    {
        public virtual double CalcDemand(List<IInput> inputs, double personalIncome, string regionName, string sectorName, double shutdownCoef, double subsecShare, double techShare, int period, double capitalStock = 0, double alphaZero = 0, double sigma = 0, double IBT = 0, IInput parentInput = null)
        {
            // alphaZero below 1 is rejected, so the default of 0 fails the assert.
            Util.Assert(alphaZero >= 1);    // Added only for SGM compatibility

            double inputSum = 0;
            foreach (IInput curr in inputs)
            {
                // Example: coefficient 0.2, income 100 and alphaZero 2 give a demand of 10.
                double currInputDemand = curr.GetCoefficient(period) * personalIncome / alphaZero;  // Added alphaZero to maintain compatibility with SGM
                curr.SetPhysicalDemand(currInputDemand, subsecShare, techShare, regionName, period);
                inputSum += currInputDemand;
            }

            return inputSum;
        }

        public double CalcCosts(List<IInput> inputs, string regionName, double alphaZero, int period)
        {
            double inputSum = 0;
            foreach (IInput curr in inputs)
            {
                inputSum += curr.GetCoefficient(period) * curr.GetPrice(regionName, period);
            }
            // Cost per unit is the coefficient-weighted price sum over alphaZero. alphaZero of 0
            // yields infinity or NaN.
            return inputSum / alphaZero;
        }

        /// <summary>
        /// Price of one unit of output, the same as CalcCosts.
        /// </summary>
        public double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period, double alphaZero, double sigma, IInput parentInput = null)
        {
            return CalcCosts(inputs, regionName, alphaZero, period);
        }

        /// <summary>
        /// Sets each child's coefficient to its demand per unit of the parent's demand, and returns
        /// an alphaZero of 1. The parent is parentInput when given, else the first entry of inputs.
        /// </summary>
        public double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName, int period, double sigma = 0, double TBT = 0, double capitalStock = 0, IInput parentInput = null)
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
