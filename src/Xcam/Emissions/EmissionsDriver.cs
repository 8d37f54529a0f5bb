namespace Xcam.Emissions
{
    using System.Collections.Generic;
    using System.Xml;
	using Technologies;
	using Functions;
	using Utils;

    /// <summary>
    /// Parent emissions driver class.
    /// </summary>
    public abstract class EmissionsDriver
    {
		/// <summary>
		/// Gets the XML node name for this object
		/// </summary>
		public abstract string XmlName { get; }

		/// <summary>
		/// Calculates the emissions driver.
		/// </summary>
		/// <returns>The emissions driver.</returns>
		/// <param name="inputs">Inputs.</param>
		/// <param name="outputs">Outputs.</param>
		/// <param name="period">Period.</param>
		internal abstract double CalcEmissionsDriver( List<IInput> inputs, List<IOutput> outputs, int period );

		/// <summary>
		/// Parses the node and populates the object
		/// </summary>
		/// <param name="aNode">A node.</param>
		public abstract void ParseXml( XmlNode aNode );

		/// <summary>
		/// Clone this instance.
		/// </summary>
		internal virtual EmissionsDriver Clone()
		{
			// A shallow copy is enough here because the only field a driver holds is a string
			// name, so clones share nothing that changes.
			return this.MemberwiseClone() as EmissionsDriver;
		}

		/// <summary>
		/// Creates an EmissionsDriver.
		/// </summary>
		/// <returns>The EmissionsDriver.</returns>
		/// <param name="type">The type</param>
		internal static EmissionsDriver Create( string type )
        {
            // An unrecognised type leaves this null; callers should check IsNode first, or the
            // returned driver is null.
            EmissionsDriver driver = null;
            if ( type == InputDriver.XmlNameStatic ) {
                driver = new InputDriver();
			}
            if ( type == OutputDriver.XmlNameStatic ) {
                driver = new OutputDriver();                
			}            
            if ( type == InputOutputDriver.XmlNameStatic ) {
                driver = new InputOutputDriver();
			}

            return driver;
        }

		/// <summary>
		/// Determines whether this node is the XMl node for this class
		/// </summary>
		/// <returns><c>true</c>, if node is XMl node for this class, <c>false</c> otherwise.</returns>
		/// <param name="nodeName">Node name.</param>
		internal static bool IsNode( string nodeName )
        {
            // This list must match the names Create handles, otherwise IsNode accepts a node that
            // Create cannot build.
            return nodeName == InputDriver.XmlNameStatic 
					|| nodeName == OutputDriver.XmlNameStatic
                    || nodeName == InputOutputDriver.XmlNameStatic;
        }
    }
}
