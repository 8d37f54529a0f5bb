/*
 * Runs a batch of model scenarios described by an XML batch file. SetupScenarios reads the file
 * named by the BatchFileName setting into components, each holding alternative file sets, and
 * makes sure at least one scenario runner exists. RunScenarios then walks the cross product of
 * file sets, one from each component. It hands each combination's file paths to every runner in
 * turn through RunSingleScenario, which records the names of runs that fail to solve for
 * PrintOutput. SetupScenarios must come before RunScenarios, which returns false while no runner
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Utils;
using Xcam.Markets;

namespace Xcam.Containers
{
    partial class BatchRunner : IScenarioRunner
    {
        /// <summary>
        /// Points at the runner currently handling a combination. RunSingleScenario sets it and the
        /// Scenario property reads it, so it stays null until the first run starts.
        /// </summary>
        private IScenarioRunner _internalRunner = null;

        /// <summary>
        /// Also serves as this runner's Name and as the only argument passed to the factory when a
        /// default runner is created.
        /// </summary>
        public static string XmlNameStatic { get { return "batch-runner"; } }

        // IScenarioRunner Implementation:
        public string Name { get { return XmlNameStatic; } }

        /// <summary>
        /// The batch file path comes from the BatchFileName setting. The result is the parse
        /// result, even when a default runner had to be added afterwards.
        /// </summary>
        public bool SetupScenarios(string name, List<string> scenComponents)
        {
            string batchFileName = Configuration.Instance.GetFile("BatchFileName","");
            String msg = String.Format("Reading Batch File {0}",batchFileName);
            Logger.Default.Log(Logger.Level.Notice,msg);

            bool ret = ParseXml(batchFileName);
            // When parsing left no runner in the list, a default one is created so that
            // RunScenarios has something to run.
            if (_scenarioRunner.Count == 0)
            {
                List<string> argv = new List<string>();
                argv.Add(XmlNameStatic);
                _scenarioRunner.Add(ScenarioRunnerFactory.CreateDefault(argv));
            }
            return ret;
        }

        /// <summary>
        /// Loads the whole file, then dispatches each child of the root element. Comment nodes are
        /// skipped and unrecognised names go to XmlHelper.ProcessUnknownNode.
        /// </summary>
        private bool ParseXml(string batchFileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(batchFileName);

            bool ret = true;
            foreach(XmlNode curr in doc.DocumentElement.ChildNodes) {
                if(curr.Name == "#comment") {
                    continue;
                } else if(curr.Name == "ComponentSet") {
                    // The non-short-circuit &= keeps parsing the remaining children after one
                    // returns false, so the result is false if any child failed.
                    ret &= XmlParseComponentSet(curr);
                } else if(curr.Name == "runner-set") {
                    ret &= XmlParseRunnerSet(curr);
                } else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds one Component from its FileSet children and appends it to _componentSet in file
        /// order, which fixes its position in the cross product.
        /// </summary>
        private bool XmlParseComponentSet(XmlNode aNode)
        {
            Component component = new Component();
            component.Name = XmlHelper.GetAttr<string>(aNode, "name");

            bool ret = true;
            foreach(XmlNode curr in aNode.ChildNodes) {
                if(curr.Name == "#comment") {
                    continue;
                } else if(curr.Name == "FileSet") {
                    ret &= XmlParseFileSet(curr, component);
                } else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }

            _componentSet.Add(component);

            return ret;
        }

        /// <summary>
        /// Each Value child becomes a File whose Name comes from the name attribute and whose Path
        /// is the node's text. The set is appended to the component and the result is true.
        /// </summary>
        private bool XmlParseFileSet(XmlNode aNode, Component component)
        {
            FileSet fileSet = new FileSet();
            fileSet.Name = XmlHelper.GetAttr<string>(aNode, "name");

            foreach(XmlNode curr in aNode.ChildNodes) {
                if(curr.Name == "#comment") {
                    continue;
                } else if(curr.Name == "Value") {
                    File file = new File();
                    file.Name = XmlHelper.GetAttr<string>(curr, "name");
                    file.Path = XmlHelper.GetValue<string>(curr);

                    fileSet.Files.Add(file);
                } else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }

            component.FileSets.Add(fileSet);
            return true;
        }

        /// <summary>
        /// Iterates like an odometer over indicies, one slot per component. Example: components
        /// with 2 and 3 file sets give six combinations, visited as (0,0), (1,0), (0,1), (1,1),
        /// (0,2), (1,2), because the first component advances fastest.
        /// </summary>
        public bool RunScenarios(int singlePeriod, Marketplace marketplace)
        {
            if (_scenarioRunner.Count == 0)
            {
                Logger.Default.Log(Logger.Level.Severe,"No scenario sets to run!");
                return false;
            }

            bool done = false;
            bool ret = true;
            int[] indicies = new int[_componentSet.Count];

            while (!done)
            {
                List<string> files = new List<string>();
                string name = null;

                for (int i = 0; i < _componentSet.Count; ++i) {
                    Component component = _componentSet[i];

                    int currIndex = indicies[i];
                    FileSet fileSet = component.FileSets[currIndex];

                    // name starts null and string concatenation treats null as empty, so the run
                    // name is the chosen file set names joined with no separator; for example "A"
                    // and "X" give "AX".
                    name += fileSet.Name;

                    foreach(File file in fileSet.Files) {
                        files.Add(file.Path);
                    }
                }

                foreach(IScenarioRunner runner in _scenarioRunner) {
                    // Every runner runs every combination, and each runner's Cleanup is called
                    // right after its run, before the next runner or combination.
                    ret &= RunSingleScenario(runner, name, files, marketplace);
                    runner.Cleanup();
                }

                // Update indices for cross product iteration
                for(int i = 0; i < _componentSet.Count; ++i) {
                    Component component = _componentSet[i];

                    // Increments the lowest slot; if it is still in range the carry stops here,
                    // otherwise it wraps to 0 and carries into the next component. When the last
                    // component wraps, every combination has been visited.
                    indicies[i]++;
                    if(indicies[i] < component.FileSets.Count) {
                        break;
                    }

                    indicies[i] = 0;

                    if(i == (_componentSet.Count - 1)) {
                        // We're at the outer loop. Just set done to true so the loops can terminte and we can return control to the caller.
                        done = true;
                    }
                }

                // With no components, the body above still runs once with an empty file list and a
                // null name, and this ends the loop after that single pass.
                if (_componentSet.Count == 0) {
                    done = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// A failed setup returns false before running. Only runs that set up but then return false
        /// are recorded in _unsolvedNames.
        /// </summary>
        private bool RunSingleScenario(IScenarioRunner scenarioRunner, string runName, List<string> components, Marketplace marketplace)
        {
            // Set before setup so that the Scenario property reports this runner's scenario during
            // and after its run.
            _internalRunner = scenarioRunner;
            String msg = String.Format("Running scenario {0} with scenario runner {1}.",runName,scenarioRunner.Name);
            Logger.Default.Log(Logger.Level.Warning, msg);

            if (!_internalRunner.SetupScenarios(runName,components)) {
                Logger.Default.Log(Logger.Level.Warning, "Scenario setup failed. Skipping run.");
                return false;
            }

            // A stop-period of -1 is the value used when the setting is absent. Each setup builds
            // a new world, so the run uses that world's marketplace.
            int periodToStopAt = Configuration.Instance.GetInt("stop-period", -1);
            bool ret = _internalRunner.RunScenarios(periodToStopAt, _internalRunner.Scenario.World.Marketplace);
            _internalRunner.PrintOutput();

            if (!ret) {
                _unsolvedNames.Add(runName);
            }

            return ret;
        }

        /// <summary>
        /// Logs at Notice level either overall success or each run name recorded by
        /// RunSingleScenario, one name per log call.
        /// </summary>
        public void PrintOutput()
        {
            if (_unsolvedNames.Count == 0) {
                Logger.Default.Log(Logger.Level.Notice,"All model runs completed successfully.");
            } else {
                Logger.Default.Log(Logger.Level.Notice,"Model runs that did not solve correctly: \n");
                foreach (string unsolvedName in _unsolvedNames) {
                    string msg = String.Format("{0}\n", unsolvedName);
                    Logger.Default.Log(Logger.Level.Notice, msg);
                }
            }
        }

        public Scenario Scenario
        {
            get
            {
                if (_internalRunner != null) {
                    return _internalRunner.Scenario;
                }

                return null;
            }
        }

        /// <summary>
        /// Forwards Cleanup to every runner in the list.
        /// </summary>
        public void Cleanup()
        {
            foreach (IScenarioRunner runner in _scenarioRunner) {
                runner.Cleanup();
            }
        }
        // End IScenarioRunner Implementation

        // Embedded Classes
        private List<IScenarioRunner> _scenarioRunner = new List<IScenarioRunner>();
        /// <summary>
        /// Holds run names whose RunScenarios call returned false, in run order. A name can repeat
        /// when several runners fail the same combination.
        /// </summary>
        private List<string> _unsolvedNames = new List<string>();

        /// <summary>
        /// One alternative for a component: a named group of files whose paths are all passed
        /// together when this set is chosen.
        /// </summary>
        private class FileSet
        {
            public string Name;
            public List<File> Files = new List<File>();
        }

        /// <summary>
        /// One dimension of the cross product; exactly one of its file sets is chosen for each run.
        /// </summary>
        private class Component
        {
            public string Name;
            public List<FileSet> FileSets = new List<FileSet>();
        }

        private struct File
        {
            public string Name;
            public string Path;
        }

        /// <summary>
        /// Order matches the batch file, and each entry has a matching slot in the index array used
        /// by RunScenarios.
        /// </summary>
        private List<Component> _componentSet = new List<Component>();
    }
}
