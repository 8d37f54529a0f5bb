using System;
using System.Linq;
using Xcam.Utils;
using Xcam.Markets;
using Xcam.Containers;
using Xcam.Sectors;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra;

namespace Xcam.Solutions
{
	internal static class SolverLibrary
	{
		/// <summary>
		/// Returns |ED| / |demand|, forcing 0 when |ED| is under the floor; demand is clamped to
		/// SmallNumber to avoid dividing by zero, e.g. ED 2, demand 0 gives 2 / SmallNumber.
		/// </summary>
		internal static double GetRelativeED(double excessDemand, double demand, double excessDemandFloor)
		{
			double relativeED;

			double absDemand = Math.Abs(demand);

			if (absDemand < Util.SmallNumber)
			{
				absDemand = Util.SmallNumber;
			}

			if (Math.Abs(excessDemand) < excessDemandFloor)
			{
				relativeED = 0;
			}
			else
			{
				relativeED = Math.Abs(excessDemand) / absDemand;
			}

			return relativeED;
        }

		/// <summary>
		/// Widens each solvable market's price range until excess demand changes sign across it;
		/// returns true when all are bracketed or nothing is solvable.
		/// </summary>
		internal static bool Bracket(Marketplace marketplace, World world, double defaultInterval,
			int maxIterations, SolutionInfoSet solutionSet, 
			CalcCounter calcCounter, ISolutionInfoFilter solutionFilter, int period)
		{
			double floor = Util.VerySmallNumber;

			//! Reset the Supplies and Demands for each pass.
			marketplace.NullSuppliesAndDemands(period);

			//Do a calc so that solutionInfo has an ED state on entry.
			world.Calc(period);

			//Make sure we have an ED value
			solutionSet.UpdateSolvable(solutionFilter);

			//If we start off bracketed and not just because there are no solvable markets we are done.
			//This check should have been done prior to calling this function.
			if (solutionSet.IsAllBracketed) {
				return true;
			}

			// Brackets from earlier passes are discarded once the set is known not to be fully
			// bracketed.
			solutionSet.ResetBrackets();

			Logger.SolverLog.Log(Logger.Level.None, "Entering bracketing");
			solutionSet.Print();

			if (solutionSet.NumSolvable == 0) {
				Logger.SolverLog.Log(Logger.Level.None, "Exiting bracketing early due to empty solvable set.");
				return true;
			}

			//! Run until the retVal is bracketed up to a maximum number of iterations.
			//! maxIterations should never be more than two or three 
			//! since we are only taking one calculated step to either side of zero for each market.
			string msg;
			int iter = 1;
			do {
				solutionSet.PrintMarketInfo("Bracket All", calcCounter.PeriodCount, Logger.SingleMarketLog);

				for (int i = 0; i < solutionSet.NumSolvable; i++) {
					var info = solutionSet.GetSolvable(i);

					var interval = info.GetBracketInterval(defaultInterval);

					// First bracket if not bracketed
					// If it has not yet been bracketed
					if (!info.IsBracketed) {
						// Check if signs are the same
						if (Util.Sign(info.ED) == Util.Sign(info.EDLeft)) {
							//If the ED is negative move our right bracket out and new pt to the left
							if (info.ED < 0) {
								info.MoveRightBracketToX();

								info.DecreaseX(interval, floor);
							}
							//If the ED is positive move our left bracket out and your new point to the right.
							else {
								info.MoveLeftBracketToX();

								info.IncreaseX(interval, floor);
							}
						}
						//Signs were not equal so we hit our bracket with this X value.
						else {
							if (info.ED < 0) {
								info.MoveRightBracketToX();
							} else {
								info.MoveLeftBracketToX();
							}
						}

						// Check if bracketed

						if (info.IsCurrentlyBracketed) {
							info.SetBracketed();
						}

						// A price near zero that still has negative ED is treated as a free good
						// at price 0 and counted as bracketed.
						if (info.Price < Util.VerySmallNumber && info.ED < 0) {
							info.Price = 0.0;
							info.ResetBrackets();
							info.SetBracketed();
						}
					}//end not bracketed
					else if (info.BracketSize == 0) {
						// This market is not converging. It has already been bracketed but the brackets are on top of each-other. We need to find a new bracket.
						if (Util.Sign(info.ED) == Util.Sign(info.EDLeft)) {
							info.ResetBrackets(); // Both X are the same. We can just reset.
						} else if (info.ED < info.EDLeft) {
							info.MoveRightBracketToX();

							if (info.IsCurrentlyBracketed) {
								info.SetBracketed();
							}
						} else {
							info.MoveLeftBracketToX();

							if (info.IsCurrentlyBracketed) {
								info.SetBracketed();
							}
						}
					}
				}

				// Supplies and demands are cleared before each recalculation so that the new
				// prices start from zero totals.
				marketplace.NullSuppliesAndDemands(period);

				world.Calc(period);

				msg = string.Format("Completed an iteration of bracket: {0}", iter);
				Logger.SolverLog.Log(Logger.Level.None, msg);
				solutionSet.Print();
			} while (++iter <= maxIterations && !solutionSet.IsAllBracketed);//end do loop

			//Make sure we return the correct value
			bool isBracketed = solutionSet.IsAllBracketed;

			msg = string.Format("Solution Info Set before leaving bracket:");
			Logger.SolverLog.Log(Logger.Level.None, msg);
			solutionSet.Print();
			solutionSet.PrintMarketInfo("End Bracketing Attempt", 0, Logger.SingleMarketLog);
			return isBracketed;
		}

		/*! \brief Calculate the partial derivatives comprising the jacobian matrix.
		 * \details The size of the jacobian matrix is numSolutionUnknowns squared.
		 * usePartial is used to control whether this function will use the derivatives stored in
		 * the partial deriviate table. If usePartial is false the derivatives will be calculated
		 * in this function by numerical methods.
		 * \param F LogEDFun object.
		 * \param x Solution vector.
		 * \param fx Excess demand vector.
		 * \param J Jacobian matrix.
		 * \param usePartial Indicates whether the value of the partial derivatives should be available in a partial derivative table.
		 * \param diagnostic Indicates whether we should log diagnostic information.
		 */
		internal static void fdjac(LogEDFun F, Vector x, Vector fx, Matrix J, bool usePartial = true, bool diagnostic = false)
		{
			double XPFRAC = 1.0e-6;
			double XADD = 1.0e-6;

			Vector xx = DenseVector.OfVector(x);
			Vector fxx = new DenseVector(fx.Count);

			if (diagnostic) {
				string mssg = string.Format("fdjac: usepartial = {0}", usePartial);
				Logger.SolverLog.Log(Logger.Level.None, mssg);
				mssg = string.Format("Initial x:\n");
				mssg += Util.VectorToCSVString(x);
				Logger.SolverLog.Log(Logger.Level.None, mssg);
				mssg = string.Format("Initial fx:\n");
				mssg += Util.VectorToCSVString(fx);
				Logger.SolverLog.Log(Logger.Level.None, mssg);
			}

			for (int j = 0; j < xx.Count; ++j)//! Loop over variables 
			{
				double temp = xx[j];
				//! Calculate directional increment.
				double h = XPFRAC * (Math.Abs(temp) + XADD);

				xx[j] = temp + h;
				// Recomputes h from the stored value so the divisor matches the step that floating
				// point actually took.
				h = xx[j] - temp;

				if (diagnostic) {
					string mssg;
					mssg = string.Format("j= {0}, h= {1}", j, h);
					Logger.SolverLog.Log(Logger.Level.None, mssg);
					mssg = string.Format("xx:\n");
					mssg += Util.VectorToCSVString(xx);
					Logger.SolverLog.Log(Logger.Level.None, mssg);
				}

				// Use stored partial values.
				if (usePartial) {
					F.Partial(j);
				}

				//! Update excess demand
				F.Execute(xx, fxx);

				// Restores xx[j] so that each column perturbs only one variable.
				xx[j] = temp;

				if (diagnostic) {
					string mssg;
					mssg = string.Format("fxx:\n");
					mssg += Util.VectorToCSVString(fxx);
					Logger.SolverLog.Log(Logger.Level.None, mssg);
				}

				//!Calculate Decrements.
				double inv_h = 1.0 / h;
				// Forward difference: column j holds d fx / d x[j] against the base fx passed in.
				for (int i = 0; i < fxx.Count; ++i) {
					J[i, j] = (fxx[i] - fx[i]) * inv_h;
				}
			}
		}

        /*! \brief Preform a line search.
		 *
		 * \param f Object containing a call to the function being minimized.
		 * \param x0 The point from which we are starting.
		 * \param f0 The value of the function we are minimizing evaluated at x0.
		 * \param g0 Gradient at x0.
		 * \param dx The direction in which we are seaching.
		 * \param x Output containing the value of x from where we move in the search direction.
		 * \param fx Output containing the value of the function at (x0 + dx).
		 * \param neval Incremented for each function evaluation.
		 */
		internal static int LineSearch(SclFVec f, DenseVector x0, double f0, DenseVector g0, DenseVector dx,
									   out DenseVector x, ref double fx, ref int neval)
		{
			const double alpha = 1.0e-7;
			const double MIN = 1e-14;
			int length = x0.Count;
			double slope = g0.DotProduct(dx);
			double lambda = 1.0;
			double lmin = 0;
			x = null;

			double mx = 0.0;
			for (int j = 0; j < length; j++)
			{
				// MIN keeps the ratio finite where x0[j] is zero.
				mx = Math.Max(Math.Abs(dx[j] / (x0[j] + MIN)), mx);
			}
			// Smallest step that still moves some component by a relative MIN; below it the search
			// gives up. All-zero dx makes mx 0 and lmin infinite, so the loop does not run.
			lmin = MIN / mx;

			string msg = string.Format("Beginning linesearch: lmin = {0}, f0 = {1}", lmin, f0);
			Logger.SolverLog.Log(Logger.Level.None, msg);

			while (lambda > lmin)
			{
				//! Update x by a factor of the search direction.
				x = x0 + lambda * dx;

				//! Evaluate f(x).
				fx = f.Execute(x);
				neval++;

				msg = string.Format("lambda = {0}, fx = {1}", lambda, fx);
				Logger.SolverLog.Log(Logger.Level.None, msg);

				//! Check if the function is converged using a variation of Armijos rule.
				if (fx <= f0 + alpha * lambda * slope)
				{
					return 0;
				}

				//  Backtrack along the search direction.
				double tmplam2 = lambda * 0.1;
				double tmplam1 = lambda * 0.5F;

				// Minimiser of the quadratic through f0, slope and fx; e.g. slope -2, lambda 1, fx
				// - f0 = 1 gives denom 3 and lambda 1/3.
				double denom = fx - f0 - slope * lambda;
				if (denom != 0.0F) {
					lambda = (-slope * lambda * lambda) / (2.0F * (denom));
				} else {
					lambda = 0.5F * lambda;
				}
				// The new step stays within 10% to 50% of the previous one, so the search always
				// shrinks and terminates.
				lambda = Math.Max(tmplam2, Math.Min(tmplam1, lambda));
			}
			// 1 signals that no acceptable step was found above lmin; x then holds the last trial
			// point.
			return (1);
		}

        /*! \brief Check if any price is so low that it creates a large jacobian entry and reset prices if necessary
		 * \param x Vector of search variables.
		 * \param fx Vector of ED for each search variable.
		 * \param J Jacobian.
		 * \param F LogEDFun object used to return new ED vector if necessary.
		 * \param diagnostic Indicates whether we should log diagnostic information.
		 * \param FTOL ED value tolerance.
		 * \return Indication whether all prices were reset or not.
		 */
		internal static int JacobianPrecondition(Vector x, Vector fx, Matrix J, LogEDFun F, 
			bool diagnostic = true, double FTOL = 0.0001)
		{
			//! Small enough so that it's not a reasonable free good
			double smallPrice = Util.VerySmallNumber;
			//! Price increment used to search for non-zero Jacobian
			double inc = 1;

			const int MAXIT = 50;

			// Indicator showing our search was unsucessful for at least one of the unknowns.
			int retVal = 0;

			// Indicator of whether the ED vector was recalculated 
			int recalc = 0;

			int n = x.Count;

			Vector fxx = DenseVector.OfVector(fx);

			// For each search variable
			for (int i = 0; i < n; ++i) {
				//! If one of the Jacobian entries is not defined, then try other prices
				//deal with 0 as well as very low ED which means prices so low they overflow.
				if ((Math.Abs(J[i, i]) < smallPrice) && (Math.Abs(fx[i]) > FTOL)) {
					//! Increment or decrement
					//fx has all except NR market zero;
					//the excess demand correponding to value at x is significantly different then fx,
					//meaning the market corresponding to x has a fairly large ED and a near-zero slope from fx to (almost) zero.

					//fx[i] increment || decrease to create a value closer to zero

					double temp = x[i];
					double incr;

					// Steps the price by a whole unit in the direction of the ED sign: up for
					// positive ED, down for negative.
					if (fx[i] > 0) {
						incr = inc;
					} else {
						incr = -inc;
					}

					if (diagnostic) {
						string mssg = string.Format("Searching j= {0}, x[j] = {1}, fx[j] = {2}, J(j:j) = {3}, incr = {4}", i, x[i], fxx[i], J[i, i], incr);
						Logger.SolverLog.Log(Logger.Level.None, mssg);
					}

					double diff = 0.0;

					// Try to find a new price to begin the search to create a better jacobian (up to MAXIT iterations)
					for (int j = 0; j < MAXIT; ++j) {
						x[i] += incr;
						// This overwrites the caller's fx, so fx always reflects the latest trial
						// price.
						F.Execute(x, fx);

						// Compares against the last accepted ED vector, not the original one.
						diff = Math.Abs(fxx[i] - fx[i]);

						if (diagnostic) {
							string mssg = string.Format("xtry = {0}, fxtry = {1}", x[i], fx[i]);
							Logger.SolverLog.Log(Logger.Level.None, mssg);
						}

						//! Since we changed a search variable we need to calculate a new ED vector
						if (diff > Util.VerySmallNumber) {
							recalc = 1;
							fxx = DenseVector.OfVector(fx);
						}

						//! Calculation / search for a new price was successful
						if (diff >= Util.VerySmallNumber) {
							// Stops at the first trial price that changes this market's ED.
							break;
						}
					}
					//! Was not able to find a new price to search with.
					if (diff < Util.VerySmallNumber) {
						retVal = 1;
						// Puts the price back when 50 unit steps never changed the ED; fx still
						// holds the last trial values.
						x[i] = temp;

						if (diagnostic) {
							string mssg = string.Format("jacobian_preconditioner: Unable to find a good price for j= {0}", i);
							Logger.SolverLog.Log(Logger.Level.None, mssg);
						}
					} else {
						if (diagnostic) {
							string mssg = string.Format("jacobian_preconditioner: Revised initial guess for x[{0}] {1}", i, x[i]);
							Logger.SolverLog.Log(Logger.Level.None, mssg);
						}
					}
				}
			}

			//! Recalculate Jacobian if necessary.
			if (recalc != 0) {
				// Rebuilds J at the moved prices using stored partials (default usePartial).
				fdjac(F, x, fx, J);
			}

			//! If retVal was false then we have succeeded in searching for a better price or two.

			return retVal;
		}
	}
}
