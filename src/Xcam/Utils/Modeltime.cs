/*
 * Holds the model's time grid as a process-wide singleton. The grid is a list of model years, one
 * per period, plus a map from calendar years to periods. CreateFromXml replaces the instance,
 * collects the start, intermediate and end years with their step lengths, and Init expands them
 * into periods. Initialize instead takes a ready list of years. The conversion lookups assert that
 * one of these has run, and IsModelYear combines both of them to test whether a year is on the
 * grid.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Xcam.Utils
{
    public class Modeltime : IRoundTrippable
    {
        public static string XmlNameStatic { get { return "modeltime"; } }


        // 싱글톤 패턴 C# 구현
        static Modeltime _instance;
        /// <summary>
        /// The constructor is private; instances come only from Instance or CreateFromXml.
        /// </summary>
        Modeltime() { }
        public static Modeltime Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Modeltime();
                }

                return _instance;
            }
        }

        /// <summary>
        /// After this call, Instance returns a fresh, uninitialized object until CreateFromXml or
        /// Initialize sets it up.
        /// </summary>
        public static void ClearInstance()
        {
            _instance = null;
        }

        bool _initialized;

        // Maximum period number
        int _maxPeriod;

        // Mapping between modeltime and years
        Dictionary<int, int> _yearToPeriod = new Dictionary<int, int>();

        /// <summary>
        /// Sorted by year so that Init can walk consecutive pairs of defined years. Each value is
        /// the step length from that year to the next one, and the end year is stored with -1.
        /// </summary>
        SortedDictionary<int,int> _yearToTimeStep = new SortedDictionary<int, int>();

        // List of years for each period
        List<int> _periodToYear = new List<int>();

        // Time step list by period. The length of period 1 is listed in position 1 in this vector,
        // period 2 is in position 2, etc.
        List<int> _periodToTimeStep = new List<int>();

        // start year & end year
        int _startYear = -1;
        int _endYear = -1;

        // final calibration year (default to 2015)
        int _finalCalYear = 2015;
        /// <summary>
        /// Stays -1 unless the XML provides it.
        /// </summary>
        int _carbonModelStartYear = -1;

        public bool IsInitialized { get { return _initialized; } }

        /// <summary>
        /// Convert from year to timestep (time period).
        /// </summary>
        /// <param name="year">Year to convert.</param>
        /// <returns>Time period of <i>year</i></returns>
        public int YearToPeriod(int year)
        {
            // When Init built the map, years between model years map to the period of the
            // following model year. Years outside the grid, or years not listed when Initialize
            // was used, return 0, which is also the first period.
            Util.Assert(_initialized);

            if (_yearToPeriod.ContainsKey(year))
            {
                return _yearToPeriod[year];
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Convert from timestep (time period) to year.
        /// </summary>
        /// <param name="period">Period to convert.</param>
        /// <returns>year of <i>period</i></returns>
        public int PeriodToYear(int period)
        {
            Util.Assert(_initialized);
            
            // An out-of-range period is logged as an error and yields year 0 instead of throwing.
            if (period >= 0 && period < _periodToYear.Count)
            {
                return _periodToYear[period];
            }
            else
            {
                string msg = string.Format("Invalid period {0} passed to Modeltime", period);
                Logger.Default.Log(Logger.Level.Error, msg);
                return 0;
            }
        }
        /// <summary>
        /// Convert from integer to list of string.
        /// </summary>
        ///The integer is stored in the order of year.
        public List<string> PeriodYearStringList
        {
            get
            {
                List<string> list = new List<string>();
                // Reads through Instance rather than this object and produces entries such as "0
                // (2005)", one for each period.
                for (int i = 0; i < Instance.MaxPeriod; ++i)
                {
                    int year = Instance.PeriodToYear(i);
                    string str = string.Format("{0} ({1})", i, year);
                    list.Add(str);
                }
                return list;
            }
        }

        public int MaxPeriod { get { return _maxPeriod; } }
        public int BasePeriod { get { return YearToPeriod(_startYear); } }
        public int StartYear { get { return _startYear; } }
        public int EndYear { get { return _endYear; } }

        public int FinalCalibrationYear { get { return _finalCalYear; } }
        /// <summary>
        /// Indexes the map directly, so it throws if the calibration year lies outside the grid.
        /// </summary>
        public int FinalCalibrationPeriod { get { return _yearToPeriod[_finalCalYear]; } }

        public int CarbonModelStartYear { get { return _carbonModelStartYear; } }

        public Dictionary<int, int> MapYearToPeriod { get { return _yearToPeriod; } }
        public List<int> PeriodToYearList { get { return _periodToYear; } }

        /// <summary>
        /// Replaces the singleton before parsing, which discards any earlier instance. Non-element
        /// children such as comments are skipped.
        /// </summary>
        public static Modeltime CreateFromXml(XmlNode mtNode)
        {
            _instance = new Modeltime();

            foreach (XmlNode nd in mtNode.ChildNodes)
            {
                if (nd.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (nd.Name == ("start-year"))
                {
                    _instance._startYear = Convert.ToInt32(nd.InnerText);

                    // A start-year node without a time-step attribute fails here.
                    int timeStep = Convert.ToInt32(nd.Attributes["time-step"].InnerText);
                    _instance._yearToTimeStep[_instance._startYear] = timeStep;
                }
                else if (nd.Name == ("inter-year"))
                {
                    int year = Convert.ToInt32(nd.InnerText);

                    int timeStep = Convert.ToInt32(nd.Attributes["time-step"].InnerText);
                    _instance._yearToTimeStep[year] = timeStep;
                }
                else if (nd.Name == ("end-year"))
                {
                    _instance._endYear = Convert.ToInt32(nd.InnerText);
                    _instance._yearToTimeStep[_instance._endYear] = -1;
                }
                else if (nd.Name == ("final-calibration-year"))
                {
                    int afterHistYear = Convert.ToInt32(nd.InnerText);

                    // Only a year earlier than the current value is accepted. A later year is
                    // logged and ignored, and an equal year changes nothing.
                    if( afterHistYear < _instance.FinalCalibrationYear ) {
                            string tempStr = "Read in final-calibration-year " + afterHistYear + " earlier than last historical year "
                                + _instance.FinalCalibrationYear + ".\nRunning in HINDCASTING MODE with (" + afterHistYear + ") as the final calibration year.";
                            Logger.Default.Log( Logger.Level.Warning, tempStr );
                            _instance._finalCalYear = afterHistYear;
                    }
                    else if( afterHistYear > _instance.FinalCalibrationYear ) {
                        string tempStr = "Historical calibration to (" + afterHistYear + ") is not possible! Setting final calibration year to default year ("
                            + _instance.FinalCalibrationYear + ")";
                        Logger.Default.Log( Logger.Level.Warning, tempStr );
                    }
                }
                else if (nd.Name == ("carbon-model-start-year"))
                {
                    _instance._carbonModelStartYear = XmlHelper.GetValue<int>(nd);
                }
                else
                {
                    throw new ApplicationException(string.Format("ModelTime.CreateFromXml\nUnknown node:{0}", nd.Name));
                }

            }

            _instance.Init();

            return _instance;
        }

        /// <summary>
        /// Throws if called twice, or if the start year or end year was never read.
        /// </summary>
        void Init()
        {
            if (_initialized)
            {
                throw new ApplicationException(string.Format("ModelTime.Init: can only be initialized once."));
            }

            if (_yearToTimeStep.Count == 0)
            {
                throw new ApplicationException(string.Format("ModelTime.Init: No year information"));
            }

            if (_startYear == -1 || _endYear == -1)
            {
                throw new ApplicationException(string.Format("ModelTime.Init: No start or end year information"));
            }

            // The first period has no earlier model year, so position 0 gets a fixed value. Each
            // later position i holds the step that leads from period i-1 to period i.
            _periodToTimeStep.Add(15);

            for (int i = 0; i < _yearToTimeStep.Count - 1; ++i)
            {
                int firstYear = _yearToTimeStep.Keys.ElementAt(i);
                int timeStep = _yearToTimeStep.Values.ElementAt(i);
                int secondYear = _yearToTimeStep.Keys.ElementAt(i + 1);

                // Every span between defined years must be a whole number of steps; for example,
                // 2005 to 2020 with step 10 is rejected.
                if ((secondYear - firstYear) % timeStep != 0)
                {
                    throw new ApplicationException(string.Format("ModelTime.Init: does not evenly divide years"));
                }

                // Example: start year 2005 with step 5, inter-year 2020 with step 10, and end year
                // 2050. This gives 2005, 2010, 2015, then 2020, 2030, 2040 as periods 0 to 5, and
                // the end year becomes period 6. The step of the last defined year is never read.
                int count = (secondYear - firstYear) / timeStep;
                for (int j = 0; j < count; ++j)
                {
                    int year = firstYear + j * timeStep;
                    _periodToYear.Add(year);
                    _periodToTimeStep.Add(timeStep);
                    _yearToPeriod[year] = _maxPeriod++;
                }
            }

            _periodToYear.Add(_endYear);
            _yearToPeriod[_endYear] = _maxPeriod++;

            // Maps each year strictly between two model years to the later period; for example,
            // 2011 to 2014 map to period 2 (2015).
            for (int i = 1; i < _maxPeriod; ++i)
            {
                for (int j = _periodToYear[i - 1] + 1; j < _periodToYear[i]; ++j)
                {
                    _yearToPeriod[j] = i;
                }
            }

            _initialized = true;
        }

        internal int GetTimeStep(int period)
        {
            return _periodToTimeStep[period];
        }

        /// <summary>
        /// True only when the year is exactly a period's year. For example, 2012 maps to the period
        /// of 2015, so it is not a model year; a year before the start maps to period 0, whose year
        /// differs from it.
        /// </summary>
        internal bool IsModelYear(int year) {
            int period = YearToPeriod(year);
            return PeriodToYear(period) == year;
        }

        /// <summary>
        /// A null list falls back to a built-in list of years. Only the listed years are mapped,
        /// and the start year, end year and time steps stay unset.
        /// </summary>
        public void Initialize(List<int> periodToYear)
        {
            if (periodToYear == null)
            {
                periodToYear = new List<int>
                {
                    1975,
                    1990,
                    2005,
                    2010,
                    2015,
                    2020,
                    2025,
                    2030,
                    2035,
                    2040,
                    2045,
                    2050,
                    2055,
                    2060,
                    2065,
                    2070,
                    2075,
                    2080,
                    2085,
                    2090,
                    2095,
                    2100
                };
            }

            _periodToYear = periodToYear;
            _maxPeriod = periodToYear.Count;

            for (int i = 0; i < _maxPeriod; ++i)
            {
                int year = periodToYear[i];
                _yearToPeriod[year] = i;
            }

            _initialized = true;
        }
    }
}
