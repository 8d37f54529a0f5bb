/*
 * Runs the scenario runners end to end and checks what they write. Each test gets a fresh temp
 * folder as its current directory, with scenario.xml in it. Configure writes config.xml pointing
 * at that scenario plus the test's files, flags and components, Run lets the factory pick and run
 * a runner, and the test then reads the database or files left in the folder. The batch test
 * instead starts the example from the repository root. Dispose undoes the process-wide state
 * before deleting the folder, and the Global collection keeps these tests from running alongside
 * the others that share that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Xcam.Containers;
using Xcam.TargetFinder;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>
    /// The batch job on the example (sys/batch.xml), and the target-finder and cost-curve jobs on a
    /// one-region model (2005, 2010, 2015) whose only fuel emits 20 per unit and whose demand falls
    /// as its price rises. Every other test works in its own folder, the current directory while it runs.
    /// </summary>
    [Collection("Global")]
    public class RunnerTests : IDisposable
    {
        /// <summary>
        /// Three periods (2005, 2010, 2015) in R1. Fuel is made from oil one for one, and oil emits
        /// 20 per unit, so emissions are 20 times fuel demand. Demand is base service 10 in 2005
        /// and, with price elasticity -1 and income elasticity 0, 10 / p afterwards: 10 × 20 = 200
        /// in 2005, and at an oil price of 2 a demand of 5 gives 100.
        /// </summary>
        private const string ScenarioXml = @"<scenario>
  <modeltime><start-year time-step=""5"">2005</start-year><end-year>2015</end-year>
    <final-calibration-year>2005</final-calibration-year></modeltime>
  <world><region name=""R1"">
    <demographics>
      <populationMiniCAM year=""2005""><totalPop>1000</totalPop></populationMiniCAM>
      <populationMiniCAM year=""2010""><totalPop>1000</totalPop></populationMiniCAM>
      <populationMiniCAM year=""2015""><totalPop>1000</totalPop></populationMiniCAM>
    </demographics>
    <GDP><baseGDP>1000</baseGDP><laborforce year=""2005"" fillout=""1"">0.5</laborforce>
      <laborproductivity year=""2010"" fillout=""1"">0</laborproductivity></GDP>
    <unlimited-resource name=""oil""><market>R1</market><price year=""2005"" fillout=""1"">1</price></unlimited-resource>
    <supplysector name=""fuel"">
      <relative-cost-logit><logit-exponent year=""2005"" fillout=""1"">-3</logit-exponent></relative-cost-logit>
      <subsector name=""fuel"">
        <relative-cost-logit><logit-exponent year=""2005"" fillout=""1"">-3</logit-exponent></relative-cost-logit>
        <share-weight year=""2005"" fillout=""1"">1</share-weight>
        <technology name=""fuel""><period year=""2005""><share-weight>1</share-weight>
          <minicam-energy-input name=""oil""><coefficient>1</coefficient></minicam-energy-input></period></technology>
      </subsector>
    </supplysector>
    <energy-final-demand name=""fuel""><base-service year=""2005"">10</base-service>
      <price-elasticity year=""2010"" fillout=""1"">-1</price-elasticity>
      <income-elasticity year=""2010"" fillout=""1"">0</income-elasticity></energy-final-demand>
    <PrimaryFuelCO2Coef name=""oil"">20</PrimaryFuelCO2Coef>
  </region></world>
  <solution-info-param-parser/>
  <BisectionNRSolver name=""default"" year=""2005"" fillout=""1""/>
</scenario>";

        /// <summary>
        /// xUnit makes a new instance per test, so out/xcam_db under this folder holds only this
        /// test's runs.
        /// </summary>
        private readonly string _dir;
        private readonly string _oldDir;

        public RunnerTests()
        {
            _oldDir = Directory.GetCurrentDirectory();
            _dir = Path.Combine(Path.GetTempPath(), "xcam-runner-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            Directory.SetCurrentDirectory(_dir);
            // Configure's xmlInputFileName names this file relative to the folder.
            File.WriteAllText("scenario.xml", ScenarioXml);
        }

        public void Dispose()
        {
            // Logs are closed and the folder stops being the current directory before the
            // recursive delete removes it, and Configuration.FileName no longer points into it.
            Logger.CloseAndClearLogs();
            Configuration.FileName = null;
            Directory.SetCurrentDirectory(_oldDir);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// files, bools and components are raw XML fragments spliced into the Files, Bools and
        /// ScenarioComponents sections. The database goes to out under the current folder, and
        /// calibration is off.
        /// </summary>
        private static void Configure(string files, string bools, string components = "")
        {
            File.WriteAllText("config.xml", "<Configuration><Files>"
                + "<Value name=\"xmlInputFileName\">scenario.xml</Value><Value name=\"xmldb-location\">out</Value>" + files
                + "</Files><Strings><Value name=\"debug-region\">R1</Value></Strings><Bools>"
                + "<Value name=\"CalibrationActive\">0</Value>" + bools + "</Bools>"
                + "<ScenarioComponents>" + components + "</ScenarioComponents></Configuration>");
            // The full path keeps the file findable after a change of directory, and Reload makes
            // the shared Configuration.Instance read it.
            Configuration.FileName = Path.GetFullPath("config.xml");
            Configuration.Instance.Reload();
        }

        /// <summary>
        /// With fillout from 2010, both 2010 and 2015 take the given oil price, while 2005 keeps 1.
        /// </summary>
        private static string OilPrice(double price)
        {
            return "<scenario><world><region name=\"R1\"><unlimited-resource name=\"oil\">"
                + "<price year=\"2010\" fillout=\"1\">" + price + "</price></unlimited-resource></region></world></scenario>";
        }

        /// <summary>
        /// A fixed CO2 tax in R1: 0 in 2005, then the given values for 2010 and 2015.
        /// </summary>
        private static string Tax(double tax2010, double tax2015)
        {
            return "<scenario><world><region name=\"R1\"><ghgpolicy name=\"CO2\"><market>R1</market>"
                + "<fixedTax year=\"2005\">0</fixedTax><fixedTax year=\"2010\">" + tax2010 + "</fixedTax>"
                + "<fixedTax year=\"2015\">" + tax2015 + "</fixedTax></ghgpolicy></region></world></scenario>";
        }

        /// <summary>
        /// Fails the test if setup or run returns false. RunScenarios gets null when the runner has
        /// no scenario yet.
        /// </summary>
        private static IScenarioRunner Run(string name)
        {
            IScenarioRunner runner = ScenarioRunnerFactory.CreateDefault(new List<string>());
            Assert.True(runner.SetupScenarios(name, null));
            Assert.True(runner.RunScenarios(-1, runner.Scenario?.World.Marketplace));
            return runner;
        }

        [Fact]
        public void BatchRunsEveryCombinationOfFileSetsUnderItsOwnName()
        {
            // The example batch, started as the user starts it: its oil files set the cost of the
            // oil's second grade, so the four DBs differ in the 2010 oil price.
            Assert.Equal(0, Repo.Start("sys/batch.xml"));

            // Reads the 2010 R1 oil price from each combination's newest run. Four distinct values
            // mean that each oil file reached its own DB. The query is lazy and runs at Distinct.
            var prices = new[] { "notax-oillow", "notax-oilhigh", "tax-oillow", "tax-oilhigh" }
                .Select(name => (double)XElement.Load(Path.Combine(Repo.LatestRun(name), "marketplace.xml"))
                    .XPathSelectElement("market[@name='R1oil'][@year='2010']/price"));
            Assert.Equal(4, prices.Distinct().Count());
        }

        [Fact]
        public void RunnerSetRunsANamedRunnerWithItsInlineConfiguration()
        {
            File.WriteAllText("batch.xml", "<batch><runner-set><policy-target-runner name=\"inline\">"
                + "<target-type>emissions</target-type><target-value>80</target-value><first-tax-year>2010</first-tax-year>"
                + "</policy-target-runner></runner-set></batch>");
            // No policy-target-file: setup of the target runner fails unless it uses the inline one.
            Configure("<Value name=\"BatchFileName\">batch.xml</Value>", "<Value name=\"BatchMode\">1</Value>");

            // Run's assertions fail the test unless the runner set sets up and runs its inline
            // policy-target-runner.
            Run("ignored").Cleanup();
        }

        [Fact]
        public void TargetFinderHoldsEmissionsAtTheTargetFromTheirPeak()
        {
            // Without a tax the emissions are 200 in 2005 and over 90 after, when oil costs twice
            // as much; taxes from 2010 must bring the 2010 peak and then 2015 down to 80.
            File.WriteAllText("target.xml", "<policy-target name=\"cap\"><target-type>emissions</target-type>"
                + "<target-value>80</target-value><first-tax-year>2010</first-tax-year></policy-target>");
            // Doubling the oil price from 2010 halves fuel demand to 5, so emissions are 100 there
            // and above the 80 target before any tax.
            File.WriteAllText("oil.xml", OilPrice(2));
            Configure("<Value name=\"policy-target-file\">target.xml</Value>", "<Value name=\"find-path\">1</Value>",
                      "<Value>oil.xml</Value>");

            IScenarioRunner runner = Run("target");
            Assert.IsType<PolicyTargetRunner>(runner);
            var marketplace = runner.Scenario.World.Marketplace;
            Assert.Equal(0, marketplace.GetPrice("CO2", "R1", 0));
            // The DB holds the run at the taxes found, not the baseline run.
            XElement db = XElement.Load(Path.Combine(Directory.GetDirectories(Path.Combine("out", "xcam_db")).Single(), "global.xml"));
            // Periods 1 and 2 are 2010 and 2015, so the XPath year 2005 + 5 × per picks 2010
            // first. The tax must be positive, and emissions must lie within 79.2 to 80.8 both in
            // the marketplace and in the single run folder's DB. The DB price must match within a
            // relative 1e-5.
            for (int per = 1; per <= 2; ++per)
            {
                double tax = marketplace.GetPrice("CO2", "R1", per);
                Assert.True(tax > 0);
                Assert.InRange(marketplace.GetDemand("CO2", "R1", per), 80 * 0.99, 80 * 1.01);
                XElement market = db.XPathSelectElement($"world/Marketplace/market[@name='globalCO2'][@year='{2005 + 5 * per}']");
                Assert.Equal(tax, (double)market.Element("price"), tax * 1e-5);
                Assert.InRange((double)market.Element("demand"), 80 * 0.99, 80 * 1.01);
            }
            runner.Cleanup();
        }

        [Fact]
        public void PolicyTargetFileWithoutTargetValueStopsSetup()
        {
            // The target gives a type but no target-value, so SetupScenarios must return false;
            // Cleanup still runs afterwards.
            File.WriteAllText("target.xml", "<policy-target name=\"cap\"><target-type>emissions</target-type></policy-target>");
            Configure("<Value name=\"policy-target-file\">target.xml</Value>", "<Value name=\"find-path\">1</Value>");

            IScenarioRunner runner = ScenarioRunnerFactory.CreateDefault(new List<string>());
            Assert.False(runner.SetupScenarios("target", null));
            runner.Cleanup();
        }

        [Fact]
        public void OnlyTheEmissionsTargetCanBeMadeWithoutClimateResults()
        {
            // With null as the second argument, the emissions target is built and the
            // concentration target comes back null.
            Assert.IsType<EmissionsTarget>(Target.Create("emissions-target", null, 80, 2010));
            Assert.Null(Target.Create("concentration-target", null, 450, 2010));
        }

        [Fact]
        public void CostCurveRunWritesAbatementRisingWithTheTax()
        {
            // createCostCurve makes the factory choose the MAC runner, which is asserted below.
            File.WriteAllText("tax.xml", Tax(50, 100));
            Configure("", "<Value name=\"createCostCurve\">1</Value>", "<Value>tax.xml</Value>");

            IScenarioRunner runner = Run("mac");
            Assert.IsType<MACGeneratorScenarioRunner>(runner);
            runner.PrintOutput();
            runner.Cleanup();

            // Five trials at 4/5 .. 0 of the tax plus the solved run give six points per period.
            XElement costCurves = XElement.Load("cost_curves.xml");
            foreach (int year in new[] { 2010, 2015 })
            {
                var points = costCurves.Descendants("CostCurves").Single(c => (int)c.Attribute("year") == year)
                    .Descendants("DataPoint").Select(p => ((double)p.Attribute("x"), (double)p.Attribute("y"))).ToList();
                Assert.Equal(6, points.Count);
                // The first point is (0, 0), and both coordinates rise strictly from point to
                // point.
                Assert.Equal((0.0, 0.0), points[0]);
                for (int i = 1; i < points.Count; ++i)
                {
                    Assert.True(points[i].Item1 > points[i - 1].Item1);
                    Assert.True(points[i].Item2 > points[i - 1].Item2);
                }
                // The last point carries the full tax. With trials at 4/5 down to 0 of it, the y
                // values in 2010 are 0, 10, 20, 30, 40 and 50.
                Assert.Equal(year == 2010 ? 50 : 100, points[5].Item2, 6);
            }
            Assert.True((double)costCurves.Element("GlobalUndiscountedTotalCost") > 0);
        }
    }
}
