using System;
using System.Collections.Generic;

namespace Xcam.Functions
{
    /// <summary>
    /// Logit split of the output: an input's share is a * p^-sigma over the sum of that term over
    /// all inputs, its demand is share * output / alphaZero, and the unit price is the
    /// share-weighted price over alphaZero.
    /// </summary>
    class LogitProductionFunction : NestedCESProductionFunction 
    {
        /// <summary>
        /// Example: a 1 and 1, prices 1 and 2, sigma 1 give shares 2/3 and 1/3; output 30 then
        /// gives demands 20 and 10.
        /// </summary>
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0, double alphaZero = 0, double sigma = 0, double IBT = 0,
                                          IInput parentInput = null)
        {
            double[] shares = CalcShares(inputs, regionName, aPeriod, sigma);
            double totalDemand = 0;
            for (int i = 0; i < inputs.Count; i++)
            {
                double demand = shares[i] * consumption / alphaZero;
                inputs[i].SetPhysicalDemand(demand, subsecShare, techShare, regionName, aPeriod);
                totalDemand += demand;
            }
            return totalDemand;
        }

        public override double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period,
                                                 double alphaZero, double sigma, IInput parentInput)
        {
            double[] shares = CalcShares(inputs, regionName, period, sigma);
            double price = 0;
            for (int i = 0; i < inputs.Count; i++)
            {
                price += shares[i] * inputs[i].GetPricePaid(regionName, period);
            }
            return price / alphaZero;
        }

        /// <summary>
        /// Sets each child's coefficient to its share of the parent's demand times p^sigma, so the
        /// shares come back at an alphaZero of 1, which it returns. The parent is parentInput when
        /// given, else the first entry of inputs.
        /// </summary>
        public override double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName,
                                               int period, double sigma = 0, double TBT = 0, double capitalStock = 0,
                                               IInput parentInput = null)
        {
            IInput parent = parentInput ?? inputs[0];
            double output = parent.GetPhysicalDemand(period);
            for (int i = parentInput == null ? 1 : 0; i < inputs.Count; i++)
            {
                double share = inputs[i].GetPhysicalDemand(period) / output;
                inputs[i].SetCoefficient(share * Math.Pow(inputs[i].GetPricePaid(regionName, period), sigma), period);
            }
            return 1;
        }

        private static double[] CalcShares(List<IInput> inputs, string regionName, int period, double sigma)
        {
            double[] shares = new double[inputs.Count];
            double sum = 0;
            for (int i = 0; i < inputs.Count; i++)
            {
                shares[i] = inputs[i].GetCoefficient(period) * Math.Pow(inputs[i].GetPricePaid(regionName, period), -sigma);
                sum += shares[i];
            }
            for (int i = 0; i < inputs.Count; i++)
            {
                shares[i] /= sum;
            }
            return shares;
        }
    }
}
