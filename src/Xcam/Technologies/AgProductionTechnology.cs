using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Utils;
using Common;
using Xcam.Markets;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Sectors;
using Xcam.Demographics;

namespace Xcam.Technologies
{
	/// <summary>
	/// Class representing the technologies used in Ag subsectors. Unlike conventional tehcnologies,
	/// the output of an agricultural technology is not a single quantity. The technology has a share
	/// in production of more than one product (see the AgProduct class for more explanation). For
	/// example, rice can be produced using two technologies, a traditional rice technology and a high-
	/// tech rice technology, in the Asia region. In this case we want to create one rice product that
	/// is produced by both technologies. Similarly, the low-tech cultivated-land technology can
	/// produce both rice, wheat, etc.
	/// </summary>
	public class AgProductionTechnology : Technology
	{
		/// <summary>
		/// Units as noted: cost is $/gridcell and yield is GJ/km2. CalcProfitRate scales yield by
		/// 1e9 to get $/km2.
		/// </summary>
		private double _nonLandVariableCost;        // $/gridcell
		private double _nonLandCostTechChange;
		private double _yield;                          // gigajoules/square kilometer
		private double _agProdChange;
        /// <summary>
        /// Defaults to 1. CompleteInit resets negative values to 1.
        /// </summary>
        private double _harvestsPerYear = 1;
		// General LandAllocator
		protected ILandAllocator _landAllocator;
		protected LandAllocatorItem _productLeaf;
		
        public AgProductionTechnology(string name, int year)
            : base(name, year) {
        }

        public static string XmlNameStatic
        {
            get
            {
                return XmlString.AgProductionTechnology;
            }
        }

        public override string XmlName
        {
            get
            {
                return XmlNameStatic;
            }
        }

        protected override bool ParseDerivedClassXml( System.Xml.XmlNode node ) {
            if ( node.Name == "nonLandVariableCost" ) {
				_nonLandVariableCost = XmlHelper.GetValue<double>( node );
			}
			else if ( node.Name == "nonLandCostTechChange" ) {
				_nonLandCostTechChange = XmlHelper.GetValue<double>( node );
			}
			else if ( node.Name == "yield" ) {
				_yield = XmlHelper.GetValue<double>( node );
			}
			else if ( node.Name == "agProdChange" ) {
				_agProdChange = XmlHelper.GetValue<double>( node );
			}
            else if (node.Name == "harvests-per-year") {
                _harvestsPerYear = XmlHelper.GetValue<double>(node);
            }
            else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Implements ITechnology.Clone.
        /// </summary>
        public override ITechnology Clone()
        {
            // The clone drops its land links and yield. CompleteInit must run on it to reconnect
            // the leaf and recompute the calibrated yield.
            AgProductionTechnology retval = base.Clone() as AgProductionTechnology;
            retval._landAllocator = null;
            retval._productLeaf = null;
            retval._yield = 0;
            return retval;
        }

		/// <summary>
		/// Interpolates this technology's values from the neighbouring technologies.
		/// </summary>
		/// <param name="prevTech">The previous tech along the timeline.</param>
		/// <param name="nextTech">The next tech along the timeline.</param>
		public override void DoInterpolation( Technology prevTech, Technology nextTech ) {
			base.DoInterpolation( prevTech, nextTech );

			AgProductionTechnology techPrev = prevTech as AgProductionTechnology;
			AgProductionTechnology techNext = nextTech as AgProductionTechnology;

			// Tech-change rates are copied from the next technology rather than interpolated. Only
			// the cost is interpolated by year.
			_agProdChange = techNext._agProdChange;
			_nonLandCostTechChange = techNext._nonLandCostTechChange;
			// Both neighbours are cast without a null check, so they must be
			// AgProductionTechnology instances.
			_nonLandVariableCost = Util.LinearInterpolateY( _year, techPrev.Year, techNext.Year, techPrev._nonLandVariableCost, techNext._nonLandVariableCost );
		}

		/// <summary>
		/// Complete the initialization.
		/// </summary>
		/// <param name="regionName">The name of the containing region.</param>
		/// <param name="sectorName">The name of the containing sector.</param>
		/// <param name="subsectorName">The name of the containing subsector.</param>
		/// <param name="subsectorInfo">The subsector info object.</param>
		/// <param name="landAllocator">The SingleLandAllocator for this technology/product.</param>
		/// <param name="marketplace">The marketplace info object.</param>
		public override void CompleteInit( string regionName, string sectorName, string subsectorName,
			Info subsectorInfo, LandAllocator landAllocator, Marketplace marketplace ) {

			_landAllocator = landAllocator;
			// The leaf is found by technology name. Later code dereferences it, so a leaf with
			// this name must exist.
			_productLeaf = landAllocator.FindProductLeaf( _name );

			foreach ( IOutput output in _outputs ) {
				output.SendLandAllocator( landAllocator, _name );
			}

			// Base initialization runs after the outputs receive the land allocator, and before
			// the calibration checks that follow.
			base.CompleteInit( regionName, sectorName, subsectorName, subsectorInfo, landAllocator, marketplace );
    
            // Technical change in yield is dropped for calibrated periods so that the calibrated
            // yield is kept as read.
            if (_agProdChange > 0 && _calValue != null) {
                string initMessage = string.Format("Ag technologies may not have technical change in a calibration period. {0} {1}", regionName, _name);
				Logger.Default.Log( Logger.Level.Warning, initMessage );
				_agProdChange = 0;
			}
            if (_harvestsPerYear < 0) {
                string initMessage = string.Format("Invalid value of harvests-per-year. Reset to 1. {0} {1}", regionName, _name);
                Logger.Default.Log(Logger.Level.Warning, initMessage);
                _harvestsPerYear = 1;
            }

			// This must run before the land reset below, because it reads the land allocation as
			// it was read in.
			SetCalYields( regionName );

			int per = Modeltime.Instance.YearToPeriod(_year);
			double calAlloc = _productLeaf.GetCalLandAllocation(LandAllocatorItem.AllocationType.Managed, per);
			if (_calValue != null) {
				// Land without any calibrated output would give a yield of 0 on allocated land, so
				// the land is set to zero.
				if (calAlloc > 0 && _calValue.CalOutput == 0)
				{
					Logger.Default.Log(Logger.Level.Warning, "Land read in, but no CalOutput for technology " + regionName + " " + _name + ". Resetting land to zero.");
					_productLeaf.ResetCalLandAllocation(regionName, 0, per);
				}
			} else {
				if (calAlloc > 0)
				{
					Logger.Default.Log(Logger.Level.Warning, "Land read in, but no CalOutput for technology " + regionName + " " + _name  + ". Resetting land to zero.");
					_productLeaf.ResetCalLandAllocation(regionName, 0, per);
				}
			}

			// Makes the land allocator a dependency of this sector's market.
			marketplace.DependencyFinder.AddDependency("land-allocator", regionName, sectorName, regionName, true );

		}
		/// <summary>
		/// Lets derived classes run the base initialization without the land and calibration steps
		/// above.
		/// </summary>
		protected void CompleteInitBase(
			string regionName, string sectorName, string subsectorName,
			Info subsectorInfo, LandAllocator landAllocator, Marketplace marketplace) {
			base.CompleteInit(regionName, sectorName, subsectorName, subsectorInfo, landAllocator, marketplace);
		}
		
		/// <summary>
		/// Once we have cal land allocations for the whole system, we can calculate the
		/// cal yields of each technology.
		/// </summary>
		/// <param name="regionName">The name of the containing region.</param>
		private void SetCalYields( string regionName ) {
			if ( _calValue != null ) {
				int period = Modeltime.Instance.YearToPeriod(_year);
				double alloc = _productLeaf.GetCalLandAllocation( LandAllocatorItem.AllocationType.Managed, period );
				// Example: a CalOutput of 100 on 50 units of land gives a yield of 2.
				if ( alloc > 0 ) {
					_yield = _calValue.CalOutput/alloc;
					return;
				}
				else if (_calValue.CalOutput > 0) {
					string initWarning = string.Format( "Caloutput read in but no land read in for technology {0} {1}", regionName, _name);
					Logger.Default.Log( Logger.Level.Warning, initWarning );
					_yield = 0;
				}
			}
		}

		/// <summary>
		/// Does the per-year, per-iteration initialization.
		/// This sets the nonLandVariableCost and the yield of the given technology, and passes
		/// its profit rate to the land allocator.
		/// </summary>
		/// <param name="regionName">The region this technology is in.</param>
		/// <param name="sectorName">The sector this technology is in.</param>
		/// <param name="subsecInfo">The Info for the subsector as a whole.</param>
		/// <param name="demographic">Information about the demographics in a region.</param>
		/// <param name="prevPeriodInfo">Information about the previous period.</param>
		/// <param name="period">The model period.</param>
		public override void InitCalc( string regionName, string sectorName, Info subsecInfo,
			Demographic demographic, PreviousPeriodInfo prevPeriodInfo, int period )
		{
			base.InitCalc( regionName, sectorName, subsecInfo, demographic, prevPeriodInfo, period );
			Modeltime modeltime = Modeltime.Instance;

			// Only technologies with new investment set costs, yields and profit rates.
			if ( ! _productionStates[period].IsNewInvestment ) { return; }
			string varCostQuery = "preVarCost-" + _name + "-" + regionName;
			double preVarCost = 0;
			string yieldQuery = "preYield-" + _name + "-" + regionName;
			double preYield = 0;
			// costs of technologies of this product are set in the production of product.
			// So the state of this greater region and region is initialized here.
			Info info = _marketplace.GetMarketInfo( sectorName, regionName, period, true );
			Util.Assert( info != null );
			// if nonLandVariableCost is zero, then it must be asserted in period 0,
			// and will later be asserted from data in other periods based on this value
			// apart from that assertion, we try to get this value from query results (refinement)
			if ( _nonLandVariableCost == 0 && period != 0 ) {
				preVarCost = info.GetDouble( varCostQuery, true );
				int timestep = modeltime.GetTimeStep( period );
				_nonLandVariableCost = preVarCost / Math.Pow( 1 + _nonLandCostTechChange, timestep );
			}
			// if the yield is not calibrated, it is either 0 or needs to be estimated based on data in later periods
			// pull the last period as the previous value
			if ( _calValue == null && _yield == 0 && period != 0 ) {
				preYield = info.GetDouble( yieldQuery, true );
				int timestep = modeltime.GetTimeStep( period );
				_yield = preYield * Math.Pow( 1 + _agProdChange, timestep );
			}
			// apart from the nonLandVariableCost and the yield, all other values are defaulted or asserted from data
			if ( period + 1 < modeltime.MaxPeriod ) {
				Info nextPeriodInfo = _marketplace.GetMarketInfo( sectorName, regionName, period + 1, true );
				Util.Assert( nextPeriodInfo != null );
				nextPeriodInfo.SetDouble( varCostQuery, _nonLandVariableCost );
				nextPeriodInfo.SetDouble( yieldQuery, _yield );
			}

			// CalcProfitRate here relies on the cal-yield 
			double productProfit = CalcProfitRate( regionName, sectorName, period );
			_landAllocator.SetProfitRate( regionName, _name, productProfit, period );

			// set the supply bounds to 0 to infinity (default)
			SectorUtil.SetSupplyBehaviorBounds(sectorName, regionName, 0, Util.LargeNumber, period, _marketplace);
		}

        /// <summary>
        /// Calculate the present value of what the technology sells
        /// at, minus the input cost.
        /// </summary>
        /// <param name="regionName">The name of the containing region.</param>
        /// <param name="productName">The name of the product this technology produces.</param>
        /// <param name="period">The model period.</param>
		private double CalcProfitRate( string regionName, string productName, int period ) {
			double secValue = CalcSecondaryValue( regionName, period );
			double price = _marketplace.GetPrice( productName, regionName, period, true );
			// The subsidy key is the region name joined to "subsidy" with no separator.
			double subsidy = _marketplace.GetMarketInfo( productName, regionName, period, true ).GetDouble( regionName + "subsidy", true );
			
			// Agriculture technologies have inputs that are paid (later) as part of the land allocator.
			double nonAgVarCost = GetTotalInputCost( regionName, productName, period );
			
			// Example: price 5, costs 1 and 1, secondary value 0 and yield 2 give (5 - 2) * 2 *
			// 1e9 = 6e9.
			double profitRate
                // var cost = ($/TJ + $/kg)
                // price - variableCost = ($/TJ)
				= ( price + subsidy - _nonLandVariableCost - nonAgVarCost + secValue )
					* _yield
                    * 1e9; // $/TJ * GJ/km2 = $/km2 * 1e9
			return profitRate;
		}

		public override void Production(
			string regionName,
			string sectorName,
			double variableDemand,
			double fixedOutputScaleFactor,
			double subsecShare,
			GDP gdp,
			int period) {
			
			if (! _productionStates[period].IsOperating) {
				// A technology that is not operating reports zero output for this period.
				_outputs[0].SetPhysicalOutput(0, regionName, _captureComponent, period);
				return;
			}

			double supply = CalcSupply( regionName, sectorName, period );

			// share is one for the only tech in the sector that isn't off
			// the last two Parameters are relevant to a Subsector
			// fixed output is 1
			_productionFunction.CalcDemand(
				_inputs, supply, regionName, sectorName, 1, subsecShare, 1, period,
					0, _alphaZero, 0, 0, null);

			CalcEmissionsAndOutputs( regionName, supply, gdp, period );
		}
		
		private double CalcSupply( string regionName, string sectorName, int period ) {
			double alloc = _productLeaf.GetLandAllocation( _name, period );
			// Output equals yield times allocated land. Harvests per year is not applied.
			double supply = _yield * alloc;
			return supply;
		}

        /// <summary>
        /// Calculate the cost of whatever inputs are input into this technology.
        /// </summary>
        /// <param name="regionName">The name of the containing region.</param>
        /// <param name="sectorName">The name of the containing sector.</param>
        /// <param name="period">The model period.</param>
		public override void CalcCost( string regionName, string sectorName, int period ) {
			if ( ! _productionStates[period].IsOperating ) { return; }
			
			// The sector name is passed as the product name, so it is expected to match the
			// product market.
			double profitRate = CalcProfitRate( regionName, sectorName, period );
			_productLeaf.SetProfitRate( regionName, _name, profitRate, period );

			// hack for costs of agricultural products these are never used
			_costs[period] = 1;
		}

		public override double CalcShare(
			IDiscreteChoice choiceFn,
			Xcam.Containers.GDP gdp,
			int period) {
			// Ag technologies don't have shares
			return 0;
		}

		/// <summary>
		/// Specify a share weight default of 1 for ag technologies.
		/// </summary>
		public override MyValue ParsedShareWeight {
			get {
				// default value of share weight is 1 for Ag-crop techs
				return new MyValue( 1.0, MyValue.Unit.undefined );
			}
		}

        /// <summary>
        /// Implements IVisitable.Accept.
        /// </summary>
        protected override void AcceptDerived( IVisitor visitor, int period ) {
            visitor.StartVisitAgProductionTechnology( this, period );
            visitor.EndVisitAgProductionTechnology( this, period );
        }

		public double NonLandVariableCost {
			get { return _nonLandVariableCost; }
		}

		public double ProductionChange {
			get { return _agProdChange; }
		}

		public double Yield {
			get { return _yield; }
		}

        public double HarvestPerYear {
            get { return _harvestsPerYear; }
        }

		public LandLeaf LandLeaf {
			get { return _productLeaf as LandLeaf; }
		}

        /// <summary>
        /// Returns a list of all the parameters captured as XML or output by this technology.
        /// </summary>
        /// <param name="period">The model period.</param>
        /// <returns>A list of all the parameters captured as XML or output by this technology.</returns>
        public override System.Collections.Generic.List<ParameterDef> GetParameters(int period, string outputUnit, string priceUnit)
        { 
            var parameters = base.GetParameters(period, outputUnit, priceUnit);
            string category = "tech-ag";

			// Each editable tag must match a tag handled in ParseDerivedClassXml, so that values
			// survive a round trip.
			ParameterDef param = new ParameterDef() { IsEditable = true, Unit = "", Category = category, XmlName = "nonLandVariableCost", DisplayName = "<", Value = _nonLandVariableCost };
			parameters.Add(param);

			param = new ParameterDef() { IsEditable = true, Unit = "", Category = category, XmlName = "nonLandCostTechChange", DisplayName = "<", Value = _nonLandCostTechChange };
			parameters.Add(param);

			param = new ParameterDef() { IsEditable = true, Unit = "", Category = category, XmlName = "yield", DisplayName = "<", Value = _yield };
			parameters.Add(param);

			param = new ParameterDef() { IsEditable = true, Unit = "", Category = category, XmlName = "agProdChange", DisplayName = "<", Value = _agProdChange };
			parameters.Add(param);
           
			param = new ParameterDef() { IsEditable = true, Unit = "", Category = category, XmlName = "harvests-per-year", DisplayName = "<", Value = _harvestsPerYear };
            parameters.Add(param);

            return parameters;
        }
    }
}
