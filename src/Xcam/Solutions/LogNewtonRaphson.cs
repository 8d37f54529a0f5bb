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
	internal class LogNewtonRaphson : SolverComponent 
	{
		/// <summary>
		/// Holds only the XML name; all solving behaviour comes from the SolverComponent base.
		/// </summary>
		public LogNewtonRaphson(World world, CalcCounter calcCounter) : base(world, calcCounter)
		{
			// empty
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
