using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Solutions
{
	/// <summary>
	/// Provides solution functionality for bisectpolicy tags
	/// </summary>
	/// <remarks>
	/// <para>Unfortunately, this is only for reference.</para>
	/// <para>See the model documentation for details.</para>
	/// </remarks>
	internal class BisectPolicy
		: BisectAll
	{
		/// <summary>
		/// Holds only the XML name; the bisection comes from BisectAll.
		/// </summary>
		public BisectPolicy(World world, CalcCounter calcCounter)
			: base(world, calcCounter)
		{
			// empty
		}

		/// <summary>
		/// This string is the key SolverComponent.Create uses to select this type, so changing it
		/// changes which tag maps here.
		/// </summary>
		public static new string XmlNameStatic
		{
			get { return "bisect-policy-solver-component" ; }
		}

		internal override string XmlName
		{
			get { return XmlNameStatic ; }
		}
	}
}
