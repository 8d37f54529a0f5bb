/*
 * Holds what all scenarios share: parsing scenario XML into model time, a description, the world,
 * solution parameters and per-period solvers. It also fills any period left without a solver with
 * one default solver. It reports progress through the static PeriodEvent. ParseXml can be called
 * repeatedly, once per input file, and each call adds to or overrides what earlier calls set.
 */
using System;
using System.Xml;
using Xcam.Reporting;
using Xcam.Solutions;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Base class for Xcam scenarios
    /// </summary>
    public abstract class ScenarioBase : IVisitable
    {
        /// <summary>
        /// Static, so handlers receive events from every scenario instance and stay referenced
        /// until they unsubscribe.
        /// </summary>
        public static event EventHandler<PeriodEventArgs> PeriodEvent;

        public static bool IsRegional;

        protected World _world;
        protected Modeltime _modelTime;
        protected SolutionInfoParamParser _solutionInfoParamParser;
        protected Solver[] _solvers;

        protected ScenarioBase(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Name of the scenario.
        /// </summary>
        public string Name { get; set; }

        public World World => _world;

        public string Description { get; set; }

        public static string XmlNameStatic => "scenario";

        protected void ParseXml(XmlElement scNode)
        {
            foreach (XmlNode node in scNode.ChildNodes)
            {
                if (node.Name == Modeltime.XmlNameStatic)
                {
                    // Model time must come before any solver element, because solver placement
                    // uses YearToPeriod and MaxPeriod.
                    _modelTime = Modeltime.CreateFromXml(node);
                }
                else if (node.Name == "description")
                {
                    Description = node.InnerText;
                }
                else if (node.Name == World.XmlNameStatic)
                {
                    XmlHelper.ParseSingleNode(node, ref _world, "name");
                    // Gives the world a back-reference to its scenario.
                    _world.Scenario = this;
                }
                else if (node.Name == SolutionInfoParamParser.XmlNameStatic)
                {
                    XmlHelper.ParseSingleNode(node, ref _solutionInfoParamParser, "name");
                }
                else if (Solver.IsOfType(node.Name))
                {
                    // Solvers are built against the current world, so the world element must be
                    // parsed before them.
                    Solver solver = Solver.CreateAndParse(node, _world);
                    int year = Convert.ToInt32(node.Attributes["year"].InnerText);
                    // The solver element's year attribute is converted to the period it occupies.
                    int period = _modelTime.YearToPeriod(year);

                    bool fillOut = XmlHelper.IsAttrTrue(node, "fillout");

                    if (_solvers == null)
                    {
                        _solvers = new Solver[_modelTime.MaxPeriod];
                    }
                    _solvers[period] = solver;

                    if (fillOut)
                    {
                        // Fillout puts the same solver object into every later period. For
                        // example, a solver at period 3 with MaxPeriod 8 fills periods 3 to 7,
                        // until a later element overrides some of them.
                        for (int i = period + 1; i < _modelTime.MaxPeriod; ++i)
                        {
                            _solvers[i] = solver;
                        }
                    }
                }
                else if (node.Name == "#comment")
                {
                    // ignore
                }
                else
                {
                    // Any other element is passed to the unknown-node handler.
                    XmlHelper.ProcessUnknownNode(this, node.Name);
                }
            }
        }

        /// <summary>
        /// Without a configuration no solver config file is read; only the parsed solvers and
        /// the default solver are set up.
        /// </summary>
        protected void InitSolvers()
        {
            InitSolvers(null);
        }

        protected void InitSolvers(Configuration config)
        {
            // A solver config file goes through the same ParseXml, so it can override solvers, or
            // anything else, parsed earlier.
            string configFile = config?.GetFile("solver-config", "");
            if (!string.IsNullOrEmpty(configFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(configFile);
                ParseXml(doc.DocumentElement);
            }
            if (_solvers == null)
            {
                _solvers = new Solver[_modelTime.MaxPeriod];
            }

            // Default solver
            Solver solver = new BisectionNRSolver(_world);

            // Complete initialization of any solvers that were not overridden above.
            for (int i = 0; i < _solvers.Length; ++i)
            {
                if (_solvers[i] == null)
                {
                    _solvers[i] = solver;
                }
                // Init runs once per slot, so a solver shared by several periods is initialised
                // several times.
                _solvers[i].Init();
            }
        }

        /// <summary>
        /// Writes only the named region inside a scenario element and returns the writer after it
        /// has been finished.
        /// </summary>
        protected XmlTextWriter SaveRegionXml(int period, string regionName, string fileName)
        {
            DBOutputter dbOut = new DBOutputter(fileName, _world.Marketplace);
            dbOut.StartVisitScenario(this, period);
            _world.AcceptRegion(dbOut, regionName, period);
            dbOut.EndVisitScenario(this, period);
            dbOut.Finish();
            return dbOut.XmlWriter;
        }

        /// <summary>
        /// Double dispatch: lets the visitor visit the scenario and its world.
        /// </summary>
        /// <param name="visitor"></param>
        /// <param name="period"></param>
        public virtual void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitScenario( this, period );
            _world.Accept( visitor, period );
            visitor.EndVisitScenario( this, period );
        }

        internal void UpdateCalcCount(CalcCounter calcCounter, int period)
        {
            // Reports progress within a period: IsComplete is false and the count comes from the
            // calc counter.
            ScenarioBase.PeriodEvent?.Invoke(this, new PeriodEventArgs(period, false, calcCounter.PeriodCount));
        }

        protected void RaisePeriodEvent(PeriodEventArgs args)
        {
            ScenarioBase.PeriodEvent?.Invoke(this, args);
        }

        protected bool HasSolver => _solvers != null;

        public override string ToString()
        {
            return this.Name;
        }
    }
}
