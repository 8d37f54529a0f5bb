namespace Xcam.Markets
{
    /// <summary>
    /// Used for taxes. It's limited as it can only capture supply that originates from farther "downstream".  If supply is available,
    /// it will represent the best tax you can levy (i.e., there will be $1/BTU supply available but $5 tax means you only get $1 tax for
    /// that BTU and $4 for the rest).  If this is not desirable, you might try a regular supply-type market with a subsidy instead (subsidy
    /// does not have same limitation as it can supply the total amount).
    /// 
    /// A tax writ of supply/demand is also known as a "dirty" market, as it requires two concurrent markets in concert, that is,
    /// if group of markets has an "M_X" tax market with price P on supply of good X, then there will also be an "M_X1" with price P
    /// on demand for good X.  In other words, supply and demand are linked.
    /// 
    /// The group of such markets (containing at least one demand market and many supply markets) is known as the split-market.
    /// </summary>
    class TaxMarket : ResMarket
    {
        public TaxMarket(MarketContainer container) : base(container)
        {
            _type = MarketType.Tax;
        }

        /// <summary>
        /// ResMarket uses this value in InitPrice and SetPriceToLast, so solved tax markets open at
        /// 5.
        /// </summary>
        protected override double DefaultPrice
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Empty, so supply is never reset on this market.
        /// </summary>
        internal override void NullSupply()
        {
            // NOP
        }
    }
}
