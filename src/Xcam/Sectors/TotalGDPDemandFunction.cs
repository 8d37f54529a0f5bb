/*
 * Demand growth multiplier for one period: priceRatio^priceElasticity × (total GDP
 * ratio)^incomeElasticity, with no population term. For example, a price ratio of 1.1 with
 * elasticity −0.5 and GDP growth of 1.2 with elasticity 1 give about 0.953 × 1.2 ≈ 1.144.
 */
using System;
using Xcam.Containers;
using Xcam.Demographics;

namespace Xcam.Sectors
{
    /// <summary>
    /// Demand function driven by price and total GDP growth.
    /// </summary>
    class TotalGDPDemandFunction : IDemandFunction
    {
        public virtual bool IsPerCapitaBased
        {
            get { return false; }
        }

        public virtual double CalcDemand(Demographic demographics, GDP gdp, double priceElasticity, double incomeElasticity, double priceRatio, int period)
        {
            // Period 0 has no previous period, so the multiplier is 1.
            if (period == 0)
            {
                return 1.0;
            }

            double gdpRatio = gdp.GetGDP(period) / gdp.GetGDP(period - 1);
            return Math.Pow(priceRatio, priceElasticity) * Math.Pow(gdpRatio, incomeElasticity);
        }

        /// <summary>
        /// Population arguments are ignored, which keeps the signature shared with the per-capita
        /// function.
        /// </summary>
        public double CalcDemand(double pop, double prevPop, double gdp, double prevGdp, double priceElasticity, double incomeElasticity, double priceRatio, int period)
        {
            double gdpRatio = gdp / prevGdp;
            return Math.Pow(priceRatio, priceElasticity) * Math.Pow(gdpRatio, incomeElasticity);
        }

        public virtual IDemandFunction Clone()
        {
            return this.MemberwiseClone() as TotalGDPDemandFunction;
        }
    }
}
