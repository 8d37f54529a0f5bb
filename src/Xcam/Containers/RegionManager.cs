using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Maps the regions of a regional scenario to the model regions of the base run that hold
    /// them. The map is read from the region-map element of the file named by the
    /// "regional-data" key in the Files section of the configuration.
    /// </summary>
    public class RegionManager
    {
        private static RegionManager _instance;
        private Dictionary<string, string> _gcamRegionNames = new Dictionary<string, string>();

        /// <summary>
        /// The data file is read on the first use of Instance.
        /// </summary>
        public static RegionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RegionManager();
                }
                return _instance;
            }
        }

        private RegionManager()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Configuration.Instance.GetFile("regional-data"));
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("region-map/region"))
            {
                _gcamRegionNames.Add(XmlHelper.GetAttr<string>(node, "name"), XmlHelper.GetAttr<string>(node, "gcam-region"));
            }
        }

        /// <summary>
        /// Name of the model region that holds the given region. A region missing from the map
        /// throws KeyNotFoundException.
        /// </summary>
        public string GetGcamRegionName(string regionName)
        {
            return _gcamRegionNames[regionName];
        }
    }
}
