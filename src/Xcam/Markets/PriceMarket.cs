/*
 * Keeps its own price but sends all demand and supply to a separate demand market passed in at
 * construction. Demand, Supply and both Add methods read or write that market, so totals gathered
 * here end up there. The solver sees this market's price as its supply. It also sets a
 * split-market flag in its info.
 */
using Xcam.Utils;

namespace Xcam.Markets
{
    /// <summary>
    /// Used for markets with a single demand but multiple supplies.  Demand and supply are delegated to an additional
    /// "demand market".
    /// </summary>
    class PriceMarket : Market
    {
        Market _demandMarket;
        /// <summary>
        /// Copy runs first, so the type and split-market flag set after it are the ones kept;
        /// demandMarket is asserted non-null because every delegating member uses it.
        /// </summary>
        public PriceMarket(Market marketIn, Market demandMarket) : base(marketIn.Container)
        {
            Copy(marketIn);
            Util.Assert(demandMarket != null);
            _demandMarket = demandMarket;
            _type = MarketType.Price;
            _info.SetBool("has-split-market", true);
        }

        public override double Price 
        {
            get
            {
                return _price;
            }

            set
            {
                _price = value;
            }
        }

        public override double Demand
        {
            get
            {
                return _demandMarket.Demand;
            }
        }

        public override double Supply
        {
            get
            {
                return _demandMarket.Supply;
            }
        }

        internal override void AddToDemand(double demandIn, double subsecShare, double techShare, double coef, string sectorName, string subsecName, string techName)
        {
            _demandMarket.AddToDemand(demandIn, subsecShare, techShare, coef, sectorName, subsecName, techName);
        }

        /// <summary>
        /// Supply is held by the demand market, so nulling here leaves it untouched.
        /// </summary>
        internal override void NullSupply()
        {
            // no-op
        }

        /// <summary>
        /// Reports the price itself, not the delegated supply.
        /// </summary>
        public override double SolverSupply
        {
            get
            {
                return _price;
            }
        }

        internal override void AddToSupply(double supplyIn, string techName)
        {
            _demandMarket.AddToSupply(supplyIn, techName);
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
