using System;

namespace Xcam.Containers
{
    /// <summary>
    /// One input XML file of a regional scenario: the file, the scenario it belongs to and,
    /// when it was added for one region, that region.
    /// </summary>
    public class InputXmlMgr
    {
        public InputXmlMgr(string fileName, string scenarioName) : this(fileName, scenarioName, "")
        {
        }

        public InputXmlMgr(string fileName, string scenarioName, string regionName)
        {
            FileName = fileName;
            ScenarioName = scenarioName;
            RegionName = regionName;
        }

        public string FileName { get; private set; }
        public string ScenarioName { get; private set; }
        public string RegionName { get; private set; }
    }
}
