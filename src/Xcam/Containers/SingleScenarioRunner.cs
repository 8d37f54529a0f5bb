/*
 * Runs one scenario: SetupScenarios creates and loads it, and must come first. RunScenarios runs
 * it and prints the output database. Cleanup then clears the logs and singletons.
 */
using System.Collections.Generic;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Execute a single scenario.
    /// </summary>
    public class SingleScenarioRunner : IScenarioRunner
    {
        private Scenario _scenario;

        public SingleScenarioRunner()
        {
        }

        public bool SetupScenarios(string name, List<string> scenComponents)
        {
            _scenario = new Scenario(name);
            _scenario.Load(Configuration.Instance, scenComponents);
            return true;
        }

        /// <summary>
        /// Run this xcam scenario
        /// </summary>
        public bool RunScenarios(int singlePeriod, Marketplace marketplace)
        {
            // −1 runs all periods. The returned value, −1 or the period where a cancel stopped the
            // run, chooses what is printed.
            int finalPeriod = _scenario.Run(singlePeriod);
            _scenario.PrintOutputDB(finalPeriod);
            return true;
        }

        public Scenario Scenario => _scenario;

        public void PrintOutput()
        {
            Logger.Default.Log(Logger.Level.Debug, "Model run completed.");
        }

        public static string XmlNameStatic => "single-scenario-runner";

        public string Name => XmlNameStatic;

        public void Cleanup()
        {
            // Clears the logs and the EmptyTechnology and Modeltime instances and drops the
            // scenario. Running again needs a new SetupScenarios call.
            Logger.CloseAndClearLogs();
            EmptyTechnology.ClearInstance();
            Modeltime.ClearInstance();
            _scenario = null;
        }
    }
}
