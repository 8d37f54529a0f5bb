/*
 * Supply sector whose fixed-output technologies are valued at another sector's price. CompleteInit
 * creates a trial-value market named after the sector with a "-fixed-output" suffix. It ties that
 * market by dependencies to the sector's own market and to the marginal revenue market, and
 * registers a CalcFixedOutputActivity for it. When the dependency finder runs that activity,
 * SetFixedDemandsToMarket sums the subsectors' fixed output at the marginal revenue price. It then
 * writes that sum to the new market as both demand and price.
 */
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    public class PassThroughSector : SupplySector
    {
        /// <summary>
        /// Name of the sector, and below it the market, whose price serves as marginal revenue. If
        /// left empty, CompleteInit defaults them to this sector and this region.
        /// </summary>
        string _marginalRevenueSector;
        string _marginalRevenueMarket;

        /// <summary>
        /// Fixed output most recently written to the fixed-output market.
        /// </summary>
        MyValue _lastCalcFixedOutput;

        public PassThroughSector( string regionName ) : base(regionName)
        {

        }
        public static string XmlNameStatic { get { return "pass-through-sector"; } }
        internal override string XmlName { get { return XmlNameStatic; } }

        protected override bool ParseDerivedClassXml( XmlNode node )
        {
            bool parsed = true;
            if( node.Name == "marginal-revenue-sector" )
            {
                _marginalRevenueSector = XmlHelper.GetValue<string>( node );
            }
            else if( node.Name == "marginal-revenue-market" )
            {
                _marginalRevenueMarket = XmlHelper.GetValue<string>( node );
            }
            else
            {
                parsed = false;
            }
            return parsed;
        }

        /*! Complete the initialization.
        * \param aRegionInfo Regional information.
        * \param aMarketplace The market place.
        * \param aLandAllocator The regional LandAllocator.
        */
        internal override void CompleteInit( Info regionInfo, LandAllocator landAllocator, Marketplace marketplace )
        {
            // The base call runs first; it sets _marketplace, which GetFixedOutput reads later.
            base.CompleteInit( regionInfo, landAllocator, marketplace );
            
            if( string.IsNullOrEmpty( _marginalRevenueSector ) )
            {
                Logger.Default.Log( Logger.Level.Warning, "No marginal revenue sector set for pass-through sector " + _name +
                                    " in " + _regionName + "." );
                // With neither element set, sector X in region R reads its marginal revenue from
                // market X in R, and the new market is X-fixed-output in R.
                _marginalRevenueSector = _name; // Sector's own price.
            }
            if( string.IsNullOrEmpty( _marginalRevenueMarket ) ) {
                _marginalRevenueMarket = _regionName; // Local market
            }

            // Build the fixed output market name
            string market = _name + "-fixed-output";

            // Add dependency for fixed-output on the price and that the sector's price should be good on the location's market
            MarketDependencyFinder depFinder = marketplace.DependencyFinder;
            depFinder.AddDependency( market, _regionName, _name, _regionName, true );

            // Add dependency for fixed-output should be equal to the marginal revenue sector's price.
            depFinder.AddDependency( market, _regionName, _marginalRevenueSector, _marginalRevenueMarket, true );

            // Links the fixed-output market to the activity, so the dependency finder calls
            // SetFixedDemandsToMarket when that market must be calculated.
            depFinder.ResolveActivityToDependency( _regionName, market, 
                                                     new CalcFixedOutputActivity( this ) );

            // Create the new market.
            marketplace.CreateMarket( _regionName, _regionName, market, MarketType.TrialValue );
            // Price and output units are both set to the sector's output unit, because this
            // market's price is set to a quantity.
            Info marketInfo = marketplace.GetMarketInfo( market, _regionName, 0, true );
            marketInfo.SetString( "price-unit", _outputUnit );
            marketInfo.SetString( "output-unit", _outputUnit );

            // The fixed output market is not solved.
            for( int period = 0; period < Modeltime.Instance.MaxPeriod; period++ )
            {
                // The market is marked unsolved in every period, so its value comes from
                // SetFixedDemandsToMarket rather than from solving.
                marketplace.UnsetMarketToSolve( market, _regionName, period );
            }
        }

        /// <summary>
        /// Replaces the base rule, which uses the sector's own price, with the price of the
        /// marginal revenue sector in the marginal revenue market.
        /// </summary>
        protected override double GetFixedOutput( int period )
        {
            double marginalRevenue = _marketplace.GetPrice( _marginalRevenueSector, 
                                                              _marginalRevenueMarket, period, true );
            double fixedOutput = 0;
            foreach( var subsector in _subsectors )
            {
                fixedOutput += subsector.GetFixedOutput( period, marginalRevenue );
            }
            return fixedOutput;
        }

        internal void SetFixedDemandsToMarket( int period )
        {
            _lastCalcFixedOutput = GetFixedOutput( period );

            // Set the final market output for this region's fixed-output market.
            string market = _name + "-fixed-output";
            // The same number is added to the market's demand for the period and then set as its
            // price.
            _marketplace.AddToDemand( market, _regionName, XmlName, _lastCalcFixedOutput, period );
            _marketplace.SetPrice( market, _regionName, _lastCalcFixedOutput, period );
        }
    }

    /// <summary>
    /// Handed to the dependency finder; it holds the sector and forwards each period's Calc to
    /// SetFixedDemandsToMarket.
    /// </summary>
    internal class CalcFixedOutputActivity : IActivity
    {
        PassThroughSector _sector;

        internal CalcFixedOutputActivity( PassThroughSector sector )
        {
            _sector = sector;
        }
        public string Description
        {
            get
            {
                // Gives a label such as "R X-fixed-output", which ToString also uses.
                return _sector.RegionName + " " + _sector.Name + "-fixed-output";
            }
        }

        // Calc the activity for the given period.
        public void Calc( int period )
        {
            _sector.SetFixedDemandsToMarket( period );
        }


        public override string ToString()
        {
            return "CalcFixedOutputActivity: " + Description;
        }
    }
}
