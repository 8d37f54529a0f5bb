/*
 * Function contract that computes demand, costs, levelized cost and coefficients over a list of
 * inputs for a region and period. The trailing parameters of each method default to zero or null,
 * so callers may leave them out.
 */
using System.Collections.Generic;
using Xcam.Sectors;

namespace Xcam.Functions
{
    public interface IFunction
    {

        double CalcDemand(List<IInput> inputs, double consumption, string regionName, string sectorName, double shutdownCoef, double subsecShare, double techShare, int aPeriod, double capitalStock = 0, double alphaZero = 0, double sigma = 0, double IBT = 0, IInput parentInput = null);
        double CalcCosts(List<IInput> inputs, string regionName, double alphaZero, int period);
        double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period, double alphaZero, double sigma, IInput parentInput = null);
        double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName, int period, double sigma = 0, double TBT = 0, double capitalStock = 0, IInput parentInput = null);
    }
}
