using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Markets;
using Common;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Emissions
{
	/// <summary>
	/// Non-CO2 emissions for non-Ag sectors.
	/// </summary>
	public class NonCO2Emission : Emission
	{
		/// <summary>
		/// Either read from XML, copied from the previous vintage, or calibrated from
		/// input-emissions.
		/// </summary>
		private MyValue _emissionsCoef;
		private MyValue _inputEmissions;
		List<EmissionsControl> _emissionsControls = new List<EmissionsControl>();
		PeriodVector<double> _adjustedEmissCoef = new PeriodVector<double>();
		EmissionsDriver _emissionsDriver;
		bool _shouldCalibrateEmissCoef;
		GDP _gdp;

		/// <summary>
		/// Initializes a new instance of the <see cref="NonCO2Emission"/> class.
		/// </summary>
		public NonCO2Emission()
		{
			// default units for this type of emissions
			_emissionsUnit = "Tg";
		}

		/// <summary>
		/// Gets the XML node name for this object
		/// </summary>
		/// <value>The name of the XML node.</value>
		public static string XmlNameStatic { get { return "Non-CO2"; } }

		/// <summary>
		/// Gets the XML node name for this object
		/// </summary>
		/// <value>The name of the XML node.</value>
		internal override string XmlName { get { return XmlNameStatic; } }

		/// <summary>
		/// Clones this emisssion.
		/// </summary>
		/// <returns>A clone of this emission.</returns>
		internal override Emission Clone()
		{
			// Each driver and each control is cloned, so the new vintage can be changed without
			// touching this one.
			NonCO2Emission thisClone = base.Clone() as NonCO2Emission;
			if( _emissionsDriver != null ) {
				thisClone._emissionsDriver = _emissionsDriver.Clone();
			}
			thisClone._emissionsControls = new List<EmissionsControl>();
			foreach( EmissionsControl currControl in _emissionsControls ) {
				thisClone._emissionsControls.Add( currControl.Clone() );
			}

			// A clone starts with no input-emissions and no calibration pending, so only the
			// parsed object calibrates.
			thisClone._inputEmissions = new MyValue();
			thisClone._shouldCalibrateEmissCoef = false;
			return thisClone;
		}
		
		/// <summary>
		/// Calculates the emission.
		/// </summary>
		/// <param name="regionName">Region name.</param>
		/// <param name="inputs">inputs.</param>
		/// <param name="outputs">outputs.</param>
		/// <param name="gdp">GDP.</param>
		/// <param name="sequestrationDevice">Sequestration device.</param>
		/// <param name="period">Period.</param>
		internal override void CalcEmission( string regionName, List<IInput> inputs, List<IOutput> outputs, GDP gdp,
			ICaptureComponent sequestrationDevice, int period )
		{
			// The first GDP object seen is kept and reused for every later period.
			if ( _gdp == null ) {
				_gdp = gdp;
			}

			// This assumes a driver exists; InitCalc only asserts, so a null driver throws here.
			double driver = _emissionsDriver.CalcEmissionsDriver( inputs, outputs, period );
			
			if ( _shouldCalibrateEmissCoef ) {
				// emissions coefficient calibration of new tech at vintage time during the model run
				_emissionsCoef = driver > 0 ? _inputEmissions / driver : 0;
			}

			double scaleFactor = 1;
			// Controls apply only after the final calibration period, so calibration-period
			// emissions are unreduced.
			if ( period > Modeltime.Instance.FinalCalibrationPeriod ) {
				foreach ( var control in _emissionsControls ) {
					// Reductions multiply rather than add. For example, controls of 0.2 and 0.5
					// leave 0.8 × 0.5 = 0.4.
					scaleFactor *= 1 - control.GetEmissionsReduction( regionName, period, _gdp, _marketplace );
				}
			}
			
			double emissionAmount = _emissionsCoef * driver * scaleFactor;

			if ( sequestrationDevice != null ) {
				double sequesteredAmt = sequestrationDevice.CalcSequesteredAmount( regionName, _name,
					emissionAmount, period );
				_emissionsSequestered[ period ] = sequesteredAmt;
				// The sequestered part is subtracted before it is stored and sent to the market.
				emissionAmount = emissionAmount - sequesteredAmt;
			}
			
			_emissions[ period ] = emissionAmount;

			// Records the effective coefficient after controls and sequestration, with 0 when the
			// driver is not positive.
			_adjustedEmissCoef[ period ] = ( driver > 0 ) ? emissionAmount / driver : 0;

			AddEmissionsToMarket( regionName, period );
		}

		/// <summary>
		/// Copies the prevGHG object data
		/// </summary>
		/// <param name="prevGHG">Previous GHG object.</param>
		internal override void CopyGHGParameters( Emission prevGHG )
		{
			NonCO2Emission castGHG = prevGHG as NonCO2Emission;
			if ( castGHG == null ) {
				Logger.Default.Log( Logger.Level.Warning, "Bad dynamic cast occurred in copyGHGParameters." );
				return;
			}
			// A vintage with no parsed driver inherits a copy of the previous one; this assumes
			// the previous one has a driver.
			if ( _emissionsDriver == null ) {
				_emissionsDriver = castGHG._emissionsDriver.Clone();
			}
			else if ( _emissionsDriver.XmlName != castGHG._emissionsDriver.XmlName  ) {
                string tempMsg = string.Format( "Warning, the driver has been changed from {0} to {1}.",
                    castGHG._emissionsDriver.XmlName, _emissionsDriver.XmlName );
				Logger.Default.Log( Logger.Level.Warning, tempMsg );
			}
			// A parsed coefficient takes priority; otherwise the previous vintage's coefficient
			// carries forward.
			if ( !_emissionsCoef.IsInited ) {
				_emissionsCoef = castGHG._emissionsCoef;
			}
			_gdp = castGHG._gdp;

            foreach (EmissionsControl currEmissionControl in castGHG._emissionsControls) {
                bool foundSimiliarControl = false;
                foreach (EmissionsControl currThisEmissionControl in _emissionsControls) {
                    // Controls are matched by Name, so one that is already parsed keeps its own
                    // settings.
                    foundSimiliarControl = currThisEmissionControl.Name == currEmissionControl.Name;
                    if(foundSimiliarControl) {
                        break;
                    }
                }
                if (!foundSimiliarControl) {
                    _emissionsControls.Add(currEmissionControl.Clone());
                }
            }
		}

		/// <summary>
		/// Parses the node and populates the object
		/// </summary>
		/// <param name="node">A node.</param>
		protected override bool ParseDerivedClassXml( XmlNode node )
		{
			if( node.Name == "emiss-coef" ) {
				_emissionsCoef = XmlHelper.GetValue<double>( node );
			}
			else if( node.Name == "input-emissions" ) {
				_inputEmissions = XmlHelper.GetValue<double>( node );
			}
			else if( EmissionsDriver.IsNode( node.Name ) ) {
				// The driver is assumed non-null because IsNode matched; a second driver node
				// replaces the first.
				_emissionsDriver = EmissionsDriver.Create( node.Name );
				_emissionsDriver.ParseXml( node );
			}
			else if( EmissionsControl.IsNode( node.Name ) ) {
				XmlHelper.ParseContainerNode<EmissionsControl>( node, _emissionsControls,
					EmissionsControl.Create( node.Name ), "name" );
			}
			else {
				return false;
			}
			return true;
		}

		/// <summary>
		///  Gets a GHG value for use in the gas market.
		/// </summary>
		/// <returns>The GHG value.</returns>
		/// <param name="regionName">Name of the region/</param>
		/// <param name="inputs">The inputs.</param>
		/// <param name="outputs">The outputs.</param>
		/// <param name="sequestrationDevice">Sequestration device.</param>
		/// <param name="period">The period.</param>
		internal override double GetGHGValue( string regionName, List<IInput> inputs, List<IOutput> outputs,
			ICaptureComponent sequestrationDevice, int period )
		{
			double marketPrice = _cachedMarket.GetPrice( _name, regionName, period, false );
			// A price of 1e6 contributes no cost.
			if ( marketPrice == Marketplace.NoMarketPrice ) {
				return 0;
			}

			double storageCost = sequestrationDevice == null ? 0 : sequestrationDevice.GetStorageCost( regionName, 
				_name, period );
			double removeFrac = sequestrationDevice == null ? 0 : sequestrationDevice.GetRemoveFraction( _name );

			double scaleFactor = 1;
			if ( period > Modeltime.Instance.FinalCalibrationPeriod ) {
				foreach ( var control in _emissionsControls ) {
					scaleFactor *= 1 - control.GetEmissionsReduction( regionName, period, _gdp, _marketplace );
				}
			}

			// The cost uses _emissionsCoef, which is only final once any pending calibration has
			// run in CalcEmission.
			Util.Assert( !_shouldCalibrateEmissCoef );

			// The cost blends the market price for the released part with the storage cost for the
			// removed part.
			return ( ( 1 - removeFrac ) * marketPrice + removeFrac * storageCost ) * _emissionsCoef * scaleFactor / 2.212; // 2.212 convert non-CO2 to CO2 equiv
		}

		/// <summary>
		/// Completes the init.
		/// </summary>
		/// <param name="regionName">Region name.</param>
		/// <param name="sectorName">Sector name.</param>
		/// <param name="techInfo">Tech info.</param>
		/// <param name="marketplace">Marketplace.</param>
		internal override void CompleteInit( string regionName, string sectorName, Info techInfo,
			Markets.Marketplace marketplace )
		{
			base.CompleteInit( regionName, sectorName, techInfo, marketplace );
			foreach( var entry in _emissionsControls ) {
				entry.CompleteInit( regionName, sectorName, techInfo, marketplace );
			}
		}

		/// <summary>
		/// Inits the calc.
		/// </summary>
		/// <param name="regionName">Region name.</param>
		/// <param name="techInfo">Tech info.</param>
		/// <param name="period">Period.</param>
		internal override void InitCalc( string regionName, Info techInfo, int period )
		{
			base.InitCalc( regionName, techInfo, period );

			// This calibrates only when input-emissions was given and the tech is a new vintage,
			// which is the default when the flag is missing.
			_shouldCalibrateEmissCoef = _inputEmissions.IsInited && techInfo.GetBool( "new-vintage-tech", true );

			foreach( var control in _emissionsControls ) {
				control.InitCalc( regionName, techInfo, this, period );
			}

			// Do not need to calibrate emissions coefficient when this is a new vintage since it was calibrated at time of vintage above.
			if( !_emissionsCoef.IsInited && !_shouldCalibrateEmissCoef ) {
				string tempMsg = string.Format( "No emissions coefficient set for {0} in {1} in {2}",
					_name, regionName, period );
				Logger.Default.Log( Logger.Level.Error, tempMsg );
				Util.Assert( false );
			}

			if( _emissionsDriver == null ) {
				string tempMsg = string.Format( "No emissions driver set for {0} in {1} in {2}",
					_name, regionName, period );
				Logger.Default.Log( Logger.Level.Error, tempMsg );
				Util.Assert( false );
			}
		}

		/// <summary>
		/// Gets the emissions driver.
		/// </summary>
		/// <value>The emissions driver.</value>
		public EmissionsDriver EmissionsDriver { get { return _emissionsDriver; } }

		/// <summary>
		/// Gets the emissions controls.
		/// </summary>
		/// <value>The emissions controls.</value>
		public List<EmissionsControl> EmissionsControls { get { return _emissionsControls; } }

		/// <summary>
		/// Gets the adjusted emissions coefficient for the period after controls.
		/// </summary>
		/// <returns>The adjusted emissions coefficient.</returns>
		/// <param name="period">Period.</param>
		public double GetAdjustedEmissCoef( int period ) { return _adjustedEmissCoef[ period ]; }
		
		/// <summary>
		/// Gets the emissions coefficient.
		/// </summary>
		/// <value>The emissions coefficient.</value>
		public MyValue EmissionsCoef { get { return _emissionsCoef; } }

		/// <summary>
		/// Gets the input emissions.
		/// </summary>
		/// <value>The input emissions.</value>
		public MyValue InputEmissions { get { return _inputEmissions; } }
	}
}
