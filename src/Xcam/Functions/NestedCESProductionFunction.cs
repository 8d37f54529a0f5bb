using System;
using System.Collections.Generic;
using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Constant elasticity of substitution over the inputs of one nest. With coefficients a, prices
    /// p, elasticity sigma and scaler alphaZero, the unit price is
    /// P = (sum a * p^(1 - sigma))^(1 / (1 - sigma)) / alphaZero and the demand for an input is
    /// a * output * alphaZero^(sigma - 1) * (P / p)^sigma. Sigma 0 is Leontief; sigma 1 is not
    /// defined in this form.
    /// </summary>
    class NestedCESProductionFunction : ProductionFunction
    {
        /// <summary>
        /// The parent's unit price comes in as IBT, as NodeInput passes its own price there.
        /// Example: a 0.5 and 0.5, prices 1 and 4, sigma 0.5 give P 2.25; output 10 then gives
        /// demands 7.5 and 3.75.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0, double alphaZero = 0, double sigma = 0, double IBT = 0,
                                          IInput parentInput = null)
        {
            double totalDemand = 0;
            foreach (IInput input in inputs)
            {
                double priceRatio = IBT / input.GetPricePaid(regionName, aPeriod);
                double demand = input.GetCoefficient(aPeriod) * consumption * Math.Pow(alphaZero, sigma - 1)
                                * Math.Pow(priceRatio, sigma);
                input.SetPhysicalDemand(demand, subsecShare, techShare, regionName, aPeriod);
                totalDemand += demand;
            }
            return totalDemand;
        }

        public override double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period,
                                                 double alphaZero, double sigma, IInput parentInput)
        {
            double sum = 0;
            foreach (IInput input in inputs)
            {
                sum += input.GetCoefficient(period) * Math.Pow(input.GetPricePaid(regionName, period), 1 - sigma);
            }
            return Math.Pow(sum, 1 / (1 - sigma)) / alphaZero;
        }

        /// <summary>
        /// Sets each child's coefficient so that CalcDemand gives back its current demand at an
        /// alphaZero of 1, which it returns. The parent's unit price is taken as the children's
        /// cost per unit of the parent's demand. The parent is parentInput when given, else the
        /// first entry of inputs.
        /// </summary>
        public override double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName,
                                               int period, double sigma = 0, double TBT = 0, double capitalStock = 0,
                                               IInput parentInput = null)
        {
            IInput parent = parentInput ?? inputs[0];
            int first = parentInput == null ? 1 : 0;
            double output = parent.GetPhysicalDemand(period);
            double totalCost = 0;
            for (int i = first; i < inputs.Count; i++)
            {
                totalCost += inputs[i].GetPhysicalDemand(period) * inputs[i].GetPricePaid(regionName, period);
            }
            double unitPrice = totalCost / output;
            for (int i = first; i < inputs.Count; i++)
            {
                double priceRatio = inputs[i].GetPricePaid(regionName, period) / unitPrice;
                inputs[i].SetCoefficient(inputs[i].GetPhysicalDemand(period) / output * Math.Pow(priceRatio, sigma), period);
            }
            return 1;
        }
    }
}
