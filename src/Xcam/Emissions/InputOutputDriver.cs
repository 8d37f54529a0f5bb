using System.Collections.Generic;
using System.Xml;
using Xcam.Functions;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Emissions
{
	/// <summary>
	/// A driver that sets emissions as the difference between the input physical demand and the output physical output.
	/// </summary>
	class InputOutputDriver : EmissionsDriver
	{
		/// <summary>
		/// Set only by ParseXml from input-name.
		/// </summary>
		string _inputName;

		/// <summary>
		/// Gets the name of the XML.
		/// </summary>
		/// <value>The name of the XML.</value>
		public static string XmlNameStatic { get { return "input-output-driver"; } }
		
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
			// A missing input gives 0 here, not input minus output.
			IInput input = FunctionUtil.GetInput( inputs, _inputName );
			if( input == null ) {
				Logger.DebugLog.Log( Logger.Level.Severe, XmlName + " could not find input name " + _inputName + " to drive emissions." );
				Util.Assert( false );
				return 0;
			}

			double rInput = input.GetPhysicalDemand( period );
			// Only the first output is used, and it assumes the list is not empty.
			double rOutput = outputs[ 0 ].GetPhysicalOutput( period );
			
			// This can be negative when output exceeds input, and then the emissions come out
			// negative.
			return ( rInput - rOutput );
		}

		/// <summary>
		/// Parses InputOutputDriver from XML.
		/// </summary>
		/// <param name="aNode">A node.</param>
		public override void ParseXml( XmlNode aNode )
		{
			foreach( XmlNode child in aNode.ChildNodes ) {
				if( child.Name == "input-name" ) {
					_inputName = XmlHelper.GetValue<string>( child );
				}
				else {
					XmlHelper.ProcessUnknownNode( this, child.Name );
				}
			}
		}
	}
}
