/*
 * Demand function with two CalcDemand forms, one from demographic and GDP objects and one from raw
 * current and previous population and GDP, both using price and income elasticities and a price
 * ratio.
 */
using Common;
using Xcam.Containers;
using Xcam.Demographics;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    public interface IDemandFunction
    {
        bool IsPerCapitaBased { get; }
        double CalcDemand(Demographic demographics, GDP gdp, double priceElasticity, double incomeElasticity, double priceRatio, int period);
        IDemandFunction Clone();
        double CalcDemand(double pop, double prevPop, double gdp, double prevGdp, double priceElasticity, double incomeElasticity, double priceRatio, int period);
    }

}
