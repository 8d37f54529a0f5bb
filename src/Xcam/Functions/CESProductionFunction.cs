/*
 * Gives a CES production function type that plugs into the same three function calls as the other
 * production functions, but each of its overrides throws NotImplementedException before reading
 * any argument, so a caller gets that exception instead of a demand, cost or coefficient.
 */
using System;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Emissions;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Placeholder CES function; every call throws.
    /// </summary>
    class CESProductionFunction : ProductionFunction
    {
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName, double shutdownCoef, 
            double subsecShare, double techShare, int aPeriod, double capitalStock = 0.0, double alphaZero = 0, double sigma = 0, double IBT = 0.0, IInput parentInput = null) 
        {
            throw new NotImplementedException();
        }

        public override double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period, double alphaZero, double sigma, IInput parentInput) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws before any input's SetCoefficient is reached, so the inputs keep whatever
        /// coefficients they already held.
        /// </summary>
        public override double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, 
            string sectorName, int period, double sigma = 0, double TBT = 0, double capitalStock = 0, 
            IInput parentInput = null) 
        {
            throw new NotImplementedException();
        }
    }
}
