/*
 * Contract for running scenarios: set up by name with optional components, run against a
 * marketplace, print output and clean up; setup and run report success as bool.
 */
using Common;

using System.Collections.Generic;

namespace Xcam.Containers
{
    public interface IScenarioRunner
    {
        string Name { get; }
        Scenario Scenario { get; }

        bool SetupScenarios(string name, List<string> scenComponents = null);
        bool RunScenarios(int singlePeriod, Xcam.Markets.Marketplace marketplace);
        void PrintOutput();
        void Cleanup();
    }
}
