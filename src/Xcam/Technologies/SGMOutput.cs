using System;
using System.Collections.Generic;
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

		/// <summary>
		/// Made by BaseTechnology, not read from XML, so there is nothing to parse.
		/// </summary>
		public virtual void ParseXml( System.Xml.XmlNode aNode )
		{
		}

		/// <summary>
		/// Clones get fresh per-period storage and find their market again in InitCalc.
		/// </summary>
		public virtual IOutput Clone()
		{
			SGMOutput clone = MemberwiseClone() as SGMOutput;
			clone._physicalOutputs = new PeriodVector<MyValue>();
			clone._cachedMarket = null;
			return clone;
		}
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
		/// Stores the output and adds it to supply through the market cached in InitCalc.
		/// </summary>
		public virtual void SetPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			_physicalOutputs[ period ] = primaryOutput;
			_cachedMarket.AddToSupply( _name, regionName, "", _physicalOutputs[ period ], period, _marketplace );
		}

		public virtual List<Tuple<string, double>> CalcPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			return new List<Tuple<string, double>>() { new Tuple<string, double>( _name, primaryOutput ) };
		}

		/// <summary>
		/// The output is the sector's own good, so it adds no secondary value.
		/// </summary>
		public virtual double GetValue( string regionName, ICaptureComponent captureComponent, int period )
		{
			return 0;
		}

		/// <summary>
		/// Physical output valued at the market price of the period.
		/// </summary>
		public virtual double GetCurrencyOutput( int period )
		{
			return _physicalOutputs[ period ] * _marketplace.GetPrice( _name, _regionName, period, false );
		}

		public virtual void PostCalc( string regionName, int period )
		{
		}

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

		public virtual void Accept( IVisitor visitor, int period )
		{
			visitor.StartVisitOutput( this, period );
			visitor.EndVisitOutput( this, period );
		}
		#endregion

		#region Reporting

		public virtual String GetOutputUnits( string regionName )
		{
			var marketInfo = _marketplace.GetMarketInfo( _name, regionName, 0, true );
			return marketInfo.GetString( "output-unit", false );
		}

		public virtual void PresentDataTable( PeriodDataTable table, PeriodDataTable vintageTable, int period )
		{
			string title = this.GetType().Name + "[" + _name + "]";
			vintageTable.AddRow( _physicalOutputs, title, "PhysicalOutput" );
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
