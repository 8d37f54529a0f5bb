/*
 * Kinds of market an entry can be, with End as the last value.
 */
namespace Xcam.Markets
{
    public enum MarketType
    {
        Normal,
        Calibration,
        InverseCalibration,
        Tax,
        Res,  // renewable portfolio
        Subsidy,
        TrialValue,
        Demand,
        Price,
        Linked,
        End
    }
}
