using Common;
using System;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;
using static Common.PeriodDataTable;

namespace Xcam.Functions
{
    /// <summary>
    /// Each member is a distinct bit, with the highest at 1 &lt;&lt; 16. Types combine with |, and
    /// HasTypeFlag can test one bit of a combined value.
    /// </summary>
    [Flags]
    public enum InputType
    {
        Energy = 1 << 0,
        Material = 1 << 1,
        Factor = 1 << 2,
        Land = 1 << 3,
        Labor = 1 << 4,
        Capital = 1 << 5,
        Primary = 1 << 6,
        Secondary = 1 << 7,
        Numeraire = 1 << 8,
        Initialized = 1 << 9,
        Subsidy = 1 << 10,
        Tax = 1 << 11,
        Traded = 1 << 12,
        OM_Var = 1 << 13,
        OM_Fixed = 1 << 14,
        Resource = 1 << 15,
        BackupEnergy = 1 << 16
    }


    /// <summary>
    /// An input to a technology, priced and demanded per region and period.
    /// </summary>
    public interface IInput : IParsable, INamed, IInterpolatable, IVisitable
    {
        double GetCalibrationQuantity(int period);
        PeriodVector<MyValue> PhysicalDemands { get; }

        void CompleteInit(string regionName, string sectorName, string subsectorName, string techName, Info techInfo, Marketplace marketplace);
        IInput Clone();
        void InitCalc(string regionName, string sectorName, bool isNewInvestmentPeriod, bool isTrade, Info techInfo, int period);

        // Most inputs don't have a coefficient of their own. Energy inputs do.
        double GetCoefficient(int period);



        bool HasTypeFlag(InputType type);
        double GetCO2EmissionsCoefficient(string ghgName, int period);
        void SetCoefficient(double coefficient, int period);
        void SetPrice(string regionName, double price, int period);
        double GetPrice(string regionName, int period);
        double GetPhysicalDemand(int period);
        double GetIncomeElasticity(int period); // Returns Income Elasticity for specific period; regional definition of one comes from Final Demand Input subclass
        double GetPriceElasticity(int period); // Returns Price Elasticity for a specific period; regional definition of one comes from Final Demand Input subclass.  
                                               // Value of Zero Price Elasticity indicates stock is not determined by price.
        double GetTechChange(int period);
        /// <summary>
        /// Sets the physical amount together with the subsector and technology shares it was split
        /// by.
        /// </summary>
        void SetPhysicalDemand(double physicalDemand, double subsecShare, double techShare, string regionName, int period);
        // These are overridden only in the InputEmissions class. SupplySector assumes its inputs are
        // Input objects, so this is necessary.
        void CalcPricePaid(string regionName, string sectorName, MoreSectorInfo moreSectorInfo, List<Emission> ghgs, ICaptureComponent sequestrationDevice, int lifetimeYears, int period);
        double GetPricePaid(string regionName, int period);
        /// <summary>
        /// There is one CopyParamsInto overload per concrete input type. The overload chosen
        /// depends on the static type of the argument.
        /// </summary>
        void CopyParam(IInput input, int period);

        // node input functions
        void CopyParamsInto(NodeInput input, int period);


        // energy input functions
        void CopyParamsInto(EnergyInput input, int period);

        // material input functions
        void CopyParamsInto(NonEnergyInput input, int period);

        void CopyParamsInto(InputCapital input, int period);
        void CopyParamsInto(InputOMFixed input, int period);
        void CopyParamsInto(InputOMVar input, int period);
        void CopyParamsInto(RenewableInput input, int period);
        void CopyParamsInto(InputSubsidy input, int period);
        void CopyParamsInto(InputTax input, int period);

        string GetMarketName(string regionName);

        string XmlReportingName { get; }

        // Get total demand for currency amounts
        double GetCurrencyDemand(int period);
        double GetCarbonContent(int period);

        /// <summary>
        /// Writes this input's values into both the period table and the vintage table.
        /// </summary>
        void PresentDataTable(PeriodDataTable table, PeriodDataTable vintageTable, int period);
    }
}
