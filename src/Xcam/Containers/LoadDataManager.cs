using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Utils;

namespace Xcam.Containers
{
    /// <summary>
    /// Electricity load data of one year and region.
    /// </summary>
    public class LoadData
    {
        public LoadData(LoadDurationCurve annualLDC)
        {
            AnnualLDC = annualLDC;
        }

        public LoadDurationCurve AnnualLDC { get; private set; }
    }

    /// <summary>
    /// Serves the load data read from the load-data elements of the file named by the
    /// "regional-data" key in the Files section of the configuration.
    /// </summary>
    public static class LoadDataManager
    {
        private static Dictionary<(int, string), LoadData> _data;

        /// <summary>
        /// A load-data element without a region attribute is keyed by the empty region name.
        /// The file is read on the first call; a year and region not in it throws
        /// KeyNotFoundException.
        /// </summary>
        public static LoadData GetData(int year, string region)
        {
            if (_data == null)
            {
                _data = new Dictionary<(int, string), LoadData>();
                XmlDocument doc = new XmlDocument();
                doc.Load(Configuration.Instance.GetFile("regional-data"));
                foreach (XmlNode node in doc.DocumentElement.SelectNodes("load-data"))
                {
                    int dataYear = XmlHelper.GetAttr<int>(node, "year");
                    string dataRegion = XmlHelper.GetAttr<string>(node, "region") ?? "";
                    _data.Add((dataYear, dataRegion), new LoadData(new LoadDurationCurve(node.SelectSingleNode("annual-ldc"))));
                }
            }
            return _data[(year, region)];
        }
    }
}
