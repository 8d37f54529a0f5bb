using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Markets;
using Common;
using Xcam.Reporting;
using Xcam.Technologies;
using Xcam.Utils;
using System;
using System.Linq;
using static System.Math;

namespace Xcam.Sectors {
	/// <summary>
	/// Implementation of supply sector of physical commodities.
	/// </summary>
	public class SupplySector : Sector {
		public static string XmlNameStatic { get { return "supplysector"; } }
		internal override string XmlName { get { return XmlNameStatic; } }

		/// <summary>
		/// 0.001 is the default trial supply; SetMarket treats exactly this value as "not given"
		/// and sends no trial demand for it.
		/// </summary>
		private PeriodVector<double> _priceTrialSupplyMarket = new PeriodVector<double>( 0.001 );
		private PeriodVector<double> _fixedOutput = new PeriodVector<double>();
		private PeriodVector<double> _newInvestment = new PeriodVector<double>();

		public PeriodVector<double> FixedOutput { get { return _fixedOutput; } }
		public PeriodVector<double> NewInvestment { get { return _newInvestment; } }

		#region Supply Sector Functions

		/// <summary>
		/// Creates new instance.
		/// </summary>
		/// <param name="regionName">Name of parent <see cref="Region"/>.</param>
		public SupplySector( string regionName )
				: base( regionName ) {
		}

		/// <summary>
		/// Parses any input variables specific to derived classes
		/// </summary>
		/// <param name="node">Parent node</param>
		/// <returns>True if current node is parsed</returns>
		protected override bool ParseDerivedClassXml( System.Xml.XmlNode node ) {
			if (node.Name == "price-trial-supply") {
				XmlHelper.InsertValueIntoList( node, _priceTrialSupplyMarket );
			} else {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Called on Start pass after all objects created to do any
		/// intialization dependent on other objects in region.
		/// </summary>
		/// <remarks>
		/// Must be called before any time step <see cref="Sector.InitCalc(NationalAccount, Demographic, int)"/> >
		/// is called and after all parsing is completed and regional CompleteInit are done.
		/// </remarks>
		/// 覆盖方法，只在开始执行一次
		/// 如果没有单位信息，将辅助字符串变量都初始化为默认值
		/// 调用基类方法、设置市场
		internal override void CompleteInit( Info regionInfo, Xcam.LandAllocators.LandAllocator landAllocator, Marketplace marketplace ) {
			//If units are empty, set them to their defaults
			if (string.IsNullOrEmpty( _outputUnit )) {
				_outputUnit = "EJ";
			}
			if (string.IsNullOrEmpty( _inputUnit )) {
				_inputUnit = "EJ";
			}
			if (string.IsNullOrEmpty( _priceUnit )) {
				_priceUnit = "75$/GJ";
			}

			base.CompleteInit( regionInfo, landAllocator, marketplace );

			SetMarket( marketplace );
		}
		protected virtual void SetMarket( Marketplace marketplace ) {
			//will be false if the market has already been initialized in another region, i.e. it is an inter-regional market
			if (marketplace.CreateMarket( _regionName, _regionName, _name, MarketType.Normal )) {
				// Set the price from the global price if no regional prices were specified.
				marketplace.SetPriceVector( _name, _regionName, _prices );
				Info info = marketplace.GetMarketInfo( _name, _regionName, 0, true );
				info.SetString( "price-unit", _priceUnit );
				info.SetString( "output-unit", _outputUnit );
			}

			// Set the initial trial demand for the market
			for (int i = 1; i < Modeltime.Instance.MaxPeriod; ++i) {
				if (_priceTrialSupplyMarket[ i ] != 0.001) {
					marketplace.GetMarketInfo( _name, _regionName, i, true )
						.SetDouble( "initial-trial-demand", _priceTrialSupplyMarket[ i ] );
				}
			}
		}

		/// <summary>
		/// Called in each time step (but can't be combined with any other useful pass)
		/// to initialize any needed variables before calculation.  Unlike other shares,
		/// Share weights are not updated here.
		/// </summary>
		/// <param name="nationalAccount"></param>
		/// <param name="demographic">Demographic data</param>
		/// <param name="period">Model period.</param>
		/// <remarks>
		/// Unlike other shares share weights aren't updated.
		/// </remarks>
		// Note: doesn't update the share weights
		//调用基类的时间步初始化函数
		internal override void InitCalc( NationalAccount nationalAccount,
					Demographic demographic,
					int period ) {
			base.InitCalc( nationalAccount, demographic, period );
		}

		/// <summary>
		/// Called for all periods, but final as needed within, e.g., to solve supply-demand fixpoint
		/// </summary>
		/// <param name="period">Model period.</param>
		/// <remarks>如果市场为分割市场，则将市场需求保存为试算供给</remarks>
		internal override void PostCalc( int period ) {
			base.PostCalc( period );

			// save demand of a split market as trial supply
			Info info = _marketplace.GetMarketInfo( _name, _regionName, period, true );
			// For split markets the solved demand of this period becomes the next trial supply
			// value, from period 1 onward.
			if (period > 0 && info.GetBool( "has-split-market", false )) {
				_priceTrialSupplyMarket[ period ] =
						_marketplace.GetDemand( _name, _regionName, period );
			}
		}
		/// <summary>
		/// Last supply calc before marketplace sets market to solved
		/// </summary>
		/// <param name="period"></param>
		internal override void CalcFinalSupplyPrice(GDP geopoliticalGDP, int period) {
			// Costs must be computed before GetPrice reads them.
			CalcCosts(period);  // Cost of supplying this good to market.

			double finalSupplyPrice = GetPrice(geopoliticalGDP, period);  // Calculates costs for vintage technologies that will operate in this period.

			_marketplace.SetPrice(_name, _regionName, finalSupplyPrice, period, true);
		}

		internal override void Supply( GDP gdp, int period ) {
			// this is the supply sector demand, the quantity of output units (not energy or cost)
			// needed for the supply sector served by whatever marketinfo storage model exists.
			double marketDemand = Max(_marketplace.GetDemand(_name, _regionName, period), 0.0);

			// Calculate output from fixed output technologies and subtract it from
			// the demand. We will distribute out the rest of the demand below.
			double fixedOutput = GetFixedOutput(period);
			_fixedOutput[period] = fixedOutput;
			// cache generateDemandGraph
			if (fixedOutput > 0 && Common.XcamConfig.Instance.GetBool("generate-demand-graph", false)) {
				DemandNode node = DemandGraph.GetGraph(_regionName, period).GetNode(_name);
				if(node != null) {
					// assign fixedOutput node specific fixedOutput value
					node.FixedOutput = fixedOutput;
				}
			}

			// The scale factor is computed from the full demand and the full fixed output, before
			// the subtraction below.
			double outputFraction = SectorUtil.CalcFixedOutputScaleFactor( marketDemand, fixedOutput );

			// don't let demand go negative.
			double deltaDemand = Max(marketDemand - fixedOutput, 0.0);

			// now calculate new investment variable.
			_newInvestment[period] = marketDemand - fixedOutput;

			double[] subsectorShares = CalcSubsectorShares(gdp, period);

			// Now pass outputs to the subsectors.
			for (int i = 0; i < _subsectors.Count; i++) {
				// Each subsector gets only its share of the demand left after fixed output; the
				// scale factor adjusts fixed-output technologies.
				_subsectors[i].SetOutput(subsectorShares[i] * deltaDemand, outputFraction, gdp, period);
			}

			if (Configuration.Instance.GetBool("debugChecking", false)) {
				// Check for bad output, returned demand does not match actual output
				// within reasonable numeric accuracy.
				double actualOutput = GetOutput(period);
				double realFixedOutput = GetFixedOutput(period);
				// A demand of exactly 1.0 is skipped in this check, along with period 0.
				if (period > 0 && Abs(actualOutput - marketDemand) > 1.0e-2 && marketDemand != 1.0) {
					string s = string.Format(
						"{0} Market {1} demand and derived supply are not equal by: {2} : S: {3} D: {4} Fixed-Supply: {5}",
						_regionName, _name, Abs(actualOutput - marketDemand), actualOutput, marketDemand,
						realFixedOutput);
					Xcam.Utils.Logger.Default.Log(Xcam.Utils.Logger.Level.Debug, s);
				}
			}
		}

		private double GetEnergyInput( int period ) {
			double energyInput = 0;
			foreach (Subsector subsector in _subsectors) {
				energyInput += subsector.GetEnergyInput( period );
			}
			return energyInput;
		}

		public override double GetOutput( int period ) {
			double output = 0;
			foreach (Subsector subsector in _subsectors) {
				double subsectorOutput = subsector.GetOutput( period );
				// Invalid subsector outputs are logged and left out of the total instead of
				// turning it into NaN.
				if (!Util.IsValidNumber( subsectorOutput )) {
					string msg = string.Format( "Output for subsector {0} in Sector {1} in region {2} is not valid.",
						subsector.Name, _name, _regionName );
					Xcam.Utils.Logger.Default.Log( Xcam.Utils.Logger.Level.Error, msg );
				} else {
					output += subsectorOutput;
				}
			}
			return output;
		}

		public override Sector Clone() {
			SupplySector clonedSector = base.Clone() as SupplySector;
			// base.Clone does not copy this vector, so it is copied here to keep the clone's trial
			// supply separate.
			clonedSector._priceTrialSupplyMarket = _priceTrialSupplyMarket.Clone();
			return clonedSector;
		}

		#endregion
	}
}
