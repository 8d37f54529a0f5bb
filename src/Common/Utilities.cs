using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xcam.Utils;

namespace Common
{
    public static class StandardUtil
    {
        /// <summary>The name of the method that calls this, for message prefixes.</summary>
        public static string GetCallerName([CallerMemberName] string caller = "")
        {
            return caller;
        }
    }

    /// <summary>Sector name rules shared by the reports and the technology database.</summary>
    public static class XcamSectorUtil
    {
        public static bool IsTransportationSector(string sector)
        {
            return sector != null && sector.StartsWith("trn");
        }

        public static bool IsBuildingSector(string sector)
        {
            return sector != null && (sector.StartsWith("resid") || sector.StartsWith("comm"));
        }

        /// <summary>
        /// The standard building sector of a (possibly regionalised) building sector: the name
        /// without the suffix that follows an underscore.
        /// </summary>
        public static string GetStdBuildingSector(string sector)
        {
            int cut = sector.IndexOf('_');
            return cut < 0 ? sector : sector.Substring(0, cut);
        }
    }

    /// <summary>Run settings read from the configuration file.</summary>
    public class XcamConfig
    {
        private static readonly XcamConfig _instance = new XcamConfig();

        public static XcamConfig Instance { get { return _instance; } }

        public bool GetBool(string key, bool defaultValue)
        {
            return Configuration.Instance.GetBool(key, defaultValue);
        }

        /// <summary>
        /// True for the market that the monitorMktName (region) and monitorMktGood strings name,
        /// whose price and demand changes are then traced.
        /// </summary>
        public bool IsLoggingMarket(string regionName, int period, string goodName)
        {
            string good = Configuration.Instance.GetString("monitorMktGood", "");
            return good != "" && good == goodName
                && Configuration.Instance.GetString("monitorMktName", "") == regionName;
        }
    }

    /// <summary>One market of a base run, handed to a regional scenario.</summary>
    public class MarketInfo
    {
        public string Good { get; set; }
        public string Region { get; set; }
        public bool IsGlobal { get; set; }
        public bool IsTraded { get; set; }
        public bool IsTrialSupply { get; set; }
        public List<string> Regions { get; } = new List<string>();
        public PeriodVector<double> Prices { get; set; }

        public bool ContainsRegion(string regionName)
        {
            return Regions.Contains(regionName);
        }
    }
}
