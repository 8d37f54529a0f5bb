/*
 * Maps an output XML element name to a new output object, covering five output types.
 */
using Xcam.Utils;

namespace Xcam.Technologies {
	internal class OutputFactory {
		public static bool IsOfType(string xmlName) {
			return xmlName == SecondaryOutput.XmlNameStatic
				|| xmlName == InternalGains.XmlNameStatic
				|| xmlName == ResSecondaryOutput.XmlNameStatic
				|| xmlName == ResidueBiomassOutput.XmlNameStatic
				|| xmlName == FractionalSecondaryOutput.XmlNameStatic;
		}

		/// <summary>
		/// Returns null for unknown names, so callers should check IsOfType first.
		/// </summary>
		public static IOutput Create(string xmlName) {
			if(xmlName == SecondaryOutput.XmlNameStatic) {
				return new SecondaryOutput();
			}
			if(xmlName == InternalGains.XmlNameStatic) {
				return new InternalGains();
			}
			if(xmlName == ResSecondaryOutput.XmlNameStatic) {
				return new ResSecondaryOutput();
			}
			if(xmlName == ResidueBiomassOutput.XmlNameStatic) {
				return new ResidueBiomassOutput();
			}
			if(xmlName == FractionalSecondaryOutput.XmlNameStatic) {
				return new FractionalSecondaryOutput();
			}
			return null;
		}
	}
}
