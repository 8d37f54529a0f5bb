/*
 * Solves the filtered markets of a SolutionInfoSet with a Broyden quasi-Newton method on log
 * prices. Solve narrows the set with its filter, takes the log of each price, evaluates excess
 * demand through LogEDFun, builds a finite-difference Jacobian with fdjac and preconditions it,
 * then hands x, F(x) and the Jacobian to BroydenSolve and maps the integer flag it returns to a
 * ReturnCode. Each pass of BroydenSolve LU-solves for a Newton direction, line-searches the
 * squared residual through FdotF, then updates the Jacobian with a rank-one formula, recomputes
 * it, or returns. Init sets a default filter when the XML gave none, so it belongs before Solve.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Xcam.Containers;
using Xcam.Utils;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;

using static Xcam.Utils.Logger;

namespace Xcam.Solutions
{
	internal class LogBroyden : SolverComponent
	{
		/// <summary>
		/// Cap on the number of passes of the BroydenSolve loop; it is 250 unless the constructor
		/// or a max-iterations tag sets another value.
		/// </summary>
		private int _maxIter;
		private ISolutionInfoFilter _solutionInfoFilter;
		/// <summary>
		/// One tolerance used four ways: squared for the initial residual check, as a bound on the
		/// gradient ratio, as the max-abs residual bound, and as the mean squared residual bound
		/// after a second failed line search.
		/// </summary>
		private double _FTOL;
		private bool _shortcut; //DEPRACATED

		/// <summary>
		/// The rank-one update runs only when a step cuts f by more than 0.5%; with f0 = 1.0 and
		/// fnew = 0.996 the ratio is 0.996, so there is no update.
		/// </summary>
		private const double fratio_cutoff = 0.995;
		
		public LogBroyden(World world, CalcCounter calcCounter, int itmax = 250, double ftol = 0.0001, bool shortcut = true)
			: base(world, calcCounter)
		{
			_maxIter = itmax;
			_FTOL = ftol;
			_shortcut = shortcut;
		}

		public static new string XmlNameStatic
		{
			get { return "broyden-solver-component"; }
		}

		internal override string XmlName
		{
			get { return XmlNameStatic; }
		}

		/// <summary>
		/// Text and comment nodes are skipped. A filter can come from a solution-info-filter string
		/// or from any element the factory recognises, and a later tag overwrites an earlier one.
		/// </summary>
		public override void ParseXml(XmlNode aNode)
		{
			foreach (XmlNode childNode in aNode.ChildNodes)
			{
				if (childNode.Name == "#text") { continue; }
				if (childNode.Name == "#comment") { continue; }

				if (childNode.Name == "max-iterations")
				{
					_maxIter = XmlHelper.GetValue<int>(childNode);
					continue;
				}

				if (childNode.Name == "ftol")
				{
					_FTOL = XmlHelper.GetValue<double>(childNode);
					continue;
				}

				if (childNode.Name == "shortcut-reset")
				{
					_shortcut = XmlHelper.GetValue<bool>(childNode);
					continue;
				}

				if (childNode.Name == "solution-info-filter")
				{
					_solutionInfoFilter = SolutionInfoFilterFactory.CreateFromString(
						XmlHelper.GetValue<string>(childNode)
					);
					continue;
				}

				if (SolutionInfoFilterFactory.IsOfType(childNode.Name))
				{
					_solutionInfoFilter = SolutionInfoFilterFactory.CreateAndParse(childNode);
					continue;
				}

				XmlHelper.ProcessUnknownNode(this, childNode.Name);
			}
		}

		/// <summary>
		/// Keeps a filter already set by ParseXml and fills in the default one otherwise.
		/// </summary>
		internal override void Init()
		{
			if (_solutionInfoFilter == null)
			{
				_solutionInfoFilter = new SolvableNRSolutionInfoFilter();
			}
		}

		internal override SolverComponent.ReturnCode Solve(SolutionInfoSet solutionSet, int period)
		{
			SolverComponent.ReturnCode returnCode=SolverComponent.ReturnCode.OriginalState ;
			if (solutionSet.IsAllSolved)
			{
				return SolverComponent.ReturnCode.Success;
			}

			StartMethod();

			// The solvable list shrinks to the markets the filter accepts before counting, so a
			// filter that accepts none exits with Success.
			solutionSet.UpdateSolvable(_solutionInfoFilter);
			
			int numSolvableSet = solutionSet.NumSolvable;
			String msg = String.Format("Beginning Broyden solution for period {0} Solving {1} markets.", period, numSolvableSet);
			Logger.SolverLog.Log(Logger.Level.None, msg);

			if (numSolvableSet == 0) {
				Logger.SolverLog.Log(Logger.Level.None, "No markets were assigned to this solver.  Exiting.");
				return SolverComponent.ReturnCode.Success;
			}

			List<SolutionInfo> solvableInfoList = solutionSet.SolvableSet;
			
			// The initial guess is always P0 for this solver class.

			// NOTE: do not -- repeat -- do not use 0 markets with the most recent
			// matrix routines.  They will fail and leave something in the PATH.
			// This condition should be checked prior to bsolve().
			msg = "Initial market state:\nmkt,price,supply,demand";
			Logger.SolverLog.Log(Logger.Level.None, msg);
			
			for (int i = 0; i < solvableInfoList.Count; i++) {
				SolutionInfo curr = solvableInfoList[i];
				msg = String.Format("{0}, {1:f16}, {2:f16}, {3:f16}, {4}", new Object[]{i, curr.Price, curr.Supply, curr.Demand, curr.Name});
				Logger.SolverLog.Log(Logger.Level.None, msg);
			}
			
			DenseVector x = new DenseVector(numSolvableSet);
			DenseVector fx = new DenseVector(numSolvableSet);

			//Take Log of the expected price.
			int neval = 0;

			for (int i = 0; i < solvableInfoList.Count; i++) {
				SolutionInfo curr = solvableInfoList[i];
				// The solver works in log space, so Math.Log gives negative infinity for a zero
				// price and NaN for a negative one.
				x[i] = (Math.Log(curr.Price));
			}

			/**************************************************************
			 Making the Jacobian for the main matrix 
		    **************************************************************/
			LogEDFun lef = new LogEDFun(solutionSet, _world, _world.Marketplace, period);
			// F(x) at the starting point serves as the base value for the finite differences in
			// fdjac.
			lef.Execute(x, fx);

			msg = String.Format("Initial guess:\n");
			msg += Util.VectorToCSVString(x);
			Logger.SolverLog.Log(Logger.Level.None, msg);

			msg = String.Format("Initial F(x):\n");
			msg += Util.VectorToCSVString(fx);
			Logger.SolverLog.Log(Logger.Level.None, msg);

			Matrix df = new DenseMatrix(x.Count, fx.Count);
			SolverLibrary.fdjac(lef, x, fx, df, true, false);
			Logger.SolverLog.Log(Logger.Level.None, ">>>> Main loop jacobian called.");

			//Fix for possibly singular jacobians.
			if (SolverLibrary.JacobianPrecondition(x, fx, df, lef, true, 0.0001) != 0) {
				msg = "Unable to find nonsingular initial guess for one or more markets.  bsolve() will probably fail.\n";
				Logger.SolverLog.Log(Level.None, msg);
			} else {
				msg = String.Format("Revised guess:\n");
				msg += Util.VectorToCSVString(x);
				Logger.SolverLog.Log(Logger.Level.None, msg);

				msg = String.Format("Revised F(x):\n");
				msg += Util.VectorToCSVString(fx);
				Logger.SolverLog.Log(Logger.Level.None, msg);
			}

			// neval is passed by ref and collects a count of model evaluations.
			int flag = BroydenSolve(lef, x, fx, df, ref neval);
			msg = String.Format("Broyden solver:  neval= {0}", neval);
			Logger.SolverLog.Log(Logger.Level.None, msg);

			msg = "Result: ";
			// Flag 0 maps to success, -1 to the iteration max, -3 to a zero gradient and any
			// positive value to a singular matrix; any other negative flag is reported as unknown.
			if (flag == 0) {
				returnCode = SolverComponent.ReturnCode.Success;
				msg += "Broyden solution success.";
			} else if (flag == -1) {
				returnCode = SolverComponent.ReturnCode.FailureIterMaxReached;
				msg += "Broyden solution failed: Iteration max reached.";
			} else if (flag == -3) {
				returnCode = SolverComponent.ReturnCode.FailureZeroGradient;
				msg += "Broyden solution failed: Encountered zero gradient in F*F.";
			} else if (flag > 0) {
				returnCode = SolverComponent.ReturnCode.FailureSingularMatrix;
				msg += String.Format("Broyden solution failed: Encountered singular matrix (row {0})", flag);
			} else {
				returnCode = SolverComponent.ReturnCode.FailureUnknown;
				msg += "Broyden solution failed for unknown reason.";
			}
			Logger.SolverLog.Log(Logger.Level.None, msg);

			// The set's own solved state is checked here, apart from the flag BroydenSolve
			// returned.
			if (!solutionSet.IsAllSolved)
			{
				Logger.SolverLog.Log(Logger.Level.None, "The following markets were not solved:");
				solutionSet.PrintUnsolved(Logger.SolverLog);
			}
			
			// Write this space for to set off broyden output
			Logger.SolverLog.Log(Logger.Level.None, "");


			return returnCode;
		}

		/// <summary>
		/// Helper function to sum all entries of a matrix
		/// </summary>
		/// <param name="M">Matrix to sum</param>
		/// <returns>Number summation </returns>
		private double CalcMatrixSum(Matrix M)
		{
			double Sum = 0.0;
			for (int row = 0; row < M.RowCount; row++)
			{
				for (int col = 0; col < M.ColumnCount; col++)
				{
					Sum += M[row, col];
				}
			}

			return Sum;
		}

		/// <summary>
		/// An implementation of the Broyden solver adapted from a GAUSS library of procedures. 
		/// 
		/// Finds a zero point of a system of n nonlinear equations in n unknowns,
		/// given an initial guess for the solution.  Each step solves the LU-factored
		/// Jacobian for a Newton direction, runs a line search along it and applies
		/// Broyden's rank one update to the Jacobian.
		/// </summary>
		/// <returns>0 on convergence, -1 if the iteration max was reached before convergence,
		/// -3 on a zero gradient, 1 on a singular matrix or repeated poor progress.</returns>
		private int BroydenSolve(LogEDFun F, DenseVector x, DenseVector fx, Matrix J, ref int neval)
		{
			//INITIAL EVALUATION
			F.Execute(x, fx);
			// The count covers this evaluation plus the n evaluations of the Jacobian built in
			// Solve.
			neval += 1 + x.Count;

			String msg = null;



			int n = J.RowCount;
			Util.Assert(J.ColumnCount == n, "BroydenSolve");


			FdotF fdf = new FdotF(F);

			// f0 is the squared Euclidean norm of the residual; fx = (0.00005, 0.00005) gives f0 =
			// 5e-9, below ftol2 = 1e-8 with the default tolerance, so it returns 0 at once.
			double f0 = fx.DotProduct(fx);

			double ftol2 = _FTOL * _FTOL;

			if (f0 < ftol2)
			{
				return 0;
			}

			int flag = 0;
			int iter = 0;

			bool recalcJac = false;
			for (int i = 0; i < _maxIter; i++)
			{
				msg = String.Format("Broyden iter= {0}, neval= {1}", i, neval);
				Logger.SolverLog.Log(Logger.Level.None, msg);

				// gx = J^T fx is half the gradient of f·f. When its squared length divided by (f0
				// + ftol2) falls below _FTOL, the search has no useful direction, and -3 is
				// returned.
				DenseVector gx = (J.Transpose().Multiply(fx) as DenseVector);

				if (gx.DotProduct(gx) / (f0 + ftol2) < _FTOL )
				{
					Logger.SolverLog.Log(Logger.Level.None, "**** ||gx|| = 0. Returning.");
					return -3;
				}

			    // A holds the unfactored Jacobian, because J is replaced by the combined LU
			    // factors (L + U - I); the later rank-one update builds on A.
			    Matrix A = DenseMatrix.OfMatrix(J);

				LU<double> lu;
				int precondCount = 0;
				// Factors A and breaks out when the determinant is not tiny. On the first singular
				// pass it preconditions A (which may change x and fx) and factors again. A failed
				// preconditioning, or a second singular pass, returns 1.
				do
				{
					
					lu = A.LU();
					J = (lu.L + lu.U - DenseMatrix.CreateIdentity(n)) as Matrix;
				
				if (!(Math.Abs(lu.Determinant) < Util.VerySmallNumber)) { //Otherwise it fails.
					break;
				}
		
					//Can't invert; try jacobian preconditioning once.
					int precondflag = 1;
					if (precondCount == 0) {
						precondflag = SolverLibrary.JacobianPrecondition(x, fx, A, F, true, 0.0001);
					}
					if (precondflag != 0) {
						SolverLog.Log(Level.None, "Singular Jacobian:");
						SolverLog.Log(Level.None, Util.MatrixToCSVString(J));
						return 1;
					}
					precondCount++;
				} while (precondCount < 2);

				//Minus 1 * fx
				DenseVector negfx =  -1 * fx;
				lu.Solve(negfx, negfx);

				double fnew = 0.0;
				// The line search runs on f·f from x along p and gives xnew, fnew and the added
				// evaluations; a nonzero flag means it failed.
				flag = SolverLibrary.LineSearch(fdf, x, f0, gx, negfx, out DenseVector xnew, ref fnew, ref neval);
				
				if (flag != 0) 
				{
					// After a first failure the Jacobian is rebuilt at x and the pass is retried.
					// The retry still counts toward _maxIter, and iter goes back to zero.
					if (!recalcJac)
					{
						SolverLog.Log(Logger.Level.None, "**Failed line search. Evaluating fdjac");
						recalcJac = true;
						SolverLibrary.fdjac(F, x, fx, J, true, false);
						neval += x.Count;
						iter = 0;
						continue;
					}

					//Failure to terminate.
					if (f0 / fx.Count < _FTOL)
					{
						return 0;
					}

					double smallLambda = 1 / negfx.DotProduct(negfx);

					if (Double.IsNaN(smallLambda))
					{
						return 1;
					}

					xnew = x + smallLambda * negfx;
					fnew = fdf.Execute(xnew);
					neval += 1;

					SolverLog.Log(Logger.Level.None, "linesearch failure");
				}
				else
				{
					recalcJac = false;
				}

				//Compute stepsize taken multiplied by unit vector
				Vector<double> dx = xnew - x;
				// lambda comes from the first component only and is used just in the log message.
				double lambda = dx.At(0) / negfx.At(0);

				msg = String.Format("################Return from linesearch\nfold= {0}, fnew= {1} lambda= {2}", f0, fnew, lambda);
				Logger.SolverLog.Log(Level.None, msg);

				// The residual is taken from FdotF's last evaluation, so it belongs to xnew only
				// if fdf evaluated xnew last.
				DenseVector fxnew = DenseVector.OfVector(fdf.LastF);

				Vector<double> dg = fxnew - fx;

				Logger.SolverLog.Log(Level.None, "");


				msg = "xnew, ";
				msg += Util.VectorToCSVString(xnew);

				Logger.SolverLog.Log(Level.None, msg);

				msg = "fxnew, ";
				msg += Util.VectorToCSVString(fxnew);
				Logger.SolverLog.Log(Level.None, msg);
				
				// The max norm must reach _FTOL, so every market's residual has to be within the
				// tolerance.
				double convTest = 0.0;
				for (int j = 0; j < fxnew.Count; j++)
				{
					double absVal = Math.Abs(fxnew[j]);
					convTest = absVal > convTest ? absVal : convTest;
				}
				
				msg = String.Format("Convergence test maxval: {0}",convTest);
				SolverLog.Log(Level.None, msg);

				if (convTest <= _FTOL)
				{
					SolverLog.Log(Level.None, "Solution successful.");
					x = xnew;
					fx = fxnew;
					return 0;
				}

				//Broydens rank one quasi-update rule.
				if (fnew / f0 < fratio_cutoff)
				{

					J = A;
					double dxNormed = dx.DotProduct(dx);

					DenseVector dg2 = (J.Multiply(dx) as DenseVector);
					
					dg.Subtract(dg2, dg);

					dg.Divide(dxNormed, dg);

					Matrix MdgMdx = (dg.OuterProduct(dx) as Matrix);

					J.Add(MdgMdx, J);

					iter++;

				}
				else if (iter > 0)
				{
					SolverLog.Log(Level.None, "Insufficient progress with Broyden formula.  Resetting the Jacobian.");
					msg = String.Format("f0= {0}, fnew= {1}",f0, fnew);
					SolverLog.Log(Level.None, msg);

					SolverLibrary.fdjac(F, xnew, fxnew, J, true, false);
					neval += x.Count;
				}
				else
				{
					SolverLog.Log(Level.None, "Repeated poor progress in Broyden solver.  Returning.");
					return 1;
				}

				//Reset step with new values for next iteration.
				f0 = fnew;
				x = xnew;
				fx = fxnew;
			}

			// The loop ran _maxIter passes without converging or returning early.
			msg = String.Format("****************Maximum solver iterations exceeded.\nlastx: {0}\nlastF: {1}", x, fx);
			Logger.SolverLog.Log(Logger.Level.None, msg);
			return -1;
		}
	}

}
