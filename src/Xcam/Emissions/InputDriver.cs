using System.Collections.Generic;
using System.Xml;
using Xcam.Functions;
using Xcam.Utils;

namespace Xcam.Emissions
{
	/// <summary>
	/// Input based emissions driver
	/// </summary>
	class InputDriver : EmissionsDriver
	{
		/// <summary>
		/// Set only by ParseXml; it stays null if the XML has no input-name.
		/// </summary>
		private string _inputName;

		/// <summary>
		/// Gets the name of the XML.
		/// </summary>
		/// <value>The name of the XML.</value>
		public static string XmlNameStatic { get { return "input-driver"; } }
		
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
		internal override double CalcEmissionsDriver( List<IInput> inputs, List<Technologies.IOutput> outputs, int period )
		{
			// Looked up by the name from XML; an unknown name logs, asserts, and gives a driver of
			// 0, so no emissions.
			IInput input = FunctionUtil.GetInput( inputs, _inputName );
			if( input == null ) {
				Logger.DebugLog.Log( Logger.Level.Severe, XmlName + " could not find input name " + _inputName + " to drive emissions." );
				Util.Assert( false );
				return 0;
			}
			else {
				// The driver is the input's physical demand for the period.
				return input.GetPhysicalDemand( period );
			}
		}

		/// <summary>
		/// Parses emissions drive from XML.
		/// </summary>
		/// <param name="aNode">A node.</param>
		public override void ParseXml( XmlNode aNode )
		{
			// Only input-name is read; any other child goes to the unknown-node handler.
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
