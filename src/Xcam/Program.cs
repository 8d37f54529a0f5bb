/*
 * Entry point: takes the configuration file from the first argument and turns on file and console
 * logging. It then sets up and runs the default scenario runner, returning 1 if either step fails
 * and 0 after output is printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xcam.Containers;
using Xcam.Utils;

namespace Xcam
{
    /// <summary>
    /// The start: runs the job that the configuration file (first argument, else
    /// sys/configuration.xml) switches on.
    /// </summary>
    internal static class Program
    {
        internal static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                Configuration.FileName = args[0];
            }
            Logger.EnableFileLog = true;
            Logger.LoggerCallback = Console.WriteLine;
            Logger.EnableCallback = true;

            IScenarioRunner runner = ScenarioRunnerFactory.CreateDefault(new List<string>());
            string name = Path.GetFileNameWithoutExtension(string.IsNullOrEmpty(Configuration.FileName) ? "sys/configuration.xml" : Configuration.FileName);
            // RunScenarios is skipped when setup fails. stop-period falls back to -1 when unset,
            // and a null Scenario passes a null marketplace.
            if (!runner.SetupScenarios(name, null)
                || !runner.RunScenarios(Configuration.Instance.GetInt("stop-period", -1), runner.Scenario?.World.Marketplace))
            {
                runner.Cleanup();
                return 1;
            }
            runner.PrintOutput();
            runner.Cleanup();
            return 0;
        }
    }
}
