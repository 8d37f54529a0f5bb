using System;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Utils;
using static Xcam.Utils.Logger;

namespace Xcam.Solutions
{
    class BisectAll : SolverComponent
    {
        ISolutionInfoFilter _solutionInfoFilter = null;

        //!< Maximum number of iterations used
        int _maxIterations = 30;
        int _maxBracketIterations = 40;
        //!< The default bracket interval value
        double _defaultBracketInterval = .4;

        public BisectAll(World world, CalcCounter calcCounter) : base(world, calcCounter) { }

        public static string XmlNameStatic { get { return "bisect-all-solver-component"; } }
        internal override string XmlName { get { return XmlNameStatic; } }

        public override void ParseXml(XmlNode aNode)
        {
            foreach (XmlNode curr in aNode.ChildNodes) {
                if (curr.Name == "max-iterations") {
                    _maxIterations = XmlHelper.GetValue<int>(curr);
                } else if (curr.Name == "bracket-interval") {
                    _defaultBracketInterval = XmlHelper.GetValue<double>(curr);
                } else if (curr.Name == "max-bracket-iterations") {
                    _maxBracketIterations = XmlHelper.GetValue<int>(curr);
                } else if (curr.Name == "solution-info-filter") {
                    _solutionInfoFilter = SolutionInfoFilterFactory.CreateFromString(XmlHelper.GetValue<string>(curr));
                } else if (SolutionInfoFilterFactory.IsOfType(curr.Name)) {
                    _solutionInfoFilter = SolutionInfoFilterFactory.CreateAndParse(curr);
                } else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        internal override void Init()
        {
            // Without a filter from XML, the set of solvable markets is chosen by
            // SolvableSolutionInfoFilter.
            if (_solutionInfoFilter == null) {
                _solutionInfoFilter = new SolvableSolutionInfoFilter();
            }
        }
        internal override ReturnCode Solve(SolutionInfoSet solutionSet, int period)
        {
            // Return fast if no work required.
            if (solutionSet.IsAllSolved) {
                return ReturnCode.Success;
            }

            // Brackets are reset and rebuilt on every call, so none carry over from a previous
            // solve.
            solutionSet.ResetBrackets();

            Logger.SolverLog.Log(Level.None, "Solution set before Bracket:");
            solutionSet.Print();
            SolverLibrary.Bracket(_world.Marketplace, _world, _defaultBracketInterval, _maxBracketIterations,
                              solutionSet, _calcCounter, _solutionInfoFilter, period);

            StartMethod();

            ReturnCode success = ReturnCode.OriginalState; // The original state is often overwritten

            WorstMarketLog.Log(Level.Notice, "Policy All, X, XL, XR, ED, EDL, EDR, RED, bracketed, supply, demand");

            Logger.SolverLog.Log(Level.None, "Bisection_all routine starting");

            // Bracketing can change which markets are solvable, so the set is updated before the
            // empty check.
            solutionSet.UpdateSolvable(_solutionInfoFilter);

            if (solutionSet.NumSolvable == 0)
            {
                // Nothing to do.
                Logger.SolverLog.Log(Level.None, "Exiting bisect all early due to empty solvable set.");
                return ReturnCode.Success;
            }

            int loopCount = 1;
            do {
                string tempStr = string.Format("BisectionAll {0}", loopCount);
                Logger.SolverLog.Log(Level.None, tempStr);

                solutionSet.PrintMarketInfo("Bisect All", _calcCounter.PeriodCount, SingleMarketLog);

                for (int i = 0; i < solutionSet.NumSolvable; i++) {
                    SolutionInfo solInfo = solutionSet.GetSolvable(i);
                    if (solInfo.IsBracketed) {
                        if (!solInfo.IsWithinTolerance) {
                            // Only bracketed markets outside tolerance move to the bracket
                            // midpoint; solved ones keep their price.
                            solInfo.SetPriceToCenter();
                        }
                        // Bracketed explanation.  We checked for ED < 0 before since the comparison doesn't have
                        // a tolerance value we could have flipped the bracket between 1E-5 and 0 for instance and
                        // if X = 0 this could cause a crash.  We need to determine if EDL < 0 and XL < 0
                        // The brackets would be EDL = -0.0000000001 and XL = 0.  The last constraint (EDL > 0 || XL != 0)
                        // is to avoid setting X to 0 when we know the market is over supplied, which only
                        // can happen if the market is stuck in an un-bracketable region such as regular or reverse
                        // bracket.  We only want to switch between these cases if the bracket interval has been finding
                        // the match with a very small value such as 1E-10.
                        if (Math.Abs(solInfo.Price) < Util.SmallNumber && solInfo.ED < 0) {
                            solInfo.Price = 0;
                        }
                    }
                }

                // Zero the supplies and demands, do the actual calc to make sure
                // the execution has been complete for all markets
                _world.Marketplace.NullSuppliesAndDemands(period);

                _world.Calc(period);
                solutionSet.UpdateSolvable(_solutionInfoFilter);

                solutionSet.Print();

                // Now bisect the remaining bracket
                for (int i = 0; i < solutionSet.NumSolvable; i++) {
                    SolutionInfo solInfo = solutionSet.GetSolvable(i);
                    // Has price?   Is in deficit?   Within tolerance?
                    if (!solInfo.IsWithinTolerance && solInfo.IsBracketed) {
                        // Negative excess demand means the price is too high, so the right bracket
                        // moves down to the current price; otherwise the left bracket moves up.
                        if (solInfo.ED < 0) {
                            solInfo.MoveRightBracketToX();
                        }else {
                            solInfo.MoveLeftBracketToX();
                        }
                    }
                }

                // Check to see if we have a good enough solution
                if (solutionSet.NumSolvable > 0) {
                    SolutionInfo worstSolvable = solutionSet.GetWorstSolutionInfo(false);

                    AddIteration(worstSolvable.Name, worstSolvable.RelativeED);

                    tempStr = string.Format("BisectAll-maxRelED: {0}", worstSolvable);
                    WorstMarketLog.Log(Level.Notice, tempStr);
                }

            } while (++loopCount <= _maxIterations &&
                !solutionSet.IsAllSolved   &&
                !AreAllBracketsEqual(solutionSet));

            success = solutionSet.IsAllSolved ? ReturnCode.Success : ReturnCode.Failure;

            // Checked first, so hitting the iteration limit is reported even if the last iteration
            // also solved every market.
            if (loopCount > _maxIterations) {
                Logger.SolverLog.Log(Level.None, "Exiting BisectionAll due to reaching the maximum number of iterations.");
            } else if (success != ReturnCode.Success) {
                Logger.SolverLog.Log(Level.None, "Exiting BisectionAll due to reaching the brackets for all markets.");
            } else {
                Logger.SolverLog.Log(Level.None, "Exiting BisectionAll with model fully solved.");
            }
            Logger.SolverLog.Log(Level.None, "");

            return success;
        }

        bool AreAllBracketsEqual(SolutionInfoSet solutionSet)
        {
            for (int i = 0; i < solutionSet.NumSolvable; i++) {
                SolutionInfo solInfo = solutionSet.GetSolvable(i);
                // Means break checking doesn't work.  Basically identical to SolutionInfo.areBracketsEqual() but don't
                // want to deal with dividing by zero if the break check isn't in place.
                if (!Util.IsEqual(solInfo.CurrentBracketInterval, 0, .001) && !solInfo.IsWithinTolerance) {
                    return false;
                }
            }
            return true;
        }
    }
}
