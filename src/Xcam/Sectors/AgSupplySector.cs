/*
 * Declares an agricultural supply sector that reads its subsectors, calibration price, per-period
 * subsidy and market name from XML, then publishes them to the marketplace. CompleteInit warns
 * about a missing land allocator or market name, calls the base initialisation, and then writes
 * the subsidy for each period into that period's market info. SetMarket creates the market and
 * seeds its units and prices. It marks only periods after the first for solving. When a positive
 * calibration price is set, it records that price in every period's info. Supply drives each
 * subsector, and GetPrice reads the solved price back from the marketplace.
 */
using System;
using System.Xml;
using Common;
using Xcam.Utils;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Containers;
using Xcam.Markets;

namespace Xcam.Sectors
{
	//AgSupplySector
	// ! An ag production (tranformation) sector of a region's economy.
	public class AgSupplySector : SupplySector
	{
		/// <summary>
		/// A value of -1 means no calibration price; SetMarket acts only when the value is above
		/// zero, so a zero or negative value read from XML is treated the same way.
		/// </summary>
		double _calPrice = -1;

		/// <summary>
		/// Holds one subsidy per period, filled from "subsidy" nodes, and read by index in
		/// CompleteInit for periods 0 to MaxPeriod-1.
		/// </summary>
		PeriodVector<double> _subsidy = new PeriodVector<double>();

		string _marketName = string.Empty;
		/// XML Names
		public static string XmlNameStatic { get { return "AgSupplySector"; } }
		internal override string XmlName { get { return XmlNameStatic; } }

		public AgSupplySector(string regionName)
			: base(regionName)
		{
		}

		protected override bool ParseDerivedClassXml(XmlNode node)
		{
			if (node.Name == AgSupplySubsector.XmlNameStatic) {
				XmlHelper.ParseContainerNode<Subsector>(node, _subsectors,
					new AgSupplySubsector(_regionName, _name), "name");
			} else if (node.Name == "calPrice") {
				_calPrice = XmlHelper.GetValue<double>(node);
			} else if (node.Name == "subsidy") {
				XmlHelper.InsertValueIntoList<double>(node, _subsidy);
			} else if (node.Name == "market") {
				_marketName = XmlHelper.GetValue<string>(node);
			} else if (!base.ParseDerivedClassXml(node)) {
				// Reached only when neither this class nor the base recognises the node name.
				return false;
			}
			return true;
		}

		internal override void CompleteInit(Info regionInfo, LandAllocator landAllocator, Marketplace marketplace)
		{
			if (landAllocator == null) {
				Logger.DebugLog.Log(Logger.Level.Error, "LandAllocator not read in.");
			}

			if (String.IsNullOrEmpty(_marketName)) {
				String msg = string.Format("Market name for sector {0} was not set. Defaulting to regional market.", _name);
				Logger.DebugLog.Log(Logger.Level.Warning, msg);
			}
			base.CompleteInit(regionInfo, landAllocator, marketplace);

			//Set subsidy for each period.
			for (int per = 0; per < Modeltime.Instance.MaxPeriod; ++per) {
				// The key joins the region name and "subsidy" with no separator, so for region "R"
				// it becomes "Rsubsidy".
				marketplace.GetMarketInfo(_name, _regionName, per, true).SetDouble(_regionName + "subsidy", _subsidy[per]);
			}
		}

		internal override void Supply(GDP gdp, int period)
		{
			foreach (var subsector in _subsectors) {
		        // Every subsector receives the same fixed arguments, whatever the period.
		        subsector.SetOutput(1.0, 1.0, gdp, period);
			}
		}

		public override double GetPrice(GDP gdp, int period)
		{
			return _marketplace.GetPrice( _name, _regionName, period, true );
		}

		protected override void SetMarket(Marketplace marketplace)
		{
	        Modeltime modeltime = Modeltime.Instance;

	        // Units, prices, solve flags and calibration values are set only when CreateMarket
	        // returns true.
	        if (marketplace.CreateMarket( _regionName, _marketName, _name, MarketType.Normal)) {
				//! Initialize price in the marketplace.
				Info marketInfo = marketplace.GetMarketInfo( _name, _regionName, 0, true );
				marketInfo.SetString( "price-unit", _priceUnit );
		        marketInfo.SetString( "output-unit", _outputUnit );

		        marketplace.SetPriceVector( _name, _regionName, _prices );

				//! Set price to calibration period if there is one.
				if (_calPrice > 0) {
					// Runs after SetPriceVector, so the calibration price replaces the vector's
					// period-0 entry.
					marketplace.SetPrice( _name, _regionName, _calPrice, 0, true );
				}

				//! Don't solve before first period.
				for ( int per = 1; per < modeltime.MaxPeriod; per++ ) {
			        marketplace.SetMarketToSolve(_name, _regionName, per);
				}

				//Set calPrice in marketinfo for all future periods. This value will be used by the ag subsector to adjust market price.
				if(_calPrice > 0){
					// Unlike the solve loop, this loop includes period 0.
					for (int per = 0; per < modeltime.MaxPeriod; per++) {
						Info info = marketplace.GetMarketInfo( _name, _regionName, per, true );
						info.SetDouble( "calPrice", _calPrice );
						info.SetBool("fully-calibrated", true);
					}
				}
			}
		}

		public PeriodVector<double> Subsidy { get { return _subsidy; } }
		public double CalPrice { get { return _calPrice; } }
	}

}
