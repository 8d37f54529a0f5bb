/*
 * Contract for one technology within a sector, identified by name and year. Its methods cover
 * initialization with region, sector, subsector, land allocator and marketplace, then per-period
 * setup with demographic and previous-period data. They also cover cost and share calculation,
 * production and post-calculation, calibration checks, greenhouse gas lookup by name, and
 * interpolation between neighbouring technologies.
 */
using Common;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Emissions;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Technologies
{
    public interface ITechnology : IParsable, INamed
    {
        void CompleteInit(string regionName, string sectorName, string subsectorName, Xcam.Containers.Info subsectorInfo, LandAllocator landAllocator, Xcam.Markets.Marketplace marketplace);
        ITechnology Clone();
        int Year { get; set; }
        string XmlName { get; }
        /// <summary>
        /// Neighbours are passed as concrete Technology objects rather than ITechnology.
        /// </summary>
        void DoInterpolation(Technology prevTech, Technology nextTech);
        List<string> GHGNames { get; }
        int NumbGHGs { get; }
        Emission GetGHG(string ghgName);
        void CopyGHGParameters(Emission prevGHG);
        void InitCalc(string regionName, string sectorName, Info subsecInfo, Demographic demographic, PreviousPeriodInfo prevPeriodInfo, int period);
        MyValue ParsedShareWeight { get; }
        MyValue ShareWeight { get; set; }
        /// <summary>
        /// This method, IsOutputFixed and GetFixedOutput all take the same hasRequiredInput and
        /// requiredInput pair to decide which output counts.
        /// </summary>
        double GetCalibrationOutput(bool hasRequiredInput, string requiredInput, int period);

        bool IsFixedOutputTechnology(int period);
        void CalcCost(string regionName, string sectorName, int period);
        double GetCost(int period);
        double CalcShare(IDiscreteChoice choiceFn, GDP gdp, int period);
        bool IsOutputFixed(bool hasRequiredInput, string requiredInput, int period);
        void Production(string regionName, string sectorName, double variableDemand, double fixedOutputScaleFactor, double subsecShare, GDP gdp, int period);
        void PostCalc(string regionName, int period);
        void Accept(IVisitor visitor, int period);
        double GetEnergyInput(int period);
        double GetFixedOutput(string regionName, string sectorName, bool hasRequiredInput, string requiredInput, double marginalRevenue, int period);

        bool IsAvailable(int period);
        double CalcFuelPrefElasticity(int period);
        double GetOutput(int period);
        bool HasCalibratedValue(int period);
        double GetEnergyCost(string regionName, string sectorName, int period);
        bool IsOperating(int period);
        bool IsAllCalibrated(int period, double calAccuracy, string regionName, string sectorName, string name, bool printWarnings);
        void InitTechVintageVector();
    }
}
