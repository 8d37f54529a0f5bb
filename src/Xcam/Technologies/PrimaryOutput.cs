using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Technologies
{
	/// <summary>
	/// The output a technology makes for its own sector. Technology puts one at index 0 of its
	/// outputs in CompleteInit; the amount produced is supplied to the sector's market.
	/// </summary>
	public class PrimaryOutput : IOutput
	{
		#region Construction

		/// <summary>
		/// The output is named after the sector it supplies; techName names the producing
		/// technology.
		/// </summary>
		public PrimaryOutput( string sectorName, string techName )
		{
			_name = sectorName;
			_techName = techName;
		}

		public string Name { get { return _name; } }

		public virtual string XmlReportingName { get { return "primary-output"; } }

		/// <summary>
		/// The primary output is made by the technology, not read from XML, so it has nothing to
		/// parse.
		/// </summary>
		public virtual void ParseXml( XmlNode aNode )
		{
		}

		public virtual void CompleteInit( string sectorName, string regionName, Info techInfo, bool isTechOperating, Marketplace marketplace )
		{
			_marketplace = marketplace;
		}

		/// <summary>
		/// Clones get fresh per-period storage, so a clone never shows another vintage's output.
		/// </summary>
		public virtual IOutput Clone()
		{
			PrimaryOutput clone = MemberwiseClone() as PrimaryOutput;
			clone._physicalOutputs = new PeriodVector<MyValue>();
			return clone;
		}
		#endregion

		#region Simulation

		/// <summary>
		/// Caches the CO2 coefficient of the sector's good, so emissions carried away in the output
		/// are not counted at the technology.
		/// </summary>
		public virtual void InitCalc( string regionName, string sectorName, int period )
		{
			_cachedCO2Coef = FunctionUtil.GetCO2Coef( regionName, _name, period, _marketplace, false );
		}

		public virtual void PostCalc( string regionName, int period )
		{
		}

		/// <summary>
		/// Returns 0 for a period not yet produced in; SetProductionState reads the vintage's
		/// start period before it has produced.
		/// </summary>
		public virtual double GetPhysicalOutput( int period )
		{
			return _physicalOutputs[ period ];
		}

		public virtual PeriodVector<MyValue> PhysicalOutputs { get { return _physicalOutputs; } }

		/// <summary>
		/// Stores the amount produced and adds it to the supply of the sector's market.
		/// </summary>
		public virtual void SetPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			Util.Assert( primaryOutput >= 0, _techName );
			_physicalOutputs[ period ] = primaryOutput;
			_marketplace.AddToSupply( _name, regionName, _physicalOutputs[ period ], period, true );
		}

		/// <summary>
		/// The primary output is what the technology is paid for through the sector price, so it
		/// adds no secondary value to the technology's cost.
		/// </summary>
		public virtual double GetValue( string regionName, ICaptureComponent captureComponent, int period )
		{
			return 0;
		}

		public virtual double GetEmissionsPerOutput( string ghgName, int period )
		{
			if( ghgName != "CO2" )
			{
				return 0;
			}
			return _cachedCO2Coef;
		}

		/// <summary>
		/// The whole primary output, under the sector's name.
		/// </summary>
		public virtual List<Tuple<string, double>> CalcPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			return new List<Tuple<string, double>>() { new Tuple<string, double>( _name, primaryOutput ) };
		}

		/// <summary>
		/// No currency output is kept for the primary output.
		/// </summary>
		public virtual double GetCurrencyOutput( int period )
		{
			return 0;
		}
		#endregion

		#region Care & Feeding

		/// <summary>
		/// Nothing to interpolate: the amount is calculated each period.
		/// </summary>
		public virtual void DoInterpolations( int year, int previousYear, int nextYear, IInterpolatable previousItem, IInterpolatable nextItem )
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

		public virtual string GetOutputUnits( string regionName )
		{
			var marketInfo = _marketplace.GetMarketInfo( _name, regionName, 0, true );
			return marketInfo.GetString( "output-unit", false );
		}

		public virtual void PresentDataTable( PeriodDataTable table, PeriodDataTable vintageTable, int period )
		{
			string title = GetType().Name + "[" + _name + "]";
			vintageTable.AddRow( _physicalOutputs, title, "PhysicalOutput" );
		}
		#endregion

		#region Data Members
		string _name;
		string _techName;
		MyValue _cachedCO2Coef;
		protected Marketplace _marketplace;
		protected PeriodVector<MyValue> _physicalOutputs = new PeriodVector<MyValue>();
		#endregion
	}
}
