/*
 * Extends IInput with per-region, per-sector calculation of coefficients, levelized cost and input
 * demand, a levelized-cost getter, and a method that resets a levelized-cost calculation flag.
 */
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;
using static Common.PeriodDataTable;

namespace Xcam.Functions
{
    public interface INestedInput : IInput
    {
        void Initialize();
        void CalcCoefficient(string regionName, string sectorName, int period);
        void CalcLevelizedCost(string regionName, string sectorName, int period, double alphaZero);
        void ResetCalcLevelizedCostFlag();
        double CalcInputDemand(string regionName, string sectorName, int period, double physicalOutput, double utilityParameterA, double alphaZero);
        double GetLevelizedCost(string regionName, string sectorName, int period);

    }
}
