using System;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Functions;
using Xcam.Utils;



namespace Xcam.LandAllocators
{
    /// <summary>
    /// Base class for LandAllocators.
    /// </summary>
    public abstract class LandAllocatorItem : IParsable, INamed, IVisitable, IRoundTrippable
	{
        #region Public Types

        public enum AllocationType
        {
            Managed,
            Unmanaged,
            AnyLand
        }

        #endregion

        #region Public Methods

        public abstract void ParseXml(XmlNode aNode);
        public abstract void Accept(IVisitor visitor, int period);
        public abstract double GetLandAllocation(string productName, int period);

        internal abstract void CompleteInit(String regionName, Info regionInfo, Marketplace marketplace);
        internal abstract void InitCalc(String regionName, int period);
        public abstract void SetSoilTimeScale(int timeScale);
        public abstract void SetProfitRate(String regionName, String productName, double profitRate, int period);

        public abstract string XmlName { get; }

        #endregion

        #region Protected Types

        protected enum Type
        {
            Node,
            Leaf,
            Any
        }

        protected enum SearchType
        {
            DFS,
            BFS
        }

        #endregion

        #region Protected Methods

        protected LandAllocatorItem(LandAllocatorItem parent, Type type)
        {
            _parent = parent;
            _type = type;
        }

        /// <summary>
        /// Returns the first item whose name and type match, or null. BFS checks the direct
        /// children before descending; DFS descends into the first child straight away. Either way
        /// the node itself is checked first.
        /// </summary>
        protected LandAllocatorItem FindItem( SearchType searchType, LandAllocatorItem node, String name, Type type)
        {
            // first compare top level
            if (MatchesTypeAndName(node, name, type))
            {
                return node;
            }

            //  if BFS look at all children first
            if (searchType == SearchType.BFS)
            {
                for (int i = 0; i < node.ChildrenCount; ++i)
                {
                    if (MatchesTypeAndName(node.GetChildAt(i), name, type))
                    {
                        return node.GetChildAt(i);
                    }
                }
            }

            // then recursively
            for (int i = 0; i < node.ChildrenCount; ++i)
            {
                LandAllocatorItem result = FindItem(searchType, node.GetChildAt(i), name, type);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// Try to match the name and type of this element
        private bool MatchesTypeAndName(LandAllocatorItem item, String name, Type type)
        {
            return ((type == Type.Any || item._type == type) && (item.Name == name));
        }

        #endregion

        #region Protected abstract methods

        protected abstract int ChildrenCount { get; }

        protected abstract LandAllocatorItem GetChildAt(int index);

        internal abstract double GetCalLandAllocation(AllocationType type, int period);

        internal abstract void SetInitShares(String regionName,  double landAllocationAbove, int period);

        internal abstract void GetObservedAverageProfitRate(out double profitRate, out double share, int period);

        internal abstract LandAllocatorItem GetChildWithHighestShare(bool includeAllChildren, int period);

        internal abstract void CalculateNodeProfitRates(String regionName, int period);

        internal abstract double CalcLandShares(String regionName, IDiscreteChoice choiceFnAbove, int period);

        internal abstract void CalcLandAllocation(String regionName, double landAllocationAbove, int period);

        internal abstract void SetUnmanagedLandProfitRate(String regionName, double averageProfitRate, int period);

        internal abstract void SetCarbonPriceIncreaseRate(double carbonPriceIncreaseRate, int period);

        #endregion

        #region Internal Methods

        /// <summary>
        /// Empty by default; subclasses override it to do work after a period's calculation.
        /// </summary>
        internal virtual void PostCalc(String regionName, int period)
        {
        }

        internal virtual void ResetCalLandAllocation( String regionName, double newLandAllocation, int period) { }

        /// <summary>
        /// Copy with its own period vectors, so changes to the copy leave this item untouched.
        /// </summary>
        internal virtual LandAllocatorItem Clone()
        {
            LandAllocatorItem clone = MemberwiseClone() as LandAllocatorItem;
            clone._profitRate = _profitRate.Clone();
            clone._calibrationProfitRate = _calibrationProfitRate.Clone();
            clone._share = _share.Clone();
            clone._shareWeight = _shareWeight.Clone();
            clone._ghostUnormalizedShare = _ghostUnormalizedShare.Clone();
            return clone;
        }

        #endregion

        public abstract bool IsUnmanagedLandLeaf { get; }
        #region Public properties


        public string Name {
            get { return _name; }
        }

        #endregion

        #region Internal Properties and Accessors

        internal double GetShare( int period)
        {
            return _share[period];
        }

        internal void SetShare( double share, int period)
        {
            // Shares are fractions of the parent's land, so any value outside 0..1 is rejected.
            Util.Assert(share >= 0.0 && share <= 1.0);
            _share[period] = share;
        }

        internal double GetProfitRate( int period)
        {
            return _profitRate[period];
        }
        #endregion

        #region Protected Members

        protected string _name;
        private   Type   _type;

        protected internal LandAllocatorItem _parent = null;
        protected string _landExpansionCostName = string.Empty; 
        protected bool _isLandExpansionCost = false;

        // Note naming convention is: profit rates are the $ per kg of C in veg or soil for leaves (which, in the carbon version have the $ per kg C in veg sold separately). Profit rates are $ per ha or km2 for nodes
        protected PeriodVector<double> _profitRate = new PeriodVector<double>();
        protected PeriodVector<double> _calibrationProfitRate = new PeriodVector<double>();

        /// <summary>
        /// Shares start at -1 so that a period whose share was never set can be told apart from a
        /// real zero share.
        /// </summary>
        protected PeriodVector<double> _share = new PeriodVector<double>(-1.0);
        protected PeriodVector<MyValue> _shareWeight = new PeriodVector<MyValue>();
        
        protected Marketplace _marketplace = null;

        // Note naming convention has unnormalized for use when sending a signal to MiniCAM recursively (should perhaps be called preShare instead? Also
        // used to signal profitability if leaf
        protected PeriodVector<MyValue> _ghostUnormalizedShare = new PeriodVector<MyValue>();
  
        protected bool _isGhostShareRelativeToDominantCrop;

        #endregion

        #region Internal Methods

        /// <summary>
        /// Empty by default; only items that carry carbon report land-use-change emissions.
        /// </summary>
        internal virtual void CalcLUCEmissions(String regionName, int period, int endYear, bool storeFullEmiss)
        {
        }

        public virtual void CalculateShareWeights(String regionName, IDiscreteChoice choiceFnAbove, int period, bool aCalcFutureSW = false)
        {
            // The share weight is backed out from the current share and profit rate, so SetShare
            // and SetProfitRate must have run for this period first.
            _shareWeight[period] = choiceFnAbove.CalcShareWeight(_share[period], _profitRate[period], period);
            
            // Future weights are only written when asked for, and only for periods after this one,
            // so already-solved periods keep their weights.
            if (aCalcFutureSW)
            {
                Modeltime modeltime = Modeltime.Instance;

                double averageShare = 1.0;

                // This copy is rescaled in the relative case; _profitRate itself is left
                // unchanged.
                double profitRate = _profitRate[period]; 

                if (_isGhostShareRelativeToDominantCrop)
                {
                    double ownAverageProfitRate; // observed average profit rate of this item.

                    GetObservedAverageProfitRate(out ownAverageProfitRate, out averageShare, period);  //get "ghost" profit rate and share needed to compute share from choice function

                    double avgDomLeafProfitRate; // observed average profit rate of the dominant leaf at the same level in nesting.

                    // Only managed children are considered (false), so an unmanaged leaf is never
                    // picked as the dominant one.
                    LandAllocatorItem dominantLeaf = _parent.GetChildWithHighestShare(false, period);

                    if (dominantLeaf != null)
                    {
                        dominantLeaf.GetObservedAverageProfitRate(out avgDomLeafProfitRate, out averageShare, period);

                        // The sibling's ratio of observed profit rates scales this item's profit
                        // rate, so future share weights stay relative to the dominant crop rather
                        // than absolute. A zero own profit rate makes this division infinite or
                        // NaN.
                        profitRate *= avgDomLeafProfitRate / ownAverageProfitRate;
                    }
                    else
                    {
                        //this is here in case something funky happens and the sibling nest is all unmanaged land
                        for (int futurePeriod = period + 1; futurePeriod < modeltime.MaxPeriod; ++futurePeriod)
                        {
                            // With no managed sibling to compare against, every future share
                            // weight is zeroed and the ghost shares are ignored.
                            _shareWeight[futurePeriod] = 0; //only set SW for unlocked future years
                        }

                        return; //nothing more to do.
                    }
                }

                for (int futurePeriod = period + 1; futurePeriod < modeltime.MaxPeriod; ++futurePeriod)
                {
                    // Only periods with a read-in ghost share get a new weight; the others keep
                    // whatever weight they already hold.
                    if (_ghostUnormalizedShare[futurePeriod].IsInited) //We have read in something
                    {
                        _shareWeight[futurePeriod] = choiceFnAbove.CalcShareWeight(_ghostUnormalizedShare[futurePeriod], profitRate, futurePeriod); //only set SW for unlocked future years
                    }
                }
            }

        }

        #endregion

        #region Public properties

        public PeriodVector<double> ProfitRate {
            get { return _profitRate; }
        }
        public PeriodVector<MyValue> ShareWeight {
            get { return _shareWeight; }
        }

        public bool IsGhostShareRelativeToDominantCrop
        {
            get { return _isGhostShareRelativeToDominantCrop; }
        }

        #endregion

        //! Write object to debugging stream.
        public override string ToString() 
        {
            return string.Format("{0}: {1}", this.GetType().Name, _name);
        }

        public PeriodVector<double> Share { get => _share; }

        public PeriodVector<MyValue> GhostUnormalizedShare { get => _ghostUnormalizedShare; }
    }
}
