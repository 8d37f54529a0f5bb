/*
 * Loads a scenario from the main input file and the scenario components, completes the world, sets
 * up per-period solvers, and runs periods in order. Each period resets markets, initialises and
 * calculates the world, solves, and post-calculates. Around this it raises start and end events
 * and logs timing. When not in multi-run mode it also writes the world to a debug reference file.
 * Between periods it can block until Resume or Cancel. PrintOutputDB writes results to a
 * timestamped folder, and Clone builds a fresh copy by reloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Xcam.Markets;
using Xcam.Policy;
using Xcam.Reporting;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// A conceptual entity in xcam describing xcam scenario.
    /// </summary>
    public class Scenario : ScenarioBase
    {
        /// <summary>
        /// Set by Cancel, possibly from another thread. Run reads it only after each period
        /// completes.
        /// </summary>
        private bool _cancel;
        private int _elapseTime;
        /// <summary>
        /// AutoResetEvent: one Set releases one waiting period and then resets itself. A Set with
        /// nobody waiting lets the next wait pass at once.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(false);
        /// <summary>
        /// Periods whose solver reported failure. The run still continues through them.
        /// </summary>
        private List<int> _unsolvedPeriods = new List<int>();
        /// <summary>
        /// Sized to MaxPeriod in Load. An entry becomes true once its period has been
        /// post-calculated.
        /// </summary>
        private bool[] _isValidPeriod;
        private XmlTextWriter _debugWriter;
        /// <summary>
        /// Kept so Clone can reload the same components.
        /// </summary>
        private List<string> _components;
        /// <summary>
        /// Kept so Clone can reapply each tax to its new world.
        /// </summary>
        private List<GhgPolicy> _taxes = new List<GhgPolicy>();

        public Scenario(string name) : base(name)
        {
        }

        /// <summary>
        /// Parses the main input file, if one is configured, then the configured components, then
        /// the caller's. Each parse adds onto the same scenario state. The world is completed and
        /// solvers are set up only after all parsing.
        /// </summary>
        public void Load(Configuration config, List<string> components)
        {
            _components = components;
            var doc = new XmlDocument();
            string xmlFileName = config.GetFile("xmlInputFileName", "");
            if (!string.IsNullOrEmpty(xmlFileName))
            {
                doc.Load(xmlFileName);
                ParseXml(doc.DocumentElement);
            }

            // XML diff test on results seemed to indicate that component sequence was 
            // important, so add config components first, followed by user-selected.
            List<string> comps = new List<string>(config.ScenarioComponents);

            // A null component list just means no user components.
            if (components != null)
            {
                foreach (string comp in components)
                {
                    comps.Add(comp);
                }
            }

            foreach (string comp in comps)
            {
                Logger.Default.Log(Logger.Level.Notice, string.Format("Parsing {0} scenario component.", comp));
                Console.WriteLine("=== Parsing {0}", comp);
                doc = new XmlDocument();
                doc.Load(comp);
                ParseXml(doc.DocumentElement);
            }

            Logger.Default.Log(Logger.Level.Notice, "XML parsing complete.");

            _world.CompleteInit();
            InitSolvers(config);
            _isValidPeriod = new bool[Modeltime.Instance.MaxPeriod];
        }

        internal void SetTax(GhgPolicy tax)
        {
            // Recorded before being applied so a clone can replay the same taxes in the same
            // order.
            _taxes.Add(tax);
            _world.SetTax(tax);
        }

        // period == -1 means calculate all periods
        internal int Run(int period = -1)
        {
            // A cancel or resume left from an earlier run does not carry into this one.
            _cancel = false;
            _pauseEvent.Reset();
            // The debug reference file is written only outside multi-run mode. The finally block
            // closes it even when a period throws.
            if (!Configuration.Instance.GetBool("multi-run", false))
            {
                string path = Logger.GetLogPath("debug_reference.xml");
                _debugWriter = new XmlTextWriter(path, null) { Formatting = Formatting.Indented };
                _debugWriter.WriteStartElement(ScenarioBase.XmlNameStatic);
            }

            try
            {
                // Example: with MaxPeriod 10, −1 runs periods 0 to 9, while 3 runs periods 0 to 3.
                int endPeriod = (period == -1) ? Modeltime.Instance.MaxPeriod - 1 : period;
                for (int p = 0; p <= endPeriod; ++p)
                {
                    CalculatePeriod(p);
                    if (_cancel)
                    {
                        // Returns the period after which the cancel was noticed; that period
                        // itself has completed.
                        return p;
                    }
                }
            }
            finally
            {
                if (_debugWriter != null) _debugWriter.Close();
            }

            // Returns the argument unchanged, so a full run returns −1, which PrintOutputDB reads
            // as all periods.
            return period;
        }

        private void CalculatePeriod(int period)
        {
            Period = period;
            RaisePeriodEvent(new PeriodEventArgs(period, false, 0));
            LogPeriodBeginning(period);

            Marketplace marketplace = _world.Marketplace;
            // Prices are initialised only at period 0. Later periods start from InitToLast after
            // supplies and demands are cleared.
            if (period == 0)
            {
                marketplace.InitPrices();
            }
            marketplace.NullSuppliesAndDemands(period);
            marketplace.InitToLast(period);
            _world.InitCalc(period);       // base year constraints here.

            marketplace.AssignMarketSerialNumbers(period);
            // Whatever InitCalc and serial numbering left in supplies and demands is cleared again
            // right before Calc.
            marketplace.NullSuppliesAndDemands(period);
            _world.Calc(period);
            marketplace.CacheMarkets(period);

            // A failed solve is only recorded. The period is still post-calculated, written, and
            // marked valid.
            if (!_solvers[period].Solve(period, _solutionInfoParamParser))
            {
                _unsolvedPeriods.Add(period);
            }

            _world.PostCalc(period);
            // The debug reference holds the world as each period leaves it.
            if (_debugWriter != null)
            {
                _world.Accept(new DBOutputter(null, _world.Marketplace) { XmlWriter = _debugWriter }, period);
            }
            _isValidPeriod[period] = true;
            LogPeriodEnding(period);
            RaisePeriodEvent(new PeriodEventArgs(period, true, 0));

            // The flag is static, so it affects every scenario. Each Resume releases exactly one
            // period.
            if (PauseBetweenPeriod)
            {
                _pauseEvent.WaitOne();
            }
        }

        public static bool PauseBetweenPeriod { get; set; }

        public void Cancel()
        {
            // Cancel takes effect only after the current period finishes, because Run checks the
            // flag between periods.
            _cancel = true;
            _pauseEvent.Set();  // Allow the thread to unblock and cancel.
        }

        public void Resume()
        {
            // If no period is waiting, the signal stays set and the next pause passes immediately
            // unless Run resets it first.
            _pauseEvent.Set();
        }

        private void LogPeriodBeginning(int period)
        {
            int year = Modeltime.Instance.PeriodToYear(period);
            string periodMessage = string.Format("Period {0}:{1}", period, year);
            Logger.Default.Log(Logger.Level.Notice, periodMessage);
            Logger.CalLog.Log(Logger.Level.Debug, periodMessage);
            Logger.WorstMarketLog.Log(Logger.Level.Debug, periodMessage);
            Console.WriteLine("<<< Beginning Period {0}", period);
            MyStopwatch.Start();

        }

        private void LogPeriodEnding(int period)
        {
            // Integer division truncates. For example, 125 total seconds gives "total 2 min 5
            // sec".
            int secondsRun = MyStopwatch.Stop() / 1000;
            _elapseTime += secondsRun;
            int totalMinutes = _elapseTime / 60;
            int totalSeconds = _elapseTime % 60;
            string result = string.Format(">>> time {0} sec, total {1} min {2} sec", secondsRun, totalMinutes, totalSeconds);
            Logger.Default.Log(Logger.Level.Notice, result);
            Logger.Default.Flush();
            Logger.SolverLog.Flush();
        }

        private void PrintLandAllocatorGraph(int period, bool printValues)
        {
        }

        // period == -1 means print all periods
        internal void PrintOutputDB(int period = -1)
        {
            Logger.Default.Log(Logger.Level.Notice, "<<<<<<<< Start printing output DB");

            string dbPath = Configuration.Instance.GetFile("xmldb-location", "");
            string subdir = "xcam_db";
            // Timestamp to the second, so two prints within the same second resolve to the same
            // folder.
            string runName = $"{Name}_{DateTime.Now:yyyyMMdd_HHmmss}";

            string xmlDBDirectory = Path.Combine(dbPath, subdir, runName);

            if (!Directory.Exists(xmlDBDirectory))
            {
                Directory.CreateDirectory(xmlDBDirectory);
            }

            {
                // Print global marketplace.
                DBOutputter dbOut = new DBOutputter(Path.Combine(xmlDBDirectory, "global.xml"), _world.Marketplace);
                // Writes the whole scenario, through the scenario's Accept, to global.xml.
                Accept(dbOut, period);
                dbOut.Finish();

                // Print region database file and extract marketplace as xml
                string debugRegion = Configuration.Instance.GetString("debug-region", "");
                string fileName = Path.Combine(xmlDBDirectory, debugRegion + ".xml");
                SaveRegionXml(period, debugRegion, fileName);
                // Reads back the file just written for the debug region and saves its
                // world/Marketplace element as marketplace.xml.
                XElement regionalDB = XElement.Load(fileName);
                XElement marketplaceTemp = regionalDB.XPathSelectElement("world/Marketplace");
                string regionMarketplacePath = Path.Combine(xmlDBDirectory, "marketplace.xml");
                marketplaceTemp.Save(regionMarketplacePath);

                Logger.Default.Log(Logger.Level.Notice, ">>>>>>>> Complete writing XML DB");
            }
        }

        internal Dictionary<string, Curve> GetEmissionsQuantityCurves(string ghgName)
        {
            return _world.GetEmissionsQuantityCurves(ghgName);
        }

        internal Dictionary<string, Curve> GetEmissionsPriceCurves(string ghgName)
        {
            return _world.GetEmissionsPriceCurves(ghgName);
        }
        /// <summary>
        /// Period for which assumptions are still valid
        /// </summary>
        public int Period { get; private set; }

        // Typically used to make temporary changes to a scenario while exploring policy implications.
        public Scenario Clone()
        {
            // A memberwise copy would share the markets, the calc ordering and the solvers with
            // the original, so the copy is loaded anew from the same input and gets the same taxes.
            Scenario clone = new Scenario(Name);
            clone.Load(Configuration.Instance, _components);
            // Taxes are reapplied after loading because Load builds the clone's world without
            // them.
            _taxes.ForEach(clone.SetTax);
            return clone;
        }
    }
}
