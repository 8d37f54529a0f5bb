/*
 * Models a depletable sub-resource as a list of grades, each with a cost and an available
 * quantity. These form a supply curve that links price to cumulative production. ParseXml loads
 * the grades, period values and one technology container, then CompleteInit builds the info, the
 * starting availability, the grade and technology setup, and fills technical change forward. Each
 * period, InitCalc sets grade costs from compounded technical change. CumulSupply turns price into
 * cumulative production, and AnnualSupply reads that value, so CumulSupply must run first.
 * PostCalc then recomputes the remaining availability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;
using IVisitor = Xcam.Utils.IVisitor;
using Logger = Xcam.Utils.Logger;
using Modeltime = Xcam.Utils.Modeltime;
using Util = Xcam.Utils.Util;

namespace Xcam.Resources
{
#pragma warning disable MA0048 // File name must match type name
	public class SubResource : IParsable, INamed, IVisitable
#pragma warning restore MA0048 // File name must match type name
	{
		protected string _name;
		Info _subresourceInfo;

		PeriodVector<double> _available = new();
		protected PeriodVector<double> _annualProd = new();
		protected PeriodVector<double> _cumulProd = new();
		/// <summary>
		/// Compounded cost multiplier from technical change. Period 0 keeps its default of 1.0.
		/// </summary>
		protected PeriodVector<double> _cumulativeTechChange = new( 1.0 );
		PeriodVector<double> _effectivePrice = new( -1.0 );
		PeriodVector<double> _calProduction = new( -1.0 );
		protected PeriodVector<MyValue> _techChange = new();
		protected PeriodVector<MyValue> _priceAdder = new();
		protected List<Grade> _grades = new();
		protected ITechnologyContainer _technology;
		public SubResource()
		{
		}

		public static string XmlNameStatic => "subresource";

		public virtual string XmlName => XmlNameStatic;
		public string Name => _name;

		/// <summary>
		/// Dispatches child elements by name. Names the base does not know go to
		/// ParseDerivedClassXml, and only if that returns false is the node reported as unknown.
		/// </summary>
		public virtual void ParseXml( XmlNode aNode )
		{
			_name = XmlHelper.GetAttr<string>( aNode, "name" );

			foreach( XmlNode node in aNode.ChildNodes ) {
				if( node.Name == ( Grade.XmlNameStatic ) ) {
					XmlHelper.ParseContainerNode<Grade, Grade>( node, _grades, "name" );
				}
				else if( node.Name == "annualprod" ) {
					XmlHelper.InsertValueIntoList<double>( node, _annualProd );
				}
				else if( node.Name == "techChange" ) {
					XmlHelper.InsertValueIntoList( node, _techChange );
				}
				else if( node.Name == "cal-production" ) {
					XmlHelper.InsertValueIntoList<double>( node, _calProduction );
				}
				else if( node.Name == "price-adder" ) {
					XmlHelper.InsertValueIntoList( node, _priceAdder );
				}
				else if( TechnologyContainer.HasTechnologyType( node.Name ) ) {
					XmlHelper.ParseSingleNode( node, ref _technology, new TechnologyContainer(), "name" );
				}
				else if( ParseDerivedClassXml( node ) ) {
					// done
				}
				else {
					XmlHelper.ProcessUnknownNode( this, node.Name );
				}
			}
		}

		protected virtual bool ParseDerivedClassXml( XmlNode node )
		{
			return false;
		}

		internal virtual void CompleteInit( string regionName,
											string resourceName,
											Info resourceInfo,
											Marketplace marketplace )
		{
			_subresourceInfo = new Info( resourceInfo, _name );

			// Update the available
			UpdateAvailable( 0 );

			foreach( var grade in _grades ) {
				grade.CompleteInit( _subresourceInfo );
			}

			if( _technology == null ) {
				Logger.Default.Log( Logger.Level.Severe,
									"Missing technology in " + XmlName + ": " + regionName + ", " + resourceName
										+ ", " + _name );
			}
			else {
				_technology.CompleteInit( regionName, resourceName, _name, resourceInfo, null, marketplace );
			}

			// Fill the technical change from last calibration until end with zeros
			int final = Modeltime.Instance.FinalCalibrationPeriod;

			// The final calibration period gets 0 technical change unless input supplied it.
			if( !_techChange[final].IsInited ) {
				_techChange[final] = (MyValue)0.0;
			}

			int lastPeriod = Modeltime.Instance.MaxPeriod;

			// Walks backward from the second-to-last period, so a set value fills the unset
			// periods before it. With MaxPeriod 10, final period 3 and only period 7 set to 0.01,
			// periods 9 and 8 get 0 and periods 6 to 4 get 0.01.
			for( int period = lastPeriod - 1; period > final; period-- ) {
				if( !_techChange[period].IsInited ) {
					if( period < ( lastPeriod - 1 ) ) {
						_techChange[period] = _techChange[period + 1];
					}
					else {
						_techChange[period] = (MyValue)0.0;
					}
				}
			}
		}

		/// <summary>
		/// Total availability is the plain sum of every grade's Available.
		/// </summary>
		void UpdateAvailable( int period )
		{
			_available[period] = 0;

			foreach( var grade in _grades ) {
				_available[period] += grade.Available;
			}
		}

		internal virtual void InitCalc( string regionName,
										string resourceName,
										Info resourceInfo,
										int period,
										Marketplace marketplace )
		{
			foreach( var grade in _grades ) {
				grade.InitCalc( regionName, resourceName, period );
			}

			var resMarketInfo = marketplace.GetMarketInfo( resourceName, regionName, period, false );
			// The market's CO2coefficient is set to 0 while the technology initialises and then
			// put back. With no market info, 0 is saved and both set calls are skipped.
			double original_CO2coef = resMarketInfo?.GetDouble( "CO2coefficient", false ) ?? 0;
			resMarketInfo?.SetDouble( "CO2coefficient", 0 );
			_technology.InitCalc( regionName, resourceName, resourceInfo, null, period );
			resMarketInfo?.SetDouble( "CO2coefficient", original_CO2coef );

			// Calc the grade costs
			foreach( var grade in _grades ) {
				// First update the cumulativeTechChange for this period
				if( period > 0 ) {
					// Compounds the previous multiplier by (1+rate)^timestep. For example,
					// 1.0*(1.01)^5 is about 1.051. The value is the same on every grade iteration
					// because it depends only on the prior period.
					_cumulativeTechChange[period] =
						_cumulativeTechChange[period - 1]
							 * Math.Pow( 1.0 + _techChange[period],
										 Modeltime.Instance.GetTimeStep( period ) );
				}

				// Calculate the grade cost this period
				grade.CalcCost( _cumulativeTechChange[period], period );
			}

			int finalCalibrationPeriod = Modeltime.Instance.FinalCalibrationPeriod;

			// Missing price adders are interpolated once, in the first period after calibration.
			if( period == ( finalCalibrationPeriod + 1 ) ) {
				SectorUtil.FillMissingPeriodVectorInterpolated( _priceAdder );
			}

			// A calibrated production value above 0 in a calibration period marks the market as
			// fully calibrated.
			if( ( period <= finalCalibrationPeriod ) && ( _calProduction[period] > 0.0 ) ) {
				marketplace.GetMarketInfo( resourceName, regionName, period, true )
							.SetBool( "fully-calibrated", true );
			}
		}

		internal PeriodVector<double> CalProduction => _calProduction;

		internal PeriodVector<double> CumulProd => _cumulProd;

		internal PeriodVector<MyValue> PriceAdder => _priceAdder;

		public List<Grade> Grades => _grades;

		internal double GetAnnualProd( int period )
		{
			return _annualProd[period];
		}

		internal double GetAvailable( int period )
		{
			return _available[period];
		}

		internal virtual void CumulSupply( string regionName, string resourceName, double price, int period )
		{
			var currentTech = _technology.GetNewVintageTechnology( period );
			currentTech.CalcCost( regionName, resourceName, period );
			// Stored so that it can be read later through EffectivePrices.
			_effectivePrice[period] = price + _priceAdder[period];

			// Previous cumulative production. It is also the floor for this period's result.
			double prod = period != 0 ? _cumulProd[period - 1] : 0;

			// Is the price less than the lowest grade? If so, then there's no cumulative to add
			if( _effectivePrice[period] <= _grades[0].GetCost( period ) ) {
				_cumulProd[period] = prod;
			}

			// The price falls inside the curve, so production is summed up to the grade below the
			// price and then part of that grade is taken back. The loop below stops because the
			// price is no higher than the last grade's cost.
			if( ( _effectivePrice[period] > _grades[0].GetCost( period ) )
					&& ( _effectivePrice[period] <= _grades[_grades.Count - 1].GetCost( period ) ) ) {
				_cumulProd[period] = 0;
				int lowGradeIndex = 0;
				int highGradeIndex = 0;
				int i = 0;

				while( _grades[i].GetCost( period ) < _effectivePrice[period] ) {
					lowGradeIndex = i;
					i++;
					highGradeIndex = i;
				}

				for( i = 0; i <= lowGradeIndex; i++ ) {
					_cumulProd[period] += _grades[i].Available;
				}

				// Example: costs 1, 2, 4 and availables 10, 20, 30 at a price of 3. The sum is
				// 10+20=30, the fraction is 20/(4-2)=10, and 10*(4-3)=10 is subtracted, giving 20.
				double fractionOfAvailable = _grades[lowGradeIndex].Available
					/ ( _grades[highGradeIndex].GetCost( period ) - _grades[lowGradeIndex].GetCost( period ) );
				_cumulProd[period] -= fractionOfAvailable * ( _grades[highGradeIndex].GetCost( period )
					- _effectivePrice[period] );
			}

			if( _effectivePrice[period] > _grades[_grades.Count - 1].GetCost( period ) ) {
				_cumulProd[period] = 0;

				for( int i = 0; i < _grades.Count; i++ ) {
					_cumulProd[period] += _grades[i].Available;
				}
			}

			// Cumulative production never goes below the previous period's value, so a price drop
			// cannot undo past extraction.
			_cumulProd[period] = Math.Max( _cumulProd[period], prod );
		}

		internal double GetCumulProd( int period )
		{
			return _cumulProd[period];
		}

		internal virtual void PostCalc( string regionName, string resourceName, int period )
		{
			// Recomputes availability as total grade quantity minus production up to the previous
			// period, floored at 0. This replaces the value that AnnualSupply wrote.
			UpdateAvailable( period );

			if( period > 0 ) {
				_available[period] -= _cumulProd[period - 1];
				_available[period] = Math.Max( _available[period], 0 );
			}

			for( int i = 0; i < _grades.Count; i++ ) {
				_grades[i].PostCalc( regionName, resourceName, period );
			}

			_technology.PostCalc( regionName, period );
		}

		public virtual void Accept( IVisitor visitor, int period )
		{
			visitor.StartVisitSubResource( this, period );

			for( int i = 0; i < _grades.Count; i++ ) {
				_grades[i].Accept( visitor, period );
			}

			_technology.Accept( visitor, period );

			visitor.EndVisitSubResource( this, period );
		}

		public virtual double Variance => 0;

		public virtual double AverageCapacityFactor => 0;

		internal virtual void AnnualSupply( string regionName,
											string resourceName,
											int period,
											GDP gdp,
											double price )
		{
			var modeltime = Modeltime.Instance;

			// Period 0 is left unchanged. Later periods turn the rise in cumulative production
			// into a yearly rate by dividing by the timestep.
			if( period >= 1 ) {
				_annualProd[period] = ( _cumulProd[period] - _cumulProd[period - 1] ) / modeltime.GetTimeStep( period );

				if( _annualProd[period] <= 0 ) // use <= for floating point compare
				{
					// A non-positive change is treated as no production, and cumulative is pulled
					// back to the previous value.
					_cumulProd[period] = _cumulProd[period - 1];
					_annualProd[period] = 0;
				}

				// Produce
				_technology.GetNewVintageTechnology( period )
							.Production( regionName, resourceName, _annualProd[period], 1.0, 0.0, gdp, period );

				// Availability falls by the amount produced over the step and is floored at 0.
				_available[period] = _available[period - 1] - _annualProd[period] * modeltime.GetTimeStep( period );
				_available[period] = Math.Max( _available[period], 0 );
			}
		}

		internal virtual SubResource Clone()
		{
			// MemberwiseClone copies every field shallowly. The period vectors and grades are then
			// copied one by one, while the technology container and info stay shared with the
			// original.
			var clone = MemberwiseClone() as SubResource;
			clone._available = _available.Clone();

			clone._annualProd = _annualProd.Clone();

			clone._cumulProd = _cumulProd.Clone();

			clone._cumulativeTechChange = _cumulativeTechChange.Clone();

			clone._effectivePrice = _effectivePrice.Clone();

			clone._calProduction = _calProduction.Clone();

			clone._techChange = _techChange.Clone();

			clone._priceAdder = _priceAdder.Clone();

			clone._grades = new List<Grade>();

			foreach( var grade in _grades ) {
				clone._grades.Add( grade.Clone() );
			}

			return clone;
		}

		internal virtual double GetHighestPrice( int period )
		{
			if( _grades.Count > 0 ) {
				// The top of the curve with the price adder taken off. With no grades it returns a
				// very low number.
				return _grades[_grades.Count - 1].GetCost( period ) - _priceAdder[period];
			}

			return -Util.LargeNumber;
		}

		internal virtual double GetLowestPrice( int period )
		{
			if( _grades.Count == 0 ) {
				return Util.LargeNumber;
			}

			// Leftover cumulative production that still has to be placed on the curve, grade by
			// grade.
			double prod = period != 0 ? _cumulProd[period - 1] : 0;

			var i = 0;
			double gradeSupply = 0;

			// Subtracts each grade's quantity until reaching a positive grade that covers the
			// remainder.
			for( ; i < _grades.Count; i++ ) {
				gradeSupply = _grades[i].Available;

				if( ( gradeSupply > 0 ) && ( gradeSupply >= prod ) ) {
					break;
				}

				prod -= gradeSupply;
			}

			// check if we're at the last grade
			if( i >= ( _grades.Count - 1 ) ) {
				// should be the highest price
				return 0.95 * _grades[_grades.Count - 1].GetCost( period );
			}

			// find the price
			double lowerGradeCost = _grades[i].GetCost( period );
			double gradeCostSpan = _grades[i + 1].GetCost( period ) - lowerGradeCost;
			// Interpolates within the grade. With costs 1, 2, 4, availables 10, 20, 30 and a
			// previous cumulative of 15, the walk stops at the second grade with 5 left, giving
			// 2+2*5/20=2.5 before the adder is taken off.
			double price = lowerGradeCost + gradeCostSpan * prod / gradeSupply;
			return price - _priceAdder[period];
		}

		public override string ToString()
		{
			return $"{this.GetType().Name}: {_name}";
		}

		public PeriodVector<double> CumulProds => _cumulProd;

		public PeriodVector<double> EffectivePrices => _effectivePrice;

		public PeriodVector<MyValue> PriceAdders => _priceAdder;

		public PeriodVector<double> CalProductions => _calProduction;

		public PeriodVector<MyValue> TechChanges => _techChange;

		public PeriodVector<double> CumulTechChanges => _cumulativeTechChange;

		public PeriodVector<double> SeveranceTaxes => _cumulativeTechChange;
	}
}
