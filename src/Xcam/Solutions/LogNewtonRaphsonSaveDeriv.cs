using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Solutions
{
	/// <summary>
	/// Provides solution functionality for lognewtonraphsonsavederiv solver components.
	/// </summary>
	/// <remarks>
	/// <para>See the model documentation for details.</para>
	/// </remarks>
	internal class LogNewtonRaphsonSaveDeriv : LogNewtonRaphson
	{
		/// <summary>
		/// Holds only the XML name; the Newton steps and their defaults come from LogNewtonRaphson.
		/// </summary>
		public LogNewtonRaphsonSaveDeriv(World world, CalcCounter calcCounter) : base(world, calcCounter)
		{
			// empty
		}

		/// <summary>
		/// This string is the key SolverComponent.Create uses to select this type, so the tag and
		/// the string must match.
		/// </summary>
		public static new string XmlNameStatic
		{
			get { return "log-newton-raphson-save-deriv-solver-component" ; }
		}

		internal override string XmlName
		{
			get { return XmlNameStatic ; }
		}

	}
}
