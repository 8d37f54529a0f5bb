namespace Xcam.Markets
{
    /// <summary>
    /// Utility class for allowing the split-supply PriceMakrets to be solved
    /// </summary>
    class SubsidyMarket : ResMarket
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
    }
}
