using System.Xml;

namespace Xcam.Sectors
{
	class BackupCalculatorFactory
	{
		/// <summary>
		/// Must list the same names that CreateAndParse handles, or a match here would crash there.
		/// </summary>
		public static bool IsOfType(string xmlName)
		{
			return xmlName == WindBackupCalculator.XmlNameStatic
				|| xmlName == CapacityLimitBackupCalculator.XmlNameStatic
				|| xmlName == CSPBackupCalculator.XmlNameStatic;
		}

		/*! \brief Factory method to create and parse a backup calculator.
		 * \param node XML node containing the calculator.
		 * \return Backup calculator.
		 */
		public static IBackupCalculator CreateAndParse(XmlNode node)
		{
			IBackupCalculator retCalc = null;
			if (node.Name == WindBackupCalculator.XmlNameStatic)
			{
				retCalc = new WindBackupCalculator();
			}
			else if (node.Name == CapacityLimitBackupCalculator.XmlNameStatic)
            {
                retCalc = new CapacityLimitBackupCalculator();
			}
			else if (node.Name == CSPBackupCalculator.XmlNameStatic)
			{
				retCalc = new CSPBackupCalculator();
			}

			// An unrecognised name leaves retCalc null and throws here, so callers check IsOfType
			// first.
			retCalc.ParseXml(node);
			return retCalc;
		}
	}
}
