/*
 * Production state reporting whether it is new investment or operating. It takes a base output
 * with its year and computes production from variable output, a fixed-output scale factor, a
 * marginal profit calculator and shutdown deciders.
 */
using Common;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Sectors;

namespace Xcam.Technologies
{
    public interface IProductionState
    {
        bool IsNewInvestment { get; }
        bool IsOperating { get; }
        void SetBaseOutput(double baseOutput, int baseYear);
        double CalcProduction(string regionName, string sectorName, double variableOutput, MarginalProfitCalculator marginalProfitCalc, double fixedOutputScaleFactor, List<IShutdownDecider> shutdownDeciders, int period, Marketplace marketplace);
        double Output { get; }
    }
}
