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
	/// Biomass from crop residue. Per unit of crop the residue mass is
	/// mass-conversion × (1/harvest-index - 1); eros-ctrl per unit of the crop's land must stay on
	/// the field, and the fraction of the rest collected is read off the fract-harvested curve at
	/// the residue's price. mass-to-energy turns the mass into the energy supplied.
	/// </summary>
	class ResidueBiomassOutput : IOutput
	{
		public static string XmlNameStatic { get { return "residue-biomass-production"; } }

		public string Name { get { return _name; } }

		public virtual string XmlReportingName { get { return XmlNameStatic; } }

		public virtual void ParseXml( XmlNode aNode )
		{
			_name = XmlHelper.GetAttr<string>( aNode, "name" );
			ExplicitPointSet points = new ExplicitPointSet();
			foreach( XmlNode node in aNode.ChildNodes )
			{
				if( node.Name == "harvest-index" )
				{
					_harvestIndex = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "eros-ctrl" )
				{
					_erosionControl = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "mass-conversion" )
				{
					_massConversion = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "mass-to-energy" )
				{
					_massToEnergy = XmlHelper.GetValue<double>( node );
				}
				else if( node.Name == "market-name" )
				{
					_marketName = XmlHelper.GetValue<string>( node );
				}
				else if( node.Name == "fract-harvested" )
				{
					points.AddPoint( new XYDataPoint( XmlHelper.GetAttr<double>( node, "price" ), XmlHelper.GetValue<double>( node ) ) );
				}
				else
				{
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
			_costCurve = new PointSetCurve( points );
		}

		string GetMarketName( string regionName )
		{
			return String.IsNullOrEmpty( _marketName ) ? regionName : _marketName;
		}

		public virtual void CompleteInit( string sectorName, string regionName, Info techInfo, bool isTechOperating, Marketplace marketplace )
		{
			_marketplace = marketplace;
			if( isTechOperating )
			{
				marketplace.DependencyFinder.AddDependency( sectorName, regionName, _name, GetMarketName( regionName ), true );
			}
			if( _harvestIndex <= 0 || _harvestIndex > 1 )
			{
				Logger.Default.Log( Logger.Level.Warning, "Harvest index not within (0, 1] for " + XmlNameStatic + " " + _name + "; no residue is produced." );
			}
		}

		/// <summary>
		/// Clones get fresh per-period storage and their own curve.
		/// </summary>
		public virtual IOutput Clone()
		{
			ResidueBiomassOutput clone = MemberwiseClone() as ResidueBiomassOutput;
			clone._physicalOutputs = new PeriodVector<MyValue>();
			if( _costCurve != null )
			{
				clone._costCurve = _costCurve.Clone() as PointSetCurve;
			}
			return clone;
		}

		public virtual void InitCalc( string regionName, string sectorName, int period )
		{
		}

		public virtual void PostCalc( string regionName, int period )
		{
		}

		/// <summary>
		/// Keeps the land allocator and the crop's name, so the crop's land can be read for the
		/// erosion control.
		/// </summary>
		public virtual void SendLandAllocator( ILandAllocator landAllocator, string name )
		{
			_landAllocator = landAllocator;
			_productName = name;
		}

		/// <summary>
		/// Example: crop 100, mass conversion 1, harvest index 0.5, so 100 residue; erosion control
		/// 2 on 10 land leaves 80; half of it harvested and mass-to-energy 0.5 give 20.
		/// </summary>
		double CalcPhysicalOutputInternal( double primaryOutput, string regionName, int period )
		{
			if( _harvestIndex <= 0 || _harvestIndex > 1 )
			{
				return 0;
			}
			double residueMass = primaryOutput * _massConversion * ( 1 / _harvestIndex - 1 );
			double landArea = _landAllocator == null ? 0 : _landAllocator.GetLandAllocation( _productName, period );
			double availableMass = Math.Max( residueMass - _erosionControl * landArea, 0 );
			return availableMass * GetFractionHarvested( regionName, period ) * _massToEnergy;
		}

		/// <summary>
		/// The curve at the residue's price, capped at the curve's largest fraction.
		/// </summary>
		double GetFractionHarvested( string regionName, int period )
		{
			double price = _marketplace.GetPrice( _name, GetMarketName( regionName ), period, true );
			return Math.Max( Math.Min( _costCurve.MaxY, _costCurve.GetY( price ) ), 0 );
		}

		public virtual void SetPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			_physicalOutputs[ period ] = CalcPhysicalOutputInternal( primaryOutput, regionName, period );
			_marketplace.AddToSupply( _name, GetMarketName( regionName ), _physicalOutputs[ period ], period, true );
		}

		public virtual List<Tuple<string, double>> CalcPhysicalOutput( double primaryOutput, string regionName, ICaptureComponent captureComponent, int period )
		{
			return new List<Tuple<string, double>>() { new Tuple<string, double>( _name, CalcPhysicalOutputInternal( primaryOutput, regionName, period ) ) };
		}

		public virtual double GetPhysicalOutput( int period )
		{
			return _physicalOutputs[ period ];
		}

		public virtual PeriodVector<MyValue> PhysicalOutputs { get { return _physicalOutputs; } }

		/// <summary>
		/// Revenue of the residue of one more unit of crop: the erosion control is tied to land,
		/// not to output, so it does not enter the marginal value.
		/// </summary>
		public virtual double GetValue( string regionName, ICaptureComponent captureComponent, int period )
		{
			if( _harvestIndex <= 0 || _harvestIndex > 1 )
			{
				return 0;
			}
			double price = _marketplace.GetPrice( _name, GetMarketName( regionName ), period, true );
			return price * _massConversion * ( 1 / _harvestIndex - 1 ) * GetFractionHarvested( regionName, period ) * _massToEnergy;
		}

		public virtual double GetEmissionsPerOutput( string ghgName, int period )
		{
			return 0;
		}

		public virtual double GetCurrencyOutput( int period )
		{
			return 0;
		}

		/// <summary>
		/// Only the harvest index is interpolated.
		/// </summary>
		public virtual void DoInterpolations( int year, int previousYear, int nextYear, IInterpolatable previousItem, IInterpolatable nextItem )
		{
			ResidueBiomassOutput prev = previousItem as ResidueBiomassOutput;
			ResidueBiomassOutput next = nextItem as ResidueBiomassOutput;
			_harvestIndex = Util.LinearInterpolateY( year, previousYear, nextYear, prev._harvestIndex, next._harvestIndex );
		}

		public virtual void Accept( IVisitor visitor, int period )
		{
			visitor.StartVisitOutput( this, period );
			visitor.EndVisitOutput( this, period );
		}

		public virtual string GetOutputUnits( string regionName )
		{
			return _marketplace.GetMarketInfo( _name, GetMarketName( regionName ), 0, true ).GetString( "output-unit", false );
		}

		public virtual void PresentDataTable( PeriodDataTable table, PeriodDataTable vintageTable, int period )
		{
			string title = GetType().Name + "[" + _name + "]";
			table.SetData( period, _harvestIndex, title, "<HarvestIndex" );
			vintageTable.AddRow( _physicalOutputs, title, "PhysicalOutput" );
		}

		string _name;
		string _marketName;
		string _productName;
		double _harvestIndex;
		double _erosionControl;
		double _massConversion = 1;
		double _massToEnergy = 1;
		PointSetCurve _costCurve;
		ILandAllocator _landAllocator;
		Marketplace _marketplace;
		PeriodVector<MyValue> _physicalOutputs = new PeriodVector<MyValue>();
	}
}
