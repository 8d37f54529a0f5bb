/*
 * Models a region's GDP by period, from parsed inputs through labor-driven growth to energy-price
 * adjustment and PPP conversion. ParseXml reads base GDP, the PPP factor, the energy elasticity
 * and per-period labor data. InitData then fills gaps, computes the labor force and calls
 * InitialGDPcalc period by period in ascending order. That order matters because each period grows
 * from the previous period's adjusted GDP, and the PPP delta is set once at the base PPP period.
 * AdjustGDP later scales GDP after calibration by a price ratio, and the getters read the stored
 * vectors, logging an error when a period's adjusted flag is unset.
 */
using System;
using System.Xml;
using Common;
using Xcam.Utils;
using Xcam.Demographics;

namespace Xcam.Containers
{
    public class GDP : IParsable, IRoundTrippable, IVisitable
    {
        /// <summary>
        /// Converted to a period in GetPPPMERRatio. The PPP delta is computed at that period, and
        /// periods before it use the conversion factor unchanged.
        /// </summary>
        private const int BASE_PPP_YEAR = 1990;

        public static string XmlNameStatic { get { return "GDP"; } }

        public GDP() { }

        // IParsable Implementation:
        public virtual void ParseXml(XmlNode aNode)
        {
            foreach(XmlNode curr in aNode.ChildNodes) {
                if(curr.Name == "PPPConvert") {
                    _PPPConversionFact = XmlHelper.GetValue<double>(curr);
                    // The constRatio attribute makes GetPPPMERRatio use this factor for every
                    // period.
                    _constRatio = XmlHelper.IsAttrTrue(curr, "constRatio");
                } else if(curr.Name == "baseGDP") {
                    _baseGDP = XmlHelper.GetValue<double>(curr);
                } else if (curr.Name == "GDP-unit") {
                    // _GDPUnit is static, so this value becomes the unit that GDPUnit reports for
                    // every GDP instance.
                    _GDPUnit = XmlHelper.GetValue<string>(curr); // XML gdpUnit.value
                } else if(curr.Name == "e_GDP_elas") {
                    _energyGDPElasticity = XmlHelper.GetValue<double>(curr);
                } else if(curr.Name == "laborproductivity") {
                    XmlHelper.InsertValueIntoList(curr, _laborProdGrowthRate);
                } else if(curr.Name == "laborforce") {
                    XmlHelper.InsertValueIntoList(curr, _laborForceParticipationPercent);
                } else {
                    XmlHelper.ProcessUnknownNode(XmlNameStatic, curr.Name);
                }
            }
        }
        // End IParsable Implementation

        // IRoundTrippable Implementation:
        public GDP Clone()
        {
            // MemberwiseClone copies scalars and shares the vector references. Each vector field
            // is then replaced by its own Clone() so that the copy's period data stays apart from
            // the original's.
            GDP retValue = this.MemberwiseClone() as GDP;
            retValue._laborProdGrowthRate = _laborProdGrowthRate.Clone();
            retValue._laborForceParticipationPercent = _laborForceParticipationPercent.Clone();
            retValue._laborForce = _laborForce.Clone();
            retValue._gdpValue = _gdpValue.Clone();
            retValue._gdpValueAdjusted = _gdpValueAdjusted.Clone();
            retValue._gdpValueNotAdjusted = _gdpValueNotAdjusted.Clone();
            retValue._gdpValueAdjustedPPP = _gdpValueAdjustedPPP.Clone();
            retValue._gdpPerCapita = _gdpPerCapita.Clone();
            retValue._gdpPerCapitaAdjusted = _gdpPerCapitaAdjusted.Clone();
            retValue._gdpPerCapitaAdjustedPPP = _gdpPerCapitaAdjustedPPP.Clone();
            retValue._gdpPerCapitaApproxPPP = _gdpPerCapitaApproxPPP.Clone();
            retValue._gdpPerCapitaNotAdjusted = _gdpPerCapitaNotAdjusted.Clone();
            retValue._calibrationGDPs = _calibrationGDPs.Clone();
            retValue._gdpAdjustedFlag = _gdpAdjustedFlag.Clone();
            return retValue;
        }
        // End IRoundTrippable Implementation

        public void InitData(Demographic demographic)
        {
            Modeltime modeltime = Modeltime.Instance;
            int maxPeriod = modeltime.MaxPeriod;

            // back up labor productivity growth rate
            for(int i = maxPeriod - 2; i >= 0; --i) {
                if(!_laborProdGrowthRate[i].IsInited) {
                    _laborProdGrowthRate[i] = _laborProdGrowthRate[i+1];
                }
            }

            // calculate labor force
            for(int i = 0; i < maxPeriod; ++i) {

                double population = demographic.GetTotal(i);
                // Periods are handled in ascending order, so period i-1 already has a value here.
                // Period 0 must be set in the input, and a later set period is required as the
                // other endpoint.
                if(!_laborForceParticipationPercent[i].IsInited) {
                    Util.Assert(i > 0, "GDP.InitData");

                    // Linear interpolation
                    int nextPeriodWithValue = FindNextPeriodWithValue(i + 1, _laborForceParticipationPercent);
                    Util.Assert(nextPeriodWithValue != -1);

                    // Interpolates linearly by model year between the previous period and the next
                    // set period; for example, 0.5 at 2000 and 0.6 at 2010 give 0.55 at 2005.
                    _laborForceParticipationPercent[i] = Util.LinearInterpolateY(
                        modeltime.PeriodToYear(i),
                        modeltime.PeriodToYear(i - 1),
                        modeltime.PeriodToYear(nextPeriodWithValue),
                        _laborForceParticipationPercent[i - 1],
                        _laborForceParticipationPercent[nextPeriodWithValue]);
                }

                Util.Assert(population > 0, "GDP.InitData");
                Util.Assert(_laborForceParticipationPercent[i] > 0, "GDP.InitData");
                // Example: a population of 1000 with participation 0.5 gives a labor force of 500.
                _laborForce[i] = population * _laborForceParticipationPercent[i];

                Util.Assert(_laborForce[i] > 0, "GDP.InitData");
                // Must follow the labor force for period i, because InitialGDPcalc divides it by
                // period i-1's labor force.
                InitialGDPcalc(i, population);
                // Stores the growth-based GDP from before any energy-price adjustment, together
                // with its per-capita value.
                _gdpValueNotAdjusted[i] = GetApproxGDP(i);
                _gdpPerCapitaNotAdjusted[i] = _gdpValueNotAdjusted[i] / population;
            }
        }

        internal double GetApproxGDP(int period)
        {
            return _gdpValue[period];
        }

        /// <summary>
        /// The base period takes the parsed base GDP, and every other period grows from the
        /// previous period's adjusted GDP. Example: a previous adjusted GDP of 100, a 2% rate over
        /// a 5-year step (factor about 1.104) and a labor force rising from 500 to 550 (ratio 1.1)
        /// give about 121.4.
        /// </summary>
        internal void InitialGDPcalc(int period, double population)
        {
            // Flagged as soon as the initial value exists, so the getters stop logging for this
            // period even before AdjustGDP runs.
            _gdpAdjustedFlag[period] = true;

            Modeltime modeltime = Modeltime.Instance;
            if (period == modeltime.BasePeriod)
            {
                _gdpValue[period] = _baseGDP;
                _gdpValueAdjusted[period] = _gdpValue[period];
            }
            else
            {
                double laborForce = GetLaborForce(period);
                double laborForcePrev = GetLaborForce(period - 1);
                double totalLaborProductivity = GetTotalLaborProductivity(period);
                // The base is _gdpValueAdjusted[period - 1], so an adjustment made to the previous
                // period carries into this period's growth.
                _gdpValue[period] = _gdpValueAdjusted[period - 1] * totalLaborProductivity * (laborForce / laborForcePrev);
                // Default gdpAdjusted = gdp.
                _gdpValueAdjusted[period] = _gdpValue[period];
                if (_gdpValue[period] == 0)
                {
                    throw new ApplicationException(string.Format(
                        "GDP is equal to zero for period {0} during initial calculation.",
                        period));
                }
            }

            _gdpPerCapita[period] = _gdpValue[period] / population;
            _gdpPerCapitaAdjusted[period] = _gdpPerCapita[period];
            // Both PPP figures start from the unadjusted per-capita value, and AdjustGDP later
            // recomputes only the adjusted one.
            _gdpPerCapitaAdjustedPPP[period] = CalculatePPPPerCap(period, _gdpPerCapita[period]);
            _gdpPerCapitaApproxPPP[period] = CalculatePPPPerCap(period, _gdpPerCapita[period]);
        }

        private double CalculatePPPPerCap(int period, double marketGDPperCap)
        {
            return GetPPPMERRatio(period, marketGDPperCap) * marketGDPperCap;
        }

        /// <summary>
        /// Returns the multiplier from market-exchange per-capita GDP to PPP per-capita GDP.
        /// Example with factor 2: at the base PPP period, a per-capita GDP of 7.5 gives delta = ln
        /// 2 / ln 0.5 = -1, so the ratio there is 0.5^-1 = 2, matching the factor. A later
        /// per-capita GDP of 10 gives (10/15)^-1 = 1.5, and anything above 15 gives 1.
        /// </summary>
        private double GetPPPMERRatio(int period, double marketGDPperCap)
        {
            double retValue;

            int basePPPPeriod = Modeltime.Instance.YearToPeriod(BASE_PPP_YEAR);
            // A constant ratio, a period before the base PPP period or a factor below 1 each
            // return the factor unchanged.
            if (_constRatio || period < basePPPPeriod || _PPPConversionFact < 1)
            {
                retValue = _PPPConversionFact;
            }
            else
            {
                if (period == basePPPPeriod)
                {
                    // calculate the delta assuming no change after 2000
                    // note: this assumes that the ratio continues to trend toward 1 at an
                    // average historical rate through 1990.
                    try
                    {
                        // Chosen so that (marketGDPperCap/15)^delta equals the conversion factor
                        // at the base PPP period. The field is reused by every later period, so
                        // this period must be calculated before them.
                        _PPPDelta = Math.Log(_PPPConversionFact) / Math.Log(marketGDPperCap / 15.0);
                    }
                    catch (Exception e)
                    {
                        throw new ApplicationException(
                                string.Format(
                                    "Error calculating PPPDelta. PPPConversionFact = {0}; marketGDPperCap = {1}",
                                    _PPPConversionFact, marketGDPperCap),
                                e);
                    }
                }

                if (marketGDPperCap > 15)
                {
                    retValue = 1.0;
                }
                else
                {
                    try
                    {
                        retValue = Math.Pow(marketGDPperCap / 15, _PPPDelta);
                    }
                    catch (Exception e)
                    {
                        retValue = 1.0;
                        string message = string.Format(
                            "Error calculating PPPDelta. PPPConversionFact = {0}; marketGDPperCap = {1}",
                            _PPPConversionFact, marketGDPperCap);
                        throw new ApplicationException("Error calculating PPP basis GDP in gdp.calculatePPPPerCap()", e);
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Compounds the per-year growth rate over the period's time step; a rate of 0.02 over 5
        /// years gives 1.02^5, about 1.104.
        /// </summary>
        public double GetTotalLaborProductivity(int period)
        {
            return Math.Pow(1 + _laborProdGrowthRate[period],
                            Modeltime.Instance.GetTimeStep(period));
        }

        private double GetLaborForce(int period)
        {
            return _laborForce[period];
        }

        /// <summary>
        /// Returns the first period from startPeriod onward whose value is set, or -1 when none
        /// remains before MaxPeriod.
        /// </summary>
        private int FindNextPeriodWithValue(int startPeriod, PeriodVector<MyValue> valueVector)
        {
            int endPeriod = Modeltime.Instance.MaxPeriod;
            for (int i = startPeriod; i < endPeriod; ++i) {
                if(valueVector[i].IsInited) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Only periods after the final calibration period are adjusted: GDP times priceRatio
        /// raised to the energy elasticity, so a ratio of 1.2 and an elasticity of -0.3 give a
        /// factor of about 0.947. Per-capita GDP is scaled by the same factor. The PPP per-capita
        /// value is recomputed in every period, calibration periods included.
        /// </summary>
        internal void AdjustGDP(int period, double priceRatio)
        {
            if(period > Modeltime.Instance.FinalCalibrationPeriod ) {
                _gdpValueAdjusted[period] = _gdpValue[period] *Math.Pow(priceRatio, _energyGDPElasticity);

                // An invalid result falls back to the unadjusted GDP, which leaves a factor of 1.
                if (!Util.IsValidNumber(_gdpValueAdjusted[period])) {
                    Logger.Default.Log(Logger.Level.Error,"Error calculating gdpAdj in gdp.adjustGDP(). ");
                    _gdpValueAdjusted[period] = _gdpValue[period];
                }

                _gdpPerCapitaAdjusted[period] = _gdpPerCapita[period] *_gdpValueAdjusted[period] / _gdpValue[period];
                _gdpAdjustedFlag[period] = true;
            }

            _gdpPerCapitaAdjustedPPP[period] = CalculatePPPPerCap(period, _gdpPerCapitaAdjusted[period]);
        }

        /// <summary>
        /// An unset flag is only logged; the stored adjusted value is still returned.
        /// </summary>
        public double GetGDP(int period)
        {
            if ( !_gdpAdjustedFlag[period] ) {
                Logger.Default.Log(
                    Logger.Level.Error,
                    "Request for adjusted GDP -- not calculated yet.");
            }

            return _gdpValueAdjusted[period];
        }

        /// <summary>
        /// Uses the adjusted per-capita series once the period is flagged and the unadjusted one
        /// otherwise; both are scaled to the base period.
        /// </summary>
        public double GetBestScaledGDPperCap(int period)
        {
            if ( !_gdpAdjustedFlag[period] ) {
                return GetApproxScaledGDPperCap(period);
            } else {
                return GetScaledGDPperCap(period);
            }
        }

        private double GetScaledGDPperCap(int period)
        {
            if ( !_gdpAdjustedFlag[period] ) {
                string msg = "Request for adjusted GDP -- not calculated yet.";
                Logger.Default.Log(Logger.Level.Error,msg);
            }

            Modeltime modeltime = Modeltime.Instance;

            Util.Assert(_gdpPerCapitaAdjusted[modeltime.BasePeriod] > 0, "GDP.InitData");
            // Scales to the base period, so the base period itself returns 1; for example, 7.5
            // against a base of 5 gives 1.5.
            return _gdpPerCapitaAdjusted[period] / _gdpPerCapitaAdjusted[modeltime.BasePeriod];
        }

        private double GetApproxScaledGDPperCap(int period)
        {
            Modeltime modeltime = Modeltime.Instance;
            // Without a positive base-period value the ratio cannot be formed, so the error is
            // logged and the raw per-capita GDP is returned.
            if (_gdpPerCapita[modeltime.BasePeriod] > 0) {
                return _gdpPerCapita[period] / _gdpPerCapita[modeltime.BasePeriod];
            } else {
                string msg = "No base year GDP per capita was available. Returning unscaled GDP per capita.";
                Logger.Default.Log(Logger.Level.Error,msg);
                return _gdpPerCapita[period];
            }
        }

        public double GetPPPGDPperCap(int period)
        {
            if ( !_gdpAdjustedFlag[period] ) {
                Logger.Default.Log(
                    Logger.Level.Error,
                    "Request for adjusted GDP -- not calculated yet.");
            }

            return _gdpPerCapitaAdjustedPPP[period];
        }

        // for demand functions (eg Regional trspN)
        internal double GetApproxGDPperCap(int period)
        {
            return _gdpPerCapita[period];
        }

        // IVisitable Implementation:
        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitGDP(this, period);
            visitor.EndVisitGDP(this, period);
        }
        // End IVisitable Implementation

        public double GetGDPperCap(int period) {
            if ( !_gdpAdjustedFlag[period] )  {
                Logger.Default.Log(
                    Logger.Level.Error,
                    "Request for adjusted GDP -- not calculated yet.");
            }

            return _gdpPerCapitaAdjusted[period];
        }

        public double GetGDPNotAdjusted(int period)
        {
            return _gdpValueNotAdjusted[period];
        }

        public static string GDPUnit {
            get { return _GDPUnit; }
        }

        public static string GDPPerCapitaUnit {
            get { return "Thous90US$/per"; }
        }
        /// <summary>
        /// Default unit, replaced for all instances when any GDP parses a GDP-unit node.
        /// </summary>
        private static string _GDPUnit = "Million1990US$";

        // XML nodes
        public PeriodVector<MyValue> LaborForceParticipationPercent {
            get { return _laborForceParticipationPercent; }
        }
        public PeriodVector<double> LaborForce {
            get { return _laborForce; }
        }
        public PeriodVector<MyValue> LaborProductivityGrowthRate {
            get { return _laborProdGrowthRate; }
        }

        public double BaseGDP {
            get { return _baseGDP; }
        }

        public double PPPConvert {
            get { return _PPPConversionFact; }
        }

        // IN DATA MEMBERS
        private PeriodVector<MyValue>  _laborForceParticipationPercent = new PeriodVector<MyValue>();
        private PeriodVector<double>   _laborForce = new PeriodVector<double>();
        private PeriodVector<MyValue>  _laborProdGrowthRate = new PeriodVector<MyValue>();

        // OUT DATA MEMBERS
        private PeriodVector<double>   _gdpValue = new PeriodVector<double>();              // _gdpValue
        private PeriodVector<double>   _gdpValueAdjusted = new PeriodVector<double>();      // _gdpValueAdjusted
        private PeriodVector<double>   _gdpValueNotAdjusted = new PeriodVector<double>();   // _gdpValueNotAdjusted
        private PeriodVector<double>   _gdpValueAdjustedPPP = new PeriodVector<double>();   // _gdpValueAdjustedPPP
        private PeriodVector<double>   _gdpPerCapita = new PeriodVector<double>();          // _gdpPerCapita
        private PeriodVector<double>   _gdpPerCapitaAdjusted = new PeriodVector<double>();  // _gdpPerCapitaAdjusted
        private PeriodVector<double>   _gdpPerCapitaNotAdjusted = new PeriodVector<double>();   // _gdpPerCapitaNotAdjusted
        private PeriodVector<double>   _gdpPerCapitaAdjustedPPP = new PeriodVector<double>();   // _gdpPerCapitaAdjustedPPP
        private PeriodVector<double>   _gdpPerCapitaApproxPPP = new PeriodVector<double>();     // _gdpPerCapitaApproxPPP

        private PeriodVector<double>   _calibrationGDPs = new PeriodVector<double>();
        /// <summary>
        /// Set per period by InitialGDPcalc and AdjustGDP; the getters log an error when it is
        /// false.
        /// </summary>
        private PeriodVector<bool>     _gdpAdjustedFlag = new PeriodVector<bool>();

        // XML nodes
        private double _baseGDP;        // <baseGDP>
        private double _energyGDPElasticity;   // <e_GDP_elas>

        /// <summary>
        /// Defaults to 1 when no PPPConvert node is parsed.
        /// </summary>
        private double _PPPConversionFact = 1;
        /// <summary>
        /// Computed once at the base PPP period and reused by later periods in GetPPPMERRatio.
        /// </summary>
        private double _PPPDelta;
        private bool _constRatio;       // Default to false.
    }
} // namespace Xcam.Containers
