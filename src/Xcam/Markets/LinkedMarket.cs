/*
 * A pseudo-market that mirrors another market: its price is the linked market's price times
 * _priceMult, and demand added to it is recorded locally and also passed on, times _quantityMult,
 * to the linked market. It reports that it needs no solving, always meets the special solution
 * criteria and ignores price resets from last year, so neither the solver nor year-to-year price
 * carry-over changes it.
 */
using Common;
using Xcam.Utils;

namespace Xcam.Markets
{
    class LinkedMarket : Market
    {
        private double _priceMult = 1;
        private double _quantityMult = 1;
        private Market _linkedMarket;

        private LinkedMarket(Market linkedMarket, MarketContainer container)
            : base(container)
        {
            _linkedMarket = linkedMarket;
            _type = MarketType.Linked;
        }

        internal override void SetPriceToLastIfDefault(double lastPrice)
        {
            // Do nothing as we are not a source or destination
            // of a price as we are a pseudo-market.
        }

        internal override void SetPriceToLast(double lastPrice)
        {
            // Do nothing as we are not a source or destination
            // of a price as we are a pseudo-market.
        }

        public override double Price
        {
            get
            {
                // With no linked market the price is 1E6; with _priceMult 1 and a linked price of
                // 3 it is 3.
                return _linkedMarket==null ? 1E6 : _linkedMarket.Price * _priceMult;
            }
        }

        internal override void AddToDemand(double demandIn, double subsecShare, double techShare, double coef, string sectorName, string subsecName, string techName)
        {
            base.AddToDemand(demandIn, subsecShare, techShare, coef, sectorName, subsecName, techName);
            if (_linkedMarket != null)
            {
                // With demandIn 10 and _quantityMult 1, 10 is added here and 10 to the linked
                // market.
                _linkedMarket.AddToDemand(demandIn * _quantityMult, subsecShare, techShare, coef, sectorName, subsecName, techName);
            }
        }

        public override bool ShouldSolve
        {
            get
            {
                return false;
            }
        }

        public override bool ShouldSolveNR
        {
            get
            {
                return false;
            }
        }

        public override bool MeetsSpecialSolutionCriteria
        {
            get
            {
                return true;
            }
        }

        public Market LinkMarket
        {
            get
            {
                return _linkedMarket;
            }
        }
    }
}
