using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

using Xcam.Utils;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.LandAllocators;
using Xcam.Containers;
using Common;

namespace Xcam.Technologies
{
	/// <summary>
	/// By-product output, fixed as a ratio of primary output, with its own market, price and CO2
	/// coefficient.
	/// </summary>
	class SecondaryOutput : IOutput
	{
		#region Construction 

		public static string XmlNameStatic { get { return "secondary-output"; } }
		public string Name { get { return _name; } }
		public virtual string XmlReportingName { get { return XmlNameStatic; } }
		public double PriceMultiplier { get { return _priceMult; } set { _priceMult = value; } }

		public virtual void ParseXml( XmlNode aNode )
		{
			_name = XmlHelper.GetAttr<String>( aNode, "name" );
			foreach( XmlNode curr in aNode.ChildNodes )
			{
				if( curr.Name == "output-ratio" )
				{
					_outputRatio = XmlHelper.GetValue<double>( curr );
				}
				else if( curr.Name == "pMultiplier" )
				{
					_priceMult = XmlHelper.GetValue<double>( curr );
				}
				else if( curr.Name == "market-name" )
				{
					_marketName = XmlHelper.GetValue<string>( curr );
				}
				else
				{
					XmlHelper.ProcessUnknownNode( this, curr.Name );
				}
			}
		}

		/// <summary>
		/// When no market-name is given, the by-product trades in the technology's own region.
		/// </summary>
		protected string GetMarketName( string regionName )
		{
			if( String.IsNullOrEmpty( _marketName ) )
			{
				return regionName;
			}
			else
			{
				return _marketName;
			}
		}

		public virtual void CompleteInit( string sectorName, string regionName, Info techInfo, bool isTechOperating, Marketplace marketplace )
		{
			_marketplace = marketplace;
			_techName = techInfo.OwnerName;
			if( isTechOperating )
			{
				// The market dependency is registered only for operating technologies.
				marketplace.DependencyFinder.AddDependency( sectorName, regionName, _name, GetMarketName( regionName ), true );
			}
		}

		public virtual IOutput Clone()
		{
			SecondaryOutput clone = MemberwiseClone() as SecondaryOutput;
			// Clones get fresh per-period storage, so writes to one copy's outputs never show up
			// in another.
			clone._physicalOutputs = new PeriodVector<MyValue>();
			return clone;
		}
		#endregion

		#region Simulation 

		public virtual void InitCalc( string regionName, string sectorName, int period )
		{
			double co2Coef = FunctionUtil.GetCO2Coef( GetMarketName( regionName ), _name, period, _marketplace, true );
			// The coefficient is scaled by the output ratio, so emissions are per unit of primary
			// output.
			_cachedCO2Coef = co2Coef * _outputRatio;
		}

		public virtual void PostCalc( string regionName, int period )
		{

		}

		/// <summary>
		/// the total physical output from this technology. all outputs net of input requirements.
		/// The OutputType will return just the output. see the GetOutputLevel() function
		/// to account for inputs/loss etc.
		/// this is technically (will be) just an abstruse view of the captureComponent output, 
		/// and should always match GetPhysicalOutput of the reference output.
		/// this should never be called before the calc function has been called.
		/// </summary>
		public virtual double GetPhysicalOutput( int period )
		{
			Util.Assert( _physicalOutputs[ period ].IsInited );
			// Stored as negative demand, so the sign is flipped back to give a positive output.
			return -1 * _physicalOutputs[ period ];
		}

		public virtual PeriodVector<MyValue> PhysicalOutputs { get { return _physicalOutputs; } }

		public virtual void SetPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			// Supply is booked as negative demand on the by-product market. For example, 100
			// primary with ratio 0.2 adds -20.
			_physicalOutputs[ period ] = -1 * CalcPhysicalOutputInternal( primaryOutput );
			_marketplace.AddToDemand(_name, GetMarketName(regionName), _techName, _physicalOutputs[period], period, true);
		}

		protected double CalcPhysicalOutputInternal( double primaryOutput )
		{
			return primaryOutput * _outputRatio;
		}

		public virtual double GetValue( string regionName, ICaptureComponent captureComponent, int period )
		{
			double retval;
			// DETERMINE CHOKE PRICE OF TRADEABLE INPUTS & DEMANDS 
			// Get input price from marketplace [convert 75$1990/GJ]
			double price = _marketplace.GetPrice( _name, GetMarketName( regionName ), period, true );

			// make this bullet proof!!!
			Util.Assert( price != unknownMarketPrice );

			// convert price to [$1990/GJ]
			if( price == unknownMarketPrice )
			{
				retval = 0;
			}
			else
			{
				// Revenue per unit of primary output. For example, a price of 5, ratio 0.2 and
				// multiplier 1 give 1.
				retval = price * _outputRatio * _priceMult;
			}
			return retval;
		}

		public virtual double GetEmissionsPerOutput( string ghgName, int period )
		{
			// HACKAHACK getting the gas emission coefficient causes some problems hence the hack. but still works!
			// user must implement the global_tech_coef_OCwood where OC is a non-traded secondary energy output
			// and wood is the maket of an endowment resource, which is the input. if for example wood were a 
			// depletable resource the GetEmissionsCoef would have to be recursively descend the dependency tree and 
			// calculated the coef.
			Util.Assert( ghgName == "CO2" );
			Util.Assert( _cachedCO2Coef.IsInited );
			return _cachedCO2Coef;
		}

		public virtual List<Tuple<String, double>> CalcPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			double physicalOutput = CalcPhysicalOutputInternal( primaryOutput );
			var outputList = new Tuple<String, double>( _name, physicalOutput );
			return new List<Tuple<String, double>>() { outputList };
		}

		#endregion

		#region Interpolations 

		public virtual void DoInterpolations( int year, int previousYear, int nextYear, IInterpolatable previousItem, IInterpolatable nextItem )
		{
			SecondaryOutput prevOperation = previousItem as SecondaryOutput;
			SecondaryOutput nextOperation = nextItem as SecondaryOutput;

			// Only the output ratio is interpolated; the price multiplier and market name stay as
			// copied.
			_outputRatio = Util.LinearInterpolateY( year, previousYear, nextYear, prevOperation._outputRatio, nextOperation._outputRatio );
		}

		public virtual void SendLandAllocator( ILandAllocator landAllocator, string name )
		{
		}

		public virtual void Accept( IVisitor visitor, int period )
		{
			visitor.StartVisitOutput( this, period );
			visitor.EndVisitOutput( this, period );
		}

		/// <summary>
		/// By-products report no currency output.
		/// </summary>
		public virtual double GetCurrencyOutput( int period )
		{
			return 0;
		}
		#endregion

		#region Reporting

		public virtual void PresentDataTable( PeriodDataTable table,PeriodDataTable vintageTable,int period )
		{
			string title =  this.GetType().Name + "[" + _name + "]";
			
			// here we are just reporting the coef, not including parent calculations.
			table.SetData( period, _outputRatio, title, "<OutputRatio" );

			vintageTable.AddRow( _physicalOutputs, title, "PhysicalOutput" );
		}

		public virtual string GetOutputUnits( string regionName )
		{
			var marketInfo = _marketplace.GetMarketInfo( _name, GetMarketName( regionName ), 0, true );
			return marketInfo.GetString( "output-unit", false );
		}
		#endregion

		#region Data Members

		const double unknownMarketPrice = 1e6;
		protected string _name;
		protected string _marketName;
		double _outputRatio;
		double _priceMult = 1;
		MyValue _cachedCO2Coef;
		protected PeriodVector<MyValue> _physicalOutputs = new PeriodVector<MyValue>();
		string _techName;
		protected Marketplace _marketplace;

		#endregion
	}
}
