/*
 * Demand growth multiplier for one period: priceRatio^priceElasticity × (GDP per capita
 * ratio)^incomeElasticity × population ratio. For example, a price ratio of 1, per-capita GDP
 * growth of 1.2 with elasticity 0.5, and population growth of 1.1 give about 1.095 × 1.1 ≈ 1.205.
 */
using System;
using Xcam.Containers;
using Xcam.Demographics;

namespace Xcam.Sectors
{
    /// <summary>
    /// Demand function driven by price, GDP per capita and population growth.
    /// </summary>
    class PerCapitaGDPDemandFunction : IDemandFunction
    {
        public virtual bool IsPerCapitaBased
        {
            get { return true; }
        }

        public virtual double CalcDemand(Demographic demographics, GDP gdp, double priceElasticity, double incomeElasticity, double priceRatio, int period)
        {
            // Period 0 has no previous period, so the multiplier is 1.
            if (period == 0)
            {
                return 1.0;
            }

            double gdpPerCapitaRatio = gdp.GetGDPperCap(period) / gdp.GetGDPperCap(period - 1);
            double populationRatio = demographics.GetTotal(period) / demographics.GetTotal(period - 1);
            return Math.Pow(priceRatio, priceElasticity) * Math.Pow(gdpPerCapitaRatio, incomeElasticity) * populationRatio;
        }

        /// <summary>
        /// The caller passes the values directly, and the gdp / prevGdp ratio stands in for the
        /// per-capita ratio.
        /// </summary>
        public double CalcDemand(double pop, double prevPop, double gdp, double prevGdp, double priceElasticity, double incomeElasticity, double priceRatio, int period)
        {
            double gdpRatio = gdp / prevGdp;
            double populationRatio = pop / prevPop;
            return Math.Pow(priceRatio, priceElasticity) * Math.Pow(gdpRatio, incomeElasticity) * populationRatio;
        }

        public virtual IDemandFunction Clone()
        {
            return this.MemberwiseClone() as PerCapitaGDPDemandFunction;
        }
    }
}
