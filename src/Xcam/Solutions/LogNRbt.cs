/*
 * Solves a set of market clearing conditions with a damped Newton-Raphson method in log-price
 * space. Solve lets the filter narrow the set of markets, takes the log of each price as the
 * unknown x, builds the residual F(x) and its Jacobian through LogEDFun and SolverLibrary, and
 * hands them to NRSolve. NRSolve takes Newton steps through a line search on F·F and falls back to
 * a scaled step when the search fails. It returns an integer code that Solve maps to a ReturnCode.
 * The iteration limit and tolerance are set only by ParseXml and stay zero otherwise.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Xcam.Utils;
using static Xcam.Utils.Logger;

namespace Xcam.Solutions
{
    class LogNRbt : SolverComponent
    {

        #region member variables
        /// <summary>
        /// Upper bound on Newton iterations in NRSolve; at zero the loop never runs and NRSolve
        /// returns -1 unless the starting residual already passes the tolerance.
        /// </summary>
        protected int _maxIterations;
        /// <summary>
        /// Decides which markets enter the solvable set on each Solve; it comes from the XML or,
        /// failing that, is defaulted in Init.
        /// </summary>
        private ISolutionInfoFilter _solutionInfoFilter;
        /*  FTOL  =  The result of an individual entry in F(x) must be less than FTOL. This corresponds to 'pseudoprice' in relation to a market. 
         *  It is inveresely dependent on the size of a quantity and should ideally be tested once before we perform our main solve. */
        protected double _FTOL;
        #endregion

        public LogNRbt(Containers.World world, CalcCounter calcCounter) 
            : base(world, calcCounter) { } 

        public static string XmlNameStatic => "log-newton-raphson-backtracking-solver-component";

        /// <summary>
        /// Reads settings from the element's children, skipping text and comment nodes and passing
        /// unrecognised names to XmlHelper.ProcessUnknownNode. When both a solution-info-filter
        /// value and a filter element appear, whichever comes last wins, since each one replaces
        /// _solutionInfoFilter.
        /// </summary>
        public override void ParseXml(XmlNode aNode)
        {
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == "#text" || node.Name == "#comment") continue;


                if (node.Name == "max-iterations")
                {
                    _maxIterations = XmlHelper.GetValue<int>(node);
                }

                else if (node.Name == "ftol")
                {
                    _FTOL = XmlHelper.GetValue<double>(node);
                }

                else if (node.Name == "solution-info-filter")
                {
                    _solutionInfoFilter = SolutionInfoFilterFactory.CreateFromString(XmlHelper.GetValue<string>(node));
                }

                else if (SolutionInfoFilterFactory.IsOfType(node.Name))
                {
                    _solutionInfoFilter = SolutionInfoFilterFactory.CreateAndParse(node);
                }

                else
                {
                    XmlHelper.ProcessUnknownNode(this, node.Name);
                }
            }
        }

        internal override string XmlName => LogNRbt.XmlNameStatic;

        /// <summary>
        /// Supplies a SolvableNRSolutionInfoFilter only when the XML named no filter, so Init must
        /// run after ParseXml for a configured filter to be kept.
        /// </summary>
        internal override void Init()
        {
            if (_solutionInfoFilter == null)
            {
                _solutionInfoFilter = new SolvableNRSolutionInfoFilter();
            }
        }

        /// <summary>
        /// Returns Success at once if every market, solvable or not, is already solved, without
        /// starting the method or touching the solvable set. Otherwise the filter may move markets
        /// between the solvable and unsolvable lists before the size is fixed, and the vectors and
        /// Jacobian are sized from that count. An empty solvable set also returns Success.
        /// </summary>
        internal override ReturnCode Solve(SolutionInfoSet solutionSet, int period)
        {
            ReturnCode retVal = ReturnCode.OriginalState;

            if (solutionSet.IsAllSolved)
            {
                retVal = ReturnCode.Success;
                return ReturnCode.Success;
            }

            StartMethod();



            solutionSet.UpdateSolvable(_solutionInfoFilter);

            int size = solutionSet.NumSolvable;
            string msg = $"Beginning Newton-Raphson solution for period {period} Solving {size} markets.";

            Logger.SolverLog.Log(Logger.Level.None, msg);
            if (size == 0)
            {
                Logger.SolverLog.Log(Logger.Level.None, "No markets were assigned to this solver.  Exiting.");
                return ReturnCode.Success;
            }

            List<SolutionInfo> solvableInfoList = solutionSet.SolvableSet;
            Logger.SolverLog.Log(Logger.Level.None, "Initial market state:\nmkt,price,supply,demand");
            for (int i = 0; i < solvableInfoList.Count; i++)
            {
                SolutionInfo info = solvableInfoList[i];
                msg = $"{i}, {info.Price:f16}, {info.Supply:f16}, {info.Demand:f16}, {info.Name}";
                Logger.SolverLog.Log(Logger.Level.None, msg);
            }



            #region initialize namespace-specific items


            // x holds log prices in the order of solvableInfoList and fx the matching residuals,
            // so entry i of each refers to the same market.
            DenseVector x = new DenseVector(size);
            DenseVector fx = new DenseVector(size);
            int neval = 0;

            for (int i = 0; i < solvableInfoList.Count; i++)
            {
                SolutionInfo info = solvableInfoList[i];
                // The unknowns are log prices; Math.Log gives negative infinity for a price of
                // zero and NaN for a negative one.
                x[i] = Math.Log(info.Price);
            }

            LogEDFun F = new LogEDFun(solutionSet, _world, _world.Marketplace, period);
            
            // Fills fx with F at the initial guess; fdjac and the preconditioning call below both
            // read it.
            F.Execute(x, fx);

            msg = $"Initial guess:\n";
            msg += Util.VectorToCSVString(x);
            Logger.SolverLog.Log(Logger.Level.None, msg);

            msg = $"Initial F(x):\n";
            msg += Util.VectorToCSVString(fx);
            Logger.SolverLog.Log(Logger.Level.None, msg);

            // Evaluate Jacobian of F at x at time period
            Matrix jacobian = new DenseMatrix(x.Count, fx.Count);
            SolverLibrary.fdjac(F, x, fx, jacobian, true/*useAnalytic*/, false/*useCentral*/);

            // The preconditioning call receives x, fx and the Jacobian. On a zero return they are
            // logged again as the revised guess; on a nonzero return only a warning is written and
            // the solve goes ahead anyway.
            if (SolverLibrary.JacobianPrecondition(x, fx, jacobian, F, true, 0.0001) != 0)
            {
                msg = $"Unable to find nonsingular initial guess for one or more markets.  nrsolve() will probably fail.\n";
                Logger.SolverLog.Log(Logger.Level.None, msg);
            }
            else
            {
                msg = $"Revised guess:\n";
                msg += Util.VectorToCSVString(x);
                Logger.SolverLog.Log(Logger.Level.None, msg);

                msg = $"Initial F(x):\n";
                msg += Util.VectorToCSVString(fx);
                Logger.SolverLog.Log(Logger.Level.None, msg);
            }


            #endregion initialize namespace-specific items

            // Begin solve
            int nrResult = NRSolve(F, x, fx, jacobian, ref neval);

            msg = $"Newton-Raphson solver:  neval= {neval}";
            Logger.SolverLog.Log(Logger.Level.None, msg);
            msg = $"Result: ";

            #region log summary messages and return codes
            // Maps NRSolve's codes as follows. 0 is success and -1 is the iteration limit. -3 is a
            // zero gradient. Any positive value is a singular matrix, and NRSolve returns 1 when
            // its fallback step size is NaN. Any other negative value is an unknown failure.
            if (nrResult == 0)
            {
                retVal = ReturnCode.Success;
                msg += "NR solution success.";
            }
            else if (nrResult == -1)
            {
                retVal = ReturnCode.FailureIterMaxReached;
                msg += "NR solution failed: Iteration max reached.";
            }
            else if (nrResult == -3)
            {
                retVal = ReturnCode.FailureZeroGradient;
                msg += "NR solution failed: Encountered zero gradient in F*F.";
            }
            else if (nrResult > 0)
            {
                retVal = ReturnCode.FailureSingularMatrix;
                msg += $"NR solution failed: Encountered singular matrix (# singular components = {nrResult})";
            }
            else // nrResult <= -2
            {
                retVal = ReturnCode.FailureUnknown;
                msg += $"NR solution failed for unknown reason.";
            }

            Logger.SolverLog.Log(Logger.Level.None, msg);
            // Unsolved markets from both lists are printed even after a success code, because
            // NRSolve's tolerance test and each market's own IsSolved test are separate.
            if (!solutionSet.IsAllSolved)
            {
                solutionSet.PrintUnsolved(Logger.SolverLog);
            }
            #endregion log summary messages and return codes

            

            return retVal;
        }
        /// <summary>
        /// Runs the Newton iteration on F from x, using the Jacobian J passed in, and adds to neval
        /// a running count of function evaluations. Returns 0 on convergence, -1 when
        /// _maxIterations is used up, -3 when the gradient is near zero, and 1 when the fallback
        /// step is NaN.
        /// </summary>
        private int NRSolve(LogEDFun F, DenseVector x, DenseVector fx, Matrix J, ref int neval)
        {
            // Recomputes fx at x so the starting residual matches x; the count adds this
            // evaluation plus one per unknown.
            F.Execute(x, fx);
            neval += 1 + x.Count;
            string msg = null;

            int m = J.RowCount;
            int n = J.ColumnCount;
            DenseVector delta = new DenseVector(m);
            DenseVector xp;
            DenseVector grad = new DenseVector(m);
            Util.Assert(n == m, "NRSolve");

            FdotF FF = new FdotF(F);
            // fold is the squared residual norm f·f. The start counts as solved when it is below
            // FTOL squared: for FTOL 1e-3, f·f must be under 1e-6, which is stricter than the
            // per-entry test in the loop.
            double fold = fx.DotProduct(fx);
            double eps2 = _FTOL * _FTOL;
            if (fold < eps2)
            {
                return 0;
            }

            for (int iter = 0; iter < _maxIterations; iter++)
            {
                msg = $"NR iter= {iter}, neval= {neval}";
                Logger.SolverLog.Log(Logger.Level.None, msg);


                // grad is J transposed times fx, half the gradient of f·f. Dividing its squared
                // length by fold plus FTOL squared scales the test to the size of the residual.
                // For fold 4 and FTOL 1e-4, the result is -3 when grad·grad is below about 4e-4.
                grad = (J.Transpose().Multiply(fx) as DenseVector);
                if (grad.DotProduct(grad) / (fold + eps2) < _FTOL)
                {
                    return -3;
                }

                // Solve J * delta = -fx
                delta = -1 * fx;
                // delta solves J·delta = -fx, the full Newton step; the line search then decides
                // how much of it to take.
                delta = J.Solve(delta) as DenseVector;
                double fnew = 0;
                // A nonzero return means the line search found no acceptable point along delta.
                if (SolverLibrary.LineSearch(FF, x, fold, grad, delta, out xp, ref fnew, ref neval) != 0)
                {
                    // Just do a Euler step if we can't find anything better
                    if (fold / fx.Count < _FTOL)
                    {
                        // The solve is accepted as converged when the mean squared residual fold/n
                        // is below FTOL, a looser test than the initial one: n 4 and fold 2e-4
                        // give 5e-5, under an FTOL of 1e-4.
                        return 0;
                    }
                    // linesearch failed
                    double alpha = 1.0 / delta.DotProduct(delta);
                    // alpha scales delta to length 1/|delta|: delta (3, 4) gives delta·delta 25,
                    // alpha 0.04 and a step of length 0.2. A NaN entry in delta makes alpha NaN,
                    // which is reported as code 1.
                    if (double.IsNaN(alpha))
                    {
                        return 1;
                    }
                    // The fallback step is taken without checking that f·f decreases.
                    xp = x + alpha * delta;
                    fnew = FF.Execute(xp);
                    neval++;
                    Logger.SolverLog.Log(Logger.Level.None, $"linesearch failure");
                }

                msg = $"################Return from linesearch\nfold= {fold}, fnew= {fnew}";
                Logger.SolverLog.Log(Logger.Level.None, msg);

                fold = fnew;
                x = xp;
                // fx is taken from the residual vector that FF kept from its latest evaluation,
                // rather than from another call to F.
                fx = FF.LastF as DenseVector;

                msg = $"xnew, ";
                msg += Util.VectorToCSVString(xp);
                Logger.SolverLog.Log(Logger.Level.None, msg);

                msg = $"fxnew, ";
                msg += Util.VectorToCSVString(fx);
                Logger.SolverLog.Log(Logger.Level.None, msg);


                // Check convergence
                double maxval = 0.0;
                // Convergence uses the largest absolute residual entry, so each market must be
                // within FTOL on its own.
                for (int i = 0; i < fx.Count; i++)
                {
                    double val = Math.Abs(fx[i]);
                    maxval = (val > maxval) ? val : maxval;
                }

                msg = $"Convergence test maxval: {maxval}";
                Logger.SolverLog.Log(Logger.Level.None, msg);
                if (maxval <= _FTOL)
                {
                    Logger.SolverLog.Log(Logger.Level.None, "Solution successful.");
                    return 0;
                }

                // Recalc the Jacobian
                SolverLibrary.fdjac(F, x, fx, J, true, false);

                // Rebuilding the Jacobian at the new x counts as one evaluation per unknown.
                neval += x.Count;
            }

            // Reached only when every iteration ran without converging or returning a failure
            // code.
            msg = $"****************Maximum solver iterations exceeded.\nlastx: {x}\nlastF: {fx}";
            Logger.SolverLog.Log(Logger.Level.None, msg);

            // Return code = -1 : Maximum iterations exceeded
            return -1;
        }
    }
}
