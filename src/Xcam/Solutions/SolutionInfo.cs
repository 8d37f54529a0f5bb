/*
 * Wraps one market for the solvers. Price reads and writes go straight to the linked market,
 * demand and supply come from its solver values, and excess demand is derived from them. It also
 * keeps a left and a right bracket, each a price paired with the excess demand seen there, which
 * callers move and test. The tolerance, floor and bracket settings hold only zeros until Init
 * runs.
 */
using System;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;
using static Xcam.Utils.Logger;

namespace Xcam.Solutions
{
    class SolutionInfo
    {
        #region private member variables
        private Market _linkedMarket;
        private double _XL;
        private double _XR;
        private double _EDL;
        private double _EDR;
        private List<double> _demandElasticities;
        private List<double> _supplyElasticities;
        private List<IActivity> _dependencies;
        private bool _bracketed;
        private bool _bisected;
        private double _solutionTolerance;
        private double _solutionFloor;
        private double _bracketInterval;
        private double _maxNRPriceJump;
        private double _deltaPrice;
        #endregion

        /// <summary>
        /// Only the market and its dependency list are set here; tolerances, floors and brackets
        /// stay zero until Init.
        /// </summary>
        public SolutionInfo(Market market, List<IActivity> dependencies)
        {
            _linkedMarket = market;

            _dependencies = dependencies;
        }

        #region public functions and accessors

        // normally ED is D-S, but we use 'relative ED' here
        internal double RelativeED => SolverLibrary.GetRelativeED(ED, Demand, _solutionFloor);
        // return demand-supply from linked market
        internal double ED => Demand - Supply;
        /// <summary>
        /// log(demand) - log(supply), each floored at the solution floor: zero when the market
        /// clears and of the same sign as ED, e.g. demand 2, supply 1 gives log 2.
        /// </summary>
        internal double LogED => Math.Log(Math.Max(Demand, _solutionFloor)) - Math.Log(Math.Max(Supply, _solutionFloor));
        public double EDLeft => _EDL;
        public double EDRight => _EDR;
        public double Price
        {
            get { return _linkedMarket.RawPrice; }
            set { _linkedMarket.RawPrice = value; }
        }
        internal double Demand => _linkedMarket.SolverDemand;
        internal double Supply => _linkedMarket.SolverSupply;
        internal bool ShouldSolve(bool isNR)
        {
            if (!isNR)
                return _linkedMarket.ShouldSolve;

            return _linkedMarket.ShouldSolveNR;
        }

        /// <summary>
        /// Solved when relative excess demand is under this market's tolerance, or when the market
        /// reports that its own special criteria are met.
        /// </summary>
        public bool IsSolved => (IsWithinTolerance || _linkedMarket.MeetsSpecialSolutionCriteria);
        #endregion public functions and accessors

        #region internal functions

        /// <summary>
        /// A zero tolerance or floor in infoValues means the default passed in is used: tolerance 0
        /// with a default of 0.001 gives 0.001. Brackets are reset first, so they record the
        /// current price and excess demand.
        /// </summary>
        internal void Init(double defaultSolutionTolerance, double defaultSolutionFloor, SolutionInfoValues infoValues)
        {
            ResetBrackets();
            _solutionTolerance = (infoValues.SolutionTolerance == 0) ? defaultSolutionTolerance : infoValues.SolutionTolerance;
            _solutionFloor = (infoValues.SolutionFloor == 0) ? defaultSolutionFloor : infoValues.SolutionFloor;
            _bracketInterval = infoValues.BracketInterval;
            _maxNRPriceJump = infoValues.MaxNRPriceJump;
            _deltaPrice = infoValues.DeltaPrice;
        }

        /// <summary>
        /// Both brackets collapse onto the current price, so IsCurrentlyBracketed stays false until
        /// one endpoint moves.
        /// </summary>
        internal void ResetBrackets()
        {
            _bracketed = false;
            MoveRightBracketToX();
            MoveLeftBracketToX();
        }
        internal void MoveLeftBracketToX()
        {
            _XL = Price;
            _EDL = ED;
        }
        internal void MoveRightBracketToX()
        {
            _XR = Price;
            _EDR = ED;
        }
        public string TypeName => Market.ConvertTypeToString(_linkedMarket.Type);
        public bool IsWithinTolerance => RelativeED < _solutionTolerance;
        #endregion internal functions

        internal void SetPriceToCenter()
        {
            Price = (_XL + _XR) / 2.0;
        }

        public bool IsBracketed => _bracketed;

        public string Name => _linkedMarket.Name;
        public string RegionName => _linkedMarket.RegionName;
        public string GoodName => _linkedMarket.GoodName;
        /// <summary>
        /// A configured interval of zero falls back to defaultInterval.
        /// </summary>
        internal double GetBracketInterval(double defaultInterval)
        {
            if (_bracketInterval != 0f)
                return _bracketInterval;

            return defaultInterval;
        }

        /// <summary>
        /// A price at or above lowerBound shrinks by the factor 1 + multiplier, so 10 with
        /// multiplier 0.25 becomes 8. A price within lowerBound of zero becomes zero, and a price
        /// at or below -lowerBound fails the assertion.
        /// </summary>
        internal void DecreaseX(double multiplier, double lowerBound)
        {
            double x = Price;
            if (x >= lowerBound)
                x /= 1 + multiplier;
            else if (Math.Abs(x) < lowerBound)
                x = 0;
            else
                Util.Assert(false, "DecreaseX");
            Price = x;
        }
        /// <summary>
        /// Mirrors DecreaseX: 10 with multiplier 0.25 becomes 12.5. A price near zero jumps to
        /// lowerBound, since multiplying zero would leave it at zero.
        /// </summary>
        internal void IncreaseX(double multiplier, double lowerBound)
        {
            double x = Price;
            if (x >= lowerBound)
                x *= 1 + multiplier;
            else if (Math.Abs(x) < lowerBound)
                x = lowerBound;
            else
                Util.Assert(false, "IncreaseX");
            Price = x;
        }

        /// <summary>
        /// Sets the flag only when the endpoints differ; unlike IsCurrentlyBracketed, it does not
        /// compare the signs of excess demand.
        /// </summary>
        internal void SetBracketed()
        {
            _bracketed = true;
            if (_XL == _XR)
                _bracketed = false;
        }

        /// <summary>
        /// Recomputed from the stored endpoints on each read, so it can disagree with the
        /// IsBracketed flag.
        /// </summary>
        public bool IsCurrentlyBracketed => (Util.Sign(_EDR) != Util.Sign(_EDL) && _XL != _XR);

        public double BracketSize => Math.Abs(_XR - _XL);

        public bool HasBisected => _bisected;

        public double CurrentBracketInterval => Math.Abs(_XR - _XL);

        public List<IActivity> Dependencies => _dependencies;

        internal void StoreValues()
        {
            _linkedMarket.StoreInfo();
        }
        internal void RestoreValues()
        {
            _linkedMarket.RestoreInfo();
        }
        public override string ToString()
        {
            return $"{GetType().Name}: {_linkedMarket.Name}";
        }
        public MarketType MarketType => _linkedMarket.Type;

        public Info MarketInfo => _linkedMarket.Info; 
        /// <summary>
        /// Column order matches the header lines written by SolutionInfoSet.Print and
        /// PrintUnsolved; b is 1 when the stored bracket flag is set.
        /// </summary>
        internal void Print()
        {
            int b = (IsBracketed) ? 1 : 0;
            string msg = $"{Name}, {Price:f6}, {_XL:f6}, {_XR:f6}, {ED:f6}, {_EDL:f6}, {_EDR:f6}, {RelativeED:f6}, {b}, {Supply:f16}, {Demand:f16}, {TypeName}";
            Logger.SolverLog.Log(Level.None, msg);
        }
    }
}
