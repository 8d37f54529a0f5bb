using Xcam.Utils;

namespace Xcam.Markets
{
    /// <summary>
    /// Used for a trial demand market that simply allows demand to be subtracted from something else (and hence arrive at some new
    /// solution for the other thing). The supply is always equal to the price because when it is solved as the price will always equal the trial demand.
    /// </summary>
    class TrialValueMarket: Market
    {
        public TrialValueMarket(MarketContainer container) : base(container)
        {
            _type = MarketType.TrialValue;
            // This value marks the price as unset for SetPriceToLastIfDefault.
            _price = 0.001;
        }

        internal override void InitPrice()
        {
            // NOP
        }

        internal override void SetPriceToLastIfDefault(double lastPrice)
        {
            // The last price is taken only while the price is still exactly 0.001.
            if (_price == 0.001)
            {
                _price = lastPrice;
            }
        }

        internal override void SetPriceToLast(double lastPrice)
        {
            // A price of zero or below is kept and not replaced by lastPrice.
            if(_price > 0)
            {
                _price = lastPrice;
            }
        }

        internal override void NullSupply()
        {
            // NOP
        }

        // trial demands work by adding useless supply, iterating between demand and this supply until solution.
        public override double Supply
        {
            get
            {
                // Supply always equals the price, so the solver drives the price toward the trial
                // demand.
                return Price;
            }
        }

        // for calculating derivatives (don't want NW guesses like 1000/1000), or running norm test, use the same value as supply
        public override double SolverSupply
        {
            get
            {
                return Price;
            }
        }

        internal override void AddToSupply(double supplyIn, string techName)
        {
            // Supply is derived from the price, so adding supply directly asserts.
            Util.Assert(false);
        }

        public override bool MeetsSpecialSolutionCriteria
        {
            get
            {
                // The market is never treated as solved by special criteria.
                return false;
            }
        }

        public override bool ShouldSolveNR
        {
            get
            {
                return ShouldSolve;
            }
        }
    }
}
