/*
 * Maps an XML element name to a new shutdown decider of the matching type. IsOfType checks the
 * same four names that Create accepts, so callers can test a name before creating from it.
 */
namespace Xcam.Technologies
{
	class ShutdownDeciderFactory
	{
		public static bool IsOfType( string xmlName )
		{
			return xmlName == ProfitShutdownDecider.XmlNameStatic || xmlName == PhasedShutdownDecider.XmlNameStatic || xmlName == SCurveShutdownDecider.XmlNameStatic || xmlName == LinearShutdownDecider.XmlNameStatic;
		}

		public static IShutdownDecider Create( string xmlName )
		{
			if( xmlName == ProfitShutdownDecider.XmlNameStatic )
			{
				return new ProfitShutdownDecider();
			}
			if( xmlName == PhasedShutdownDecider.XmlNameStatic )
			{
				return new PhasedShutdownDecider();
			}
			if( xmlName == SCurveShutdownDecider.XmlNameStatic )
			{
				return new SCurveShutdownDecider();
			}
			if( xmlName == LinearShutdownDecider.XmlNameStatic )
			{
				return new LinearShutdownDecider();
			}

			// Any other name gives null rather than an exception.
			return null;
		}
	}
}
