/*
 * Maps runner XML names to new runner instances. It also chooses a default runner from
 * configuration flags, while skipping any types the caller excludes.
 */
using System.Collections.Generic;
using Xcam.TargetFinder;
using Xcam.Utils;

namespace Xcam.Containers
{
    public static class ScenarioRunnerFactory
    {
        public static bool IsOfType(string type)
        {
            // The MAC generator runner is not recognised here, so Create never returns it.
            return
                type == SingleScenarioRunner.XmlNameStatic ||
                type == BatchRunner.XmlNameStatic ||
                type == PolicyTargetRunner.XmlNameStatic;
        }

        /// <summary>
        /// Makes the runner with the given XML name, or null for a name IsOfType rejects.
        /// </summary>
        public static IScenarioRunner Create(string type)
        {
            if (type == SingleScenarioRunner.XmlNameStatic)
            {
                return new SingleScenarioRunner();
            }
            if (type == BatchRunner.XmlNameStatic)
            {
                return new BatchRunner();
            }
            if (type == PolicyTargetRunner.XmlNameStatic)
            {
                return new PolicyTargetRunner();
            }
            return null;
        }

        public static IScenarioRunner CreateDefault(List<string> excludedTypes)
        {
            Configuration config = Configuration.Instance;

            // Priority order is batch, then find-path, then cost curve, then single. For example,
            // if BatchMode and find-path are both true but the batch runner is excluded, a
            // PolicyTargetRunner is returned.
            if (config.GetBool("BatchMode", false) && !IsExcluded(excludedTypes, BatchRunner.XmlNameStatic))
            {
                return new BatchRunner();
            }

            if (config.GetBool("find-path", false) && !IsExcluded(excludedTypes, PolicyTargetRunner.XmlNameStatic))
            {
                return new PolicyTargetRunner();
            }

            if (config.GetBool("createCostCurve", false) && !IsExcluded(excludedTypes, MACGeneratorScenarioRunner.XmlNameStatic))
            {
                return new MACGeneratorScenarioRunner();
            }

            // The single runner is returned even when its name is in the excluded list.
            return new SingleScenarioRunner();
        }

        private static bool IsExcluded(List<string> excludedTypes, string type)
        {
            // excludedTypes must not be null; foreach over null throws.
            foreach (string s in excludedTypes)
            {
                if (s == type)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
