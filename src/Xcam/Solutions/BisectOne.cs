using Xcam.Containers;
using Xcam.Utils;

namespace Xcam.Solutions
{
	/// <summary>
	/// Provides solution functionality for bisectone tags
	/// </summary>
	/// <remarks>
	/// <para>See the model documentation for details.</para>
	/// </remarks>
	internal class BisectOne
		: BisectAll
	{
		/// <summary>
		/// Holds only the XML name; the bisection comes from BisectAll.
		/// </summary>
		public BisectOne(World world, CalcCounter calcCounter)
			: base(world, calcCounter)
		{
			// empty
		}

		/// <summary>
		/// This string is the key SolverComponent.Create uses to select this type.
		/// </summary>
		public static new string XmlNameStatic
		{
			get { return "bisect-one-solver-component" ; }
		}

		internal override string XmlName
		{
			get { return XmlNameStatic ; }
		}
	}
}
