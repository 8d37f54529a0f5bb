using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;
using Xcam.Climates;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;
using static Xcam.Utils.Logger;

namespace Xcam.TargetFinder
{
    /// <summary>
    /// Allow searching for taxes to meet certain criteria (such as CO2 concentration in 2100). 
    /// </summary>
	partial class PolicyTargetRunner : IScenarioRunner
    {
        IScenarioRunner _singleScenario = null;

        int _firstTaxYear = 2020;
        int _maxIterations = 100;
        int _initialTargetYear = -1;
        TotalPolicyCostCalculator _policyCostCalculator = null;
        PeriodVector<int> _numForwardLooking = null;
        int _numBackwardsLook = 0;
        MyValue _targetValue;
        double _maxTax = 4999;
        MyValue _tolerance;
        string _taxName = null;
        string _targetType = null;
        string _name = null;
        MyValue _pathDiscountRate;
        bool _hasParsedConfig = false;

        public PolicyTargetRunner()
        {
            Configuration conf = Configuration.Instance;
            if (conf.GetBool("debugChecking", false)) {
                if (conf.IsCalibrationActive) {
                    Logger.Default.Log(Level.Warning, "Calibration may be incompatible with target finding.");
                }
            }
        }

        public static string XmlNameStatic { get { return "policy-target-runner"; } }
        public string Name => XmlNameStatic;
        public Scenario Scenario => _singleScenario.Scenario;

        internal void ParseXml(XmlNode root)
        {
            // The configuration can be parsed only once; SetupScenarios skips reading the file
            // once this flag is set.
            Util.Assert(!_hasParsedConfig);
            _hasParsedConfig = true;

            _name = XmlHelper.GetAttr<string>(root, "name");

            foreach (XmlNode curr in root.ChildNodes)
            {
                if (curr.Name == "#comment") { }
                else if (curr.Name == "target-value") {
                    _targetValue = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "target-type") {
                    _targetType = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "tax-name") {
                    _taxName = XmlHelper.GetValue<string>(curr);
                }
                else if (curr.Name == "target-tolerance") {
                    _tolerance = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "path-discount-rate") {
                    _pathDiscountRate = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "first-tax-year") {
                    _firstTaxYear = XmlHelper.GetValue<int>(curr);
                }
                else if (curr.Name == "max-iterations") {
                    _maxIterations = XmlHelper.GetValue<int>(curr);
                }
                else if (curr.Name == "stabilization")
                {
                    // Stabilization sets a flag value that RunScenarios replaces with the year of
                    // the target's maximum value.
                    _initialTargetYear = ITarget.UseMaxTargetYearFlag;
                }
                else if (curr.Name == "overshoot")
                {
                    _initialTargetYear = XmlHelper.GetAttr<int>(curr, "year");
                }
                else if (curr.Name == "forward-look")
                {
                    var modeltime = Modeltime.Instance;

                    // A year attribute of 0 applies the value to every period; otherwise only the
                    // given year's entry is set.
                    if (XmlHelper.GetAttr<int>(curr, "year") == 0)
                    {
                        var value = XmlHelper.GetValue<int>(curr);

                        for (int per = 0; per < _numForwardLooking.Length; ++per)
                        {
                            _numForwardLooking[per] = value;
                        }
                    }
                    else
                    {
                        XmlHelper.InsertValueIntoList(curr, _numForwardLooking);
                    }
                }
                else if (curr.Name == "max-tax")
                {
                    _maxTax = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "backward-look")
                {
                    _numBackwardsLook = XmlHelper.GetValue<int>(curr);
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        public bool SetupScenarios(string name, List<string> scenComponents)
        {
            _singleScenario = new SingleScenarioRunner();
            bool success = _singleScenario.SetupScenarios(name, scenComponents);

            // Resize the initialized time vector to the size of the number of periods.
            _numForwardLooking = new PeriodVector<int>();

            // Read in the target details if not already provided
            if (!_hasParsedConfig)
            {
                string xmlInputFileName = Configuration.Instance.GetFile("policy-target-file", "");
                if (string.IsNullOrEmpty(xmlInputFileName)) {
                    return false;
                }

                Logger.Default.Log(Level.Notice, string.Format("Reading advanced target finder configuration file {0}", xmlInputFileName));
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the configuration file from pulling in external resources
                // during loading.
                doc.XmlResolver = null;
                doc.Load(xmlInputFileName);
                ParseXml(doc.DocumentElement);
            }

            // A target value is the only required setting; every other unset setting gets a
            // default below.
            if (!_targetValue.IsInited)
            {
                Logger.Default.Log(Level.Notice, "Must read in a target value for the policy.");
                return false;
            }

            // In case it wasn't read in
            if (string.IsNullOrEmpty(_targetType)) {
                _targetType = "concentration";
            }

            if (string.IsNullOrEmpty(_taxName)) {
                _taxName = "CO2";
            }

            if (!_pathDiscountRate.IsInited)
            {
                _pathDiscountRate = 0.05;
            }

            if (!_tolerance.IsInited)
            {
                _tolerance = 0.01;
            }

            // An initial target year of 0 is replaced by the model's end year.
            if (_initialTargetYear == 0) { // default to last year of model
                _initialTargetYear = Modeltime.Instance.EndYear;
            }
            return success;
        }

        public bool RunScenarios(int singlePeriod, Marketplace marketplace)
        {
            Logger.TargetFinderLog.Log(Level.Notice, "Performing the baseline run.");

            Scenario.Run(singlePeriod);

            var modeltime = Modeltime.Instance;

            // Use taxes from any post-calibration periods as our baseline taxes.
            var taxes = new double[modeltime.MaxPeriod];
            // Calibration periods keep a tax of 0; later periods take any bound policy price from
            // the baseline run.
            for (int i = modeltime.FinalCalibrationPeriod + 1; i < modeltime.MaxPeriod; ++i)
            {
                // Find the policy price if it is bound.
                double price = marketplace.GetPrice(_taxName, Scenario.World.Regions[0].Name, i, false);
                // A price of 1e6 is treated as unbound and leaves that period's tax at 0.
                if (price != Marketplace.NoMarketPrice)
                {
                    taxes[i] = price;
                }
            }

            SetTrialTaxes(taxes);

            if (Configuration.Instance.GetInt("restart-period", -1) != -1)
            {
                marketplace.StorePricesForCostCalculation();
            }

            // Create the target.
            IClimateModel climate = Scenario.World.ClimateModel;
            var policyTarget = Target.Create(_targetType + "-target", climate, _targetValue, _firstTaxYear);
            if (policyTarget == null)
            {
                return false;
            }

            // Do the initial target run to determine taxes necessary to hit the initial target year,
            // assumed to be the overshoot year
            bool success = SolveInitialTarget(taxes, policyTarget, _maxIterations, _tolerance);
            if(success)
            {
                var initialTargetYear = _initialTargetYear == ITarget.UseMaxTargetYearFlag ? policyTarget.YearOfMaxTargetValue : _initialTargetYear;
                var initialTargetPeriod = modeltime.YearToPeriod(initialTargetYear);
                if (modeltime.PeriodToYear(initialTargetPeriod) == initialTargetYear)
                {
                    // If the target year falls exactly on a period, the search starts one period
                    // later, because YearToPeriod rounds.
                    ++initialTargetPeriod; // YearToPeriod rounds instead of doing a strict lower or upper bound
                }
                initialTargetPeriod -= _numBackwardsLook;
                var firstTaxPeriod = modeltime.YearToPeriod(_firstTaxYear);
                // Backward look moves the start earlier, but never before the first tax period.
                initialTargetPeriod = Math.Max(initialTargetPeriod, firstTaxPeriod);

                // Go sequentially after the initial target to the end period. Success can change to fail if nothing
                // converges.
                for (int per = initialTargetPeriod; per < modeltime.MaxPeriod && success; ++per)
                {
                    int numToSkip = _numForwardLooking[per];

                    Util.Assert(numToSkip >= 0);

                    if (numToSkip == 0)
                    {
                        // Solve the target in the given period.
                        success &= SolveFutureTarget(taxes, policyTarget, _maxIterations, _tolerance, per);
                    }
                    else
                    {
                        // Skipping is limited to the last period; example: with 10 periods, period
                        // 8 and a skip of 5 skips only 1.
                        int remainingPeriods = per + numToSkip < modeltime.MaxPeriod ? numToSkip : modeltime.MaxPeriod - per - 1;
                        success &= SkipFuturePeriod(taxes, policyTarget, _maxIterations, _tolerance, per, per+remainingPeriods);
                    }


                } // end, all periods loop
            }

            Logger.TargetFinderLog.Log(Level.Notice, string.Format("Target finding for all years completed with status {0}.", success));
            
            // The DB holds the last trial run of the search: the scenario at the taxes found.
            Scenario.PrintOutputDB();
            _singleScenario.PrintOutput();
            
            // The cost curve is built only after the target search has succeeded.
            if(success && Configuration.Instance.GetBool("createCostCurve", false)) {
                
                _policyCostCalculator = new TotalPolicyCostCalculator(_singleScenario as SingleScenarioRunner);
                success &= _policyCostCalculator.CalculateAbatementCostCurve(marketplace);
            }

            return success;
        }

        /*! \brief Print the outputs of the target solution procedure
         */
        public void PrintOutput() {
            if (_policyCostCalculator != null) {
                _policyCostCalculator.PrintOutput();
            }
        }
    }

    interface ITarget
    {
        /// <summary>
        /// Target year that stands for the year in which the target's value peaks.
        /// </summary>
        public static int UseMaxTargetYearFlag => -1;
        int YearOfMaxTargetValue { get; }

        /// <summary>
        /// Reads the results of the latest run that the target is measured on.
        /// </summary>
        void Update(Scenario scenario, string gas);

        /// <summary>
        /// The distance of the latest run from the target in the year, relative to the target;
        /// positive when above it.
        /// </summary>
        double GetStatus(int year);
    }

    partial class Target
    {
    }
}
