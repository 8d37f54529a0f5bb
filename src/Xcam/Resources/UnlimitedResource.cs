/*
 * Models a resource that supplies whatever is demanded at an input price path. CompleteInit sets
 * default units and variance, creates the market and stores the period prices, filling gaps by
 * interpolation. InitCalc then pushes each period's fixed price into the market, and CalcSupply
 * adds the gap between demand and supply so the two match. No production is stored; annual output
 * is read back from the market.
 */
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;
using IVisitor = Xcam.Utils.IVisitor;
using Util = Xcam.Utils.Util;

namespace Xcam.Resources
{
	class UnlimitedResource : Resource
	{
		/// <summary>
		/// Per-period prices copied from the input resource prices, with missing periods
		/// interpolated in CompleteInit.
		/// </summary>
		readonly PeriodVector<MyValue> _fixedPrices = new();
		MyValue _variance;
		/// <summary>
		/// The last amount added to market supply by CalcSupply. It is negative when supply was
		/// already above demand.
		/// </summary>
		MyValue _supplyWedge;

		public static new string XmlNameStatic => "unlimited-resource";

		public override string XmlName => XmlNameStatic;

		protected override bool ParseDerivedClassXml( XmlNode node )
		{
			if( node.Name == "variance" ) {
				_variance = (MyValue)XmlHelper.GetValue<double>( node );
			}
			else {
				return false;
			}

			return true;
		}

		internal override void CompleteInit( string regionName, Info regionInfo, Marketplace marketplace )
		{
			_marketplace = marketplace;

			// setup default values
			if( string.IsNullOrEmpty( _outputUnit ) ) {
				_outputUnit = "EJ";
			}

			if( string.IsNullOrEmpty( _priceUnit ) ) {
				_priceUnit = "1975$/GJ";
			}

			if( !_variance.IsInited ) {
				_variance = (MyValue)0.0;
			}

			// set up market
			SetMarket( regionName );

			// Copy resource price into fixed price space, if input. Otherwise fixed price value will be interpolated
			// at the end of this function.
			for( int p = 0; p < _resourcePrice.Length; p++ ) {
				_fixedPrices[p] = _resourcePrice[p];
			}

			SectorUtil.FillMissingPeriodVectorInterpolated( _fixedPrices );
		}

		void SetMarket( string regionName )
		{
			// always solved here
			_marketplace.CreateMarket( regionName, _market, _name, MarketType.Normal );
			// Units and variance are written on the market info for period 0.
			var marketInfo = _marketplace.GetMarketInfo( _name, regionName, 0, true );
			marketInfo.SetString( "price-unit", _priceUnit );
			marketInfo.SetString( "output-unit", _outputUnit );
			marketInfo.SetDouble( "resourceVariance", (double)_variance );
		}

		internal override void InitCalc( string regionName, int period )
		{
			var marketInfo = _marketplace.GetMarketInfo( _name, regionName, period, true );
			Util.Assert( marketInfo != null, "InitCalc", "D:\\Proejct_VS\\Main\\src\\XcamCore\\Resources\\UnlimitedResource.cs" );

			if( _variance.IsInited ) {
				marketInfo.SetDouble( "resourceVariance", (double)_variance );
			}

			// Only periods that have a price, given or interpolated, set the market price.
			if( _fixedPrices[period].IsInited ) {
				_marketplace.SetPrice( _name, regionName, (double)_fixedPrices[period], period, true );
			}
		}

		internal override void PostCalc( string regionName, int period )
		{
		}

		internal override void CalcSupply( string regionName, GDP gdp, int period ) // override
		{
			double demand = _marketplace.GetDemand( _name, regionName, period );
			double supply = _marketplace.GetSupply( _name, regionName, period );
			// With a demand of 12 and a supply of 9, 3 is added, so the market supply equals the
			// demand read at this call.
			_supplyWedge = (MyValue)( demand - supply );
			_marketplace.AddToSupply( _name, regionName, _supplyWedge, period, true );
		}

		/// <summary>
		/// Output is whatever the market currently shows as supply.
		/// </summary>
		public override double GetAnnualProd( string regionName, int period ) // override
		{
			return _marketplace.GetSupply( _name, regionName, period );
		}

		public override double GetPrice( int period ) // override
		{
			return (double)_fixedPrices[period];
		}

		/// <summary>
		/// No children are visited; only the start and end callbacks run.
		/// </summary>
		public override void Accept( IVisitor visitor, int period )
		{
			visitor.StartVisitResource( this, period );
			visitor.EndVisitResource( this, period );
		}
	}
}
