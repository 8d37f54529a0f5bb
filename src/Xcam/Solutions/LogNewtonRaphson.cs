using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Solutions 
{
	/// <summary>
	/// Provides solution functionality for lognewtonraphson tags.
	/// </summary>
	/// <remarks>
	/// <para>See the model documentation for details.</para>
	/// </remarks>
	internal class LogNewtonRaphson : LogNRbt
	{
		/// <summary>
		/// The Newton steps come from LogNRbt. BisectionNRSolver creates this component without
		/// XML, so it starts with the limits LogBroyden also defaults to.
		/// </summary>
		public LogNewtonRaphson(World world, CalcCounter calcCounter) : base(world, calcCounter)
		{
			_maxIterations = 250;
			_FTOL = 0.0001;
		}

		/// <summary>
		/// This string is the key SolverComponent.Create uses to create the primary Newton-Raphson
		/// component.
		/// </summary>
		public static new string XmlNameStatic
		{
			get { return "log-newton-raphson-solver-component" ; }
		}

		internal override string XmlName
		{
			get { return XmlNameStatic ; }
		}
	}
}
