namespace Xcam.Markets
{
    /// <summary>
    /// Utility class for allowing the split-supply PriceMakrets to be solved
    /// </summary>
    class SubsidyMarket : Market
    {
        public SubsidyMarket(MarketContainer container) : base(container)
        {
            _type = MarketType.Subsidy;
        }

        /// <summary>
        /// Empty, so demand accumulates rather than being reset.
        /// </summary>
        internal override void NullDemand()
        {
            // NOP
        }

        /// <summary>
        /// A subsidy that is not solved in a period is 0 there; a solved one opens at 1.
        /// </summary>
        internal override void InitPrice()
        {
            if (!_price.IsInited)
            {
                _price = _solveMarket ? 1 : 0;
            }
        }

        internal override void SetPriceToLast(double lastPrice)
        {
            if (_solveMarket)
            {
                base.SetPriceToLast(lastPrice);
            }
        }

        public override bool MeetsSpecialSolutionCriteria
        {
            get { return !_solveMarket; }
        }
    }
}
