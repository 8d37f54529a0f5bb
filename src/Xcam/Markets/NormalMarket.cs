namespace Xcam.Markets
{
    /// <summary>
    /// Used to represent the solvable market for a particular good in a region
    /// </summary>
    class NormalMarket : Market
    {
        public NormalMarket(MarketContainer container) : base(container)
        {
            _type = MarketType.Normal;
        }

        /// <summary>
        /// If the market is solvable, then it should be solved
        /// </summary>
        public override bool ShouldSolve
        {
            get
            {
                // Solved exactly when the solve flag is set.
                return _solveMarket;
            }
        }
    }
}
