/*
 * Loads the example configuration into a fresh SingleScenarioRunner with extra bools and
 * components, runs it, and checks reports (energy balance CSV, region graph, demand graph log,
 * debug reference XML), period events, pause and cancel, the logger callback, scenario clones and
 * technology data. The tests share process-wide state: the current directory,
 * Configuration.Instance, Logger settings, ScenarioBase.PeriodEvent and
 * Scenario.PauseBetweenPeriod, so each test that changes a static puts it back in a finally block.
 * The xUnit "Global" collection keeps these tests from running in parallel with others in that
 * collection. xUnit builds a new instance per test, so each test gets its own temporary folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Common;
using Xcam.Containers;
using Xcam.Policy;
using Xcam.Technologies;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>
    /// Reports and host controls on the example (sys/configuration.xml): in 2010 the fuel price is
    /// (1 + sqrt 5) / 2 and the fuel demand 10 / price, all of it met from oil.
    /// </summary>
    [Collection("Global")]
    public class HostTests : IDisposable
    {
        /// <summary>
        /// This is the root of oil^2 - oil - 1 = 0, the untaxed case of the equation in the clone
        /// test: p ≈ 1.618, so demand 10/p ≈ 6.180.
        /// </summary>
        private static readonly double Price = (1 + Math.Sqrt(5)) / 2;
        private readonly SingleScenarioRunner _runner = new SingleScenarioRunner();
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, making the folder name unique per
        /// test instance.
        /// </summary>
        private readonly string _tmp = Path.Combine(Path.GetTempPath(), "xcam-host-" + Guid.NewGuid().ToString("N"));

        public HostTests()
        {
            Directory.CreateDirectory(_tmp);
        }

        public void Dispose()
        {
            // The recursive delete removes the configuration copy and every report the test saved
            // under the folder.
            _runner.Cleanup();
            Directory.Delete(_tmp, true);
        }

        /// <summary>Loads the example as the start does, from a configuration with these extra bools.</summary>
        private Scenario Load(string bools = "", params string[] components)
        {
            Directory.SetCurrentDirectory(Repo.Root);
            string config = Path.Combine(_tmp, "configuration.xml");
            // The extra Value elements go just before the closing tag, so they join the bools
            // already there; with none, the copy matches the original.
            File.WriteAllText(config, File.ReadAllText("sys/configuration.xml").Replace("</Bools>", bools + "</Bools>"));
            Configuration.FileName = config;
            // Reload makes Configuration.Instance read the copy that FileName now points to.
            Configuration.Instance.Reload();
            Logger.EnableFileLog = true;
            _runner.SetupScenarios("host", components.ToList());
            return _runner.Scenario;
        }

        private static double FuelPrice(Scenario scenario)
        {
            // Period 1 is 2010 in the example, and markets are looked up by good and region.
            return scenario.World.Marketplace.GetPrice("fuel", "R1", 1, true);
        }

        [Fact]
        public void EnergyBalanceTableSavesTheRunsFlows()
        {
            Scenario scenario = Load();
            scenario.Run();

            string csv = Path.Combine(_tmp, "balance.csv");
            scenario.World.Regions[0].CreateEnergyBalanceTable(1).SaveToCSV(csv, false);
            Logger.CloseAndClearLogs();

            // Columns: fuel, oil, Total. The fuel sector makes 10/p of fuel from as much oil; the
            // oil resource supplies it, so the oil column nets to about 0 and the Total row sums
            // the sector rows (fuel 0, oil 10/p).
            string[][] rows = File.ReadAllLines(csv).Select(line => line.Split(',')).ToArray();
            Assert.Equal(new[] { " ", "fuel", "oil", "Total", "" }, rows[0]);
            string[] fuel = rows.Single(row => row[0] == "fuel");
            // In the fuel row, the fuel column gains 10/p and the oil column loses the same
            // amount.
            Assert.Equal(10 / Price, double.Parse(fuel[1]), 3);
            Assert.Equal(-10 / Price, double.Parse(fuel[2]), 3);
            // Index 3 is the Total column.
            Assert.Equal(10 / Price, double.Parse(rows.Single(row => row[0] == "Total")[3]), 3);
            // Building the table also writes it to the calibration log, headed by the region name.
            Assert.Contains("R1 ,fuel,oil,Total,", File.ReadAllText("log/cal.log"));
        }

        /// <summary>
        /// With the technology example, the fuel-ccs vintages of 2005 and 2010 both run in 2010;
        /// the fuel and heat edges carry all the oil the region uses.
        /// </summary>
        [Fact]
        public void PrintResWritesTheRegionGraphWithItsFlows()
        {
            Scenario scenario = Load("", "input/technology-example.xml");
            scenario.Run();

            string dot = Path.Combine(_tmp, "graphs", "R1.dot");
            scenario.World.Regions[0].PrintRES(dot, 1, false);

            string[] lines = File.ReadAllLines(dot);
            Assert.Equal("digraph R1 {", lines[0]);
            // The edge label sits between the first pair of quotes, so Split('"')[1] yields the
            // flow.
            double Flow(string sector) => double.Parse(lines.Single(line => line.StartsWith("\toil -> " + sector + " [label=\"")).Split('"')[1]);
            // The two edges together must carry the oil demand of R1 in period 1, to 2 decimals.
            Assert.Equal(scenario.World.Marketplace.GetDemand("oil", "R1", 1), Flow("fuel") + Flow("heat"), 2);
            Assert.Equal("}", lines.Last());

            // A clone's graph of 2015 does not stand in for the region's own.
            string own = Path.Combine(_tmp, "graphs", "R1-2015.dot");
            // Printing the clone first shows that its output does not stop the region's own print
            // of period 2 from writing its file.
            scenario.World.Regions[0].Clone().PrintRES(Path.Combine(_tmp, "graphs", "clone.dot"), 2, false);
            scenario.World.Regions[0].PrintRES(own, 2, false);
            Assert.True(File.Exists(own));
        }

        [Fact]
        public void DemandGraphLogsTheFlowsWhenSwitchedOn()
        {
            Scenario scenario = Load("<Value name=\"generate-demand-graph\">1</Value>");
            File.Delete("log/demand_graph.csv");
            scenario.Run();
            Logger.CloseAndClearLogs();

            // Per period: the fuel sector's demand, then its edge to oil (shares 1, coefficient 1).
            string[] lines = File.ReadAllLines("log/demand_graph.csv");
            string[] start = lines.Single(line => line.StartsWith("*1,")).Split(',');
            Assert.Equal("fuel", start[1]);
            Assert.Equal(10 / Price, double.Parse(start[2]), 3);
            // The edge line sits two lines below the period's "*1," line; column 4 is not checked.
            string[] edge = lines[Array.FindIndex(lines, line => line.StartsWith("*1,")) + 2].Split(',');
            Assert.Equal(new[] { "fuel", "fuel", "fuel", "oil" }, edge.Take(4));
            // Columns 5 to 7 hold the shares and coefficient, and column 8 holds the flow.
            Assert.Equal(new[] { "1", "1", "1" }, edge.Skip(5).Take(3));
            Assert.Equal(10 / Price, double.Parse(edge[8]), 3);
        }

        [Fact]
        public void DebugReferenceHoldsTheWorldOfEachPeriod()
        {
            Load().Run();

            XElement reference = XElement.Load("log/debug_reference.xml");
            // There is one world element per period: 2005, 2010 and 2015.
            Assert.Equal(3, reference.Elements("world").Count());
            XElement market = reference.Elements("world").ElementAt(1)
                .XPathSelectElement("Marketplace/market[@name='R1fuel'][@year='2010']");
            Assert.Equal(Price, (double)market.Element("price"), 4);
        }

        [Fact]
        public void PeriodEventsReportStartProgressAndEnd()
        {
            Scenario scenario = Load();
            var events = new List<PeriodEventArgs>();
            EventHandler<PeriodEventArgs> handler = (sender, e) => events.Add(e);
            ScenarioBase.PeriodEvent += handler;
            try
            {
                // A full run returns -1; the cancelled run in the next test returns the last
                // period it completed.
                Assert.Equal(-1, scenario.Run());
            }
            finally
            {
                ScenarioBase.PeriodEvent -= handler;
            }

            // A period start is an event with no calcs that is not complete, and an end is an
            // event with IsComplete set.
            var bounds = events.Where(e => e.IsComplete || e.PeriodCalcCount == 0).Select(e => (e.Period, e.IsComplete));
            Assert.Equal(new[] { (0, false), (0, true), (1, false), (1, true), (2, false), (2, true) }, bounds);
            // Progress comes every 10 calcs, before the period's end.
            var progress = events.Where(e => !e.IsComplete && e.PeriodCalcCount > 0).ToList();
            Assert.NotEmpty(progress);
            Assert.All(progress, e => Assert.Equal(0, e.PeriodCalcCount % 10));
        }

        [Fact]
        public void PauseStepsPeriodByPeriodAndCancelStopsAfterTheCurrentPeriod()
        {
            Scenario scenario = Load();
            var ended = new BlockingCollection<int>();
            var started = new List<int>();
            EventHandler<PeriodEventArgs> handler = (sender, e) =>
            {
                if (e.IsComplete) ended.Add(e.Period);
                else if (e.PeriodCalcCount == 0) started.Add(e.Period);
            };
            ScenarioBase.PeriodEvent += handler;
            // This flag is static, so the finally block clears it for the tests that follow.
            Scenario.PauseBetweenPeriod = true;
            try
            {
                // Run blocks while paused between periods, so it runs on a separate task and the
                // test thread drives it.
                Task<int> run = Task.Run(() => scenario.Run());
                // TryTake waits up to 10 s for the end event of period 0.
                Assert.True(ended.TryTake(out int period, 10000));
                Assert.Equal(0, period);
                // After 100 ms the run is still unfinished and only period 0 has started, which
                // shows it is waiting at the pause.
                Thread.Sleep(100);
                Assert.False(run.IsCompleted);
                Assert.Equal(new[] { 0 }, started);

                scenario.Resume();
                Assert.True(ended.TryTake(out period, 10000));
                Assert.Equal(1, period);
                // The cancel comes while the run is paused after period 1, so period 2 never
                // starts and Run returns 1.
                scenario.Cancel();

                Assert.True(run.Wait(10000));
                Assert.Equal(1, run.Result);
                Assert.Equal(new[] { 0, 1 }, started);

                // The next run starts without the cancel.
                Scenario.PauseBetweenPeriod = false;
                Assert.Equal(-1, scenario.Run());
            }
            finally
            {
                Scenario.PauseBetweenPeriod = false;
                scenario.Cancel();
                ScenarioBase.PeriodEvent -= handler;
            }
        }

        [Fact]
        public void LoggerCallbackReceivesTheDefaultLogsLines()
        {
            Scenario scenario = Load();
            var lines = new List<string>();
            // Only lines written to Logger.Default reach the callback.
            Logger.LoggerCallback = lines.Add;
            Logger.EnableCallback = true;
            try
            {
                scenario.Run();
                // This line goes to the calibration log while the callback is on, so its absence
                // below shows that other logs are excluded.
                Logger.CalLog.Log(Logger.Level.Notice, "not default");
            }
            finally
            {
                Logger.EnableCallback = false;
                Logger.LoggerCallback = null;
            }

            Assert.Contains("Period 1:2010", lines);
            Assert.DoesNotContain("not default", lines);
        }

        [Fact]
        public void CloneTakesANewTaxAndRunsWithoutChangingTheOriginal()
        {
            Scenario scenario = Load("", "input/co2.xml");
            scenario.Run();

            // Oil emits 20 kgC/GJ, so a tax of 50 $/tC adds t = 50 * 20 / 1000 / 2.212 to the fuel
            // cost (2.212 converts the tax's dollars). Fuel costs oil + t, and
            // 10 (oil - 1) = 10 / (oil + t) gives oil^2 + (t - 1) oil - (t + 1) = 0.
            Scenario clone = scenario.Clone();
            PeriodVector<double> taxes = new PeriodVector<double>(-1);
            taxes[0] = 0;
            taxes[1] = 50;
            taxes[2] = 50;
            clone.SetTax(new GhgPolicy("CO2", "R1", taxes));
            clone.Run();

            // Here t = 1/2.212 ≈ 0.452, so the root gives oil ≈ (0.548 + 2.471)/2 ≈ 1.510 and a
            // fuel price of about 1.962; check: 10 × 0.510 ≈ 10/1.962.
            double t = 50 * 20 / 1000.0 / 2.212;
            double oil = (1 - t + Math.Sqrt((1 - t) * (1 - t) + 4 * (t + 1))) / 2;
            Assert.Equal(oil + t, FuelPrice(clone), 3);
            // The original scenario still solves at p, so the tax set on the clone did not reach
            // it.
            Assert.Equal(Price, FuelPrice(scenario), 4);
        }

        [Fact]
        public void TechnologyParametersAndDataTableHoldTheRunsValues()
        {
            Scenario scenario = Load();
            scenario.Run();
            // The example has one region, sector, subsector and container, so index 0 picks the
            // fuel technology.
            ITechnologyContainer container = scenario.World.Regions[0].Sectors[0].Subsectors[0].TechContainers[0];

            List<ParameterDef> parameters = ((Technology)container.GetNewVintageTechnology(1)).GetParameters(1, "EJ", "$/GJ");
            Assert.Equal(Price, parameters.Single(p => p.DisplayName == "cost").Value, 4);
            Assert.Equal(1, parameters.Single(p => p.XmlName == "coefficient").Value);

            var table = new PeriodDataTable();
            container.PresentDataTable(table, new PeriodDataTable());
            // The Cost and v-Demand rows carry the solved price and demand for period 1.
            Assert.Equal(Price, (double)table.Rows.Single(r => r.Column1 == "Cost").PeriodData[1], 4);
            Assert.Equal(10 / Price, (double)table.Rows.Single(r => r.Column1 == "v-Demand").PeriodData[1], 3);
        }
    }
}
