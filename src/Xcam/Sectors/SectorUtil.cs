using System;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Helpers shared by sectors, technologies, resources and policies: trial markets, supply
    /// bounds, log-share normalization, price ratios and gap filling of period vectors.
    /// </summary>
    internal static class SectorUtil
    {
        /// <summary>
        /// Lowest price (or price ratio) handed to a demand function. Below it the demand is taken
        /// at the threshold and then raised by AdjustDemandForNegativePrice.
        /// </summary>
        internal const double DemandPriceThreshold = 0.001;

        /// <summary>
        /// Fills every period that is not set by linear interpolation, by year, between the set
        /// periods around it. Periods after the last set period take its value; periods before the
        /// first set period, and a vector with no set period, are left as they are.
        /// </summary>
        internal static void FillMissingPeriodVectorInterpolated(PeriodVector<MyValue> values)
        {
            Modeltime modeltime = Modeltime.Instance;
            int previous = -1;
            for (int period = 0; period < values.Length; period++)
            {
                if (!values[period].IsInited)
                {
                    continue;
                }
                if (previous != -1)
                {
                    for (int gap = previous + 1; gap < period; gap++)
                    {
                        values[gap] = Util.LinearInterpolateY(modeltime.PeriodToYear(gap), modeltime.PeriodToYear(previous),
                            modeltime.PeriodToYear(period), values[previous], values[period]);
                    }
                }
                previous = period;
            }

            if (previous != -1)
            {
                for (int period = previous + 1; period < values.Length; period++)
                {
                    values[period] = values[previous];
                }
            }
        }

        /// <summary>
        /// Fills every period that is not set with the value of the next set period (step values).
        /// Periods after the last set period take its value; a vector with no set period is left
        /// as it is.
        /// </summary>
        internal static void FillMissingPeriodVectorNextAvailable(PeriodVector<MyValue> values)
        {
            int next = -1;
            for (int period = values.Length - 1; period >= 0; period--)
            {
                if (values[period].IsInited)
                {
                    if (next == -1)
                    {
                        for (int later = period + 1; later < values.Length; later++)
                        {
                            values[later] = values[period];
                        }
                    }
                    next = period;
                }
                else if (next != -1)
                {
                    values[period] = values[next];
                }
            }
        }

        /// <summary>
        /// Turns log unnormalized shares into shares that sum to one, in place. Returns the sum of
        /// exp(share - largest) (Item1) and the largest log share (Item2), so the unnormalized sum
        /// is Item1 * exp(Item2). When every log share is negative infinity (or there is none),
        /// all shares become 0 and Item1 is 0.
        /// </summary>
        internal static Tuple<double, double> NormalizeLogShares(double[] logShares)
        {
            double largest = double.NegativeInfinity;
            for (int i = 0; i < logShares.Length; i++)
            {
                largest = Math.Max(largest, logShares[i]);
            }

            double sum = 0;
            for (int i = 0; i < logShares.Length; i++)
            {
                // exp(-inf) is 0, so every share is 0 when the largest is negative infinity.
                logShares[i] = double.IsNegativeInfinity(largest) ? 0 : Math.Exp(logShares[i] - largest);
                sum += logShares[i];
            }

            if (sum > 0)
            {
                for (int i = 0; i < logShares.Length; i++)
                {
                    logShares[i] /= sum;
                }
            }
            return Tuple.Create(sum, largest);
        }

        /// <summary>
        /// Sets the lower and upper supply price bounds in the market info of a good for a period.
        /// </summary>
        internal static void SetSupplyBehaviorBounds(string goodName, string regionName, double lowerBound, double upperBound,
            int period, Marketplace marketplace)
        {
            Info marketInfo = marketplace.GetMarketInfo(goodName, regionName, period, true);
            marketInfo.SetDouble("lower-bound-supply-price", lowerBound);
            marketInfo.SetDouble("upper-bound-supply-price", upperBound);
        }

        /// <summary>
        /// The good name of the trial market of a sector (or other trial market name).
        /// </summary>
        internal static string GetTrialMarketName(string sectorName)
        {
            return sectorName + "-trial-market";
        }

        /// <summary>
        /// Creates the trial-value market of a sector in the market named marketName (the region
        /// when empty). A new market is solved from period 1 on and takes its price and output unit
        /// from the output-unit of info. Returns true if the market is new.
        /// </summary>
        internal static bool CreateTrialSupplyMarket(string regionName, string sectorName, Info info, string marketName,
            Marketplace marketplace)
        {
            string trialName = GetTrialMarketName(sectorName);
            bool isNewMarket = marketplace.CreateMarket(regionName, string.IsNullOrEmpty(marketName) ? regionName : marketName,
                trialName, MarketType.TrialValue);
            if (isNewMarket)
            {
                Info marketInfo = marketplace.GetMarketInfo(trialName, regionName, 0, true);
                string unit = info.GetString("output-unit", false);
                marketInfo.SetString("price-unit", unit);
                marketInfo.SetString("output-unit", unit);
                for (int period = 1; period < Modeltime.Instance.MaxPeriod; period++)
                {
                    marketplace.SetMarketToSolve(trialName, regionName, period);
                }
            }
            return isNewMarket;
        }

        /// <summary>
        /// The trial supply of a sector: the price of its trial-value market, which equals its
        /// supply.
        /// </summary>
        internal static double GetTrialSupply(string regionName, string sectorName, int period, Marketplace marketplace)
        {
            return marketplace.GetPrice(GetTrialMarketName(sectorName), regionName, period, true);
        }

        /// <summary>
        /// Adds a demand to the trial market of a sector.
        /// </summary>
        internal static void AddToTrialDemand(string regionName, string sectorName, string techName, double value, int period,
            Marketplace marketplace)
        {
            marketplace.AddToDemand(GetTrialMarketName(sectorName), regionName, techName, value, period, true);
        }

        /// <summary>
        /// Raises a demand that was calculated at DemandPriceThreshold for a price below it: the
        /// demand grows linearly by its own size per unit of price below the threshold, so it is
        /// continuous at the threshold.
        /// </summary>
        internal static double AdjustDemandForNegativePrice(double demand, double price)
        {
            return demand * (1.0 + (DemandPriceThreshold - price));
        }

        /// <summary>
        /// The price of a good in period over its price in basePeriod (NaN or infinite when the
        /// base price is 0).
        /// </summary>
        internal static double CalcPriceRatio(string regionName, string goodName, int basePeriod, int period, Marketplace marketplace)
        {
            return marketplace.GetPrice(goodName, regionName, period, true) / marketplace.GetPrice(goodName, regionName, basePeriod, true);
        }

        /// <summary>
        /// Capacity (GW) that produces the energy (EJ) in a year at the capacity factor; the
        /// inverse of the 8760 h and 3.6e-6 EJ/GWh that IntermittentTechnology uses for backup
        /// energy.
        /// </summary>
        internal static double ConvertEnergyToCapacity(double capacityFactor, double energy)
        {
            const double HOURS_PER_YEAR = 8760;
            const double EJ_PER_GWH = 3.6e-6;
            return energy / (HOURS_PER_YEAR * capacityFactor * EJ_PER_GWH);
        }

        /// <summary>
        /// The good name of the total final energy (TFE) market of a final demand.
        /// </summary>
        internal static string CreateTFEMarketName(string finalDemandName)
        {
            return finalDemandName + "-TFE";
        }

        /// <summary>
        /// Marks the market of a final demand, in every period, as one whose demand is final
        /// energy.
        /// </summary>
        internal static void SetFinalEnergyFlag(string regionName, string finalDemandName, Marketplace marketplace)
        {
            for (int period = 0; period < Modeltime.Instance.MaxPeriod; period++)
            {
                marketplace.GetMarketInfo(finalDemandName, regionName, period, true).SetBool("is-final-energy", true);
            }
        }

        /// <summary>
        /// The factor that scales fixed output down to the market demand when the fixed output
        /// exceeds it; 1 otherwise.
        /// </summary>
        internal static double CalcFixedOutputScaleFactor(double marketDemand, double fixedOutput)
        {
            return fixedOutput > marketDemand ? marketDemand / fixedOutput : 1.0;
        }
    }
}
