using System.Xml;
using Common;
using System;
using Xcam.Utils;
using static Xcam.Utils.Logger;
using Xcam.CarbonModels;
using Xcam.Markets;
using Xcam.Containers;
using Xcam.Functions;

namespace Xcam.LandAllocators
{
    /// <summary>
    /// The ILandAllocator implementation that forms the top of the Land allocator tree
    /// </summary>
    public class LandAllocator : LandNode, ILandAllocator, IParsable, IVisitable, IRoundTrippable
    {
        public const string String = "land-allocator";

        int _soilTimeScale;
        string _negEmissMarketName;
        PeriodVector<double> _landAllocation = new PeriodVector<double> ();
        PeriodVector<double> _carbonPriceIncreaseRate = new PeriodVector<double> ();

        /// <summary>
        /// The root has no parent.
        /// </summary>
        public LandAllocator () : base (null)
        {
            // Uninitialized values should be the same as their default.
            _soilTimeScale = CarbonModelUtil.SoilTimeScale;
        }

        /// <summary>
        /// Get the XML name statically so it can be used in templates
        /// </summary>
        /// <value>The XML name</value>
        public new static string XmlNameStatic
        {
            get
            {
                return "LandAllocatorRoot";
            }
        }

        /// <summary>
        /// Get the XmlName
        /// </summary>
        /// <value>The XML name</value>
        public override string XmlName {
            get {
                return XmlNameStatic;
            }
        }

        public override void ParseXml (XmlNode aNode)
        {
            base.ParseXml (aNode);
        }

        protected override bool ParseDerivedClassXml (XmlNode node)
        {
            if (node.Name == "landAllocation") {
                XmlHelper.InsertValueIntoList<double> (node, _landAllocation);
            } else if (node.Name == "carbonPriceIncreaseRate") {
                XmlHelper.InsertValueIntoList<double> (node, _carbonPriceIncreaseRate);
            } else if (node.Name == "soilTimeScale") {
                _soilTimeScale = XmlHelper.GetValue<int> (node);
            } else if (node.Name == "negative-emiss-market") {
                _negEmissMarketName = XmlHelper.GetValue<string> (node);
            } else {
                // Unknown element names return false and are left to the base parser.
                return false;
            }
            return true;
        }
        internal override void CompleteInit (string regionName, Info regionInfo, Marketplace marketplace) {

            Info info = new Info(regionInfo, _name);
            // The negative-emissions market name is set on this Info before the base
            // initialisation runs.
            info.SetString("negative-emiss-market", _negEmissMarketName);

            base.CompleteInit(regionName, info, marketplace);

            // The check runs after the base initialisation, and a negative scale stops the run
            // with an exception.
            if (_soilTimeScale < 0) {
                string message = string.Format ("Soil time scale is negative in region {0}", regionName);
                Logger.Default.Log (Level.Severe, message);
                throw new ApplicationException (message);
            }
            SetSoilTimeScale(_soilTimeScale);
        }

        public override void SetSoilTimeScale (int timeScale) {
            // Pass along to children
            for (int i = 0; i < _children.Count; i ++) {
                (_children [i] as LandAllocatorItem).SetSoilTimeScale (timeScale);
            }
        }

        /// <summary>
        /// Calibrates in calibration periods, then passes on InitCalc to its children and sets the carbon price increase rate.
        /// </summary>
        /// <param name="regionName">Region name.</param>
        /// <param name="period">Period.</param>
        internal override void InitCalc (string regionName, int period)
        {
            // Land area is checked and shares are calibrated only up to the final calibration
            // period.
            if (period <= Modeltime.Instance.FinalCalibrationPeriod) {
                CheckLandArea (regionName, period);
                CalibrateLandAllocator (regionName, period);
            }

            base.InitCalc (regionName, period);
            // The rate is read for every period, so it must exist for each period computed. A
            // negative rate throws.
            if ((_carbonPriceIncreaseRate as TimeVector<double>) [period] < 0) {
                string message = string.Format ("Carbon price increase rate is negative in region {0}", regionName);
                Logger.Default.Log (Level.Error, message);
                throw new ApplicationException (message);
            }
            SetCarbonPriceIncreaseRate ((_carbonPriceIncreaseRate as TimeVector<double>) [period], period);
        }

        /// <summary>
        /// Clone, use so we can apply temporary changes to land allocators without affecting original
        /// </summary>
        /// <returns>clone of land allocator</returns>
        internal override LandAllocatorItem Clone () {
            // The vectors are copied so that changes to the clone's allocations or rates do not
            // affect this instance.
            LandAllocator output = base.Clone () as LandAllocator;
            output._landAllocation = _landAllocation.Clone ();
            output._carbonPriceIncreaseRate = _carbonPriceIncreaseRate.Clone ();
            return output;
        }
        /// <summary>
        /// Setting it propagates the value to all the children
        /// </summary>
        /// <param name="carbonPriceIncreaseRate">price increase rate</param>
        /// <param name="period">period to set it in</param> 
        internal override void SetCarbonPriceIncreaseRate (double carbonPriceIncreaseRate, int period) {
            for (int i = 0; i < _children.Count; i ++) {
                _children [i].SetCarbonPriceIncreaseRate (carbonPriceIncreaseRate, period);
            }
        }

        void CalibrateLandAllocator (string regionName, int period) {
            // Children get the root's total land for the period; the argument passed here is
            // ignored by this override.
            SetInitShares (regionName, 0.0, period);
            // Order matters: shares first, then the unmanaged profit rate, then node profit rates,
            // then the share weights derived from them.
            SetUnmanagedLandProfitRate (regionName, _unManagedLandValue, period);
            CalculateNodeProfitRates (regionName, period);
            CalculateShareWeights (regionName, _choiceFn, period, false);
        }

        void CheckLandArea (string regionName, int period) {
            // Error is managed plus unmanaged area minus the total. For example, 60 + 39.95 - 100
            // = -0.05, or -0.05%, which is within the 0.1% tolerance.
            double error = GetCalLandAllocation (LandAllocatorItem.AllocationType.Managed, period) + GetCalLandAllocation (LandAllocatorItem.AllocationType.Unmanaged, period) - (_landAllocation as TimeVector<double>) [period];
            double percentError = error / (_landAllocation as TimeVector<double>) [period];
            if (Math.Abs (percentError) > 0.001) {
                Logger.Default.Log (Level.Warning, string.Format ("The sum of land areas in region {0} exceeds the land allocation by {1} ({2}%) in period {3}", regionName, error, percentError * 100, period));
            }
        }

        /// <summary>
        /// Find a child leaf in the tree
        /// </summary>
        /// <param name="productName">name of the product in the leaf to find</param>
        public virtual LandAllocatorItem FindProductLeaf (string productName) {
            return FindChild (productName, LandAllocatorItem.Type.Leaf);
        }

        /// <summary>
        /// Find a child node in the tree
        /// </summary>
        /// <param name="productName">Product name</param>
        public LandAllocatorItem FindProductNode (string productName) {
            return FindChild (productName, LandAllocatorItem.Type.Node);
        }

        /// <summary>
        /// Set the profit rate on the named leaf item
        /// </summary>
        /// <param name="regionName">name of the region</param>
        /// <param name="productName">name of the product</param>
        /// <param name="profitRate">value of the profit rate</param>
        /// <param name="period">period to set the value for</param>
        public override void SetProfitRate (string regionName, string productName, double profitRate, int period) {
            LandAllocatorItem curr = FindChild (productName, Xcam.LandAllocators.LandAllocatorItem.Type.Leaf);
            if (curr != null) {
                curr.SetProfitRate (regionName, productName, profitRate, period);
            }
        }
        /// <summary>
        /// Return the land allocation of a named item
        /// </summary>
        /// <param name="productName">The name of the producut that we look for in the tree</param> 
        /// <param name="period">The period of the land allocation value</param>
        public override double GetLandAllocation (string productName, int period) {
            LandAllocatorItem curr = FindChild (productName, LandAllocatorItem.Type.Leaf);
            if (curr != null) {
                return curr.GetLandAllocation (productName, period);
            } else {
                return 0;
            }
        }

        internal override void SetInitShares (string regionName, double landAllocationAbove, int period) {
            for (int i = 0; i < _children.Count; i ++) {
                // Children are given the root's total allocation for the period, not
                // landAllocationAbove.
                _children [i].SetInitShares (regionName, (_landAllocation as TimeVector<double>) [period], period);
            }
            (_share as TimeVector<double>) [period] = 1.0;
        }
        /// <summary>
        /// Call this after a simulation is complete to calculate the final land shares, allocation and emissions
        /// </summary>
        /// <param name="regionName">Region name.</param>
        /// <param name="period">Period.</param>
        public virtual void CalcFinalLandAllocation (string regionName, int period) {
            if (period <= Modeltime.Instance.FinalCalibrationPeriod) {
                CalibrateLandAllocator (regionName, period);
            }

            // Shares must be computed before allocation, and allocation before emissions, since
            // each step uses the previous one.
            CalcLandShares (regionName, _choiceFn, period);
            CalcLandAllocation (regionName, 0, period);
            CalcLUCEmissions (regionName, period, Modeltime.Instance.PeriodToYear (period), false);
        }

        internal override double CalcLandShares (string regionName, IDiscreteChoice choiceFnAbove, int period) {
            SetUnmanagedLandProfitRate (regionName, _unManagedLandValue, period);
            // The base call may set a share, but the root forces it back to 1 and returns 1.
            base.CalcLandShares (regionName, choiceFnAbove, period);
            (_share as TimeVector<double>) [period] = 1;

            return 1;
        }

        internal override void CalcLandAllocation (string regionName, double landAllocationAbove, int period) {
            for (int i = 0; i < _children.Count; i ++) {
                // The root passes its own total allocation downward and ignores
                // landAllocationAbove.
                _children [i].CalcLandAllocation (regionName, (_landAllocation as TimeVector<double>) [period], period);
            }
        }

        internal override void CalcLUCEmissions (string regionName, int period, int endYear, bool storeFullEmiss) {
            for (int i = 0; i < _children.Count; i ++) {
                _children [i].CalcLUCEmissions (regionName, period, endYear, storeFullEmiss);
            }
        }

        internal override void PostCalc (string regionName, int period) {
            // Share weights are calibrated with the final flag only in the last calibration
            // period.
            if (Modeltime.Instance.FinalCalibrationPeriod == period) {
                SetInitShares (regionName, 0, period);
                CalculateNodeProfitRates (regionName, period);
                CalculateShareWeights (regionName, _choiceFn, period, true); // calibrate
            }
            // Emissions are computed to CarbonModelUtil.EndYear, with full emissions stored.
            CalcLUCEmissions (regionName, period, CarbonModelUtil.EndYear, true);
        }


        /// <summary>
        /// Granted value by CarbonModelUtil may not match value set from XML file.
        /// </summary>
        public int SoilTimeScale {
            get {
                return _soilTimeScale;
            }
        }
        public PeriodVector<double> LandAllocation {
            get {
                return _landAllocation;
            }
        }

        public PeriodVector<double> CarbonPriceIncreaseRate {
            get {
                return _carbonPriceIncreaseRate;
            }
        }
    }
}
