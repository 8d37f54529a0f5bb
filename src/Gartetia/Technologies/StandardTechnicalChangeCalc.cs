namespace Xcam.Technologies
{
	/// <summary>
	/// Holds only the XML element name used for technical-change data.
	/// </summary>
	class StandardTechnicalChangeCalc
	{
		public static string XmlNameStatic { get { return "tech-change"; } }
	}
}
