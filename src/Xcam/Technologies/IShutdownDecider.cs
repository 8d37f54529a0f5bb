/*
 * Computes a shutdown coefficient from production function info, a calculated profit rate, region,
 * sector, initial technology year and period; parsed from XML, cloned and listing its parameters.
 */
using System;
using System.Collections.Generic;
using Common;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Technologies
{
    public interface IShutdownDecider : IParsable
    {
        IShutdownDecider Clone();
        double CalcShutdownCoef(ProductionFunctionInfo funcInfo, double calculatedProfitRate, string regionName, string sectorName, int initialTechYear, int period, Marketplace marketplace);
        string XmlName { get; }
        List<ParameterDef> GetParameters();
    }
}
