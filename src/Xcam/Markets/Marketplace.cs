using Common;
using System.Collections.Generic;
using System;
using Xcam.Containers;
using Xcam.Technologies;
using Xcam.Utils;
using static Xcam.Utils.Logger;

namespace Xcam.Markets
{
    /// <summary>
    /// The marketplace contains all the markets in the whole simulation worldwide. Most of the heavy lifting for the solution algorithm is done within.
    /// </summary>
    public class Marketplace : IVisitable
    {
        /// <summary>
        /// Sentinel price that GetPrice returns when no market matches the good and region. It is
        /// large so that it cannot pass for a real price.
        /// </summary>
        public const double NoMarketPrice = 1e+06; /// < if there is no market, this is returned when its price is queried
        private MarketDependencyFinder _dependencyFinder;
        /// <summary>
        /// The field is static, so every Marketplace instance shares this flag, clones included.
        /// </summary>
        private static bool _isDerivativeCalc;

        /// <summary>
        /// This is the list of containers (collections of periodic markets) of markets in the marketplace
        /// </summary>
        private List<MarketContainer> _markets = new List<MarketContainer> ();
        internal GlobalTechnologyDatabase GlobalTechDB { get; set; }
        /// <summary>
        /// Used to lookup markets in the marketplace by name
        /// </summary>
        private MarketLocator _marketLocator = new MarketLocator ();
        /// <summary>
        /// Gets the dependency finder for the markets.</summary>
        /// <remarks>This may not be safe as the marketplace class is not sealed</remarks>
        /// <value>The dependency finder.</value>
        public MarketDependencyFinder DependencyFinder {
            get {
                return _dependencyFinder;
            }
        }
        /// <summary>
        /// This is used when simulating questions that ask, for example, what would the value of something be if everything were the same
        /// expect that the price of good X were constrained to some price P (in all periods).  To answer this question takes considerably less time
        /// if these "initial" market values are saved once and reinstated, rather than recalculated for each question (over a large number of periods).
        /// </summary>
        private List<MarketData []> _initialMarketData = new List<MarketData []> ();

        /// <summary>
        /// This is used with _initialMarketData, see above
        /// </summary>
        public List<MarketData []> InitialMarketData {
            get {
                return _initialMarketData;
            }
        }

        public Marketplace ()
        {
            // The finder keeps a reference to this marketplace, so it must be built after the
            // object exists.
            _dependencyFinder = new MarketDependencyFinder (this);
        }

        /// <summary>
        /// Used for xml parsing
        /// </summary>
        public static string XmlNameStatic {
            get {
                return "Marketplace";
            }
        }
        /// <summary>
        /// Initialize the (calibrated) supply values in each market for use in the first solution period.  Supply is calibrated
        /// for a long time starting at time 0, and for this reason we need to pull the calibrated supply for the last time step
        /// _before_ that starting solution period.
        /// </summary>
        internal void InitPrices ()
        {
            // Each market sets its own price first. The period 0 forecast is then seeded from the
            // raw price, which by then holds the value set during initialisation.
            foreach(MarketContainer container in _markets) {
                foreach (Market market in container.Markets) {
                    market.InitPrice ();
                }

                container [0].SetForecastPrice (container [0].RawPrice);
            }
        }

        /// <summary>
        /// The marketplace iterates dozens of times over a simulation period and then will moves onto the next.  During the simulation
        /// period we cache tax and subsidy amounts in the prices for use by the solver.  This is so that the actual prices (really,
        /// the total costs) can be calculated for storing into the database at the end of each period.  Here we re-instate the original
        /// prices so that the caching is invisible to the next iteration.
        /// </summary>
        internal void RestorePricesForCostCalculation ()
        {
            // Use the real price to calculate costs.
            foreach (MarketContainer marketContainer in _markets) {
                foreach(Market market in marketContainer.Markets) {
                    // Restore original values for actual Cost calculation.
                    market.RestoreOriginalPrice ();
                }
            }
        }

        /// <summary>
        /// Force the solution algorithm to treat supplies and demands as non-calibrated.  This happens for example when the solution algorithm finishes
        /// a particular period, writes out results (as csv files) and moves onto the next period.
        /// </summary>
        public void NullSuppliesAndDemands (int period)
        {
            // Only the given period is cleared. Supply and demand in other periods keep their
            // values.
            foreach (MarketContainer marketContainer in _markets) {
                marketContainer [period].NullDemand ();
                marketContainer [period].NullSupply ();
            }
        }

        /// <summary>
        /// Initialize markets by using results from last period as initial guesses.  Also calculates forecasts of demands based on pareto curves.
        /// </summary>
        /// <param name="period">period to initialize to last period</param>
        internal void InitToLast (int period)
        {
            int maxCalPeriods = Modeltime.Instance.FinalCalibrationPeriod;
            // Period 0 has no earlier period to forecast from, so price and demand forecasts are
            // fixed at 1.
            if (period == 0) {
                foreach(MarketContainer marketContainer in _markets) {
                    marketContainer [period].SetForecastPrice (1);
                    marketContainer [period].SetForecastDemand (1);
                }
                return;
            }
            // In calibrated periods the forecast replaces the price only while the market still
            // holds its default price.
            if (period > 0 && period <= maxCalPeriods) { // fixed value forecasts of calibrated periods
                // Default Price Forecast is the last price
                // Default Demand Forecast is current demand
                foreach(MarketContainer marketContainer in _markets) {
                    double priceForecast = marketContainer.ForecastPrice (period);
                    marketContainer [period].SetPriceToLastIfDefault (priceForecast);
                    marketContainer.ForecastDemand (period);
                }
            } else {
                foreach(MarketContainer marketContainer in _markets) {
                    double priceForecast = marketContainer.ForecastPrice (period);
                    double lastPrice = marketContainer.GetMarket (period - 1).Price;
                    // The last price is used if the forecast turns negative while the last price
                    // was positive, or if the forecast is more than five times the last price in
                    // size. For example, with a last price of 2, a forecast of 12 (over 10) or -1
                    // both fall back to 2, while 8 is kept. && binds tighter than ||, so the sign
                    // test is one clause and the size test the other.
                    if (priceForecast < 0.0 && lastPrice > 0.0 || Math.Abs (priceForecast) > 5 * Math.Abs (lastPrice)) {
                        marketContainer.GetMarket (period).SetPriceToLast (lastPrice);
                    } else {
                        marketContainer.GetMarket (period).SetPriceToLast (priceForecast);
                    }

                    marketContainer.ForecastDemand (period);
                }
            }
        }

        /// <summary>
        /// This is where a "market" (really a container of markets, one for each period) is created.  Called from MarketNode.parseXML when
        /// simulation is over the region.
        /// </summary>
        /// <returns><c>true</c> if a new market created, false if instead we are pointing to an existing market</returns>
        /// <param name="regionName">Region name.</param>
        /// <param name="marketName">Market name.</param>
        /// <param name="goodName">Good name.</param>
        /// <param name="marketType">Market type.</param>
        internal bool CreateMarket (string regionName, string marketName, string goodName, MarketType marketType)
        {
            // The locator returns the size passed in when the key is new. For example, with 3
            // containers a new market gets index 3, which equals size.
            int size = _markets.Count;
            int index = _marketLocator.AddMarket (regionName, marketName, goodName, size);
            bool isNewMarket = index == size;

            if (isNewMarket) {
                // create a market and add it to the list of markets
                _markets.Add (new MarketContainer (marketType, goodName, marketName));
                // There is one slot per period. This list stays index-aligned with _markets, so
                // both must only ever be appended together.
                MarketData [] data = new MarketData [Modeltime.Instance.MaxPeriod];
                _initialMarketData.Add (data);
            }

            // The region is added whether the container is new or shared.
            _markets [index].AddRegion (regionName);

            return isNewMarket;
        }

        /// <summary>
        /// Returns a pointer to the requested info object
        /// </summary>
        /// <returns>The market info.</returns>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        /// <param name="period">Period; market info that holds for all periods sits on period 0.</param>
        /// <param name="mustExist">If set to <c>true</c> must exist.</param>
        public Info GetMarketInfo (string goodName, string regionName, int period = 0, bool mustExist = true)
        {
            // -1 means the locator has no market for this region and good.
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                // Return this market's Info.
                return _markets [pos] [period].Info;
            }
            return null;
        }

        /// <summary>
        /// Return the specified market. Note that this function is used only in the simulation class.  This returns
        /// the school of elephant, not just the little piece being poked.
        /// </summary>
        /// <param name="goodName">Good name to determine the market. </param>
        /// <param name="regionName">Region name to determine the market.</param>
        /// <param name="period">Period.</param>
        internal Market GetMarket (string goodName, string regionName, int period)
        {
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                // Indexing by period assumes period is within the container's range.
                return _markets [pos] [period];
            }
            return null;
        }

        /// <summary>
        /// Returns the container for markets over all periods
        /// </summary>
        /// <returns>The market container.</returns>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        public MarketContainer GetMarketContainer (string goodName, string regionName)
        {
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                return _markets [pos];
            }
            return null;
        }

        /// <summary>
        /// This is used if a price vector is hardwired in the xml.  In this case, the price is not solved and instead we just
        /// input that price and move on to the next period.
        /// </summary>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        /// <param name="prices">Prices.</param>
        internal void SetPriceVector (string goodName, string regionName, PeriodVector<MyValue> prices)
        {
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market not found.
            if (pos == -1) {
                DebugLog.Log (Level.Notice, "Market price vector cannot be set the market does not exist: " + goodName + " " + regionName);
                return;
            }

            MarketContainer container = _markets [pos];
                       
            // Loop through all periods
            for (int i = 0; i < prices.Length; i ++) {
                // Prices are written for as many periods as the vector holds, so the container
                // must have at least that many.
                container.GetMarket (i).Price = prices [i];
            }
        }

        /// <summary>
        /// Create a shallow copy of this
        /// </summary>
        /// <returns></returns>
        internal Marketplace Clone ()
        {
            // The copy is shallow: the clone shares _markets, _initialMarketData, the locator and
            // the dependency finder with this instance.
            return MemberwiseClone () as Marketplace;
        }

        /// <summary>
        /// Set the "solveMarket" bool within the named market.
        /// </summary>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        /// <param name="period">Period.</param>
        internal void SetMarketToSolve (string goodName, string regionName, int period)
        {
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                _markets [pos] [period].SetSolveMarket (true);
            } else {
                // Market not found.
                DebugLog.Log (Level.Notice, "Market cannot be set to solve as it does not exist: " + goodName + " " + regionName);
            }
        }

        /// <summary>
        /// Sets the price for the given region, period and market. If no market exists and mustExist is set to true, then notify the logger.
        /// </summary>
        /// <param name="goodName">Name of good</param>
        /// <param name="regionName">Name of region</param>
        /// <param name="value">The value to set</param>
        /// <param name="period">Period to set the value</param>
        /// <param name="mustExist">If set to <c>true</c> and the market doesn't exist, log this event.</param>
        internal void SetPrice (string goodName, string regionName, double value, int period, bool mustExist = true)
        {
            // Non-numeric values are rejected before the lookup and are logged whatever mustExist
            // says.
            if (!Util.IsValidNumber (value)) {
                string str = string.Format ("Error setting price in markeplace for: {0}, value: {1}", goodName, value);

                Logger.Default.Log (Level.Notice, str);
                return;
            }

            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                _markets [pos] [period].Price = value;
            } else {
                // Market not found.
                if (mustExist) {
                    string str = string.Format ("Cannot set price for market as it does not exist: {0} {1}", goodName, regionName);
                    Logger.Default.Log (Level.Notice, str);
                }
            }
        }
        /// <summary>
        /// Gets the market locator.
        /// </summary>
        /// <value>The market locator. Used to resolve a market given good name and region name</value>
        internal MarketLocator MarketLocator {
            get { return _marketLocator; }
        }
        /// <summary>
        /// Can't have it null as its a public property.
        /// </summary>
        /// <value>The markets.</value>
        public List<MarketContainer> Markets {
            get { return _markets; }
        }

        /// <summary>
        /// This is responsible for adding a "price market" and a "demand market" for an existing market.  Price markets may only have
        /// one demand input, but may have many supplies.  This is therefore considered a special "split market".
        /// </summary>
        /// <remarks>
        /// There is a whole world of complication to fully understand this, including special knowledge about how
        /// split markets work in other parts of the solution algorithm.
        /// </remarks>
        /// <returns>The to price market.</returns>
        /// <param name="marketNumber">Market number.</param>
        internal int ResetToPriceMarket (int marketNumber)
        {
            // New Trial Value Markets don't occur in non simultaneous runs and they are less CPU efficient.
            if (!Configuration.Instance.GetBool ("simulActive", false)) {
                // The method returns -1 and changes nothing unless the "simulActive" setting is
                // true.
                return -1;
            }

            if (marketNumber == -1) {
                string str = string.Format ("Cannot reset Market {0} to a price market because it does not exist.", marketNumber);
                Logger.Default.Log (Level.Error, str);
            } else if (_markets [marketNumber].GetMarket (0).Type != MarketType.Normal) {
                Logger.Default.Log (Level.Error, "Cannot reset market type other than normal to a price market.");
            } else if (_markets [marketNumber].GetMarket (1).IsSolvable) {
                // This is a guard condition added to avoid a reset on a simultaneous market which has
                // an xml override price. Thus the price and market are both solved.
                Logger.Default.Log (Level.Notice, "Solved markets do not need trial price/demand markets.");
            } else {
                string regionName = _markets [marketNumber].GetMarket (0).RegionName;
                string goodName = _markets [marketNumber].GetMarket (0).GoodName;
                // The demand market is named after the good with "Demand_int" appended, in the
                // same region.
                string marketDemandName = goodName + "Demand_int";
                string demandRegion = regionName;

                // Create market.
                CreateMarket (demandRegion, regionName, marketDemandName, MarketType.Demand);
                // Copy Market Info.
                Info info = GetMarketInfo (goodName, demandRegion, 0, true);
                Info demandInfo = GetMarketInfo (marketDemandName, demandRegion, 0, true);
                // Units are copied so the demand market reports in the same units as the original.
                demandInfo.SetString ("price-unit", info.GetString ("price-unit", true));
                demandInfo.SetString ("output-unit", info.GetString ("output-unit", true));

                int demandPos = _marketLocator.GetMarketNumber (demandRegion, marketDemandName);
                // This shouldn't fail because the demandMarket was just created.
                Util.Assert (demandPos != -1, "ResetToPriceMarket", "D:\\Proejct_VS\\Main\\src\\ZennoTro\\Marketplace\\Marketplace.cs");

                // Attach PriceMarket to original market pointer.
                // Attach demand market to "_demandMarket".
                _markets [marketNumber].ResetToPriceMarket (_markets [demandPos]);

                // On success the method returns the index of the new demand container. Every other
                // branch returns -1.
                return demandPos;
            }
            return -1;
        }
        /// <summary>
        /// Numbers every market container once, in the order of the market list, so the number
        /// equals the market's index there. The numbering is the same in every period.
        /// </summary>
        /// <param name="period">Period.</param>
        internal void AssignMarketSerialNumbers (int period)
        {
            for (int i = 0; i < _markets.Count; i++) {
                _markets [i].SerialNumber = i;
            }
        }

        /// <summary>
        /// Markets are not cached; this does nothing.
        /// </summary>
        /// <param name="period">Period.</param>
        internal void CacheMarkets(int period) {
            // NOP
            
        }
        /// <summary>
        /// Finds the market in the marketplace and packages it together with its name.
        /// </summary>
        /// <returns>The market.</returns>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        /// <param name="period">Period.</param>
        internal CachedMarket LocateMarket(string goodName, string regionName, int period) {
            // A CachedMarket is returned even when the lookup fails, holding a null market.
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // A CachedMarket is a named market that will be null if the named market is not found
            Market market = pos != -1 ? _markets [pos] [period] : null;

            // package the market an its name together and return it.
            return new CachedMarket (goodName, regionName, period, market);
        }


        /// <summary>
        /// Return price of specified market for the given period. If not found, return Marketplace::No_Market_Price.
        /// </summary>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        /// <param name="period">Period.</param>
        /// <param name="mustExist">If set to <c>true</c> must exist.</param>
        internal double GetPrice (string goodName, string regionName, int period, bool mustExist = true)
        {
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                return _markets [pos] [period].Price;
            } else {
                // Market not found.
                if (mustExist) {
                    string str = string.Format ("Called for price of non-existant market {0} in region {1}", goodName, regionName);
                    Logger.Default.Log (Level.Notice, str);
                }
            }
            // A missing market yields NoMarketPrice, not 0.
            return Marketplace.NoMarketPrice;
        }

        /// <summary>
        /// Controls whether or not markets record derivatives when adding to supply or demand.
        /// </summary>
        internal bool IsDerivativeCalc {
            get { return _isDerivativeCalc; }
            set { _isDerivativeCalc = value; }
        }

        /// <summary>
        /// Return the demand of the specified market for the given period.
        /// </summary>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        /// <param name="period">Period.</param>
        internal double GetDemand (string goodName, string regionName, int period)
        {
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                return _markets [pos] [period].Demand;
            }
            // Market not found.
            else {
                // A missing market is always logged here; there is no mustExist switch.
                string str = string.Format ("Called for demand of non-existant market {0} in {1}", goodName, regionName);
                Logger.Default.Log (Level.Notice, str);
            }
            // A missing market reads as zero demand.
            return 0;
        }

        /// <summary>
        /// Adds the demand to the named market, provided we want it, and its in the correct region etc etc.
        /// </summary>
        /// <param name="goodName">name of the good</param>
        /// <param name="regionName">name of the region</param>
        /// <param name="value">The (weighted) amount of demand</param>
        /// <param name="period">The period that the demand belongs to</param>
        /// <param name="mustExist"> If set to <c>true</c> must exist.</param>
        internal void AddToDemand (string goodName, string regionName, string techName, MyValue value, int period, bool mustExist = true)
        {
            if (!Util.IsValidNumber (value)) {
                string str = string.Format ("Error adding to demand in markeplace for: {0}, region: {1}, value: {2}", goodName, regionName, value);
                Logger.Default.Log (Level.Notice, str);
                return;
            }

            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                // In derivative mode only the Diff part of the value is added, not the value
                // itself.
                double valueToUse = IsDerivativeCalc ? value.Diff : value;
                // Shares and coefficient are passed as 1, and goodName serves as both sector and
                // subsector name.
                _markets [pos] [period].AddToDemand (valueToUse, 1, 1, 1, goodName, goodName, techName);
            } else {
                // Market not found.
                if (mustExist) {
                    string str = string.Format ("Cannot add to demand for market as it does not exist: {0}, region: {1}", goodName, regionName);
                    Logger.Default.Log (Level.Notice, str);
                }
            }
        }

        /// <summary>
        /// Returns a list of all the (period specific) markets to be solved within this marketplace.  Does not include
        /// price or "if available" markets though I think they are supposed to be included.
        /// </summary>
        /// <returns>The markets to solve.</returns>
        /// <param name="period">Period.</param>
        internal List<Market> GetMarketsToSolve (int period)
        {
            List<Market> marketVec = new List<Market> ();
            // Every container is included whatever its solve flag, so period must be valid for all
            // of them.
            foreach(MarketContainer container in _markets) {
                marketVec.Add (container [period]);
            }
            return marketVec;
        }
        /// <summary>
        /// Return the supply of the specified market for the given period.
        /// </summary>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        /// <param name="period">Period.</param>
        internal double GetSupply (string goodName, string regionName, int period)
        {
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                return _markets [pos] [period].Supply;
            }
            // Market not found.
            else {
                string str = string.Format ("Called for supply of non-existant market {0}, in {1}", goodName, regionName);
                Logger.Default.Log (Level.Notice, str);
            }
            return 0;
        }

        /// <summary>
        /// Add value to the supply of the given market in the given region, for the given period.
        /// </summary>
        /// <param name="goodName">Good name.</param>
        /// <param name="regionName">Region name.</param>
        /// <param name="value">Value.</param>
        /// <param name="period">Period.</param>
        /// <param name="mustExist">If set to <c>true</c> must exist.</param>
        internal void AddToSupply (string goodName, string regionName, MyValue value, int period, bool mustExist = true)
        {
            if (!Util.IsValidNumber (value)) {
                string str = string.Format ("Error adding to supply in markeplace for: {0}, region: {1}, value: {2}", goodName, regionName, value);
                Logger.Default.Log (Level.Notice, str);
                return;
            }

            int pos = _marketLocator.GetMarketNumber (regionName, goodName);

            // Market found.
            if (pos != -1) {
                // add derivative
                _markets [pos] [period].AddToSupply (IsDerivativeCalc ? value.Diff : value, "");
            } else {
                // Market not found.
                if (mustExist) {
                    string str = string.Format ("Cannot add to supply for market as it does not exist: {0}, region: {1}", goodName, regionName);
                    Logger.Default.Log (Level.Notice, str);
                }
            }
        }

        /// <summary>
        /// Accepts a visitor
        /// </summary>
        /// <param name="visitor">The visitor</param>
        /// <param name="period">the period to visit</param>
        public virtual void Accept (IVisitor visitor, int period)
        {
            visitor.StartVisitMarketplace (this, period);
            foreach(MarketContainer marketContainer in _markets) {
                // -1 visits every period. Any other value visits periods 0 through period
                // inclusive.
                if (period == -1) { // visit all periods
                    foreach (Xcam.Markets.Market market in marketContainer.Markets) {
                        market.Accept (visitor, period);
                    }
                } else {
                    for (int i = 0; i <= period; i ++) {
                        marketContainer [i].Accept (visitor, period);
                    }
                }
            }
            visitor.EndVisitMarketplace (this, period);
        }
        /// <summary>
        /// Store the original prices so they are avaiable for calculating real costs
        /// </summary>
        internal void StorePricesForCostCalculation() {
            // Store price so we can calculate cost using the real price later.
            foreach (MarketContainer marketContainer in _markets)
            {
                foreach (Market market in marketContainer.Markets)
                {
                    // Store original values for actual cost calculation.
                    market.StoreOriginalPrice();
                }
            }
        }
        /// <summary>
        /// Unset the named market from solution
        /// </summary>
        /// <param name="goodName">name of good</param>
        /// <param name="regionName">name of region</param>
        /// <param name="period">period to unset from solving</param>
        internal void UnsetMarketToSolve(string goodName, string regionName, int period) {
            int pos = _marketLocator.GetMarketNumber (regionName, goodName);
            
            // Market found.
            if (pos != -1) {
                // Unsetting also clears that period's supply and demand, so stale values do not
                // count toward the solution.
                _markets [pos][period].SetSolveMarket (false);
                _markets [pos][period].NullSupply ();
                _markets [pos][period].NullDemand ();
            } else { // Market not found.
                string str = string.Format ("Market cannot be unset not to solve as it does not exist: {0} {1}", goodName, regionName);
                Logger.Default.Log (Level.Notice, str);
            }
        }
        /// <summary>
        /// Sets all the markets in all periods of the marketplace not to be solved
        /// </summary>
        internal void SetAllMarketsUnsolvable() {
            // Only the solve flag changes here; prices, supplies and demands are kept.
            foreach (MarketContainer marketContainer in _markets) {
                foreach (Market market in marketContainer.Markets) {
                    market.SetSolveMarket(false);
                }
            }
        }
    }
}
