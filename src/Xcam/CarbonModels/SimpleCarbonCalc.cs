/*
 * Tracks land-use-change carbon emissions for one land leaf, kept apart as above-ground and
 * below-ground yearly series over CarbonModelUtil.StartYear..EndYear, plus an above-ground carbon
 * stock series. Period 0 runs a single historic pass over LandUseHistory allocations. Each later
 * period interpolates the leaf's area linearly between the previous and current period years. Each
 * year's change is spread into later years, by a sigmoid table for above-ground carbon or by
 * exponential soil decay for below-ground carbon. eStoreResults adds a period's share into the
 * totals, eReverseCalc subtracts it again using values saved at store time, and eReturnTotal only
 * reports what the endYear total would become. SetLandUseObjects must be called before Calc, and
 * subclasses must supply densities, MatureAge and a sigmoid table per mature age.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Common;

using Xcam.Demographics;
using Xcam.Utils;
using Xcam.Containers;
using Xcam.LandAllocators;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Xcam.CarbonModels
{
    public abstract class SimpleCarbonCalc: ICarbonCalc
    {
        protected LandUseHistory _landUseHistory;
        internal LandUseHistory LandUseHistory { get { return _landUseHistory; } }
        /// <summary>
        /// Makes the historic pass run only once, and only on a call whose endYear is
        /// CarbonModelUtil.EndYear.
        /// </summary>
        private bool _hasCalculatedHistoricEmiss = false;
        protected YearVector<double> _totalEmissions;
        public YearVector<double> TotalEmissions { get { return _totalEmissions; } }
        protected YearVector<double> _totalEmissionsAbove;
        public YearVector<double> TotalEmissionsAbove { get { return _totalEmissionsAbove; } }
        protected YearVector<double> _totalEmissionsBelow;
        public YearVector<double> TotalEmissionsBelow { get { return _totalEmissionsBelow; } }
        /// <summary>
        /// Above-ground stock by year; the historic pass sets the model start year, and every
        /// non-reverse Calc sets the years of its period.
        /// </summary>
        protected YearVector<double> _carbonStock;
        public YearVector<double> CarbonStock { get { return _carbonStock; } }
        protected PeriodVector<double> _landUse = new PeriodVector<double>();
        private PeriodVector<YearVector<double>> _storedEmissionsAbove = new PeriodVector<YearVector<double>>();
        private PeriodVector<YearVector<double>> _storedEmissionsBelow = new PeriodVector<YearVector<double>>();
        /// <summary>
        /// A value of 100 gives a half-life of 10 years in the below-ground decay.
        /// </summary>
        private int _soilTimeScale;
        protected LandLeaf _landLeaf;
        internal LandLeaf LandLeaf { get { return _landLeaf; } }
        /// <summary>
        /// Indexed by period - 1: the stock at the previous period's year as it was when that
        /// period was stored, so a reverse pass starts from the same stock.
        /// </summary>
        private PeriodVector<double> _savedCarbonStock = new PeriodVector<double>();
        internal PeriodVector<double> SavedCarbonStock { get { return _savedCarbonStock; } }
        /// <summary>
        /// Indexed by period - 1: the leaf's allocation at store time, which a reverse pass uses as
        /// its starting area even if the leaf has changed since.
        /// </summary>
        private PeriodVector<double> _savedLandAllocation = new PeriodVector<double>();
        internal PeriodVector<double> SavedLandAllocation { get { return _savedLandAllocation; } }
        protected double _privateDiscountRate;
        /// <summary>
        /// Keyed by mature age; entry n is the fraction of a carbon change applied n years after
        /// the change year, so each array needs at least EndYear - year + 1 entries.
        /// </summary>
        protected Dictionary<int, double[]> _precalcSigmoidHelper = new Dictionary<int, double[]>();

        public SimpleCarbonCalc()
        {
            _totalEmissions = new YearVector<double>(CarbonModelUtil.StartYear, CarbonModelUtil.EndYear, 0);
            _totalEmissionsAbove = new YearVector<double>(CarbonModelUtil.StartYear, CarbonModelUtil.EndYear, 0);
            _totalEmissionsBelow = new YearVector<double>(CarbonModelUtil.StartYear, CarbonModelUtil.EndYear, 0);
            _carbonStock = new YearVector<double>(CarbonModelUtil.StartYear, CarbonModelUtil.EndYear, 0);
            _soilTimeScale = CarbonModelUtil.SoilTimeScale;
            Modeltime modeltime = Modeltime.Instance;
            // Period 0 gets no stored vector; each later vector starts at the first year of its
            // period, e.g. period year 2020 with a 5-year step gives 2016.
            for (int i = 1; i < _storedEmissionsAbove.Length; i++)
            {
                int start = modeltime.PeriodToYear(i) - modeltime.GetTimeStep(i) + 1;
                _storedEmissionsAbove[i] = new YearVector<double>(start, CarbonModelUtil.EndYear, 0);
                _storedEmissionsBelow[i] = new YearVector<double>(start, CarbonModelUtil.EndYear, 0);
            }
        }

        public virtual void SetLandUseObjects(LandUseHistory history, LandLeaf landLeaf)
        {
            _landUseHistory = history;
            _landLeaf = landLeaf;
        }

        public abstract void ParseXml(XmlNode node);

        public virtual void SetSoilTimeScale(int timeScale)
        {
            _soilTimeScale = timeScale;
        }

        public abstract void CompleteInit(double privateDiscountRateLand);

        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitCarbonCalc(this, period);
            AcceptDerived(visitor, period);
            visitor.EndVisitCarbonCalc(this, period);
        }

        protected virtual void AcceptDerived(IVisitor visitor, int period)
        {
            // nothing in the base class
        }

        public virtual double AboveGroundCarbonSubsidyDiscountFactor
        {
            get
            {
                if (MatureAge == 1)
                {
                    // implies age structure is very large
                    // if so, we don't need to credit with a discount factor
                    return 1;
                }
                // For MatureAge 50 this is -8.57e-13 * (-200)^5, about 0.274; MatureAge 250 gives
                // 0.
                return -8.57e-13 * Math.Pow(MatureAge - 250, 5);
            }
        }
        public virtual double BelowGroundCarbonSubsidyDiscountFactor
        {
            get
            {
                if (_soilTimeScale == 1)
                {
                    return 1;
                }
                // Yields k / (r + k); with a time scale of 100 (k about 0.0693) and a rate of 0.05
                // the factor is about 0.581.
                double halfTime = (_soilTimeScale / 10.0);
                double k = Math.Log(2) / halfTime;
                return 1 - (_privateDiscountRate / (_privateDiscountRate + k));
            }
        }
        public virtual double GetNetLandUseChangeEmission(int year)
        {
            return _totalEmissions[year];
        }



        public virtual void InitCalc(int period)
        {
            // Period 0 is never reversed; a later period is only undone when the leaf already
            // holds an allocation for it, removing that period's earlier contribution over the
            // full horizon.
            if (period > 0 && _landLeaf.HasLandAllocationCalculated(period))
            {
                Calc(period, CarbonModelUtil.EndYear, CarbonCalcMode.eReverseCalc);
            }
        }

        /// Calculate total emissions for given period and stores the them in the object. 
        /// Also updates stored carbon stock. Returns total emissions used sometimes for 
        /// internal calcs when we want to know what would happen to emissions if  
        /// emissions were calculated for a value which was not stored.
        public virtual double Calc(int period, int endYear, CarbonCalcMode calcMode)
        {
            Modeltime modeltime = Modeltime.Instance;
            if (period == 0)
            {
                //(Historic) emissions are calculated over the entire time horizon (StartYear/ EndYear)
                if (!_hasCalculatedHistoricEmiss && endYear == CarbonModelUtil.EndYear)
                {
                    double aboveGroundCarbon = _landUseHistory.HistoricAboveGroundCarbonDensity;
                    double belowGroundCarbon = _landUseHistory.HistoricBelowGroundCarbonDensity;
                    // Starting above-ground stock is the historic density times the allocation in
                    // the year before StartYear.
                    double prevLandBase = _landUseHistory.HistoricAboveGroundCarbonDensity * _landUseHistory.GetAllocation(CarbonModelUtil.StartYear - 1);
                    double prevLandValue = _landUseHistory.GetAllocation(CarbonModelUtil.StartYear - 1);

                    for (int year = CarbonModelUtil.StartYear; year <= _landUseHistory.MaxYear; year++)
                    {
                        double landValue = _landUseHistory.GetAllocation(year);
                        // Positive when land shrinks, so the below-ground amount passed on is
                        // carbon released.
                        double landValueChange = prevLandValue - landValue;
                        //Above ground Live biomass
                        CalcAboveGroundCarbonEmission(prevLandBase, prevLandValue, landValue, aboveGroundCarbon, year, endYear, _totalEmissionsAbove);
                        //Below ground Live Biomass
                        CalcBelowGroundCarbonEmission(landValueChange * belowGroundCarbon, year, endYear, _totalEmissionsBelow);

                        prevLandValue = landValue;
                        // Above-ground stock falls by the year's emission, which already includes
                        // spread-out amounts from earlier years; negative emissions (uptake) raise
                        // it.
                        prevLandBase -= _totalEmissionsAbove[year];
                        _totalEmissions[year] = _totalEmissionsAbove[year] + _totalEmissionsBelow[year];
                    }
                    // Flag that this has been calculated over the entire time horizon (StartYear...EndYear) once, and it does not need to be calculated over the entire horizon each time
                    _hasCalculatedHistoricEmiss = true;
                    // Whatever stock remains after the historic years becomes the stock at the
                    // model start year, which period 1 builds on.
                    _carbonStock[modeltime.StartYear] = prevLandBase;
                }
            }
            else
            {
                int currYear = modeltime.PeriodToYear(period);
                int prevYear = modeltime.PeriodToYear(period - 1);

                int year = prevYear + 1;
                // These vectors hold only this period's contribution, so the mode below can add,
                // subtract or just sum it without touching the totals during the loop.
                YearVector<double> totalEmissionsAbove = new YearVector<double>(year, endYear, 0);
                YearVector<double> totalEmissionsBelow = new YearVector<double>(year, endYear, 0);


                year = prevYear;
                // Period 1 starts from history; reverse mode uses the saved allocation so it
                // replays exactly the starting area the store pass used.
                double prevLandArea = (period == 1) ? _landUseHistory.GetAllocation(prevYear) :
                    calcMode != CarbonCalcMode.eReverseCalc ? _landLeaf.GetLandAllocation(_landLeaf.Name, period - 1)
                    : _savedLandAllocation[period - 1];

                //Get the yearly change in land area allocated to landleaf between previous and current period
                double landAreaChange = (_landLeaf.GetLandAllocation(_landLeaf.Name, period) - prevLandArea) / (currYear - prevYear);
                // Below-ground base uses the below-ground density; each year's difference from the
                // previous base is what decays into emissions.
                double prevCarbonBase = prevLandArea * GetActualBelowGroundCarbonDensity(year);

                year++;
                double currLandArea = prevLandArea;
                // Area grows by the same step each year, e.g. 100 to 130 over 5 years gives 106,
                // 112, ... 130. In reverse mode only the first year takes its above-ground base
                // from the saved stock; later years read _carbonStock, which reverse mode leaves
                // unchanged.
                for (; year <= currYear; year++)
                {
                    prevLandArea = currLandArea;
                    currLandArea = prevLandArea + landAreaChange;

                    double biomassCarbon = GetActualBelowGroundCarbonDensity(year);
                    double carbonBase = currLandArea * biomassCarbon;

                    //Above ground Live Biomass Dead organic matter
                    CalcAboveGroundCarbonEmission(
                            (calcMode == CarbonCalcMode.eReverseCalc && year - 1 == prevYear) ? _savedCarbonStock[period - 1]
                                : _carbonStock[year - 1], prevLandArea, currLandArea, GetActualAboveGroundCarbonDensity(year),
                            year, endYear, totalEmissionsAbove);

                    //Below ground Live  Biomass
                    CalcBelowGroundCarbonEmission(prevCarbonBase - carbonBase, year, endYear, totalEmissionsBelow);
                    // Both store and return-total modes write _carbonStock; the year's stock drops
                    // by the emissions already stored plus this period's above-ground amount.
                    if (calcMode != CarbonCalcMode.eReverseCalc)
                    {
                        _carbonStock[year] = _carbonStock[year - 1] - (_totalEmissionsAbove[year] + totalEmissionsAbove[year]);
                    }
                    prevCarbonBase = carbonBase;

                }
                if (calcMode == CarbonCalcMode.eStoreResults)
                {
                    // Adds the period's contribution from its first year to endYear, then saves
                    // the starting stock and allocation that a later reverse pass will need.
                    year = prevYear + 1;
                    for (; year <= endYear; year++)
                    {
                        _totalEmissionsAbove[year] += totalEmissionsAbove[year];
                        _totalEmissionsBelow[year] += totalEmissionsBelow[year];
                        _totalEmissions[year] = _totalEmissionsAbove[year] + _totalEmissionsBelow[year];
                    }
                    _savedCarbonStock[period - 1] = _carbonStock[prevYear];
                    _savedLandAllocation[period - 1] = _landLeaf.GetLandAllocation(_landLeaf.Name, period - 1);
                }
                else if (calcMode == CarbonCalcMode.eReverseCalc)
                {
                    // Subtracts exactly what a store pass with the same inputs would have added,
                    // restoring the totals from before that period.
                    year = prevYear + 1;
                    for (; year <= endYear; year++)
                    {
                        _totalEmissionsAbove[year] -= totalEmissionsAbove[year];
                        _totalEmissionsBelow[year] -= totalEmissionsBelow[year];
                        _totalEmissions[year] = _totalEmissionsAbove[year] + _totalEmissionsBelow[year];
                    }
                }
                else if (calcMode == CarbonCalcMode.eReturnTotal)
                {
                    // Reports the endYear total as if this period were stored, leaving the
                    // emission totals unchanged.
                    return _totalEmissions[endYear] + totalEmissionsAbove[endYear] + totalEmissionsBelow[endYear];
                }

            }
            return _totalEmissions[endYear];
        }

        internal void CalcAboveGroundCarbonEmission(double prevCarbonStock, double prevLandArea, double currLandArea,
            double prevCarbonDensity, int year, int endYear, YearVector<double> emissVector)
        {
            //Use only landchangearea vs carboncontentlivebiomassaboveground
            double carbonDiff = prevCarbonDensity * (prevLandArea - currLandArea);
            if (Util.IsEqual(carbonDiff, 0))
            {
                return; // no changes to emissions
            }
            // Growing land with a mature age above 1 takes up carbon gradually along the sigmoid
            // table, as negative emissions.
            if (MatureAge > 1 && carbonDiff < 0)
            {
                CalcSigmoidCurve(carbonDiff, year, endYear, emissVector);
            }
            else if (Util.IsEqual(prevLandArea, 0))
            {
                // Land starting from zero area takes up its full carbon at once in the change
                // year.
                emissVector[year] -= currLandArea * prevCarbonDensity;
            }
            else
            {
                // Lost area first emits the carbon the land actually holds per unit area. E.g.
                // stock 900 on 10 units with density 100, falling to 8 units, emits 180 now, and
                // the 20 still missing from the density is spread along the sigmoid.
                emissVector[year] += (prevCarbonStock / prevLandArea) * (prevLandArea - currLandArea);
                if (MatureAge > 1)
                {
                    double lostCarbon = ((prevLandArea - currLandArea) * (prevCarbonDensity - (prevCarbonStock / prevLandArea)));
                    CalcSigmoidCurve(lostCarbon, year, endYear, emissVector);

                }
            }
        }

        internal void CalcBelowGroundCarbonEmission(double carbonDiff, int year, int endYear, YearVector<double> emissVector)
        {
            if (Util.IsEqual(carbonDiff, 0))
            {
                return; // no emissions
            }
            // Cumulative release after t years is carbonDiff * (1 - exp(-k t)). With a time scale
            // of 100, about 6.7% falls in the first year and 50% by year 10. Only the share up to
            // endYear is ever recorded.
            double halfTime = (_soilTimeScale / 10.0);
            double k = Math.Log(2) / halfTime;

            int timeStep = 0;
            double prevDiff = 0;
            for (int i = year; i <= endYear; i++)
            {
                timeStep++;
                double currDiff = carbonDiff * (1 - Math.Exp(-1 * k * timeStep));
                emissVector[i] += (currDiff - prevDiff);
                prevDiff = currDiff;
            }
        }

        private void CalcSigmoidCurve(double carbonDiff, int year, int endYear, YearVector<double> emissVector)
        {
            Util.Assert(MatureAge > 1);
            // The table for the current MatureAge must already be present; the dictionary indexer
            // throws KeyNotFoundException otherwise.
            double[] sigmoidHelper = _precalcSigmoidHelper[MatureAge];
            for (int i = year; i <= endYear; i++)
            {
                emissVector[i] += sigmoidHelper[i - year] * carbonDiff;
            }
        }

        public abstract void SetMatureAge(int matureAge);

        public abstract MyValue GetActualAboveGroundCarbonDensity(int year);

        public abstract MyValue GetActualBelowGroundCarbonDensity(int year);
        public abstract int MatureAge { get; }
        public abstract string XmlName { get; }

        public virtual double GetAboveGroundCarbonStock(int year)
        {
            // Years before the model start year report no stock.
            if (year < Modeltime.Instance.StartYear)
            {
                return 0;
            }
            return _carbonStock[year];
        }

        public double GetNetLandUseChangeEmissionAbove(int year)
        {
            return _totalEmissionsAbove[year];
        }

        public double GetNetLandUseChangeEmissionBelow(int year)
        {
            return _totalEmissionsBelow[year];
        }

        /// <summary>
        /// Copy with its own emission and stock vectors; the sigmoid table is shared.
        /// </summary>
        public virtual ICarbonCalc Clone()
        {
            // MemberwiseClone leaves the land history, leaf and per-period stored emission vectors
            // shared with the original; only the vectors replaced below are separate.
            SimpleCarbonCalc clone = MemberwiseClone() as SimpleCarbonCalc;
            clone._totalEmissions = CopyYears(_totalEmissions);
            clone._totalEmissionsAbove = CopyYears(_totalEmissionsAbove);
            clone._totalEmissionsBelow = CopyYears(_totalEmissionsBelow);
            clone._carbonStock = CopyYears(_carbonStock);
            clone._landUse = _landUse.Clone();
            clone._savedCarbonStock = _savedCarbonStock.Clone();
            clone._savedLandAllocation = _savedLandAllocation.Clone();
            return clone;
        }

        private static YearVector<double> CopyYears(YearVector<double> years)
        {
            // Only the StartYear..EndYear range is copied, matching the range every series here is
            // built with.
            YearVector<double> copy = new YearVector<double>(CarbonModelUtil.StartYear, CarbonModelUtil.EndYear, 0);
            for (int year = CarbonModelUtil.StartYear; year <= CarbonModelUtil.EndYear; year++)
            {
                copy[year] = years[year];
            }
            return copy;
        }

    }
}
