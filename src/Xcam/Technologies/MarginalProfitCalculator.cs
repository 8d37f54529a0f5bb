/*
 * Measures short-term marginal profit for a technology as revenue minus energy cost, relative to
 * cost, with the loss floored at -1.
 */
using System;
using Xcam.Functions;
using Xcam.Utils;
using Common;

namespace Xcam.Technologies {
	public class MarginalProfitCalculator {
		public MarginalProfitCalculator(Technology tech) {
			_technology = tech;
		}

		/// <summary>
		/// GHG cost is added to both revenue and cost, so it cancels in the numerator and only
		/// enlarges the denominator; example: revenue 12, cost 10, GHG 2 give 2/12 ≈ 0.167.
		/// </summary>
		internal double CalcShortTermMarginalProfit(string regionName, string sectorName, int period) {
			// Note, this is capacity factor adjusted.
			double ghgCost = _technology.GetTotalGHGCost(regionName, sectorName, period);
			double revenue = _technology.GetMarginalRevenue(regionName, sectorName, period) + ghgCost;
			double cost = _technology.GetEnergyCost(regionName, sectorName, period) + ghgCost;

			// Cap loss at 100%
			return Math.Max((revenue - cost) / (Math.Abs(cost) + Util.VerySmallNumber), -1);
		}

		Technology _technology;
	}


}
