using Xcam.Utils;
using Common;
using Xcam.LandAllocators;

namespace Xcam.CarbonModels
{
    /// <summary>
    /// Store adds a period's emissions into the totals, and reverse subtracts them again.
    /// Return-total only reports the would-be total for endYear.
    /// </summary>
    public enum CarbonCalcMode
    {
        eStoreResults,
        eReturnTotal,
        eReverseCalc
    }

    /// <summary>
    /// Carbon model for one land leaf. SetLandUseObjects must run before InitCalc or Calc.
    /// </summary>
    public interface ICarbonCalc : IVisitable, IParsable
    {
        void CompleteInit(double privateDiscountRateLand);
        void InitCalc(int period);
        void SetLandUseObjects(LandUseHistory history, LandLeaf landLeaf);
        void SetMatureAge(int matureAge);
        void SetSoilTimeScale(int timeScale);
        MyValue GetActualAboveGroundCarbonDensity(int year);
        MyValue GetActualBelowGroundCarbonDensity(int year);

        double AboveGroundCarbonSubsidyDiscountFactor { get; }
        double BelowGroundCarbonSubsidyDiscountFactor { get; }

        /// Calculate total emissions for given period and stores the them in the object. Also updates stored carbon stock.
        /// Returns total emissions used sometimes for internal calcs when we want to know what would happen to emissions if  
        /// emissions were calculated for a value which was not stored.
        double Calc(int period, int endYear, CarbonCalcMode calcMode);
        double GetNetLandUseChangeEmission(int year);
        double GetAboveGroundCarbonStock(int year);
        string XmlName { get; }
        double GetNetLandUseChangeEmissionAbove(int year);
        double GetNetLandUseChangeEmissionBelow(int year);
        ICarbonCalc Clone();
    }
}
