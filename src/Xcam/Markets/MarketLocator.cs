/*
 * Maps a region name and a good to a market number through two node indexes, one keyed by market
 * name and one by region name. AddMarket files the good under the market node first and reuses the
 * number that node returns for the region node, so regions sharing one market name get the same
 * number for a good.
 */
using System;
using System.Collections.Generic;
using Xcam.Utils;

namespace Xcam.Markets
{
    class MarketLocator
    {
        private Dictionary<String, RegionOrMarketNode> _marketList = new Dictionary<string, RegionOrMarketNode>(); //!< list of markets    
        private Dictionary<String, RegionOrMarketNode> _regionList = new Dictionary<string, RegionOrMarketNode>(); //!< list of regions    
        public const int MarketNotFound = -1; //!< not found return value

        internal int AddMarket(string regionName, string marketName, string goodName, int uniqueNumber)
        {
            RegionOrMarketNode marketNode;
            if (!_marketList.ContainsKey(marketName))
            {
                marketNode = new RegionOrMarketNode(marketName);
                _marketList.Add(marketName, marketNode);
            }
            else
            {
                marketNode = _marketList[marketName];
            }
            // An existing good in this market keeps its earlier number, which may differ from
            // uniqueNumber and is what gets returned.
            int marketNumber = marketNode.AddGood(goodName, uniqueNumber);

            RegionOrMarketNode regionNode;
            if (!_regionList.ContainsKey(regionName))
            {
                regionNode = new RegionOrMarketNode(regionName);
                _regionList.Add(regionName, regionNode);
            }
            else
            {
                regionNode = _regionList[regionName];
            }
            regionNode.AddGood(goodName, marketNumber);

            String message = String.Format("{0} {1} {2}:{3}:{4}", uniqueNumber, marketNumber, regionName, marketName, goodName);
            Logger.DebugLog.Log(Logger.Level.Debug, message);
            return marketNumber;
        }

        /// <summary>
        /// Returns MarketNotFound when either the region or the good is unknown.
        /// </summary>
        internal int GetMarketNumber(string regionName, string goodName)
        {
            // find the region
            if (_regionList.ContainsKey(regionName))
            {
                return _regionList[regionName].GetMarketNumber(goodName);
            }
            return MarketNotFound;
        }
    }
}
