/*
 * Models a renewable sub-resource whose yearly output comes from a price-to-fraction supply curve
 * built from its grades, not from depletion. CompleteInit first runs the base setup and then drops
 * grades whose available values do not rise strictly. CumulSupply is left empty, so AnnualSupply
 * alone sets both annual and cumulative production for a period. It prices the grades against the
 * market price, interpolates an available fraction, scales it by the period's maximum annual
 * amount and a GDP elasticity factor, and then integrates production over time.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Utils;
using IVisitor = Xcam.Utils.IVisitor;
using Logger = Xcam.Utils.Logger;
using Modeltime = Xcam.Utils.Modeltime;
using Util = Xcam.Utils.Util;

namespace Xcam.Resources
{
	public class SubRenewableResource : SubResource
	{
		/// <summary>
		/// Per-period ceiling on annual output; AnnualSupply multiplies the interpolated grade
		/// fraction by this value.
		/// </summary>
		readonly PeriodVector<double> _maxAnnualSubResource = new();

		// A bunch of parameters
		protected double _maxSubResource;
		double _subResourceVariance;
		protected double _gdpSupplyElasticity;

		double _subResourceCapacityFactor;

		public SubRenewableResource()
		{
		}

		public static new string XmlNameStatic => "sub-renewable-resource";

		public override string XmlName => XmlNameStatic;

		/// <summary>
		/// Handles the renewable-only XML elements. Returning false hands the node back to the base
		/// parser, which reports it as unknown.
		/// </summary>
		protected override bool ParseDerivedClassXml( XmlNode node )
		{
			if( node.Name == "maxSubResource" ) {
				_maxSubResource = XmlHelper.GetValue<double>( node );
			}
			else if( node.Name == "subResourceVariance" ) {
				_subResourceVariance = XmlHelper.GetValue<double>( node );
			}
			else if( node.Name == "gdpSupplyElast" ) {
				_gdpSupplyElasticity = XmlHelper.GetValue<double>( node );
			}
			else {
				return false;
			}

			return true;
		}

		internal override void CompleteInit( string regionName,
											 string resourceName,
											 Info sectorInfo,
											 Marketplace marketplace )
		{
			base.CompleteInit( regionName, resourceName, sectorInfo, marketplace );

			// Check that grades only have increasing available values. Grades that don't are removed.
			double avail = 0;
			// Grades are gathered first and removed after the loop, so the index-based walk over
			// the list is never disturbed. Grades and _grades are the same list.
			var gradesToBeRemoved = new List<Grade>();

			for( int i = 0; i < Grades.Count; i++ ) {
				// The first grade is always kept. A later grade is dropped when it does not exceed
				// the last kept value. For availables 0, 0.4, 0.3, 0.6, the 0.3 grade is removed
				// and avail stays 0.4, so 0.6 is kept.
				if( ( i != 0 ) && ( Grades[i].Available <= avail ) ) {
					string text = string.Format( "Removing invalid grade {0} in subresource {1}.", i, _name );
					Logger.Default.Log( Logger.Level.Error, text );
					gradesToBeRemoved.Add( Grades[i] );
				}
				else {
					avail = Grades[i].Available;
				}
			}

			foreach( var grade in gradesToBeRemoved ) {
				_grades.Remove( grade );
			}

			// Warn if the first grade has a non-zero available value. Anything under this grade is ignored.
			if( _grades.Count > 0 && _grades[0].Available != 0 ) {
				Logger.Default.Log( Logger.Level.Warning,
									"Non-zero initial grade available is ignored in " + XmlNameStatic + " " + _name );
			}
		}

		internal override void CumulSupply( string regionName, string resourceName, double price, int period )
		{
			// For renewables there is no cumulative supply since the algorithm considers each
			// annual "slice".
		}

		internal override void AnnualSupply( string regionName,
											 string resourceName,
											 int period,
											 GDP gdp,
											 double price )
		{
			// Calculate the amount supplied at the designated price for the period.
			var currentTech = _technology.GetNewVintageTechnology( period );
			currentTech.CalcCost( regionName, resourceName, period );
			// A value of -1 marks that no grade cost reached the adjusted price, which sends the
			// code to the last-grade case below.
			double lastFractionAvail = -1;
			// The price adder is added to the market price and the technology's cost is taken off,
			// so grades are compared on net price.
			double priceForThisSubresource = price + _priceAdder[period] - currentTech.GetCost( period );

			for( int i = 0; i < _grades.Count; i++ ) {
				// Finds the first grade whose cost is at least the net price. If that is the first
				// grade, the fraction is 0.
				if( priceForThisSubresource <= _grades[i].GetCost( period ) ) {
					if( i == 0 ) {
						lastFractionAvail = 0.0;
						break;
					}

					double grade1LowerPrice = _grades[i - 1].GetCost( period );
					double grade1LowerPriceAvailable = _grades[i - 1].Available;
					double grade1UpperPrice = _grades[i].GetCost( period );
					Util.Assert( grade1UpperPrice > grade1LowerPrice,
								 "SubRenewableResource.AnnualSupply",
								 "D:\\Proejct_VS\\Main\\src\\XcamCore\\Resources\\SubRenewableResource.cs" );
					// Interpolates linearly between two neighbouring grades. With costs 1 and 3,
					// availables 0 and 0.5, and a net price of 2, the cost fraction is
					// (2-1)/(3-1)=0.5 and the result is 0+0.5*0.5=0.25.
					double fracCostDifferental = ( priceForThisSubresource - grade1LowerPrice ) /
						( grade1UpperPrice - grade1LowerPrice );
					lastFractionAvail = grade1LowerPriceAvailable + fracCostDifferental
						* ( _grades[i].Available - grade1LowerPriceAvailable );
					break;
				}
			}

			// If the amount is greater than the last grade then set it to the last grade
			if( lastFractionAvail == -1.0 ) {
				lastFractionAvail = _grades[_grades.Count - 1].Available;
			}

			// Adjust for GDP supply elasticity
			double gdpRatio = gdp.GetApproxGDP( period ) / gdp.GetApproxGDP( 0 );
			// Output is scaled by (GDP now / GDP in period 0) raised to the elasticity. A ratio of
			// 2 with an elasticity of 0.5 gives about 1.414.
			double gdpAdjustment = Math.Pow( gdpRatio, _gdpSupplyElasticity );

			// Set the annual production
			_annualProd[period] = lastFractionAvail * _maxAnnualSubResource[period] * gdpAdjustment;

			// Produce
			currentTech.Production( regionName, resourceName, _annualProd[period], 1.0, 0.0, gdp, period );

			// Figure out the cumulative
			if( period == 0 ) {
				_cumulProd[period] = 0;
			}
			else {
				// Trapezoid rule. Annual outputs of 10 and 20 over a 5-year step add
				// (10+20)/2*5=75 to the previous cumulative.
				_cumulProd[period] = ( _annualProd[period] + _annualProd[period - 1] ) / 2.0
										 * Modeltime.Instance.GetTimeStep( period ) + _cumulProd[period - 1];
			}
		}

		public override double Variance => _subResourceVariance;

		public virtual double GetMaxAnnualSubResource( int period )
		{
			return _maxAnnualSubResource[period];
		}

		/// <summary>
		/// Returns the first grade's cost, ignoring past production. With no grades it returns a
		/// large number.
		/// </summary>
		internal override double GetLowestPrice( int period )
		{
			double lowestPrice = 0.0;

			if( _grades.Count > 0 ) {
				lowestPrice = _grades[0].GetCost( period );
			}
			else {
				lowestPrice = Util.LargeNumber;
			}

			return lowestPrice;
		}

		/// <summary>
		/// Uses the renewable-specific visitor callbacks. Grades are visited before the technology.
		/// </summary>
		public override void Accept( IVisitor visitor, int period )
		{
			visitor.StartVisitSubRenewableResource( this, period );

			for( int i = 0; i < _grades.Count; i++ ) {
				_grades[i].Accept( visitor, period );
			}

			_technology.Accept( visitor, period );

			visitor.EndVisitSubRenewableResource( this, period );
		}

		public double GDPSupplyElasticity => _gdpSupplyElasticity;
	}
}
