using System.Collections.Generic;
using System.Xml;
using Xcam.Technologies;
using Xcam.Functions;

namespace Xcam.Emissions
{
	/// <summary>
	/// Output based emissions drive.
	/// </summary>
	class OutputDriver : EmissionsDriver
	{
		/// <summary>
		/// Gets the name of the XML.
		/// </summary>
		/// <value>The name of the XML.</value>
		public static string XmlNameStatic { get { return "output-driver"; } }
		
		/// <summary>
		/// Gets the name of the XML.
		/// </summary>
		/// <value>The name of the XML.</value>
		public override string XmlName { get {
				return XmlNameStatic;
			} }

		/// <summary>
		/// Calculates the emissions driver.
		/// </summary>
		/// <returns>The emissions driver.</returns>
		/// <param name="inputs">Inputs.</param>
		/// <param name="outputs">Outputs.</param>
		/// <param name="period">Period.</param>
		internal override double CalcEmissionsDriver( List<IInput> inputs, List<IOutput> outputs, int period )
		{
			// Uses only the first output; the list must not be empty.
			return outputs[ 0 ].GetPhysicalOutput( period );
		}

		/// <summary>
		/// Parses the output driver for emissions.
		/// </summary>
		/// <param name="aNode">A node.</param>
		public override void ParseXml( XmlNode aNode )
		{
		}
	}
}
