using Xcam.Utils;
using System.Xml;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Sectors;

namespace Xcam.Sectors
{
	class AgSupplySubsector : Subsector
	{
		//Xml Name
		public static string XmlNameStatic { get { return "AgSupplySubsector"; } }
		public override string XmlName { get { return XmlNameStatic; } }

		public AgSupplySubsector(string regionName, string sectorName)
			: base(regionName, sectorName)
		{
		}

		//Parsing is delegated to superclass

		//! Calculate share for a particular period.
		internal override double CalcShare(IDiscreteChoice choiceFn, GDP gdp, int period)
		{
			return 1;
		}

		//! InterpolateShareWeights is present on parent class but should not do anything in this case.
		protected override void InterpolateShareWeights(int period)
		{
			//Do nothing.
		}
	}
}
