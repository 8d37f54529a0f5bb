using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Technologies {
	/// <summary>
	/// Demand is the variable demand plus a fixed output read from a price market named after the
	/// energy input.
	/// </summary>
	public class PassThroughTechnology : Technology {
		public PassThroughTechnology(string name, int year) : base(name, year) {
		}

		public static string XmlNameStatic {
			get { return "pass-through-technology"; }
		}

		public override string XmlName {
			get { return XmlNameStatic; }
		}

		public override void CompleteInit(string regionName, string sectorName, string subsectorName, Containers.Info subsectorInfo, LandAllocator landAllocator, Marketplace marketplace) {
			// Passthrough tech has no lifetime. It does not enforce time constraints.
			if(base._lifetimeYears != -1 && base._lifetimeYears != base.CalcDefaultLifetime()) {
				Logger.Default.Log(Logger.Level.Warning, "Reseting lifetime " + base._lifetimeYears
					+ " to a single timestep for " + XmlNameStatic + " " + _name + " in year " + Year + ".");
				base._lifetimeYears = -1;
			}
			base.CompleteInit(regionName, sectorName, subsectorName, subsectorInfo, landAllocator, marketplace);
			// Asserts that at most one energy input exists; it sets the pass-through sector and
			// market.
			foreach(IInput input in _inputs) {
				//we assume there is only one energy input
				if (input.HasTypeFlag(InputType.Energy))
				{
					Util.Assert(string.IsNullOrEmpty(_passThroughSectorName));
					_passThroughSectorName = input.Name;
					_passThroughMarketName = input.GetMarketName(regionName);
				}
			}
		}

		public override void Production(string regionName, string sectorName, double variableDemand,
			double fixedOutputScaleFactor, double subsecShare, GDP gdp, int period) {

			// The fixed output is scaled here and the base gets a scale factor of 1, so the
			// scaling is applied only once. It relies on GetFixedOutput having run earlier in the
			// period.
			double totalDemand = variableDemand + (double) _passThroughFixedOutput*fixedOutputScaleFactor;
			base.Production(regionName, sectorName, totalDemand, 1.0, subsecShare, gdp, period);
		}

		public override double GetFixedOutput(string regionName, string sectorName, bool hasRequiredInput, string requiredInput, double marginalRevenue, int period) {
			var fullName = _passThroughSectorName + "-fixed-output";
			_passThroughFixedOutput = _marketplace.GetPrice(fullName, _passThroughMarketName, period, true);
			return _passThroughFixedOutput;
		}

		public override double GetCalibrationOutput(bool hasRequiredInput, string requiredInput, int period) {
			// For pass through don't include the fixed output.
			double calibratedValue = base.GetCalibrationOutput(hasRequiredInput, requiredInput, period);
			// -1 means there is no calibration value, so it is left unchanged.
			if(calibratedValue != -1) {
				calibratedValue -= _passThroughFixedOutput;
			}
			return calibratedValue;
		}

		protected override bool ParseDerivedClassXml(XmlNode node) {
			return false;
		}

		string _passThroughSectorName; // This is the electric sector name, used for setting fixed output.
		string _passThroughMarketName; // This is the name of the electric market, which is the name of the region.
		MyValue _passThroughFixedOutput;
	}
}
