using System;
using System.Xml;
using Common;
using Xcam.CarbonModels;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Functions;
using Xcam.Utils;

namespace Xcam.LandAllocators
{
    /// <summary>
    /// Class that represents a leaf node in the land allocator. This is a specific land use.
    /// </summary>
    public class LandLeaf : LandAllocatorItem
    {
        #region Public Methods

        public static string XmlNameStatic { get { return "LandLeaf"; } }

        public override string XmlName
        {
            get { return XmlNameStatic; }
        }

        public LandLeaf(LandAllocatorItem parent, String name = "")
            : base(parent, Type.Leaf)
        {
            _name = name;
        }

        public override void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>( aNode, "name" );

            foreach (XmlNode curr in aNode.ChildNodes)
            {
                if (curr.Name == "landAllocation")
                {
                    XmlHelper.InsertValueIntoList( curr, this._readinLandAllocation );
                }
                else if (curr.Name == "minAboveGroundCDensity")
                {
                    _minAboveGroundCDensity = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "minBelowGroundCDensity")
                {
                    _minBelowGroundCDensity = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "ghost-unnormalized-share")
                {
                    XmlHelper.InsertValueIntoList( curr, _ghostUnormalizedShare );
                }
                else if (curr.Name == "is-ghost-share-relative")
                {
                    _isGhostShareRelativeToDominantCrop = XmlHelper.GetValue<bool>( curr );
                }
                else if (curr.Name == LandUseHistory.XmlNameStatic)
                {
                    XmlHelper.ParseSingleNode( curr, ref _landUseHistory, "name" );
                }
                else if (curr.Name == LandCarbonDensity.XmlNameStatic)
                {
                    XmlHelper.ParseSingleNode( curr, ref _carbonContentCalc, new LandCarbonDensity(), "name" );
                }
                else if (curr.Name == NoEmissCarbonCalc.XmlNameStatic)
                {
                    XmlHelper.ParseSingleNode(curr, ref _carbonContentCalc, new NoEmissCarbonCalc(), "name");
                }
                else if ( curr.Name == "landConstraintCurve" )
                {
                    _landExpansionCostName = XmlHelper.GetValue<string>( curr );
                    _isLandExpansionCost = true;
                }
                else if ( curr.Name == "negative-emiss-market" )
                {
                    _negEmissMarketName = XmlHelper.GetValue<String>( curr );
                }
                else if (curr.Name == "land-constraint-policy")
                {
                    _landConstraintPolicy = XmlHelper.GetValue<string>(curr);
                }
                else if ( !ParseDerivedClassXml( curr ) )
                {
                    XmlHelper.ProcessUnknownNode( this, curr.Name );
                }
            }
        }


        internal override void CompleteInit(string regionName, Info regionInfo, Marketplace marketplace)
        {
            _marketplace = marketplace;

            _socialDiscountRate = regionInfo.GetDouble( "social-discount-rate", true );

            double privateDiscountRate = regionInfo.GetDouble("private-discount-rate-land", true);

            // A leaf with no carbon element read in gets a default density calculator, so
            // _carbonContentCalc is never null after this point.
            if (_carbonContentCalc == null)
            {
                _carbonContentCalc = new LandCarbonDensity();
            }

            _carbonContentCalc.CompleteInit(privateDiscountRate);

            for (int y = 0; y < Modeltime.Instance.MaxPeriod; ++y)
            {
                // Any negative read-in allocation in any period stops initialisation, so later
                // share sums can assume the values are not negative.
                if( _readinLandAllocation[y] < 0.0 )
                {
                    string msg = string.Format( "Negative land allocation of {0} read in for leaf {1} in {2}.",
                                               _readinLandAllocation[y], _name, regionName );
                    
                    Logger.Default.Log( Logger.Level.Severe, msg );
                    throw new ApplicationException( msg );
                }
            }

            InitLandUseHistory(regionName);

            // The expansion-cost market is registered as a dependency so it is solved together
            // with this allocator.
            if ( _isLandExpansionCost ) {
                marketplace.DependencyFinder.AddDependency( "land-allocator", regionName, _landExpansionCostName, regionName, true );
            }

            // Minicam has an arcane way of defining the market where the negative emmissions are reported to,
            // but can be overridden the leaf defining it (also strange).
            if (string.IsNullOrEmpty(_negEmissMarketName)) {
                _negEmissMarketName = regionInfo.GetString("negative-emiss-market", true);
            }
            // Have we assigned a marketplace (and subsidy or penalty) on this land type?
            if (_landConstraintPolicy != "")
            {
                _marketplace.DependencyFinder.AddDependency("land-allocator", regionName, _landConstraintPolicy, regionName, true);
            }
        }
        

        internal override void InitCalc(String regionName, int period)
        {
            //! Use last period's share weight in years prior to the initial land allocator calc year (they're used in computing subsidies).
            if (period > 0)
            {
                if (!_shareWeight[period].IsInited)
                {
                    _shareWeight[period] = _shareWeight[period-1];
                }
            }

            _carbonContentCalc.InitCalc(period);
        }

        private void InitLandUseHistory(String regionName)
        {
            if (_landUseHistory == null)
            {
                string msg = string.Format( "No land use history read in for leaf {0} in region {1}", _name, regionName );

                Logger.Default.Log( Logger.Level.Severe, msg );
                throw new ApplicationException( msg );
            }

            _carbonContentCalc.SetLandUseObjects(_landUseHistory, this);
        }
        
        public override void SetSoilTimeScale(int timeScale)
        {
            _carbonContentCalc.SetSoilTimeScale(timeScale);
        }

        public override void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitLandLeaf(this, period);

            AcceptDerived(visitor, period);

            if (_carbonContentCalc != null)
            {
                _carbonContentCalc.Accept(visitor, period);
            }

            visitor.EndVisitLandLeaf(this, period);
        }

        #endregion

        #region Protected Methods

        #region LandAllocatorItem Methods

        protected override int ChildrenCount { get { return 0; } }

        protected override LandAllocatorItem GetChildAt(int index)
        {
            Util.Assert(false);
            return null;
        }

        #endregion

        /// <summary>
        /// Small template-like method to allow derived classes to write their own xml and ignore the parsing in the
        /// base class.
        /// </summary>
        /// <param name="node">The parent node</param>
        /// <returns>true in the event that node was handled.</returns>
        protected virtual bool ParseDerivedClassXml( XmlNode node ) { return false; }

        protected virtual void AcceptDerived(IVisitor visitor, int period)
        {
        }

        #endregion

        #region Public Methods


        public override double GetLandAllocation(String productName, int period)
        {
            Util.Assert( productName == _name || string.IsNullOrEmpty(productName) );
            return _landAllocation[period];
        }

        #endregion

        #region Internal Methods

        internal override void GetObservedAverageProfitRate(out double profitRate, out double share, int period)
        {
            profitRate = _profitRate[period];  //just need "ghost" profit rate.
            // When the current share is zero, the first ghost share read in for a later period
            // stands in for it. If none exists, the share is 0.
            if (_share[period] > 0.0) {
                share = _share[period];
      
            } else {
                Modeltime modeltime = Modeltime.Instance;
                for ( int p = period + 1; p < modeltime.MaxPeriod; ++p )
                {
                    if( _ghostUnormalizedShare[p].IsInited ) {
                        share = _ghostUnormalizedShare[p];
                        return;
                    }
                }
                share = 0.0;
            }
        }

        // which child to return depends uppon the circumstance of whether we need to determine the share of all children or only the "managed/sitable" children
        internal override LandAllocatorItem GetChildWithHighestShare(bool includeAllChildren, int period)
        {
            // Unmanaged leaves are left out unless all children are requested, so the caller can
            // get null.
            if (includeAllChildren || !IsUnmanagedLandLeaf)
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        public override void SetProfitRate(String regionName, String productName, double profitRate, int period)
        {
            double adjustedProfitRate = profitRate;
            
            if (_isLandExpansionCost) {
                
                double landExpansionProfitRate = _marketplace.GetPrice(_landExpansionCostName, regionName, period, true);
                // The expansion cost is read from the market price of the same period and taken
                // off the incoming rate before the subsidy and policy terms are added.
                adjustedProfitRate = profitRate - landExpansionProfitRate;
            }

            // The stored profit rate already includes the carbon subsidy and the policy term, so
            // any share weight derived from it carries them too.
            _profitRate[period] = adjustedProfitRate + GetCarbonSubsidy(regionName, period) + GetLandConstraintCost(regionName, period);
        }


        //! Compute the potential carbon subsidy revenue if land is put in unmanged forest. If if CO2 market is off, and we don't recalc carbon, just return 0.
        protected double GetCarbonSubsidy(String regionName, int period)
        {
            double pricePerCKg_LUC = _marketplace.GetPrice("CO2_LUC", regionName, period, false); //global price can be set from carbon-subsidy, which means we're using PolicyCost
            
            // A price of 1e6 or a price that is not positive both count as having no carbon
            // policy, and then the subsidy is zero.
            if (pricePerCKg_LUC != Marketplace.NoMarketPrice && pricePerCKg_LUC > 0) {
        
                //! Convert $/TonC back to $/tonCO2 to avoid conversion error (CarbonConversionConstant = 2.212, so convert the minicam price).
                pricePerCKg_LUC /= 2.212;
                
                int thisYear = Modeltime.Instance.PeriodToYear(period);

                double deltaAbvGroundCarbon = _carbonContentCalc.GetActualAboveGroundCarbonDensity(thisYear) - _minAboveGroundCDensity;
                double deltaBlwGroundCarbon = _carbonContentCalc.GetActualBelowGroundCarbonDensity(thisYear) - _minBelowGroundCDensity;

                // The subsidy is the carbon held above the minimum densities, weighted by the
                // discount factors, times the price and the spread between the social discount
                // rate and the carbon price growth rate, scaled by 1e6. The result goes negative
                // when the growth rate exceeds the social discount rate.
                double annualCarbonSubsidy = (deltaAbvGroundCarbon * _carbonContentCalc.AboveGroundCarbonSubsidyDiscountFactor + 
                                              deltaBlwGroundCarbon * _carbonContentCalc.BelowGroundCarbonSubsidyDiscountFactor) *
                                              pricePerCKg_LUC * (_socialDiscountRate - _carbonPriceIncreaseRate[period]) * 1e6;

                //! Need carbon sub to not exceed min. C densities.
                Util.Assert(annualCarbonSubsidy >= 0, "GetCarbonSubsidy", "D:\\Proejct_VS\\Main\\src\\ZennoTro\\LandAllocator\\LandLeaf.cs");
                
                if (!string.IsNullOrEmpty(_negEmissMarketName)) {
                    
                    double pricePerCKg = _marketplace.GetPrice(_negEmissMarketName, regionName, period, false);
                    // A price of 1e6 means no policy, so the factor is 1 and the subsidy is
                    // unchanged. Otherwise the factor is 1 minus the price; for example, a price
                    // of -0.2 gives a factor of 1.2.
                    pricePerCKg = pricePerCKg == Marketplace.NoMarketPrice ? 1 : 1.0 - pricePerCKg; //it's negative by nature, so subtract 1 to make sure we set our net revenue to 0 if there's no policy present. 
                
                    annualCarbonSubsidy *= pricePerCKg;
                }

                return annualCarbonSubsidy;
            }
            return 0.0;
        }
        
        //! Look to see if consumer has assigned a price to this type of land and calculate the cost.
        protected double GetLandConstraintCost(String aRegionName, int aPeriod)
        {
            if (_landConstraintPolicy == "")
            {
                return 0.0;
            }
            
            double landConstraintCost = _marketplace.GetPrice(_landConstraintPolicy, aRegionName, aPeriod, false);
            string policyType = _marketplace.GetMarketInfo(_landConstraintPolicy, aRegionName, aPeriod, true).GetString("policy-type");
            if (policyType == "tax")
            {
                // A tax is a cost, so its price turns negative. Any other type, including an
                // invalid one, keeps the positive subsidy sign.
                landConstraintCost *= -1.0;
            }
            else if (policyType != "subsidy")
            {
                //! The policy type isn't a subsidy or a tax, so log an error.
                Logger.Default.Log(Logger.Level.Error, "Invalid policy type for the LandConstraintCost. Defaulting to subsidy.");
            }
            // Scaled by 1e6, the same as the carbon subsidy, so both terms are in the profit
            // rate's units.
            return landConstraintCost * 1e6;
        }

        internal override double GetCalLandAllocation(AllocationType type, int period)
        {
            // A leaf counts as managed land, so for the Unmanaged type it contributes nothing to
            // the calibration total.
            if (type == AllocationType.Managed || type == AllocationType.AnyLand)
            {
                //this is a managed land item
                return _readinLandAllocation[period];
            }
            else
            {
                return 0.0;
            }
        }

        internal bool HasLandAllocationCalculated(int period)
        {
            return _landAllocation[period].IsInited;
        }


        internal override void SetInitShares(String regionName, double landAllocationAbove, int period)
        {
            // A parent with no land, or negative land, gives a zero share instead of dividing by
            // zero.
            if (landAllocationAbove > 0 ) {
                _share[period] = _readinLandAllocation[period] / landAllocationAbove;
            } else {
                _share[period] = 0.0;
            }

        }

        internal virtual void CalculateNodeProfitRate(string regionName, int period)
        {
            //do nothing
        }

        internal override void SetUnmanagedLandProfitRate(string regionName, double averageProfitRate, int period)
        {
            // do nothing here because leaf managed and unmanaged land don't have the need to compute an average profit rate of the 2 land types
        }

        internal override LandAllocatorItem Clone()
        {
            LandLeaf clone = base.Clone() as LandLeaf;
            clone._readinLandAllocation = _readinLandAllocation.Clone();
            clone._landAllocation = _landAllocation.Clone();
            clone._isNewTech = _isNewTech.Clone();
            clone._carbonPriceIncreaseRate = _carbonPriceIncreaseRate.Clone();
            clone._carbonContentCalc = _carbonContentCalc.Clone();
            return clone;
        }

        internal override void ResetCalLandAllocation(String regionName, double newLandAllocation, int period ) {
            _readinLandAllocation[ period ] = newLandAllocation;
        }

        internal override void CalculateNodeProfitRates(String regionName, int period)
        {
            // do nothing here, only nests compute their own best profit rates
        }

        public override bool IsUnmanagedLandLeaf => false;

        internal override void SetCarbonPriceIncreaseRate(double carbonPriceIncreaseRate, int period)
        {
            _carbonPriceIncreaseRate[period] = carbonPriceIncreaseRate;
        }

        internal override double CalcLandShares(String regionName, IDiscreteChoice choiceFnAbove, int period)
        {
            return choiceFnAbove.CalcUnnormalizedShare(_shareWeight[period], _profitRate[period], period);
        }

        internal override void CalcLandAllocation(String regionName, double landAllocationAbove, int period)
        {
            Util.Assert(_share[period] >= 0.0 && _share[period] <= 1.0);
            
            // Zero or negative land above gives no allocation, which mirrors SetInitShares.
            if(landAllocationAbove > 0 ) {
                _landAllocation[period] = landAllocationAbove * _share[period];
            } else {
                _landAllocation[period] = 0.0;
            }

            if ( this._isLandExpansionCost ) {
                // The allocated area is sent as demand to the expansion-cost market, which sets
                // the price SetProfitRate reads back.
                _marketplace.AddToDemand( _landExpansionCostName, regionName, _name, _landAllocation[ period ], period );
            }

            //! Have the consumer assigned a price to this type of land?  If so, store the land allocation in markets to calculate cost next period.
            if (_landConstraintPolicy != "")
            {
                string policyType = _marketplace.GetMarketInfo(_landConstraintPolicy, regionName, period, true).GetString("policy-type");
                // A tax adds the area to demand, and a subsidy adds it to supply. Any other policy
                // type adds nothing to the market, even though GetLandConstraintCost treats it as
                // a subsidy.
                if (policyType == "tax")
                {
                    _marketplace.AddToDemand(_landConstraintPolicy, regionName, _name, _landAllocation[period], period);
                } else if (policyType == "subsidy") {
                    _marketplace.AddToSupply(_landConstraintPolicy, regionName, _landAllocation[period], period);
                }
            }
        }

        internal override void CalcLUCEmissions(String regionName, int period, int endYear, bool storeFullEmiss)
        {
            _lastCalcCO2Value = _carbonContentCalc.Calc(period, endYear, storeFullEmiss ? CarbonCalcMode.eStoreResults :
                                                                                          CarbonCalcMode.eReturnTotal);

            //! Don't store full C emissions (e.g., in solve, need to add residual emissions).
            if (!storeFullEmiss)
            {
                _marketplace.AddToDemand("CO2_LUC", regionName, _name, _lastCalcCO2Value, period, false);  
            }
        }

        #endregion

        #region Public Properties

        public LandUseHistory LandUseHistory
        {
            get { return _landUseHistory; }
        }

        public ICarbonCalc CarbonCalc
        {
            get { return _carbonContentCalc; }
        }
        
        public PeriodVector<MyValue> LandAllocation {
            get { return _landAllocation; }
        }

        public PeriodVector<MyValue> ReadinLandAllocation {
            get { return _readinLandAllocation; }
        }

        public PeriodVector<MyValue> CarbonPriceIncreaseRate
        {
            get { return _carbonPriceIncreaseRate; }
        }

        public MyValue MinAboveGroundCDensity {
            get { return _minAboveGroundCDensity; }
        }

        public MyValue MinBelowGroundCDensity {
            get { return _minBelowGroundCDensity; }
        }

        #endregion

        #region Protected Members

        protected PeriodVector<MyValue> _readinLandAllocation = new PeriodVector<MyValue>();  //! Land allocation read-in
        PeriodVector<MyValue> _landAllocation = new PeriodVector<MyValue>();
        PeriodVector<bool>    _isNewTech = new PeriodVector<bool>();

		private MyValue _minAboveGroundCDensity;
        private MyValue _minBelowGroundCDensity;
        PeriodVector<MyValue> _carbonPriceIncreaseRate = new PeriodVector<MyValue>();

        private LandUseHistory _landUseHistory; 	            //! history of changes to land use

        private ICarbonCalc _carbonContentCalc;             	 //! carbon calculation function.

        private string _landConstraintPolicy = "";             //! The market name that the consumer will check to add cost based on land allocation.
        private double _lastCalcCO2Value;                        //! Used for reporting.
        double _socialDiscountRate;                             //! Social discount rate, used in calculation subsidies.
        private string _negEmissMarketName;                      //! Market for negative emission crops (and TotalNetLandUseEmiss reporting)
        #endregion
    }
}
