using System;
using System.Linq;
using System.Text;
using Common;

using Xcam.Utils;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.LandAllocators;
using Xcam.Containers;

namespace Xcam.Technologies
{
	/// <summary>
	/// Output class to represent Energy or materials flows from/to a supply sector
	/// </summary>
	partial class SGMOutput : IOutput
	{
		#region Construction 

		/// <summary>
		/// The output is named after the sector it supplies.
		/// </summary>
		public SGMOutput( string sectorName )
		{
			_name = sectorName;
		}

		public virtual void CompleteInit( string sectorName, string regionName, Info techInfo, bool aIsTechOperating, Marketplace marketplace )
		{
			_marketplace = marketplace;
		}

		/// <summary>
		/// Demand-sector specific type descriptor
		/// </summary>
		public string Name { get { return _name; } }

		/// <summary>
		/// Ouput class type descriptor
		/// </summary>
		public virtual string XmlReportingName{ get { return "output-SGM"; } }
		#endregion

		#region Simulation

		/// <summary>
		/// At the beginning of each calc period intialize the markets location and other technology variables
		/// </summary>
		/// <param name="regionName"></param>
		/// <param name="sectorName"></param>
		/// <param name="period"></param>
		public virtual void InitCalc( string regionName, string sectorName, int period )
		{
			Util.Assert( !String.IsNullOrEmpty( _name ) );
			// The market is looked up and cached once per period, so InitCalc must run before any
			// per-period query.
			_cachedMarket = _marketplace.LocateMarket( _name, regionName, period );
			Info marketInfo = _cachedMarket.GetMarketInfo( sectorName, regionName, period, false );
			// Primary energy goods are treated as emitting nothing at this stage, so their
			// coefficient is forced to zero.
			if( marketInfo != null && marketInfo.GetBool( "IsPrimaryEnergyGood", false ) )
			{
				_cachedCO2Coef = 0;
			}
			else
			{
				// Unlike SecondaryOutput, the coefficient is looked up in the region's own market,
				// with the last flag false.
				_cachedCO2Coef = FunctionUtil.GetCO2Coef( regionName, _name, period, _marketplace, false );
			}
			
			_regionName = regionName;
		}
		
		/// <summary>
		/// Get the total physical output from this technology given the set primary output
		/// </summary>
		/// <param name="period"></param>
		/// <returns></returns>
		public virtual double GetPhysicalOutput( int period )
		{
			return _physicalOutputs[ period ];
		}

		public virtual PeriodVector<MyValue> PhysicalOutputs { get { return _physicalOutputs; } }

		/// <summary>
		/// Emissions rate from this resource
		/// </summary>
		/// <param name="ghgName"></param>
		/// <param name="period"></param>
		/// <returns></returns>
		public virtual double GetEmissionsPerOutput( String ghgName, Int32 period )
		{
			Util.Assert( ghgName == "CO2" );
			Util.Assert( _cachedCO2Coef.IsInited );
			return _cachedCO2Coef;
		}
		#endregion

		#region Care & Feeding

		public virtual void DoInterpolations( int year, int previousYear, int nextYear, IInterpolatable previousInput, IInterpolatable nextInput )
		{
		}
		
		public virtual void SendLandAllocator( ILandAllocator landAllocator, string name )
		{
		}
		#endregion

		#region Reporting

		public virtual String GetOutputUnits( string regionName )
		{
			var marketInfo = _marketplace.GetMarketInfo( _name, regionName, 0, true );
			string _outputUnit = marketInfo.GetString( "output-unit", false );
			return _outputUnit;
		}
		#endregion

		#region Data Members 
		private String _name;
		CachedMarket _cachedMarket;
		MyValue _cachedCO2Coef;
		string _regionName;
		Marketplace _marketplace;
		PeriodVector<MyValue> _physicalOutputs = new PeriodVector<MyValue>();
		#endregion

	}
}
