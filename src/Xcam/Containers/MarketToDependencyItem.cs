/*
 * Pairs a market number with the set of calc vertices tied to it and the list of activities to
 * calculate for it. Alongside it are comparers that order these items by market number, dependency
 * items by name and then region, and strings ordinally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Containers
{
    class MarketToDependencyItem
    {
        public MarketToDependencyItem(int marketNumber)
        {
            _market = marketNumber;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} {2}",
                GetType().Name, _market, _impliedVertices.Count);
        }

        internal int Market {
            get { return _market; }
        }

        /// <summary>
        /// A hash set, so adding a vertex that is already present has no effect.
        /// </summary>
        internal HashSet<CalcVertex> ImpliedVertices {
            get { return _impliedVertices; }
        }

        public List<IActivity> CalcList
        {
            get { return _calcList; }
            set { _calcList = value; }
        }

        private int _market;
        private HashSet<CalcVertex> _impliedVertices = new HashSet<CalcVertex>();
        private List<IActivity> _calcList = new List<IActivity>();
    }

    // "lhs" < "rhs" implies that calc "lhs" before "rhs"
    struct MarketToDependencyItemComp : IComparer<MarketToDependencyItem>
    {
        public int Compare(MarketToDependencyItem aLHS, MarketToDependencyItem aRHS)
        {
            if ( aLHS.Market < aRHS.Market ) return -1;
            else if ( aLHS.Market > aRHS.Market ) return 1;
            else return 0;
        }
    }

    struct DependencyItemComp : IComparer<DependencyItem>
    {
        /// <summary>
        /// Compares name ordinally, then region. Two items with the same name and region compare
        /// equal, so a SortedSet using this comparer, such as DependencyItem's dependent list,
        /// holds only one of them.
        /// </summary>
        public int Compare(DependencyItem aLHS, DependencyItem aRHS)
        {
            if (aLHS.Name != aRHS.Name)  // This is a big time optimization because it avoids the extra comparison on the location.
                return String.CompareOrdinal(aLHS.Name, aRHS.Name);
            else
                return String.CompareOrdinal(aLHS.LocatedInRegion, aRHS.LocatedInRegion);
        }
    }

    struct DependencyKeyComp : IComparer<string>{
        public int Compare(string left, string right) {
            return String.CompareOrdinal(left, right);
        }
    }
} // namespace Xcam.Containers
