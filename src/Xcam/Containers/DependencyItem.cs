using System.Collections.Generic;

namespace Xcam.Containers
{
    /// <summary>
    /// A node in the market calculation dependency graph, identified by name together with region.
    /// </summary>
    class DependencyItem
    {
        public DependencyItem(string name, string locatedInRegion)
        {
            _name = name;
            _locatedInRegion = locatedInRegion;
            // By default every item may be chosen to break a dependency cycle.
            CanBreakCycle = true;
        }

        public string Name {
            get { return _name; }
        }

        public string LocatedInRegion {
            get { return _locatedInRegion; }
        }

        internal bool IsSolved;

        // The _dependentList is the set of DependItems that are affected by price
        // changes in this DependItem.  ie, as prices are calc'ed in this item,
        // the dependent items's price is also calc'ed.
        internal SortedSet<DependencyItem> DependentList {
            // Kept sorted by DependencyItemComp, so two items with the same name and region count
            // as duplicates.
            get { return _dependentList; }
        }

        // Vertices in this item that define the relationship between these markets.
        // (eg, supply vertices in this item affect demand vertices in dependent items)
        internal List<CalcVertex> DemandVertices {
            get { return _demandVertices; }
        }

        internal List<CalcVertex> PriceVertices {
            get { return _priceVertices; }
        }

        public CalcVertex FirstPriceVertex {
            get { return _priceVertices[0]; }
        }

        public CalcVertex LastPriceVertex {
            get { return _priceVertices[_priceVertices.Count - 1]; }
        }

        /// <summary>
        /// The demand list is read in reverse order: "first" is the last element and "last" is the
        /// first. Both demand and price accessors throw on an empty list.
        /// </summary>
        public CalcVertex FirstDemandVertex {
            get { return _demandVertices[_demandVertices.Count-1]; }
        }

        public CalcVertex LastDemandVertex {
            get { return _demandVertices[0]; }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}:{2}",
                GetType().Name, _locatedInRegion, _name);
        }
        public bool CanBreakCycle { get; set; }

        /// <summary>
        /// A value of -1 means no market is linked.
        /// </summary>
        internal int LinkedMarket = -1;

        private string _name;
        private string _locatedInRegion;
        private SortedSet<DependencyItem> _dependentList = new SortedSet<DependencyItem>(new DependencyItemComp());
        private List<CalcVertex> _demandVertices = new List<CalcVertex>();
        private List<CalcVertex> _priceVertices = new List<CalcVertex>();
    }
} // namespace Xcam.Containers
