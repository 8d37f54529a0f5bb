using System.Xml;
using Xcam.Containers;
using Xcam.Markets;
using Common;
using Xcam.Utils;

namespace Xcam.Emissions
{
	/// <summary>
	/// GDP based emissions control.
	/// </summary>
	public class GDPControl : EmissionsControl
	{
		/// <summary>
		/// Read as a percentage; CalcEmissionsReduction divides it by 100, so 30 caps the reduction
		/// at 0.3.
		/// </summary>
		MyValue _maxReduction;

		/// <summary>
		/// Gets the max reduction.
		/// </summary>
		/// <value>The max reduction.</value>
		public MyValue MaxReduction { get { return _maxReduction; } }

		/// <summary>
		/// Given in GDP per capita units, and it sets how fast the reduction grows above the
		/// base-year level.
		/// </summary>
		MyValue _steepness;

		/// <summary>
		/// Gets the steepness.
		/// </summary>
		/// <value>The steepness.</value>
		public MyValue Steepness { get { return _steepness; } }

		/// <summary>
		/// Gets the XML node name for this object.
		/// </summary>
		/// <value>The name of the xml node</value>
		public static string XmlNameStatic { get { return "gdp-control"; } }
		
		/// <summary>
		/// Gets the XML node name for this object.
		/// </summary>
		/// <value>The name of the xml node</value>
		public override string XmlName { get {
				return XmlNameStatic;
			} }
		
		/// <summary>
		/// Parses specific xml.
		/// </summary>
		/// <returns><c>true</c>, if derived class xml was parsed, <c>false</c> otherwise.</returns>
		/// <param name="node">Node.</param>
		protected override bool ParseDerivedClassXml( XmlNode node )
		{
			if( node.Name == "max-reduction" ) {
				_maxReduction = XmlHelper.GetValue<double>( node );
			}
			else if( node.Name == "steepness" ) {
				_steepness = XmlHelper.GetValue<double>( node );
			}
			else {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Completes the init.
		/// </summary>
		/// <param name="regionName">Region name.</param>
		/// <param name="sectorName">Sector name.</param>
		/// <param name="techInfo">Tech info.</param>
		/// <param name="marketplace">Marketplace.</param>
		public override void CompleteInit( string regionName, string sectorName, Info techInfo,
			Marketplace marketplace )
		{ }

		/// <summary>
		/// Inits the calc.
		/// </summary>
		/// <param name="regionName">Region name.</param>
		/// <param name="localInfo">Local info.</param>
		/// <param name="parentGHG">Parent GH.</param>
		/// <param name="period">Period.</param>
		public override void InitCalc( string regionName, Info localInfo, NonCO2Emission parentGHG, int period )
		{
			// This only logs; the calculation still runs with uninitialised parameters.
			if( !_maxReduction.IsInited || !_steepness.IsInited ) {
				Logger.Default.Log( Logger.Level.Error, "GDP control function has not been parameterized." );
			}
		}

		/// <summary>
		/// Calculates the emissions reduction.
		/// </summary>
		/// <param name="regionName">Region name.</param>
		/// <param name="period">Period.</param>
		/// <param name="gdp">GDP object.</param>
		/// <param name="marketplace">The marketplace.</param>
		protected override void CalcEmissionsReduction( string regionName, int period, GDP gdp, Marketplace marketplace )
		{
			double gdpReduction = 0;
			// reduction depends on gdp percap
			int basePeriod = Modeltime.Instance.FinalCalibrationPeriod;
			double baseGdp = gdp.GetGDPperCap( basePeriod );
			double currentGDP = gdp.GetGDPperCap( period );
			// The curve is 0 at base-year income and rises towards 1. For example, with steepness
			// 1000 and per-capita GDP 1000 above the base, 1 - 1/2 = 0.5.
			gdpReduction = 1 - 1 / ( 1 + ( currentGDP - baseGdp ) / _steepness );

			double currmaxreduction = _maxReduction / 100;
			// Clamps the result to the range [0, max-reduction/100]; a GDP below the base year
			// would otherwise give a negative reduction.
			if( gdpReduction > currmaxreduction ) {
				gdpReduction = currmaxreduction;
			}
			if( gdpReduction < 0 ) {
				gdpReduction = 0;
			}
			SetEmissionsReduction( gdpReduction );
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		internal override EmissionsControl Clone() { return this.MemberwiseClone() as GDPControl; }
	}
}
