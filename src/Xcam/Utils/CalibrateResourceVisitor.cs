/*
 * Sets a price adder on each sub-resource in a calibrated period. The adder is the cost read off
 * the sub-resource's grade supply curve at the calibration production, minus the market price for
 * its resource and region. StartVisitResource records the resource name that the sub-resource
 * hooks pass to the marketplace, so those hooks must run between a resource's Start and End calls.
 * The region and marketplace are fixed for each instance. Periods without a calibration value, and
 * period 0, get an adder of 0, with a warning when a nonzero user value is overwritten.
 */
using System;
using System.Linq;
using Xcam.Containers;
using Xcam.Resources;
using Xcam.Markets;
using Common;

namespace Xcam.Utils
{
    class CalibrateResourceVisitor : DefaultVisitor
    {
        public CalibrateResourceVisitor(string regionName, Marketplace marketplace)
        {
            _currentRegionName = regionName;
            _marketplace = marketplace;
        }

        public override void StartVisitResource(Resource resource, int period)
        {
            _currentResourceName = resource.Name;
        }
        public override void EndVisitResource(Resource resource, int period)
        {
            // Cleared so that a sub-resource visited outside a resource passes null as the
            // resource name rather than a stale one.
            _currentResourceName = null;
        }
        public override void StartVisitSubResource(SubResource subResource, int period)
        {
            // A value of -1 marks a period without calibration. Period 0 is excluded because the
            // target needs CumulProd of the period before it.
            if (subResource.CalProduction[period] != -1 && period > 0)
            {
                // target cumulative production
                double target = subResource.CumulProd[period - 1] + subResource.CalProduction[period] * Modeltime.Instance.GetTimeStep(period);

                // loop through the grades
                // don't worry about production more expensive than the highest grade, it won't be needed
                double cumul = 0;
                int i; // loop index
                double currGradeAvail = 0;
                // Stops one index past the grade whose cumulative availability first reaches the
                // target. Example: availabilities 10, 20 and 30 with target 25 give cumul 10 then
                // 30, leaving i = 2 and currGradeAvail = 20, which is the grade at index 1.
                for (i = 0; cumul < target && i < subResource.Grades.Count; ++i)
                {
                    currGradeAvail = subResource.Grades[i].Available;
                    cumul += currGradeAvail;
                }

                // interpolate
                double fractionOfGradeNeeded = 0;
                // currGradeAvail stays 0 when no grade was visited (a target of 0 or below, or no
                // grades), which leaves the fraction at 0.
                if (currGradeAvail > 0)
                {
                    // Share of the last visited grade that is consumed: in the example, (25 - (30
                    // - 20)) / 20 = 0.75. If the grades run out before the target, the fraction
                    // can exceed 1.
                    fractionOfGradeNeeded = (target - (cumul - currGradeAvail)) / currGradeAvail;
                }

                double cheaperGradeCost = 0;
                // i is 0 only when the loop never ran, and the cheaper cost then stays 0.
                if (i > 0)
                {
                    cheaperGradeCost = subResource.Grades[i - 1].GetCost(period);
                }
                // The last grade has no dearer grade above it, so a target within it takes its cost.
                double currGradeCost = i < subResource.Grades.Count ? subResource.Grades[i].GetCost(period) : cheaperGradeCost;
                // Equivalent to cheaperGradeCost + fraction * (currGradeCost - cheaperGradeCost).
                // In the example the result lies 75% of the way from the cost of grade 1 to that
                // of grade 2. When no grade was visited, a fraction of 0 makes the result 0.
                double aveGradeCost = currGradeCost - (1 - fractionOfGradeNeeded) * (currGradeCost - cheaperGradeCost);

                // Create Calibration Price Adder
                double priceAdder = aveGradeCost - _marketplace.GetPrice(_currentResourceName, _currentRegionName, period, true);

                subResource.PriceAdder[period] = priceAdder;
            }
            else if (subResource.PriceAdder[period].IsInited == false || (double)subResource.PriceAdder[period] == 0)
            {
                // Unset and zero adders are both normalized to 0 without a warning.
                subResource.PriceAdder[period] = 0;
            }
            else
            {
                string msg = string.Format("User input value {0} for price-adder variable in SubResource being re-set in period {1}",
                              subResource.PriceAdder[period], period);
                Logger.Default.Log(Logger.Level.Warning, msg);
                // A nonzero user value is overwritten after the warning, so every uncalibrated
                // period ends with an adder of 0.
                subResource.PriceAdder[period] = 0;
            }

        }
        public override void StartVisitSubRenewableResource(SubRenewableResource subResource, int period)
        {
            // Unlike the depletable case, the test is > 0, so zero and negative calibration values
            // count as uncalibrated. The target here is annual production, not a cumulative
            // amount.
            if (subResource.CalProduction[period] > 0 && period > 0)
            {
                // target annual production
                double target = subResource.CalProduction[period];

                // loop through the grades
                // don't worry about production more expensive than the highest grade, it won't be needed
                int i = 0;
                double topOfGrade = 0;
		        // Grade 0 is never tested as a top, because i is incremented before the lookup and
		        // the first candidate is grade 1, scaled by the maximum annual sub-resource.
		        // Example: availabilities 0, 0.5 and 1.0 with a maximum of 100 and a target of 60
		        // give tops of 50 then 100, ending at i = 2.
		        for (; topOfGrade < target && i < subResource.Grades.Count; ) 
		        {
			        i++;
			        if (i < subResource.Grades.Count)
			        {
				        topOfGrade = subResource.Grades[i].Available * subResource.GetMaxAnnualSubResource(period);
			        }
		        }

		        // interpolate between the two grades needed to meet the target
		        if (i == subResource.Grades.Count ) 
		        {
			        // calibration value is greater than top of supply curve
                    string msg = string.Format("Calibration value for {0} in {1} is greater than the top of the supply curve.",
                                  _currentResourceName, _currentRegionName);
                    Logger.Default.Log(Logger.Level.Warning, msg);
                    subResource.PriceAdder[period] = 0;
                    return;
		        }

                // Holds here because a positive target forces at least one pass of the loop
                // whenever grades exist.
                Util.Assert(i > 0);
                double cheaperGradeAvail = subResource.Grades[i - 1].Available * subResource.GetMaxAnnualSubResource(period);
                // In the example, (60 - 50) / (100 - 50) = 0.2.
                double fractionOfGradeNeeded = (target - cheaperGradeAvail) / ((topOfGrade) - cheaperGradeAvail);
		        double cheaperGradeCost = subResource.Grades[i-1].GetCost(period);
		        double moreExpensiveGradeCost = subResource.Grades[i].GetCost(period);
		        // Linear between the two grades' costs: 20% of the way from grade 1's cost to
		        // grade 2's cost in the example.
		        double aveGradeCost = cheaperGradeCost + fractionOfGradeNeeded * ( moreExpensiveGradeCost - cheaperGradeCost );

                // Create Calibration Price Adder
                double priceAdder = aveGradeCost - _marketplace.GetPrice(_currentResourceName, _currentRegionName, period, true);

                subResource.PriceAdder[period] = priceAdder;
            }
	        else if ( subResource.PriceAdder[period].IsInited == false || (double)subResource.PriceAdder[period] == 0 )
            { 
		        subResource.PriceAdder[ period ] = 0;
            }
            else
            {
                string msg = string.Format("User input value >{0} < for price-adder variable in SubRenewableResource being re-set in period {1}.",
                                    subResource.PriceAdder[period], period);
                Logger.Default.Log(Logger.Level.Warning, msg);
                subResource.PriceAdder[period] = 0;
            }
        }
        /// <summary>
        /// Overridden with an empty body, so reserve sub-resources get no price adder from this
        /// visitor.
        /// </summary>
        public override void StartVisitReserveSubResource(ReserveSubResource reserveSubResource, int period)
        {
        }

        private string _currentRegionName;
        /// <summary>
        /// Set only while a resource is being visited. The sub-resource hooks read it for the price
        /// lookup and for warning text.
        /// </summary>
        private string _currentResourceName;
        Marketplace _marketplace;
    }
}
