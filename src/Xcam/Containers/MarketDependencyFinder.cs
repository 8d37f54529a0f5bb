using System.Collections.Generic;
using System.Linq;

using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Finds the order in which the activities of all regions are calculated. Each good in a
    /// region is a DependencyItem; an item depends on the items whose markets it reads. Prices
    /// are calculated from the suppliers up to the final demands, and demands from the final
    /// demands back down, so every activity runs after those whose results it reads.
    /// </summary>
    public class MarketDependencyFinder
    {
        private Marketplace _marketplace;

        private SortedSet<DependencyItem> _dependencyItems = new SortedSet<DependencyItem>(new DependencyItemComp());

        /// <summary>
        /// The activities each market's price affects, built on request and kept.
        /// </summary>
        private SortedSet<MarketToDependencyItem> _marketsToDep = new SortedSet<MarketToDependencyItem>(new MarketToDependencyItemComp());

        /// <summary>
        /// The edges between items, keyed by their end vertices, with the dependency item that
        /// owns them. A price edge runs from a dependency to its dependent, a demand edge back.
        /// </summary>
        private Dictionary<(CalcVertex, CalcVertex), DependencyItem> _priceEdges = new Dictionary<(CalcVertex, CalcVertex), DependencyItem>();
        private Dictionary<(CalcVertex, CalcVertex), DependencyItem> _demandEdges = new Dictionary<(CalcVertex, CalcVertex), DependencyItem>();

        /// <summary>
        /// Items at which a cycle was broken, and the demand markets made for them.
        /// </summary>
        private HashSet<DependencyItem> _brokenItems = new HashSet<DependencyItem>();
        private Dictionary<int, DependencyItem> _demandMarkets = new Dictionary<int, DependencyItem>();

        private List<IActivity> _globalOrdering = new List<IActivity>();
        private Dictionary<CalcVertex, int> _orderingPosition = new Dictionary<CalcVertex, int>();
        private int _numVertices;

        public MarketDependencyFinder(Marketplace marketplace)
        {
            _marketplace = marketplace;
        }

        /// <summary>
        /// Records that the dependent (a good in a region) reads the market of the dependency. If
        /// canBreakCycle is false, a cycle through the dependency is never broken at it.
        /// </summary>
        /// <returns>true if the dependency is new.</returns>
        public bool AddDependency(string dependentName, string dependentRegion, string dependencyName, string dependencyRegion, bool canBreakCycle = true)
        {
            DependencyItem dependent = FindOrCreateItem(dependentName, dependentRegion);
            DependencyItem dependency = FindOrCreateItem(dependencyName, dependencyRegion);

            // One dependency that forbids it is enough to keep the item from being broken.
            if (!canBreakCycle)
            {
                dependency.CanBreakCycle = false;
            }

            bool isNew = dependency.DependentList.Add(dependent);
            if (isNew)
            {
                Logger.DependencyFinderLog.Log(Logger.Level.Debug, string.Format("{0} in {1} depends on {2} in {3}.",
                    dependentName, dependentRegion, dependencyName, dependencyRegion));
            }
            return isNew;
        }

        /// <summary>
        /// Binds the activities that calculate the named good in the region. Without a price
        /// activity the demand activity is both the price and the demand vertex of the item.
        /// </summary>
        public void ResolveActivityToDependency(string regionName, string activityName, IActivity demandActivity, IActivity priceActivity = null)
        {
            DependencyItem item = FindOrCreateItem(activityName, regionName);

            CalcVertex priceVertex = null;
            if (priceActivity != null)
            {
                priceVertex = NewVertex(priceActivity, item);
            }
            CalcVertex demandVertex = NewVertex(demandActivity, item);

            item.PriceVertices.Add(priceVertex ?? demandVertex);
            item.DemandVertices.Add(demandVertex);
        }

        /// <summary>
        /// Builds the calculation graph from the dependencies, breaks its cycles and sorts it into
        /// the global ordering. Must run after every region has added its markets and activities.
        /// </summary>
        public void CreateOrdering()
        {
            Logger log = Logger.DependencyFinderLog;

            foreach (DependencyItem item in _dependencyItems)
            {
                item.LinkedMarket = _marketplace.MarketLocator.GetMarketNumber(item.LocatedInRegion, item.Name);
                item.IsSolved = item.LinkedMarket != -1 && _marketplace.Markets[item.LinkedMarket].Markets.Any(m => m.IsSolvable);
                if (item.PriceVertices.Count == 0)
                {
                    log.Log(Logger.Level.Debug, string.Format("{0} has no activity; its dependents read its market as it stands.", item));
                }
            }

            List<CalcVertex> vertices = new List<CalcVertex>();
            foreach (DependencyItem item in _dependencyItems)
            {
                if (item.PriceVertices.Count == 0)
                {
                    continue;
                }
                vertices.AddRange(item.PriceVertices.Union(item.DemandVertices));

                // Prices are calculated in the order the activities were resolved, demands in
                // the reverse order, and the demands after the item's own price.
                for (int i = 1; i < item.PriceVertices.Count; i++)
                {
                    AddEdge(item.PriceVertices[i - 1], item.PriceVertices[i]);
                }
                for (int i = item.DemandVertices.Count - 1; i > 0; i--)
                {
                    AddEdge(item.DemandVertices[i], item.DemandVertices[i - 1]);
                }
                if (item.LastPriceVertex != item.FirstDemandVertex)
                {
                    AddEdge(item.LastPriceVertex, item.FirstDemandVertex);
                }

                bool oneActivity = item.PriceVertices.Count == 1 && item.LastPriceVertex == item.FirstDemandVertex;
                foreach (DependencyItem dependent in item.DependentList)
                {
                    if (dependent.PriceVertices.Count == 0)
                    {
                        continue;
                    }
                    // The solver sets the price of a solved item, and an item whose single activity
                    // is both its price and its demand step (a resource) calculates only its
                    // supply, so the dependents of either do not wait for its calculation.
                    if (!item.IsSolved && !oneActivity)
                    {
                        AddEdge(item.LastPriceVertex, dependent.FirstPriceVertex);
                        _priceEdges[(item.LastPriceVertex, dependent.FirstPriceVertex)] = item;
                    }
                    // The item's demand is calculated after its dependents have added theirs. A
                    // solved item with one activity and no other (a resource) only supplies at the
                    // solver's price, so it need not wait.
                    if (item.IsSolved && oneActivity)
                    {
                        continue;
                    }
                    AddEdge(dependent.LastDemandVertex, item.FirstDemandVertex);
                    _demandEdges[(dependent.LastDemandVertex, item.FirstDemandVertex)] = item;
                }
            }
            vertices.Sort(new VertexComparer());

            List<CalcVertex> ordering;
            List<CalcVertex> leftOver;
            while (true)
            {
                ordering = SortVertices(vertices, out leftOver);
                if (leftOver.Count == 0)
                {
                    break;
                }
                BreakCycle(FindCycle(leftOver));
            }

            _globalOrdering = ordering.Select(v => v.Activity).ToList();
            _orderingPosition.Clear();
            _marketsToDep.Clear();
            log.Log(Logger.Level.Debug, "Global ordering:");
            for (int i = 0; i < ordering.Count; i++)
            {
                _orderingPosition[ordering[i]] = i;
                log.Log(Logger.Level.Debug, string.Format("{0}: {1}", i, ordering[i]));
            }
            log.Flush();
        }

        /// <summary>
        /// Returns the activities to calculate, in the global order. Market number -1 gives all of
        /// them; a market number gives those its price affects: the activities of its goods, of
        /// their dependents and all that follow from them. A market that affects no activity gets
        /// all of them.
        /// </summary>
        public List<IActivity> GetOrdering(Marketplace marketplace, int marketNumber)
        {
            if (marketNumber == -1)
            {
                return _globalOrdering;
            }

            MarketToDependencyItem marketToDep;
            if (!_marketsToDep.TryGetValue(new MarketToDependencyItem(marketNumber), out marketToDep))
            {
                marketToDep = CreateMarketToDependencyItem(marketNumber);
                _marketsToDep.Add(marketToDep);
                if (marketToDep.CalcList.Count == 0)
                {
                    Logger.DependencyFinderLog.Log(Logger.Level.Debug, string.Format(
                        "Market {0} affects no activity; all activities are calculated for it.", marketplace.Markets[marketNumber].Name));
                }
            }
            return marketToDep.CalcList.Count == 0 ? _globalOrdering : marketToDep.CalcList;
        }

        private MarketToDependencyItem CreateMarketToDependencyItem(int marketNumber)
        {
            MarketToDependencyItem marketToDep = new MarketToDependencyItem(marketNumber);
            Stack<CalcVertex> toVisit = new Stack<CalcVertex>();
            foreach (DependencyItem item in _dependencyItems)
            {
                if (item.LinkedMarket != marketNumber)
                {
                    continue;
                }
                // The item's own activities and its dependents read the price, including the
                // dependents whose edge was cut to break a cycle.
                foreach (CalcVertex vertex in item.PriceVertices.Concat(item.DemandVertices))
                {
                    toVisit.Push(vertex);
                }
                foreach (DependencyItem dependent in item.DependentList)
                {
                    foreach (CalcVertex vertex in dependent.PriceVertices)
                    {
                        toVisit.Push(vertex);
                    }
                }
            }
            // A demand market made when breaking a cycle holds the trial demand of its item.
            DependencyItem demandItem;
            if (_demandMarkets.TryGetValue(marketNumber, out demandItem))
            {
                foreach (CalcVertex vertex in demandItem.DemandVertices)
                {
                    toVisit.Push(vertex);
                }
            }

            while (toVisit.Count > 0)
            {
                CalcVertex vertex = toVisit.Pop();
                if (marketToDep.ImpliedVertices.Add(vertex))
                {
                    foreach (CalcVertex next in vertex.OutEdges)
                    {
                        toVisit.Push(next);
                    }
                }
            }

            marketToDep.CalcList = marketToDep.ImpliedVertices.OrderBy(v => _orderingPosition[v]).Select(v => v.Activity).ToList();
            return marketToDep;
        }

        private DependencyItem FindOrCreateItem(string name, string regionName)
        {
            DependencyItem item = new DependencyItem(name, regionName);
            DependencyItem found;
            if (_dependencyItems.TryGetValue(item, out found))
            {
                return found;
            }
            _dependencyItems.Add(item);
            return item;
        }

        private CalcVertex NewVertex(IActivity activity, DependencyItem item)
        {
            CalcVertex vertex = new CalcVertex(_numVertices++, activity);
            vertex.Item = item;
            return vertex;
        }

        private static void AddEdge(CalcVertex from, CalcVertex to)
        {
            if (!from.OutEdges.Contains(to))
            {
                from.OutEdges.Add(to);
            }
        }

        /// <summary>
        /// Sorts the vertices so each follows all that lead to it; among the ready ones the
        /// lowest id goes first. Vertices on or after a cycle are returned in leftOver.
        /// </summary>
        private static List<CalcVertex> SortVertices(List<CalcVertex> vertices, out List<CalcVertex> leftOver)
        {
            Dictionary<CalcVertex, int> inDegree = vertices.ToDictionary(v => v, v => 0);
            foreach (CalcVertex vertex in vertices)
            {
                foreach (CalcVertex next in vertex.OutEdges)
                {
                    inDegree[next]++;
                }
            }

            SortedSet<CalcVertex> ready = new SortedSet<CalcVertex>(vertices.Where(v => inDegree[v] == 0), new VertexComparer());
            List<CalcVertex> ordering = new List<CalcVertex>();
            while (ready.Count > 0)
            {
                CalcVertex vertex = ready.Min;
                ready.Remove(vertex);
                ordering.Add(vertex);
                foreach (CalcVertex next in vertex.OutEdges)
                {
                    if (--inDegree[next] == 0)
                    {
                        ready.Add(next);
                    }
                }
            }

            leftOver = vertices.Where(v => inDegree[v] > 0).ToList();
            return ordering;
        }

        /// <summary>
        /// Every vertex left over by the sort has a left-over predecessor, so walking back along
        /// them from the lowest id must come round to a vertex seen before.
        /// </summary>
        /// <returns>The cycle, in calculation order.</returns>
        private static List<CalcVertex> FindCycle(List<CalcVertex> leftOver)
        {
            HashSet<CalcVertex> remaining = new HashSet<CalcVertex>(leftOver);
            Dictionary<CalcVertex, CalcVertex> predecessor = new Dictionary<CalcVertex, CalcVertex>();
            foreach (CalcVertex vertex in leftOver)
            {
                foreach (CalcVertex next in vertex.OutEdges)
                {
                    if (remaining.Contains(next) && !predecessor.ContainsKey(next))
                    {
                        predecessor[next] = vertex;
                    }
                }
            }

            List<CalcVertex> path = new List<CalcVertex>();
            CalcVertex current = leftOver[0];
            while (!path.Contains(current))
            {
                path.Add(current);
                current = predecessor[current];
            }
            List<CalcVertex> cycle = path.GetRange(path.IndexOf(current), path.Count - path.IndexOf(current));
            cycle.Reverse();
            return cycle;
        }

        /// <summary>
        /// Cuts one edge of the cycle between a dependency and its dependent, at a dependency that
        /// may be broken. A price edge is cut first, so the dependent reads the dependency's price
        /// from its market; that market is reset to a price market with a trial demand market.
        /// </summary>
        private void BreakCycle(List<CalcVertex> cycle)
        {
            foreach (Dictionary<(CalcVertex, CalcVertex), DependencyItem> edges in new[] { _priceEdges, _demandEdges })
            {
                for (int i = 0; i < cycle.Count; i++)
                {
                    (CalcVertex, CalcVertex) edge = (cycle[i], cycle[(i + 1) % cycle.Count]);
                    DependencyItem owner;
                    if (edges.TryGetValue(edge, out owner) && owner.CanBreakCycle)
                    {
                        CutEdge(edge, owner, edges);
                        return;
                    }
                }
            }

            // No item on the cycle may be broken. The first edge between items is cut anyway so
            // that an ordering exists.
            Logger.DependencyFinderLog.Log(Logger.Level.Severe, "Could not break a cycle at an item that allows it: "
                + string.Join(" -> ", cycle));
            foreach (Dictionary<(CalcVertex, CalcVertex), DependencyItem> edges in new[] { _priceEdges, _demandEdges })
            {
                for (int i = 0; i < cycle.Count; i++)
                {
                    (CalcVertex, CalcVertex) edge = (cycle[i], cycle[(i + 1) % cycle.Count]);
                    DependencyItem owner;
                    if (edges.TryGetValue(edge, out owner))
                    {
                        CutEdge(edge, owner, edges);
                        return;
                    }
                }
            }
        }

        private void CutEdge((CalcVertex, CalcVertex) edge, DependencyItem owner, Dictionary<(CalcVertex, CalcVertex), DependencyItem> edges)
        {
            edge.Item1.OutEdges.Remove(edge.Item2);
            edges.Remove(edge);
            Logger.DependencyFinderLog.Log(Logger.Level.Notice, string.Format("Breaking cycle at {0}: {1} no longer precedes {2}.",
                owner, edge.Item1, edge.Item2));

            // An item with one activity calculates no price of its own; its dependents read its
            // market either way, so it gets no trial markets.
            if (owner.LinkedMarket != -1 && owner.LastPriceVertex != owner.FirstDemandVertex && _brokenItems.Add(owner))
            {
                int demandMarket = _marketplace.ResetToPriceMarket(owner.LinkedMarket);
                if (demandMarket != -1)
                {
                    _demandMarkets[demandMarket] = owner;
                }
            }
        }
    }
}
