/*
 * Wraps the one market found for a fixed good, region and period, and forwards price, info, supply
 * and demand calls to it. Each method asserts that the good and region passed in match the ones
 * given at construction. Every method except GetPrice also asserts the period. A null market
 * stands for a market outside the loaded subset of regions: reads fall back to a default, writes
 * are dropped, and every method but AddToDemand logs a notice when mustExist is true. Invalid
 * numbers are logged and ignored before the market is touched.
 */
using System;
using Common;
using Xcam.Containers;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Markets
{
    public class CachedMarket
    {
        private string _goodName;
        private string _regionName;
        private int _period;
        /// <summary>
        /// May be null when no market exists for this key in the loaded regions; every method
        /// checks it and falls back instead of throwing.
        /// </summary>
        private Market _cachedMarket;
        private double _lastSupply;
        private double _lastDemand;

        public CachedMarket(String goodName, string regionName, int period, Market locatedMarket)
        {
            _goodName = goodName;
            _regionName = regionName;
            _period = period;
            _cachedMarket = locatedMarket;
        }

        /// <summary>
        /// Unlike the other methods, period is compared rather than asserted: any period but the
        /// cached one returns -1 before the market is consulted, and a missing market returns 1E6,
        /// logged only when mustExist is true.
        /// </summary>
        internal double GetPrice(string goodName, string regionName, int period, bool mustExist = true)
        {
            Util.Assert(goodName == _goodName);
            Util.Assert(regionName == _regionName);

            // If a market is not found, it is assumed that it lies somewhere outside our subset of regions.
            // In this case, set Price to infinity, which in effect cancels out that market-driven part of demand/supply.
            if (period != _period)
            {
                return -1;
            }
            if (_cachedMarket != null)
            {
                return _cachedMarket.Price;
            }
            if (mustExist)
            {
                // Object not found, it is not an error if it is null since some solved markets
                // may not exist in this subset
                String message = String.Format("Called for price of non-existant market {0} in region {1}", goodName, regionName);
                Logger.Default.Log(Logger.Level.Notice, message);
            }
            return 1E6;
        }

        /// <summary>
        /// The number check comes first, so an invalid value is logged and dropped even for a
        /// missing market; a valid value for a missing market is dropped silently when mustExist is
        /// false.
        /// </summary>
        internal void SetPrice(string goodName, string regionName, double value, int period, bool mustExist)
        {
            Util.Assert(goodName == _goodName);
            Util.Assert(regionName == _regionName);
            Util.Assert(period == _period);

            if (!Util.IsValidNumber(value))
            {
                String message = String.Format("Error setting price in marketplace for: {0} {1}", goodName, regionName);
                Logger.Default.Log(Logger.Level.Notice, message);
            }
            else if (_cachedMarket != null)
            {
                _cachedMarket.Price = value;
            }
            else if (mustExist)
            {
                String message = String.Format("Cannot set price for market as it does not exist: {0} {1}", goodName, regionName);
                Logger.Default.Log(Logger.Level.Notice, message);
            }
        }
        /// <summary>
        /// Returns null for a missing market, so callers passing mustExist false must handle null
        /// themselves; for an existing market the Info is asserted to be non-null.
        /// </summary>
        internal Info GetMarketInfo(string goodName, string regionName, int period, bool mustExist = true)
        {
            Util.Assert(goodName == _goodName);
            Util.Assert(regionName == _regionName);
            Util.Assert(period == _period);

            Info result = null;

            if (_cachedMarket != null)
            {
                result = _cachedMarket.Info;
                Util.Assert(result != null);
            }
            if (result == null && mustExist)
            {
                String message = String.Format("Market info object cannot be returned because market {0} in region {1} does not exist.", goodName, regionName);
                Logger.Default.Log(Logger.Level.Notice, message);
            }
            return result;
        }

        internal void AddToSupply(string goodName, string regionName, string techName, MyValue value, int period, Marketplace marketplace, bool mustExist = true)
        {
            Util.Assert(goodName == _goodName);
            Util.Assert(regionName == _regionName);
            Util.Assert(period == _period);


            if (!Util.IsValidNumber(value))
            {
                String message = String.Format("Error adding to supply in marketplace for: {0}, region: {1}, value: {2}", goodName, regionName, value);
                Logger.Default.Log(Logger.Level.Notice, message);
            }
            else if (_cachedMarket != null)
            {
                // During a derivative calculation only the Diff part of value is added, otherwise
                // value itself; techName is passed through unchanged.
                _cachedMarket.AddToSupply(marketplace.IsDerivativeCalc ? value.Diff : value, techName);
            }
            else if (mustExist)
            {
                String message = String.Format("Cannot add to supply for market as it does not exist: {0}, {1}", goodName, regionName);
                Logger.Default.Log(Logger.Level.Notice, message);
            }
        }

        /// <summary>
        /// Works like AddToSupply, forwarding the shares, coefficient and sector, subsector and
        /// technology names unchanged, but a missing market is never logged, whatever mustExist
        /// says.
        /// </summary>
        internal void AddToDemand(string goodName, string regionName, string sectorName, string subsecName, string techName, MyValue demand, double subsecShare, double techShare, double coef, int period, Marketplace marketplace, bool mustExist = true)
        {
            Util.Assert(goodName == _goodName);
            Util.Assert(regionName == _regionName);
            Util.Assert(period == _period);

            if (!Util.IsValidNumber(demand))
            {
                String message = String.Format("Error adding to demand in markeplace for: {0}, region: {1}, value: {2}", goodName, regionName, demand);
                Logger.Default.Log(Logger.Level.Notice, message);
            }
            else if (_cachedMarket != null)
            {
                _cachedMarket.AddToDemand(marketplace.IsDerivativeCalc ? demand.Diff : demand, subsecShare, techShare, coef, sectorName, subsecName, techName);
            }
            else if (mustExist)
            {
                // This can happen when a submarket struggles to solve one sides CI demand.
                // As a result there would be no subsectors made "active" meaning that supply and demand
                // is 0 resulting in no market being made.
            }
        }
    }
}
