using System.IO;

using Xcam.Containers;
using Xcam.Utils;

using static Xcam.Utils.Logger;

namespace Xcam.Solutions
{
	/// <summary>
	/// Runs log Newton-Raphson, bisect all, bisect one and bisect policy, in that order, each round
	/// until the period solves or has used 2000 model calculations.
	/// </summary>
	/// <remarks>
	/// <para>Parses and solves as a UserConfigurableSolver that starts with its four components.</para>
	/// </remarks>
	internal class BisectPolicyNRSolver : UserConfigurableSolver
	{
		private SolverComponent _logNewtonRaphson;
		private SolverComponent _bisectAll;
		private SolverComponent _bisectOne;
		private SolverComponent _bisectPolicy;

		private double _defaultSolutionTolerance = 0.001;
		private double _defaultSolutionFloor = 0.0001;
		private double _calibrationTolerance = 0.01;

		private int _maxModelCalcs = 2000;

		/// <summary>
		/// Creates the four components, which Solve runs in this order each round.
		/// </summary>
		public BisectPolicyNRSolver(World world)
			: base(world)
		{
			_calcCounter = world.CalcCounter;

			// Each component shares the world's calc counter, so its evaluations count toward the
			// same period and total counts.
			_logNewtonRaphson = SolverComponent.Create(LogNewtonRaphson.XmlNameStatic,world,_calcCounter);
			_bisectAll = SolverComponent.Create(BisectAll.XmlNameStatic,world,_calcCounter);
			_bisectOne = SolverComponent.Create(BisectOne.XmlNameStatic,world,_calcCounter);
			_bisectPolicy = SolverComponent.Create(BisectPolicy.XmlNameStatic,world,_calcCounter);
			_solverComponents.AddRange(new[] { _logNewtonRaphson, _bisectAll, _bisectOne, _bisectPolicy });
		}

		public static new string XmlNameStatic
		{
			get { return "BisectPolicyNRSolver"; }
		}

		internal override void Init()
		{
		}
	}
}
