/*
 * Keeps one Market per model period for a single good and region, each created from the given type
 * with its year set from its period so year and period agree. Name joins the region and good
 * names. ResetToPriceMarket can later swap every period's market for a price market tied to
 * another container. Forecasts extrapolate the three periods before the requested one and store
 * the result on that period's market.
 */
using System;
using System.Collections.Generic;
using Common;
using Xcam.Utils;

namespace Xcam.Markets
{
    public class MarketContainer
    {
        // Storage for each period.
        private PeriodVector<Market> _markets = new PeriodVector<Market>();
        private List<String> _containedRegions = new List<string>();

        public MarketContainer(MarketType marketType, String goodName, string regionName)
        {
            Name = regionName + goodName;
            GoodName = goodName;
            RegionName = regionName;
            // -1 until internal code assigns a number.
            SerialNumber = -1;
            for (int per = 0; per < _markets.Length; per++)
            {
                _markets[per] = CreateMarket(marketType);
                _markets[per].Year = Modeltime.Instance.PeriodToYear(per);
            }
        }
        /// <summary>
        /// Maps each supported type to its class; Price and unrecognised types only log and return
        /// null, and price markets are built instead in ResetToPriceMarket from the market already
        /// held.
        /// </summary>
        private Market CreateMarket(MarketType marketType)
        {
            Market resultMarket = null;

            if (marketType == MarketType.Normal)
            {
                resultMarket = new NormalMarket(this);
            }
            else if (marketType == MarketType.Tax)
            {
                resultMarket = new TaxMarket(this);
            }
            else if (marketType == MarketType.Res)
            {
                resultMarket = new ResMarket(this);
            }
            else if (marketType == MarketType.Subsidy)
            {
                resultMarket = new SubsidyMarket(this);
            }
            else if (marketType == MarketType.Calibration)
            {
                resultMarket = new CalibrationMarket(this);
            }
            else if (marketType == MarketType.InverseCalibration)
            {
                resultMarket = new InverseCalibrationMarket(this);
            }
            else if (marketType == MarketType.Demand)
            {
                resultMarket = new DemandMarket(this);
            }
            else if (marketType == MarketType.TrialValue)
            {
                resultMarket = new TrialValueMarket(this);
            }
            else if (marketType == MarketType.Price)
            {
                Logger.Default.Log(Logger.Level.Error, "Price markets are only created internally in the marketplace.");
            }
            else
            {
                Logger.Default.Log(Logger.Level.Warning, String.Format("Invalid market type: {0}", marketType));
            }
            return resultMarket;
        }

        public List<String> ContainedRegions { get { return _containedRegions; } }
        public string Name { get; private set; }
        public string RegionName { get; private set; }
        public string GoodName { get; private set; }
        public int SerialNumber { get; internal set; }

        internal void AddRegion(string regionName)
        {
            if (!_containedRegions.Contains(regionName))
            {
                _containedRegions.Add(regionName);
            }
        }

        /// <summary>
        /// Replaces the market of every period by a price market that forwards its supply and
        /// demand to the same period's market of demandContainer.
        /// </summary>
        internal void ResetToPriceMarket(MarketContainer demandContainer)
        {
            for (int per = 0; per < _markets.Length; per++)
            {
                // Each new market wraps the one it replaces together with demandContainer's market
                // of the same period.
                _markets[per] = new PriceMarket(_markets[per], demandContainer[per]);
            }
        }

        public Market GetMarket(int period)
        {
            return _markets[period];
        }

        public Market this[int i] { get { return _markets[i]; } }

        public IEnumerable<Market> Markets
        {
            get
            {
                for (int i = 0; i < _markets.Length; ++i)
                    yield return _markets[i];
            }
        }

        // Forecast functions
        internal double ForecastPrice(int period)
        {
            double result = Extrapolate(period, true);
            _markets[period].SetForecastPrice(result);
            return result;
        }

        /// <summary>
        /// Solvable tax markets use the absolute Supply and solvable subsidy markets the absolute
        /// Demand; all others extrapolate SolverDemand and take the absolute value, raised to at
        /// least 1, so -0.4 becomes 1 and 3.2 stays 3.2.
        /// </summary>
        internal double ForecastDemand(int period)
        {
            double result = 0;

            Market periodMarket = _markets[period];
            if (periodMarket.Type == (MarketType.Tax) && periodMarket.IsSolvable)
            {
                result = Math.Abs(periodMarket.Supply);
            }
            else if (_markets[period].Type == MarketType.Subsidy && _markets[period].IsSolvable)
            {
                result = Math.Abs(_markets[period].Demand);
            }
            else
            {
                result = Extrapolate(period, false);
                result = Math.Abs(result);

                // Don't allow demand to be less than 1
                if (result < 1)
                {
                    result = 1.0;
                }
            }
            periodMarket.SetForecastDemand(result);
            return result;
        }

        private double Extrapolate(int period, bool isPrice)
        {
            // determine expo parameters from last 3 available periods
            double[] x = new double[3], y = new double[3];
            Modeltime modeltime = Modeltime.Instance;
            // Precondition period > 0, so the newest point, period - 1, always exists.
            Util.Assert(period > 0);

            // Fills points from newest (i = 2, period - 1) to oldest (i = 0, period - 3), so each
            // gap can copy the point after it.
            for (int i = 2; i >= 0; i--)
            {
                int periodI = period + i - 3;

                // if no data in available periods use dummy values
                if (periodI < 0)
                {
                    // For period 1, points 1 and 0 copy point 2's value at one and two years
                    // earlier, both slopes become 0 and the forecast equals the period 0 value.
                    x[i] = x[i+ 1] - 1.0;
                    y[i] = y[i+ 1];
                    continue;
                }
                x[i] = modeltime.PeriodToYear(periodI);

                if (isPrice)
                {
                    y[i] = _markets[periodI].RawPrice;
                }
                else
                {
                    // get demand of last avail period (= last calc period results)
                    y[i] = _markets[periodI].SolverDemand;
                }
                // to avoid division by zero
                if (i < 2 && y[i] < Util.TinyNumber)
                {
                    // An older value below TinyNumber is replaced by the newer one, making that
                    // segment's slope zero.
                    y[i] = y[i + 1];
                }
            }
            // determine time slopes 
            double sl01, sl12, exponent, targetYear;
            sl01 = (y[1] - y[0]) / (x[1] - x[0]);
            sl12 = (y[2] - y[1]) / (x[2] - x[1]);

            // Trend is the latest slope plus twice the change in slope over the span; points
            // (10,1), (15,2), (20,4) give slopes 0.2 and 0.4 and a trend of 0.4 + 2*0.2/10 = 0.44,
            // so target year 25 gives 4 + 0.44*5 = 6.2.
            exponent = sl12 + 2.0 * (sl12 - sl01) / (x[2] - x[0]);
            // determine start time
            targetYear = modeltime.PeriodToYear(period);

            return y[2] + (exponent * (targetYear - x[2]));
        }
    }
}
