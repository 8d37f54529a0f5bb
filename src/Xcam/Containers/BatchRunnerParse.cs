using System.Xml;
using Xcam.TargetFinder;
using Xcam.Utils;

namespace Xcam.Containers
{
    partial class BatchRunner
    {
        /// <summary>
        /// Each child names a runner, and every combination is run through each of them in file
        /// order. A policy target runner element with children holds that runner's configuration,
        /// in place of its policy-target-file.
        /// </summary>
        private bool XmlParseRunnerSet(XmlNode aNode)
        {
            foreach(XmlNode curr in aNode.ChildNodes) {
                if(curr.Name == "#comment") {
                    continue;
                } else if(ScenarioRunnerFactory.IsOfType(curr.Name)) {
                    IScenarioRunner runner = ScenarioRunnerFactory.Create(curr.Name);
                    if(runner is PolicyTargetRunner && curr.HasChildNodes) {
                        ((PolicyTargetRunner)runner).ParseXml(curr);
                    }
                    _scenarioRunner.Add(runner);
                } else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }

            return true;
        }
    }
}
