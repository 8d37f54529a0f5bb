using System;
using System.IO;
using System.Xml;

using Xcam.Containers;
using Xcam.Utils;

using static Xcam.Utils.Logger;
using static Xcam.Utils.Configuration;

namespace Xcam.Solutions
{
	/// <summary>
	/// Parses in solution algorithm information from the &lt;solve&gt; tag and
	/// solves the model with respect to pre-determined subsets for the current period.
	/// </summary>
	/// <remarks>
	/// <para>See the model documentation for definitions and downloadable code.</para>
	/// </remarks>
	internal class BisectionNRSolver : Solver
	{
		private double _defaultSolutionTolerance = 0.001;
		private double _defaultSolutionFloor = 0.0001;
		private double _calibrationTolerance = 0.01;

		private int _maxModelCalcs = 2000;

		private SolverComponent _logNewtonRaphson;
		private SolverComponent _bisectAll;
		private SolverComponent _logNewtonRaphsonSaveDeriv;

		/// <summary>
		/// The calc counter is shared with the world, so period and total counts are shared across
		/// solvers and with the loop limit below.
		/// </summary>
		public BisectionNRSolver(World world)
			: base(world)
		{
			_calcCounter = world.CalcCounter;

			// Only these two components are created here; the save-deriv component is never
			// assigned in this class, so the null checks below decide whether it runs.
			_logNewtonRaphson = SolverComponent.Create(LogNewtonRaphson.XmlNameStatic,world,_calcCounter);
			_bisectAll = SolverComponent.Create(BisectAll.XmlNameStatic,world,_calcCounter);
		}

		public static new string XmlNameStatic
		{
			get { return "BisectionNRSolver"; }
		}

		public override void ParseXml(XmlNode solvNode)
		{
			string name = solvNode.Attributes["name"].InnerText;
			foreach (XmlNode aNode in solvNode.ChildNodes)
			{
				XmlHelper.ProcessUnknownNode(this,aNode.Name);
			}
		}

		/// <summary>
		/// Call for a Newton-Raphson solution
		/// </summary>
		/// <param name="period">The current model period</param>
		/// <param name="solutionInfoParamParser">A solver parameter class with which to override default
		/// solution information.
		/// </param>
		/// <returns></returns>
		/// <remarks>
		/// <para>See the model documentation for details</para>
		/// </remarks>
		public override bool Solve(int period, SolutionInfoParamParser solutionInfoParamParser)
		{
			string msg = String.Format("Solution() Begin. Per {0}", period);
			SolverLog.Log(Level.Notice,msg);

			// initalize the solution information
			SolutionInfoSet solInfo = new SolutionInfoSet(_world.Marketplace);
			solInfo.Init(period,_defaultSolutionTolerance,_defaultSolutionFloor,solutionInfoParamParser);

			//
			// check if no equations are solvable
			// (announce stats [DEBUG] if none are enabled)
			//
			msg = String.Format("Starting Solution. Solving for {0} markets.", solInfo.NumSolvable);
			Default.Log(Level.Debug, msg);
			
			solInfo.PrintMarketInfo("Begin Solve", _calcCounter.PeriodCount, SingleMarketLog);
			// With nothing to solve, the prices carried over from the previous period stand as the
			// solution and the method reports success.
			if (solInfo.NumSolvable == 0) {
				msg = "Model solved with last period's prices.";
				Default.Log(Level.Notice, msg);
				return true;
			} else if (period == 0) {
				msg = "Period zero has solvable markets.";
				Logger.Default.Log(Level.Warning, msg);
			}

			msg = String.Format("Number of Markets: {0}", solInfo.NumSolvable);
			SolverLog.Log(Level.None, msg);

			msg = "Solution Information Initialized: Left and Right values are the same.";
			SolverLog.Log(Level.None, msg);
			
			solInfo.Print();

			_logNewtonRaphson.Init();
			_bisectAll.Init();

			if (_logNewtonRaphsonSaveDeriv != null)
				_logNewtonRaphsonSaveDeriv.Init();

			

			//
			// do the Solution.
			//
			do
			{
				msg = String.Format("Solution() loop. N: {0}", _calcCounter.PeriodCount);
				SolverLog.Log(Level.None, msg);
				
				// The save-deriv component is used only when it exists and every solvable market
				// has a relative excess demand below 1.0; a single market at or above 1.0 falls
				// back to plain log Newton-Raphson.
				bool useSaveDeriv = (_logNewtonRaphsonSaveDeriv != null);
				for (int i = 0; i < solInfo.NumSolvable && useSaveDeriv; i++)
				{
					if (solInfo.GetSolvable(i).RelativeED >= 1.0)
					{
						useSaveDeriv = false;
					}
				}
				
				if (!useSaveDeriv) {
				 	_logNewtonRaphson.Solve(solInfo,period);
				}
				else
					_logNewtonRaphsonSaveDeriv.Solve(solInfo, period);
				
				//
				// [BCD] if Solution has failed
				// NR bisect on "sub sets"
				//
				if (!solInfo.IsAllSolved)
				{
					// Bisection runs on a new set built from the unsolved markets only; the second
					// log line shows the full set, which reflects the bisection results.
					SolutionInfoSet pending = new SolutionInfoSet(solInfo.GetUnsolvedSet());
					_bisectAll.Solve(pending,period);
					msg = String.Format("Solution after bisect all of unsolved set:\n{0}",pending);
					SolverLog.Log(Level.None, msg);

					msg = String.Format("Solution after bisect all and update:\n{0}", solInfo);
					SolverLog.Log(Level.None, msg);

				}
					
			} while (!solInfo.IsAllSolved && _calcCounter.PeriodCount < _maxModelCalcs);
			
			// If we care about it, warn when model doesn't calibrate.  This should
			// have been dealt with in computeSD.
			if (Configuration.Instance.IsCalibrationActive && !_world.IsAllCalibrated(period, _calibrationTolerance, printWarnings: true))
			{
				msg = string.Format("Model did not calibrate successfully in period {0}", period);
				Default.Log(Level.Warning, msg);
				SolverLog.Log(Level.None, msg);

			}
			
			
			if (solInfo.IsAllSolved)
			{
				msg = String.Format("Model solved normally. Iterations period {0} {1}. Total iterations: {2}",period,_calcCounter.PeriodCount,_calcCounter.TotalCount);
				Default.Log(Level.Notice,msg);
				return true;
			}
			
			msg = String.Format("Model did not solve within set iteration {0}",_calcCounter.PeriodCount);
			Default.Log(Level.Error,msg);

			msg = String.Format("Printing solution information after failed attempt to solve.\n{0}", solInfo);
			SolverLog.Log(Level.None, msg);
			solInfo.PrintUnsolved(DebugLog);

			// Supply-demand curves are written only after a failed solve and only when debugFindSD
			// is set, because finding them costs extra model evaluations.
			if (Configuration.Instance.GetBool("debugFindSD", false)) 
			{
				string outfile = Configuration.Instance.GetFile("supplyDemandOutputFileName", "supply_demand_curves");
				outfile = GetLogPath(outfile);
				solInfo.FindAndPrintSD(_world, _world.Marketplace, period, outfile);
			}
			
			return false;
		}

		internal override void Init()
		{
		}
	}
}
