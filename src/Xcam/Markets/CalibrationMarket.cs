using Common;
using Xcam.Utils;

namespace Xcam.Markets
{
    /// <summary>
    /// Keeps its assigned price and its demand across periods; it meets the special criteria once
    /// raw demand is below SmallNumber.
    /// </summary>
    class CalibrationMarket : Market
    {
        public CalibrationMarket(MarketContainer container)
            : base(container)
        {
            _type = MarketType.Calibration;
        }

        internal override void SetPriceToLastIfDefault(double lastPrice)
        {
        }

        internal override void SetPriceToLast(double lastPrice)
        {
            // Do nothing as we want to keep the price value assigned to us.
        }

        internal override void NullDemand()
        {
            // we don't want to null demand because we need it as a constraint to match
            // to our supply.
        }
        public override bool MeetsSpecialSolutionCriteria
        {
            get
            {
                return RawDemand < Util.SmallNumber;
            }
        }
    }
}
