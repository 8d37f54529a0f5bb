using System;
using System.Linq;
using Common;
using Xcam.Policy;
using Xcam.Utils;
using static Xcam.Utils.Logger;

namespace Xcam.TargetFinder
{
    /// <summary>
    /// The tax search: each trial sets a tax path, reruns the scenario and asks the target how
    /// far off the run is.
    /// </summary>
    partial class PolicyTargetRunner
    {
        /// <summary>
        /// Sets the taxes, one per period, as one global tax on the tax gas for every region.
        /// </summary>
        void SetTrialTaxes(double[] taxes)
        {
            var values = new PeriodVector<double>();
            for (int per = 0; per < taxes.Length; ++per)
            {
                values[per] = taxes[per];
            }
            Scenario.SetTax(new GhgPolicy(_taxName, "global", values));
        }

        /// <summary>
        /// Finds the tax path from the first tax year that meets the target in the initial target
        /// year.
        /// </summary>
        bool SolveInitialTarget(double[] taxes, ITarget target, int maxIterations, double tolerance)
        {
            var modeltime = Modeltime.Instance;
            return SolveTaxPath(taxes, target, maxIterations, tolerance, modeltime.YearToPeriod(_firstTaxYear),
                                _initialTargetYear, modeltime.MaxPeriod - 1);
        }

        /// <summary>
        /// Finds the tax in the period that meets the target in that period's year.
        /// </summary>
        bool SolveFutureTarget(double[] taxes, ITarget target, int maxIterations, double tolerance, int period)
        {
            return SolveTaxPath(taxes, target, maxIterations, tolerance, period, Modeltime.Instance.PeriodToYear(period), period);
        }

        /// <summary>
        /// Finds the tax in the period that meets the target in the later period lookPeriod, with
        /// the taxes in between on the path from it.
        /// </summary>
        bool SkipFuturePeriod(double[] taxes, ITarget target, int maxIterations, double tolerance, int period, int lookPeriod)
        {
            return SolveTaxPath(taxes, target, maxIterations, tolerance, period, Modeltime.Instance.PeriodToYear(lookPeriod), lookPeriod);
        }

        /// <summary>
        /// Bisects on the tax of firstPeriod between zero and the maximum tax until the target's
        /// status in targetYear is within the tolerance. A target met at zero tax keeps it. Each
        /// trial runs the scenario through lastPeriod; the last trial run is the solution.
        /// </summary>
        bool SolveTaxPath(double[] taxes, ITarget target, int maxIterations, double tolerance,
                          int firstPeriod, int targetYear, int lastPeriod)
        {
            double low = 0;
            double high = _maxTax;
            double status = RunTrial(taxes, target, firstPeriod, low, targetYear, lastPeriod);
            if (status <= tolerance)
            {
                LogTaxes("Target met without a tax.", taxes);
                return true;
            }

            status = RunTrial(taxes, target, firstPeriod, high, targetYear, lastPeriod);
            if (status > tolerance)
            {
                LogTaxes("Target cannot be met below the maximum tax.", taxes);
                return false;
            }

            for (int iter = 0; iter < maxIterations && Math.Abs(status) > tolerance; ++iter)
            {
                // Emissions fall as the tax rises, so a run above the target raises the lower bound.
                if (status > 0)
                {
                    low = taxes[firstPeriod];
                }
                else
                {
                    high = taxes[firstPeriod];
                }
                status = RunTrial(taxes, target, firstPeriod, (low + high) / 2, targetYear, lastPeriod);
            }

            bool solved = Math.Abs(status) <= tolerance;
            LogTaxes(solved ? "Target met." : "Target finding did not converge.", taxes);
            return solved;
        }

        /// <summary>
        /// Sets taxes from firstPeriod on to tax, rising at the path discount rate and capped at the
        /// maximum tax, runs through lastPeriod and returns the target's status in targetYear.
        /// </summary>
        double RunTrial(double[] taxes, ITarget target, int firstPeriod, double tax, int targetYear, int lastPeriod)
        {
            var modeltime = Modeltime.Instance;
            int firstYear = modeltime.PeriodToYear(firstPeriod);
            for (int per = firstPeriod; per < taxes.Length; ++per)
            {
                double pathTax = tax * Math.Pow(1 + _pathDiscountRate, modeltime.PeriodToYear(per) - firstYear);
                taxes[per] = Math.Min(pathTax, _maxTax);
            }

            SetTrialTaxes(taxes);
            Scenario.Run(lastPeriod);
            target.Update(Scenario, _taxName);
            double status = target.GetStatus(targetYear);

            Logger.TargetFinderLog.Log(Level.Notice, string.Format("Trial tax {0} from {1}: status {2} in target year {3}.",
                                                                   tax, firstYear, status,
                                                                   targetYear == ITarget.UseMaxTargetYearFlag ? target.YearOfMaxTargetValue : targetYear));
            return status;
        }

        void LogTaxes(string msg, double[] taxes)
        {
            var modeltime = Modeltime.Instance;
            var years = taxes.Select((tax, per) => string.Format("{0}={1}", modeltime.PeriodToYear(per), tax));
            Logger.TargetFinderLog.Log(Level.Notice, string.Format("{0} Taxes: {1}", msg, string.Join(", ", years)));
        }

        public void Cleanup()
        {
            _singleScenario.Cleanup();
        }
    }
}
