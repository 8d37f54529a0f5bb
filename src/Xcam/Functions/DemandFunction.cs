/*
 * Defines the abstract base for demand-type functions. Each subclass must supply CalcDemand and
 * can use SetDemands to hand every input its own demand and get the total back. CalcCosts defaults
 * to zero. A subclass that is used for pricing or calibration must override the levelized cost and
 * coefficient methods.
 */
using System;
using System.Collections.Generic;
using Common;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Base for demand functions; levelized cost and coefficient throw unless a subclass overrides
    /// them.
    /// </summary>
    abstract class DemandFunction : IFunction
    {
        protected DemandFunction() : base() {
        }

        public abstract double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName,
                                          double shutdownCoef, double subsecShare, double techShare, int aPeriod,
                                          double capitalStock = 0.0, double alphaZero = 0, double sigma = 0,
                                          double IBT = 0, IInput parentInput = null);

        /// <summary>
        /// Sets each input's physical demand to demandOf(input) and returns their sum.
        /// </summary>
        protected static double SetDemands(List<IInput> inputs, Func<IInput, double> demandOf, double subsecShare,
                                           double techShare, string regionName, int period)
        {
            // An empty list returns 0 and touches no input.
            double totalDemand = 0;
            foreach (IInput input in inputs)
            {
                // demandOf runs once per input in list order, after the earlier inputs have
                // already received their demand, so it may read values those calls set.
                double demand = demandOf(input);
                input.SetPhysicalDemand(demand, subsecShare, techShare, regionName, period);
                // Example: demands of 2, 3 and 5 give a total of 10.
                totalDemand += demand;
            }
            return totalDemand;
        }

        /// <summary>
        /// Zero by default; subclasses may override to report costs.
        /// </summary>
        public virtual double CalcCosts(List<IInput> inputs, string regionName, double alphaZero, int period) {
            // Zero means the function reports no cost of its own.
            return 0;
        }

        public virtual double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName,
                                                int period, double alphaZero, double sigma,
                                                IInput parentInput)
        {
            throw new NotImplementedException();
        }

        public virtual double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName, int period,
                                              double sigma = 0, double TBT = 0, double capitalStock = 0, IInput parentInput = null)
        {
            throw new NotImplementedException();
        }
    }
}
