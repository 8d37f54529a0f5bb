using System;
using System.Collections.Generic;
using System.Xml;

using Xcam.Containers;
using Xcam.Utils;

using static Xcam.Utils.Logger;

namespace Xcam.Solutions
{
	/// <summary>
	/// A solver whose solver components, and their order, come from its XML children. Each round
	/// runs every component on the period's solution set, until the period solves.
	/// </summary>
	internal class UserConfigurableSolver : Solver
	{
		private double _defaultSolutionTolerance = 0.001;
		private double _defaultSolutionFloor = 0.0001;
		private double _calibrationTolerance = 0.01;

		private int _maxModelCalcs = 2000;

		protected List<SolverComponent> _solverComponents = new List<SolverComponent>();

		/// <summary>
		/// The calc counter is shared with the world, as in BisectionNRSolver.
		/// </summary>
		public UserConfigurableSolver(World world)
			: base(world)
		{
			_calcCounter = world.CalcCounter;
		}

		public static string XmlNameStatic
		{
			get { return XmlString.UserConfigurableSolver; }
		}

		/// <summary>
		/// Each child must be a solver component; they run in document order.
		/// </summary>
		public override void ParseXml(XmlNode solvNode)
		{
			foreach (XmlNode aNode in solvNode.ChildNodes)
			{
				if (aNode.Name == "#text" || aNode.Name == "#comment") continue;

				if (SolverComponent.IsOfType(aNode.Name))
				{
					_solverComponents.Add(SolverComponent.CreateAndParse(aNode, _world, _calcCounter));
				}
				else
				{
					XmlHelper.ProcessUnknownNode(this, aNode.Name);
				}
			}
		}

		/// <summary>
		/// Runs the components in turn until every market is solved or the period has used
		/// the model calculations allowed.
		/// </summary>
		public override bool Solve(int period, SolutionInfoParamParser solutionInfoParamParser)
		{
			string msg = String.Format("Solution() Begin. Per {0}", period);
			SolverLog.Log(Level.Notice, msg);

			SolutionInfoSet solInfo = new SolutionInfoSet(_world.Marketplace);
			solInfo.Init(period, _defaultSolutionTolerance, _defaultSolutionFloor, solutionInfoParamParser);
			if (solInfo.NumSolvable == 0)
			{
				Default.Log(Level.Notice, "Model solved with last period's prices.");
				return true;
			}
			solInfo.Print();

			foreach (SolverComponent component in _solverComponents)
			{
				component.Init();
			}

			// With no component nothing would change, so the loop runs once.
			do
			{
				msg = String.Format("Solution() loop. N: {0}", _calcCounter.PeriodCount);
				SolverLog.Log(Level.None, msg);
				foreach (SolverComponent component in _solverComponents)
				{
					component.Solve(solInfo, period);
				}
			} while (!solInfo.IsAllSolved && _calcCounter.PeriodCount < _maxModelCalcs && _solverComponents.Count > 0);

			if (Configuration.Instance.IsCalibrationActive && !_world.IsAllCalibrated(period, _calibrationTolerance, true))
			{
				msg = string.Format("Model did not calibrate successfully in period {0}", period);
				Default.Log(Level.Warning, msg);
				SolverLog.Log(Level.None, msg);
			}

			if (solInfo.IsAllSolved)
			{
				msg = String.Format("Model solved normally. Iterations period {0} {1}. Total iterations: {2}", period, _calcCounter.PeriodCount, _calcCounter.TotalCount);
				Default.Log(Level.Notice, msg);
				return true;
			}

			msg = String.Format("Model did not solve within set iteration {0}", _calcCounter.PeriodCount);
			Default.Log(Level.Error, msg);
			solInfo.PrintUnsolved(DebugLog);
			return false;
		}

		internal override void Init()
		{
		}
	}
}
