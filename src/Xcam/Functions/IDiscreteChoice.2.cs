using Common;
using Xcam.Containers;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Functions
{
    /// <summary>
    /// Share function for discrete choices between competing options.
    /// </summary>
    public interface IDiscreteChoice : IParsable
    {
        void InitCalc(string regionName, string containerName, bool shouldShareIncreaseWithValue, int period);
        double CalcUnnormalizedShare(MyValue shareWeight, double cost, int period);

        // Note: A numeric return value < 1.0 means there is no benefit, and TBT_cost income should stay with the process, not be passed to the consumer
        double CalcAverageValue(double aUnnormalizedShareSum, double aLogShareFac, int aPeriod);


        void SetBaseValue(double baseValue); // For discrete functions like LogitMultiExpConstraint, that have underlying's like LogitMultinomial, base values may be set the either.

        // calculates new share weight from content.  This function is needed to compute new share weights in technology sensitivity
        // where the share weight is shifted slightly to change content, so the function needs to compute the new SW associated 
        // with the shifted content.  
        double CalcShareWeight(double share, double cost, double anchorShare, double anchorPrice, int period);
        /// <summary>
        /// Shorter overload with no anchor share or anchor price.
        /// </summary>
        double CalcShareWeight(double share, double cost, int period);


        /// <summary>
        /// Logit exponent kept per period.
        /// </summary>
        PeriodVector<double> LogitExponent { get; }
        string XmlName { get; }

    }
}
