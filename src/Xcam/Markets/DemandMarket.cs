using Common;
using Xcam.Utils;

namespace Xcam.Markets
{
    /// <summary>
    /// For this market the price carries the demand value, so Demand and Supply both return the
    /// price.
    /// </summary>
    class DemandMarket : Market
    {
        public DemandMarket(MarketContainer container)
            : base(container)
        {
            _type = MarketType.Demand;
        }

        public override double Demand
        {
            get
            {
                return _price;
            }
        }

        public override double Supply
        {
            get
            {
                return base.Price;
            }
        }

        internal override void NullSupply()
        {
            // We don't null supply because it is based on price which is based on demand (our opposite)
            // which is set when sectors are calculated.
        }

        internal override void AddToSupply(double supplyIn, string techName)
        {
            // do nothing. Supply and demand are dependent upon each other since we pick a demand
            // for this market and solve for a price/supply that will allow for that demand.
        }

        /// <summary>
        /// Skips the base zero-supply/demand test, so the market is solved whenever it is marked to
        /// solve.
        /// </summary>
        public override bool ShouldSolveNR
        {
            get
            {
                // we need to solve for some demand market if it our sector is active.
                return base.ShouldSolve;
            }
        }
    }
}
