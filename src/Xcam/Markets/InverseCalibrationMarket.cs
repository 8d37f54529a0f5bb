using Common;
using Xcam.Utils;

namespace Xcam.Markets
{
    /// <summary>
    /// Mirror of CalibrationMarket: keeps its price and its supply, and meets the criteria once raw
    /// supply is below SmallNumber.
    /// </summary>
    class InverseCalibrationMarket : Market
    {
        public InverseCalibrationMarket(MarketContainer container)
            : base(container)
        {
            _type = MarketType.InverseCalibration;
        }
        internal override void SetPriceToLastIfDefault(double lastPrice)
        {
        }

        internal override void SetPriceToLast(double lastPrice)
        {
            // Do nothing as we want to keep the price value assigned to us.
        }

        internal override void NullSupply()
        {
            // we don't want to null supply because we need it as a constraint to match
            // to our demand.
        }

        public override bool MeetsSpecialSolutionCriteria
        {
            get
            {
                return RawSupply < Util.SmallNumber;
            }
        }
    }
}
