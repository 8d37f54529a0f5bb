/*
 * Computes how much backup capacity a technology needs within an electric sector and resource in a
 * region, in marginal and average forms. Both work from the technology's capacity factor, the
 * reserve margin and the grid's average capacity factor. Implementations are parsed from XML,
 * matched by XML name, cloned, and list their parameter definitions.
 */
using System;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Utils;
using Common;
using static Common.PeriodDataTable;

namespace Xcam.Sectors
{
    public interface IBackupCalculator : IParsable
    {
        string XmlName { get; }

        bool IsSameType(string xmlName);
        void InitCalc(Xcam.Containers.Info techInfo);
        double GetMarginalBackupCapacity(string sector, string electricSector, string resource, string region, double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period, Marketplace marketplace);
        double GetAverageBackupCapacity(string sector, string electricSector, string resource, string region, double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period, Marketplace marketplace);
        IBackupCalculator Clone();
        List<ParameterDef> GetParameters();
    }
}
