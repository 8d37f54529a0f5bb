using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using Common;
using Xcam.Containers;
using Xcam.Functions;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>
    /// The regional job: the example scenario is the base run, and the sub-region R1-north of
    /// input/regional/r1-north.xml is run at its prices.
    /// </summary>
    [Collection("Global")]
    public class RegionalTests
    {
        /// <summary>
        /// Runs in a copy of the repository's sys and input folders, so the runs' log and output
        /// files stay out of the tree.
        /// </summary>
        private static string CopyExample([CallerFilePath] string testFile = "")
        {
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), "..", ".."));
            string dir = Path.Combine(Path.GetTempPath(), "xcam-regional-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(Path.Combine(root, "sys"), "*", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(Path.Combine(root, "input"), "*", SearchOption.AllDirectories)))
            {
                string target = Path.Combine(dir, Path.GetRelativePath(root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.CreateDirectory(Path.Combine(dir, "log"));
            string cfgTMP = Path.Combine(dir, "sys", "configuration.xml"); if (!File.ReadAllText(cfgTMP).Contains("regional-data")) File.WriteAllText(cfgTMP, File.ReadAllText(cfgTMP).Replace("<Files>", "<Files><Value name=\"regional-data\">input/regional/regional-data.xml</Value>")); // TEMP-H8
            return dir;
        }

        private static double Value(XElement db, string good, string region, int year, string item)
        {
            XElement market = db.Descendants("market").Single(m => (string)m.Element("MarketGoodOrFuel") == good
                && (string)m.Element("MarketRegion") == region && (int)m.Attribute("year") == year);
            return (double)market.Element(item);
        }

        private static RegionalScenario CreateRegional(Dictionary<(string, string), MarketInfo> marketInfoMap, string component)
        {
            XmlDocument gtdb = new XmlDocument();
            gtdb.Load("input/regional/gtdb.xml");
            return new RegionalScenario("R1-north", marketInfoMap, XElement.Load("input/regional/gtdb.xml"), gtdb.DocumentElement,
                null, new List<string> { component });
        }

        [Fact]
        public void RegionRunsAtTheBaseRunPricesWithItsOwnSupplyAndDemand()
        {
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(CopyExample());
            try
            {
                Configuration.FileName = null;
                Configuration.Instance.Reload();
                SingleScenarioRunner runner = new SingleScenarioRunner();
                runner.SetupScenarios("base", null);
                runner.RunScenarios(-1, null);

                // The caller's part: one MarketInfo per market of the base run.
                Dictionary<(string, string), MarketInfo> marketInfoMap = new Dictionary<(string, string), MarketInfo>();
                foreach (MarketContainer container in runner.Scenario.World.Marketplace.Markets)
                {
                    MarketInfo info = new MarketInfo { Good = container.GoodName, Region = container.RegionName, Prices = new PeriodVector<double>() };
                    info.Regions.AddRange(container.ContainedRegions);
                    info.IsGlobal = container.RegionName == "global";
                    info.IsTraded = !info.IsGlobal && container.ContainedRegions.Count > 1;
                    info.IsTrialSupply = container[0].Type == MarketType.TrialValue;
                    for (int per = 0; per < Modeltime.Instance.MaxPeriod; ++per)
                    {
                        info.Prices[per] = container.GetMarket(per).Price;
                    }
                    marketInfoMap[(info.Region, info.Good)] = info;
                }

                RegionalScenario regional = CreateRegional(marketInfoMap, "input/regional/r1-north.xml");
                regional.Run();

                // Oil keeps the base run's prices although R1-north reads in none; fuel costs the
                // oil it uses (coefficient 1), and its demand of 4 in 2005 moves with price
                // elasticity -1, which the unlimited oil supply meets. Output is written to 6
                // significant digits.
                XElement db = regional.Database.Root;
                PeriodVector<double> prices = marketInfoMap[("R1", "oil")].Prices;
                Assert.Equal(3, prices.Length);
                for (int per = 0; per < prices.Length; ++per)
                {
                    int year = Modeltime.Instance.PeriodToYear(per);
                    double demand = 4 * prices[0] / prices[per];
                    Assert.Equal(prices[per], Value(db, "oil", "R1-north", year, "price"), 5);
                    Assert.Equal(prices[per], Value(db, "fuel", "R1-north", year, "price"), 5);
                    Assert.Equal(demand, Value(db, "fuel", "R1-north", year, "demand"), 4);
                    Assert.Equal(demand, Value(db, "oil", "R1-north", year, "supply"), 4);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Configuration.FileName = null;
            }
        }

        /// <summary>
        /// The ratios of input/regional/regional-data.xml replace the read-in coefficients of 1
        /// from the 2010 period on; the 2005 vintage keeps them.
        /// </summary>
        [Fact]
        public void LoadDurationCurveSplitsElectricityFromTheSecondPeriodOn()
        {
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(CopyExample());
            try
            {
                Configuration.FileName = null;
                Configuration.Instance.Reload();
                RegionalScenario regional = CreateRegional(new Dictionary<(string, string), MarketInfo>(), "input/regional/r1-north-electricity.xml");
                RegionXcam region = regional.World.Regions[0] as RegionXcam;
                regional.UpdateForLDC(region);

                double Coef(string sector, string input, int per) => ((((region.GetSector(sector) as SupplySector).GetSubsector(sector)
                    .GetTechnology(sector) as TechnologyContainer).GetNewVintageTechnology(per) as Technology).GetInputByName(input) as EnergyInput).Coefficient;
                Assert.Equal(0.2, Coef("electricity", "peak electricity", 1));
                Assert.Equal(0.3, Coef("electricity", "subpeak electricity", 2));
                Assert.Equal(0.5, Coef("electricity", "offpeak electricity", 1));
                Assert.Equal(0.25, Coef("peak electricity", "peak generation", 1));
                Assert.Equal(0.75, Coef("peak electricity", "intermediate generation", 1) + Coef("peak electricity", "base generation", 1) + 0.0, 10);
                Assert.Equal(0.5, Coef("peak electricity", "base generation", 1));
                Assert.Equal(0.4, Coef("subpeak electricity", "intermediate generation", 1));
                Assert.Equal(0.6, Coef("subpeak electricity", "base generation", 1));
                Assert.Equal(1, Coef("offpeak electricity", "base generation", 1));
                Assert.Equal(1, Coef("electricity", "peak electricity", 0));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Configuration.FileName = null;
            }
        }
    }
}
