/*
 * Wraps a SingleScenarioRunner and, after each of its steps, runs the matching step of a
 * TotalPolicyCostCalculator built on it. SetupScenarios must be called first, because it creates
 * the calculator that RunScenarios and PrintOutput use.
 */
using System.Collections.Generic;
using Xcam.Markets;

namespace Xcam.Containers
{
    /// <summary>
    /// Runs a single scenario and then traces its marginal abatement cost curves.
    /// </summary>
    public class MACGeneratorScenarioRunner : IScenarioRunner
    {
        private SingleScenarioRunner _singleScenario = new SingleScenarioRunner();
        private TotalPolicyCostCalculator _policyCostCalculator;

        public static string XmlNameStatic => "mac-generator-scenario-runner";

        public string Name => XmlNameStatic;

        public Scenario Scenario => _singleScenario.Scenario;

        public bool SetupScenarios(string name, List<string> scenComponents)
        {
            bool success = _singleScenario.SetupScenarios(name, scenComponents);
            // Created whether or not setup succeeded; calling RunScenarios or PrintOutput before
            // SetupScenarios finds this field null.
            _policyCostCalculator = new TotalPolicyCostCalculator(_singleScenario);
            return success;
        }

        public bool RunScenarios(int singlePeriod, Marketplace marketplace)
        {
            bool success = _singleScenario.RunScenarios(singlePeriod, marketplace);
            // With &=, the curve calculation still runs after a failed scenario run, and the
            // result is false if either step fails.
            success &= _policyCostCalculator.CalculateAbatementCostCurve(marketplace);
            return success;
        }

        public void PrintOutput()
        {
            _singleScenario.PrintOutput();
            _policyCostCalculator.PrintOutput();
        }

        public void Cleanup()
        {
            _singleScenario.Cleanup();
        }
    }
}
