using System;
using Xcam.Utils;

namespace Xcam.Markets
{
    /// <summary>
    /// Most regular supply markets use this class, for use when the market is solved for a "fixed" supply such as produciton or resource depletion.
    /// </summary>
    class ResMarket : Market
    {
        private double _minPrice;
        public ResMarket(MarketContainer container) : base(container)
        {
            _type = MarketType.Res;
        }

        /// <summary>
        /// The price used when no price has been set
        /// </summary>
        protected virtual double DefaultPrice
        {
            get { return 1.0; }
        }

        internal override void InitPrice()
        {
            if (!_price.IsInited)
            {
                // Solved markets start at DefaultPrice and unsolved ones at 0, but only if no
                // price was set earlier.
                _price = _solveMarket ? DefaultPrice : 0; // Give it a small opening bid.
            }

            // The lower bound comes from Info and is not required to exist.
            _minPrice = _info.GetDouble("lower-bound-supply-price", false);
        }

        internal override void SetPriceToLastIfDefault(double lastPrice)
        {
            // Use last period's price as the guess for current period only if price has not
            // been set to fixed value ("price-initialized").
            if (_price == DefaultPrice && _solveMarket)
            {
                // Prices below SmallNumber, including zero and negative ones, fall back to
                // DefaultPrice.
                if (lastPrice < Xcam.Utils.Util.SmallNumber)
                    _price = DefaultPrice;
                else
                    _price = lastPrice;
            }
        }

        internal override void SetPriceToLast(double lastPrice)
        {
            if (_solveMarket)
            {
                if (lastPrice < Xcam.Utils.Util.SmallNumber)
                    _price = DefaultPrice;
                else
                    _price = lastPrice;
            }
        }

        public override double Price
        {
            get
            {
                // The reported price never drops below _minPrice.
                return Math.Max(base.Price, _minPrice);
            }
        }

        public override bool ShouldSolve
        {
            get
            {
                return _solveMarket;
            }
        }

        public override bool ShouldSolveNR
        {
            get
            {
                return ShouldSolve;
            }
        }

        public override bool MeetsSpecialSolutionCriteria
        {
            get
            {
                // Unsolved markets always count as meeting the criteria.
                if(!_solveMarket) {
                    return true;
                }

                // if price is minimum and market doesn't want to lower it further, the market is providing more supply than needed.
                if (_price <= _minPrice && RawSupply >= RawDemand)
                {
                    return true;
                }
                return false;
            }

        }
    }
}
