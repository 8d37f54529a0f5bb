using System;
using System.Xml;
using Xcam.Containers;
using Xcam.Markets;
using Common;
using Xcam.Utils;
using Modeltime = Xcam.Utils.Modeltime;

namespace Xcam.Emissions
{
	/// <summary>
	/// Emissions control that takes in a MAC curve.
	/// </summary>
	public class MACControl : EmissionsControl
	{
		PointSetCurve _macCurve = new PointSetCurve(new ExplicitPointSet());

		/// <summary>
		/// Gets the mac curve.
		/// </summary>
		/// <value>The mac curve.</value>
		public PointSetCurve MacCurve { get { return _macCurve; } }

		/// <summary>
		/// This is only the default; market-name in XML overrides it.
		/// </summary>
		string _priceMarketName = "CO2";

		/// <summary>
		/// Indexed by period; a period with no value adds a 0 rate, assuming that the vector
		/// defaults to 0.
		/// </summary>
		PeriodVector<double> _techChange = new PeriodVector<double>();

		/// <summary>
		/// If true, then there will be no emissions reductions when the price is zero.
		/// </summary>
		bool _noZeroCostReductions;

		/// <summary>
		/// The amount of time to phase in a zero-cost reductions level to get initial
		/// reductions higher than 0% in the base calibration period.
		/// </summary>
		int _zeroCostPhaseInTime = 25;

		/// <summary>
		/// A GHG specific value used to convert GHG prices from $/tC to $/MTC.
		/// </summary>
		MyValue _convertPriceValue = 1;

		/// <summary>
		/// Gets the XML node name for this object.
		/// </summary>
		/// <value>The name of the xml node</value>
		public static string XmlNameStatic { get { return "mac-control"; } }
		
		/// <summary>
		/// Gets the XML node name for this object.
		/// </summary>
		/// <value>The name of the xml node</value>
		public override string XmlName { get {
				return XmlNameStatic;
			} }

		/// <summary>
		/// Parses the derived class xml.
		/// </summary>
		/// <returns><c>true</c>, if derived class xml was parsed, <c>false</c> otherwise.</returns>
		/// <param name="node">Node.</param>
		protected override bool ParseDerivedClassXml( XmlNode node )
		{
			// This is a container node, so we have to override this method.
			if( node.Name == "mac-reduction" ) {
				// Each mac-reduction node adds one point with the tax as X and the reduction
				// fraction as Y.
				double tax = XmlHelper.GetAttr<double>( node, "tax" );
				double percentReduced = XmlHelper.GetValue<double>( node );
				XYDataPoint temp = new XYDataPoint( tax, percentReduced );
				_macCurve.PointSet.AddPoint( temp );
			}
			else if( node.Name == "no-zero-cost-reductions" ) {
				_noZeroCostReductions = true;
			}
			else if( node.Name == "tech-change" ) {
				XmlHelper.InsertValueIntoList<double>( node, _techChange );
			}
			else if( node.Name == "zero-cost-phase-in-time" ) {
				_zeroCostPhaseInTime = XmlHelper.GetValue<int>( node );
			}
			else if( node.Name == "mac-price-conversion" ) {
				_convertPriceValue = XmlHelper.GetValue<double>( node );
			}
			else if( node.Name == "market-name" ) {
				_priceMarketName = XmlHelper.GetValue<string>( node );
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
		{
			// A dependency on the price market is registered; market-name selects which market.
			marketplace.DependencyFinder.AddDependency( sectorName, regionName, _priceMarketName, regionName, true );

            // MaxX being double.MinValue is taken to mean the point set is empty.
            if ( _macCurve.MaxX == double.MinValue ) {
                Logger.Default.Log( Logger.Level.Error, "MAC Curve appears to have no data. " );
            }
		}

		/// <summary>
		/// Inits the calc.
		/// </summary>
		/// <param name="regionName">Region name.</param>
		/// <param name="localInfo">Local info.</param>
		/// <param name="parentGHG">Parent GH.</param>
		/// <param name="period">Period.</param>
		public override void InitCalc( string regionName, Info localInfo, NonCO2Emission parentGHG, int period )
		{
			// nothing to do here.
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
			// A negative conversion factor turns this control off entirely.
			if( _convertPriceValue < 0 ) {
				SetEmissionsReduction( 0 );
				return;
			}

			double carbonPrice = marketplace.GetPrice( _priceMarketName, regionName, period,
				false );
			// higher emissions price leads to higher emissions reduction
			if( carbonPrice == Marketplace.NoMarketPrice ) {
				carbonPrice = 0;
			}
			carbonPrice = carbonPrice * _convertPriceValue;
			
			double percentReduced = GetMACValue( carbonPrice );
			percentReduced = AdjustForTechChange( period, percentReduced );

			// This test comes after the tech-change scaling, so a flagged curve gives 0 for any
			// price that is not positive.
			if( _noZeroCostReductions && carbonPrice <= 0 ) {
				percentReduced = 0;
			}

			// Phase in the zero cost reductions in the early years to account for 0 cost reductions
			// that were already available during the base calibration years.
			Modeltime mt = Modeltime.Instance;
			int finalCalibrationYear = mt.FinalCalibrationYear;
			int currYear = mt.PeriodToYear( period );

			// MAC value for zero price.
			double macZeroCostValue = GetMACValue( 0 );
			// Within the phase-in window, the zero-cost share is removed partly. The removal fades
			// linearly over time and also fades as the price nears the curve maximum.
			if( percentReduced > 0 && macZeroCostValue > 0 
				&& currYear <= finalCalibrationYear + _zeroCostPhaseInTime ) 
			{
				// MAC value for an effectively unlimited price for speed.
				double maxMACValue = _macCurve.MaxX;

				// For example, with calibration year 2015, a phase-in of 25 and year 2020, the
				// time part is (2040-2020)/25 = 0.8.
				double zeroOutFactor = ( ( finalCalibrationYear + _zeroCostPhaseInTime )
					- currYear ) / (double)_zeroCostPhaseInTime;
				double adjustedPrice = Math.Min( carbonPrice, maxMACValue );
				// This divides by MaxX, so a curve whose MaxX is 0 would divide by zero; the
				// factor is 0 once the price reaches MaxX.
				zeroOutFactor *= ( maxMACValue - adjustedPrice ) / maxMACValue;
				
				percentReduced -= macZeroCostValue * zeroOutFactor;
			}

			SetEmissionsReduction( percentReduced );
		}

		/// <summary>
		/// Gets the MAC value.
		/// </summary>
		/// <returns>The MAC value.</returns>
		/// <param name="carbonPrice">Carbon price.</param>
		private double GetMACValue( double carbonPrice )
		{
			double maxMACValue = _macCurve.MaxX;
			// Prices above the last curve point are capped at that point's reduction.
			double adjustedPrice = Math.Min( carbonPrice, maxMACValue );
			double eReduced = _macCurve.GetY( adjustedPrice );
			
			// A curve with only a point at X = 0 gives no reduction at any price.
			if( _macCurve.MinX == _macCurve.MaxX && _macCurve.MaxX == 0 ) {
				//just special case this
				eReduced = 0;
			}
			else if( eReduced == double.MinValue ) {
				Logger.Default.Log( Logger.Level.Error, "An error occured when evaluating MAC curve for a GHG." );
				eReduced = 0;
			}

			return eReduced;
		}

		/// <summary>
		/// Adjusts for tech change for the current period.
		/// </summary>
		/// <returns>The adjusted reduction.</returns>
		/// <param name="period">Period.</param>
		/// <param name="reduction">Reduction.</param>
		private double AdjustForTechChange( int period, double reduction )
		{
			double adjustment = 1;
			int timeStep = Modeltime.Instance.GetTimeStep( 0 );
			
			// adjust reduction percent to account for technology improvement
			for( int idx = 0; idx <= period; ++idx ) {
				timeStep = Modeltime.Instance.GetTimeStep( idx );

				adjustment *= Math.Pow( 1 + _techChange[ idx ], timeStep );
			}
			reduction *= adjustment;

			// Capped at full reduction; there is no lower bound here.
			if( reduction > 1 ) {
				reduction = 1;
			}
			
			return reduction;
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		internal override EmissionsControl Clone()
		{
			MACControl thisClone = this.MemberwiseClone() as MACControl;
			// The curve is deep-copied so that clones do not share one mutable point set;
			// _techChange stays shared.
			thisClone._macCurve = this._macCurve.Clone() as PointSetCurve;
			return thisClone;
		}
	}
}
