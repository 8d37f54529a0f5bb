/*
 * Holds the markets a solver works on for one period, split into a solvable list and an unsolvable
 * list of SolutionInfo objects. Init builds both lists from the marketplace, sorting by each
 * market's own should-solve flag, and UpdateSolvable later moves entries between them according to
 * a filter. Solvers read the solvable list and test the whole set through IsAllSolved,
 * GetWorstSolutionInfo and IsAllBracketed. StoreValues and RestoreValues save and restore the
 * state of every market held. The remaining methods log unsolved markets or write supply and
 * demand curves to a file.
 */
using System.Collections.Generic;
using System.IO;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;
using static Xcam.Utils.Logger;

namespace Xcam.Solutions
{
    /// <summary>
    /// This class is filled in Solver::Solve() and
    /// It stores a set of SolutionInfo objects
    /// </summary>
    class SolutionInfoSet
    {
        #region private member variables


        /// <summary>
        /// Markets the current solver may change; SolvableSet hands out this same list, so callers
        /// see later updates.
        /// </summary>
        private List<SolutionInfo> _solvable = new List<SolutionInfo>();
        /// <summary>
        /// Markets that are held for checking but not solved; IsAllSolved still requires them to be
        /// solved.
        /// </summary>
        private List<SolutionInfo> _unsolvable = new List<SolutionInfo>();
        /// <summary>
        /// Refilled by each PrintUnsolved call and returned from it.
        /// </summary>
        private List<SolutionInfo> _unsolved = new List<SolutionInfo>();// used for logging
        private Marketplace _marketplace;
        private int _period;
        #endregion private member variables

        public SolutionInfoSet(Marketplace marketplace)
        {
            _marketplace = marketplace;
        }

        /// <summary>
        /// Uses the given list as the solvable list itself, with no marketplace and an empty
        /// unsolvable list.
        /// </summary>
        public SolutionInfoSet(List<SolutionInfo> solutionSet)
        {
            _solvable = solutionSet;
        }

        /// <summary>
        /// Appends to the lists without clearing them, so each call adds every market again. The
        /// dependencies of market i are looked up by its index in the list returned for this
        /// period, and markets not marked solvable get an empty list. With ScenarioBase.IsRegional
        /// set, markets that should not be solved are left out of both lists, so IsAllSolved
        /// ignores them.
        /// </summary>
        internal void Init(int period,
            double defaultSolutionTolerance, double defaultSolutionFloor, SolutionInfoParamParser solutionInfoParamParser)
        {
            Util.Assert(period >= 0, "Init");
            _period = period;
            Logger.SolverLog.Log(Level.None, "Initializing the solvable set.");
            List<Market> markets = _marketplace.GetMarketsToSolve(period);
            // Step 2. Add all Markets that this Solver is to Solve
            for (int i = 0; i < markets.Count; i++)
            {
                Market market = markets[i];
                // first find all market dependencies with 'period' in order to evaluate the specified market.
                // For simple markets (e.g. final), these dependencies are likely an ordering of all other markets and activities
                // For complex markets (e.g. primar), these probably include only the dependent resource markets
                // To find the dependencies, apply simplification logic to [set of all markets] plus all inputorgroups 

                // Step 2. Construct SolutionInfo objects using the Markets from Step 1
                List<IActivity> dependencies = (market.IsSolvable) ? _marketplace.DependencyFinder.GetOrdering(_marketplace, i) : new List<IActivity>();
                SolutionInfo info = new SolutionInfo(market, dependencies);

                // get the info vals by location (=country) and good
                SolutionInfoValues infoVals =
                    solutionInfoParamParser.GetSolutionInfoValuesForMarket(market.GoodName, market.RegionName, info.TypeName, period);
                info.Init(defaultSolutionTolerance, defaultSolutionFloor, infoVals);

                //  Enter the info into the appropriate vector
                if (info.ShouldSolve(false))
                {
                    _solvable.Add(info);
                }
                else if(!ScenarioBase.IsRegional)// No Prices-Only if IsRegional
                    _unsolvable.Add(info);
            }
        }
        /// <summary>
        /// Result of UpdateSolvable: whether the filter moved markets out of the solvable list,
        /// into it, or both.
        /// </summary>
        internal enum UpdateCode { Unchanged, Added, Removed, AddedAndRemoved };

        public int NumSolvable => _solvable.Count;

        internal SolutionInfo GetSolvable(int i)
        {
            return _solvable[i];
        }

        /// <summary>
        /// True for an empty set; returns at the first unsolved market found.
        /// </summary>
        public bool IsAllSolved
        {
            get
            {

                // check all the 'solvable' markets 
                foreach (SolutionInfo info in _solvable)
                {
                    if (!info.IsSolved)
                        return false;
                }
                // then the 'unsolvable' ones
                foreach (SolutionInfo info in _unsolvable)
                {
                    if (!info.IsSolved)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Unlike PrintUnsolved, includes only markets whose should-solve flag is set, taken from
        /// either list.
        /// </summary>
        public List<SolutionInfo> GetUnsolvedSet()
        {
            List<SolutionInfo> unsolved = new List<SolutionInfo>();
            foreach (SolutionInfo info in _solvable)
            {
                if (info.ShouldSolve(false) && !info.IsSolved)
                {
                    unsolved.Add(info);
                }
            }
            foreach (SolutionInfo info in _unsolvable)
            {
                if (info.ShouldSolve(false) && !info.IsSolved)
                    unsolved.Add(info);
            }
            return unsolved;
        }

        internal void ResetBrackets()
        {
            foreach (SolutionInfo info in _solvable)
            {
                info.ResetBrackets();
            }
        }

        /// <summary>
        /// Moves are collected and done after each loop, because changing a List while enumerating
        /// it throws. The second pass also sees the markets that the first pass moved out, so the
        /// filter is asked about them again. The code goes from Unchanged to Removed or Added, and
        /// becomes AddedAndRemoved when one market is removed and another is then added.
        /// </summary>
        internal UpdateCode UpdateSolvable(ISolutionInfoFilter filter)
        {
            UpdateCode retVal = UpdateCode.Unchanged;
            Logger.SolverLog.Log(Level.None, "Updating the solvable set.");
            // remove from the solvable set any that are 'done'
            List<SolutionInfo> infosToRelocate = new List<SolutionInfo>();
            foreach (SolutionInfo info in _solvable)
            {
                if (!filter.AcceptSolutionInfo(info))
                {
                    _unsolvable.Add(info);
                    infosToRelocate.Add(info);
                    string msg = string.Format("{0} was removed from the solvable set.", info.Name);
                    Logger.SolverLog.Log(Level.None, msg);
                    retVal = UpdateCode.Removed;
                }
            }
            foreach (SolutionInfo info in infosToRelocate)
            {
                _solvable.Remove(info);
            }
            infosToRelocate.Clear();

            // and from unsolvable ones, decide which to add
            foreach (SolutionInfo info in _unsolvable)
            {
                if (filter.AcceptSolutionInfo(info))
                {
                    _solvable.Add(info);
                    infosToRelocate.Add(info);
                    string msg = string.Format("{0} was added to the solvable set.", info.Name);
                    Logger.SolverLog.Log(Level.None, msg);
                    retVal = (retVal == UpdateCode.Unchanged || retVal == UpdateCode.Added) ? UpdateCode.Added : UpdateCode.AddedAndRemoved;
                }
            }
            foreach (SolutionInfo info in infosToRelocate)
            {
                _unsolvable.Remove(info);
            }
            return retVal;
        }

        /// <summary>
        /// Returns the solvable market with the largest relative excess demand, keeping the first
        /// one on ties. The list must not be empty, because element 0 is read up front. If every
        /// market is skipped as bisected, that first element is returned anyway.
        /// </summary>
        internal SolutionInfo GetWorstSolutionInfo(bool ignoreBisected = false)
        {
            SolutionInfo info = _solvable[0];
            double max = -1;
            foreach (SolutionInfo testInfo in _solvable)
            {
                if (ignoreBisected && testInfo.HasBisected)
                    continue;
                double curr = testInfo.RelativeED;
                if (curr > max)
                {
                    info = testInfo;
                    max = curr;
                }
            }
            return info;
        }

        /// <summary>
        /// True for an empty solvable list; uses the stored bracket flag, not IsCurrentlyBracketed.
        /// </summary>
        public bool IsAllBracketed
        {
            get
            {
                foreach (SolutionInfo info in _solvable)
                {
                    if (!info.IsBracketed)
                        return false;
                }
                return true;
            }
        }

        public List<SolutionInfo> SolvableSet => _solvable;

        /// <summary>
        /// Covers both lists, so RestoreValues acts on every market held.
        /// </summary>
        internal void StoreValues()
        {
            foreach (SolutionInfo info in _solvable)
            {
                info.StoreValues();
            }
            foreach (SolutionInfo info in _unsolvable)
            {
                info.StoreValues();
            }
        }
        internal void RestoreValues()
        {
            foreach (SolutionInfo info in _solvable)
            {
                info.RestoreValues();
            }
            foreach (SolutionInfo info in _unsolvable)
            {
                info.RestoreValues();
            }
        }
        internal void Print()
        {

            Logger.SolverLog.Log(Level.None, "\nMarket, X, XL, XR, ED, EDL, EDR, RED, bracketed, supply, demand, MRK type");
            foreach (SolutionInfo info in _solvable)
            {
                info.Print();
            }
            Logger.SolverLog.Log(Level.None, "");
        }

        /// <summary>
        /// Logs and collects unsolved markets from both lists regardless of their should-solve
        /// flag. The returned list is the reused _unsolved field, which is cleared on the next
        /// call.
        /// </summary>
        internal List<SolutionInfo> PrintUnsolved(Logger logger)
        {
            _unsolved.Clear();
            Logger.SolverLog.Log(Level.None, "Currently Unsolved Markets: ");

            string header = "Market, X, XL, XR, ED, EDL, EDR, RED, brk, Supply, Demand, Mrk Type";

            Logger.SolverLog.Log(Level.None, "Unsolved Part 1: Solvable Markets");
            Logger.SolverLog.Log(Level.None, header);
            foreach (SolutionInfo info in _solvable)
            {
                if (!info.IsSolved)
                {
                    info.Print();
                    _unsolved.Add(info);
                }
            }
            Logger.SolverLog.Log(Level.None, "Unsolved Part 2: Unsolvable Markets Not Cleared");
            Logger.SolverLog.Log(Level.None, header);
            foreach (SolutionInfo info in _unsolvable)
            {
                if (!info.IsSolved)
                {
                    info.Print();
                    _unsolved.Add(info);
                }
            }
            Logger.SolverLog.Log(Level.None, "\n");
            return _unsolved;
        }

        /// <summary>
        /// Writes the supply and demand curve of each unsolved market to outfile: the market's
        /// price is set from 0.5 to 1.5 times its current value in steps of 0.1, with the other
        /// prices held, and the model is run at each. The prices and the model state are then
        /// restored.
        /// </summary>
        internal void FindAndPrintSD(World world, Marketplace marketplace, int period, string outfile)
        {
            using (StreamWriter writer = new StreamWriter(outfile))
            {
                writer.WriteLine("Market, Price, Supply, Demand");
                foreach (SolutionInfo info in GetUnsolvedSet())
                {
                    double price = info.Price;
                    // Eleven points, for i from -5 to 5: a price of 2 gives 1.0, 1.2 and so on up
                    // to 3.0. The price is put back before the next market.
                    for (int i = -5; i <= 5; i++)
                    {
                        info.Price = price * (1 + 0.1 * i);
                        // Supplies and demands are cleared before every model run, the same
                        // sequence used for the final recalculation below.
                        marketplace.NullSuppliesAndDemands(period);
                        world.Calc(period);
                        writer.WriteLine($"{info.Name}, {info.Price}, {info.Supply}, {info.Demand}");
                    }
                    info.Price = price;
                }
            }
            // Recalculates at the restored prices after the file is closed.
            marketplace.NullSuppliesAndDemands(period);
            world.Calc(period);
        }

        /// <summary>
        /// Logs at most one line, for the first market whose name equals the configured
        /// monitorMktName followed by monitorMktGood, searching the solvable list first; X and Y
        /// match a market named XY. Does nothing when monitorMktGood is empty or unset.
        /// </summary>
        internal void PrintMarketInfo(string location, double calcCount, Logger logger)
        {
            Configuration config = Configuration.Instance;

            string mktGood = config.GetString("monitorMktGood", "");
            if (!string.IsNullOrEmpty(mktGood))
            {
                string mktName = config.GetString("monitorMktName", "");

                mktName += mktGood;
                foreach (SolutionInfo info in _solvable)
                {
                    if (info.Name == mktName)
                    {
                        string message = $"Iter: {calcCount}. {info.Name} at {location}";
                        logger.Log(Level.None, message);
                        return;
                    }
                }
                foreach (SolutionInfo info in _unsolvable)
                {
                    if (info.Name == mktName)
                    {
                        string message = $"Iter: {calcCount}. {info.Name} at {location}";
                        logger.Log(Level.None, message);
                        return;
                    }
                }
            }
        }
    }
}
