using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Contract for production functions. Demand, cost, levelized cost and coefficient are each
    /// worked out over a list of inputs, and some arguments have default values.
    /// </summary>
    abstract class ProductionFunction : IFunction
    {

        abstract public double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0, double alphaZero = 0, double sigma = 0, double IBT = 0,
                                          IInput parentInput = null);
        abstract public double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period, double alphaZero, double sigma, IInput parentInput);
        abstract public double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName, int period, double sigma = 0, double TBT = 0, double capitalStock = 0, IInput parentInput = null);

        /// <summary>
        /// Cost per unit of output: the coefficient-weighted sum of the prices paid, over alphaZero.
        /// </summary>
        public virtual double CalcCosts(List<IInput> inputs, string regionName, double alphaZero, int period)
        {
            double totalCost = 0;
            foreach (IInput input in inputs)
            {
                totalCost += input.GetCoefficient(period) * input.GetPricePaid(regionName, period);
            }
            return totalCost / alphaZero;
        }
    }

    /// <summary>
    /// Holds the pieces needed to evaluate one production function: its inputs, the function
    /// itself, CES parameters, capital stock and the root of the nested input tree.
    /// </summary>
    public class ProductionFunctionInfo
    {
        public List<IInput> Inputs;
        public IFunction    ProductionFunction;

        /// <remarks>This is specific to elasticity of substitution. Constant Elasticity of Mont Function</remarks>
        public double       Sigma;

        /// <remarks>This is specific to elasticity of substitution. Constant Elasticity of Mont Function</remarks>
        public double       AlphaZeroScaler;

        public double       CapitalStock;

        public INestedInput NestedInputRoot;
    }
}
