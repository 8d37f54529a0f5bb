/*
 * Named nodes that map good names to market numbers; the locator uses the same node class for both
 * regions and markets, and the first number recorded for a good is the one that stays.
 */
using System;
using System.Collections.Generic;
using Xcam.Utils;

namespace Xcam.Markets
{
    class RegionOrMarketNode
    {
        private String _name;
        private Dictionary<String, GoodNode> _sectorNodeList = new Dictionary<string, GoodNode>();

        public RegionOrMarketNode(String name)
        {
            _name = name;
        }

        /// <summary>
        /// Adding a good with 5 and then again with 7 returns 5 both times, since an existing entry
        /// wins over uniqueNumber.
        /// </summary>
        internal int AddGood(string goodName, int uniqueNumber)
        {
            if (_sectorNodeList.ContainsKey(goodName))
            {
                return _sectorNodeList[goodName].Number;
            }
            GoodNode goodNode = new GoodNode(goodName, uniqueNumber);
            _sectorNodeList.Add(goodName, goodNode);
            return uniqueNumber;
        }

        internal int GetMarketNumber(string goodName)
        {
            if (_sectorNodeList.ContainsKey(goodName))
            {
                return _sectorNodeList[goodName].Number;
            }
            // -1 tells callers the good is not in this node.
            return MarketLocator.MarketNotFound;
        }
        public override String ToString() { return String.Format("RegionOrMarketNode: {0}", _name); }
    }

    class GoodNode
    {
        private String _name;
        private int _marketNumber;
        public GoodNode(String name, int marketNumber)
        {
            _name = name;
            _marketNumber = marketNumber;
        }
        public int Number { get { return _marketNumber; } }

        public override String ToString() { return String.Format("GoodNode: {0}:{1}", _name, _marketNumber); }
    }
}
