/*
 * Runs the repository example with solver settings supplied as one extra scenario component, and
 * checks the solved 2010 oil price. Load returns to the repository root, reloads
 * sys/configuration.xml, writes the fragment as solver.xml in a private temp folder and sets up
 * the shared runner with it. Dispose cleans up that runner and deletes the folder. The last test
 * moves oil off its solution and has SolutionInfoSet trace supply and demand over a range of
 * prices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Solutions;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>
    /// Solvers on the example (sys/configuration.xml), loaded as the start loads it: the oil market
    /// is solved from 2010 on, where oil demand is 10 / p and supply 10 (p - 1), so it clears at
    /// p = (1 + sqrt 5) / 2. The example's own BisectionNRSolver is the start test's.
    /// </summary>
    [Collection("Global")]
    public class SolverTests : IDisposable
    {
        private readonly SingleScenarioRunner _runner = new SingleScenarioRunner();
        private readonly string _tmp = Path.Combine(Path.GetTempPath(), "xcam-solver-" + Guid.NewGuid().ToString("N"));

        public SolverTests()
        {
            Directory.CreateDirectory(_tmp);
        }

        public void Dispose()
        {
            _runner.Cleanup();
            Directory.Delete(_tmp, true);
        }

        /// <summary>Loads the example with a scenario component holding the given solver.</summary>
        private Scenario Load(string solver)
        {
            // The current directory and Configuration are process-wide, so each Load sets both
            // again before setup.
            Directory.SetCurrentDirectory(Repo.Root);
            Configuration.FileName = "sys/configuration.xml";
            Configuration.Instance.Reload();
            string component = Path.Combine(_tmp, "solver.xml");
            File.WriteAllText(component, "<scenario>" + solver + "</scenario>");
            _runner.SetupScenarios("solver", new List<string> { component });
            return _runner.Scenario;
        }

        /// <summary>
        /// Each case sets a solver from 2010 on with fillout. Every one must bring the oil excess
        /// demand 10 / p - 10 (p - 1) to zero, at about 1.618, to 3 decimals.
        /// </summary>
        [Theory]
        [InlineData("<BisectPolicyNRSolver name=\"policy\" year=\"2010\" fillout=\"1\"/>")]
        [InlineData("<user-configurable-solver name=\"user\" year=\"2010\" fillout=\"1\">"
            + "<log-newton-raphson-backtracking-solver-component><max-iterations>20</max-iterations><ftol>0.0001</ftol></log-newton-raphson-backtracking-solver-component>"
            + "</user-configurable-solver>")]
        [InlineData("<user-configurable-solver name=\"user\" year=\"2010\" fillout=\"1\"><broyden-solver-component/></user-configurable-solver>")]
        [InlineData("<user-configurable-solver name=\"user\" year=\"2010\" fillout=\"1\">"
            + "<bisect-all-solver-component><solution-info-filter>unsolved-solution-info-filter</solution-info-filter></bisect-all-solver-component>"
            + "</user-configurable-solver>")]
        public void SolverChosenInTheScenarioSolvesTheExample(string xml)
        {
            Scenario scenario = Load(xml);
            scenario.Run();

            Assert.Equal((1 + Math.Sqrt(5)) / 2, scenario.World.Marketplace.GetPrice("oil", "R1", 1), 3);
        }

        [Fact]
        public void SolutionToleranceAndFloorReadFromTheScenarioTightenTheSolvedPrice()
        {
            // The default floor 1e-4 takes the oil excess demand of about 7e-5 as cleared.
            Scenario scenario = Load("<solution-info-param-parser><solution-tolerance market-type=\"Normal\" period=\"1\">1e-6</solution-tolerance>"
                + "<solution-floor market-type=\"Normal\" period=\"1\">1e-12</solution-floor></solution-info-param-parser>");
            scenario.Run();

            // Tolerance 1e-6 and floor 1e-12 apply to Normal markets in period 1 only, and the
            // price must match to 6 decimals instead of 3.
            Assert.Equal((1 + Math.Sqrt(5)) / 2, scenario.World.Marketplace.GetPrice("oil", "R1", 1), 6);
        }

        [Fact]
        public void UnknownComponentNameStopsParsing()
        {
            // Parsing the unknown component name throws ApplicationException from within
            // SetupScenarios.
            Assert.Throws<ApplicationException>(() => Load(
                "<user-configurable-solver name=\"user\" year=\"2010\"><bisect-none-solver-component/></user-configurable-solver>"));
        }

        [Fact]
        public void FindAndPrintSDTracesEachUnsolvedMarketAndRestoresItsPrice()
        {
            Scenario scenario = Load("");
            scenario.Run(1);
            Marketplace marketplace = scenario.World.Marketplace;
            // At p = 2 oil is unsolved: supply 10, demand 5.
            marketplace.SetPrice("oil", "R1", 2, 1);
            // Period-1 supplies and demands are nulled before World.Calc fills them again at the
            // new price.
            marketplace.NullSuppliesAndDemands(1);
            scenario.World.Calc(1);
            SolutionInfoSet set = new SolutionInfoSet(marketplace);
            set.Init(1, 0.001, 0.0001, new SolutionInfoParamParser());
            string file = Path.Combine(_tmp, "sd.csv");

            set.FindAndPrintSD(scenario.World, marketplace, 1, file);

            string[] lines = File.ReadAllLines(file);
            // One header line and 11 rows, each reading market, price, supply, demand.
            Assert.Equal(1 + 11, lines.Length);
            // p = 1: supply 0, demand 10.
            Assert.Equal("R1oil, 1, 0, 10", lines[1]);
            // After the trace, the oil price is back at 2 and its demand at 5.
            Assert.Equal(2, marketplace.GetPrice("oil", "R1", 1));
            Assert.Equal(5, marketplace.GetDemand("oil", "R1", 1), 9);
        }
    }
}
