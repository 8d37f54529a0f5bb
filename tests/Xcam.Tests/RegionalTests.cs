using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// The regional job: the sub-region R1-north (input/regional) of the example's region R1, run
    /// at the prices of the example scenario. The region map and load-duration curve come from
    /// the file named by the configuration's "regional-data" key.
    /// </summary>
    [Collection("Global")]
    public class RegionalTests : IDisposable
    {
        private readonly string _oldDir;

        public RegionalTests()
        {
            _oldDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Repo.Root);
            Configuration.FileName = "sys/configuration.xml";
            Configuration.Instance.Reload();
        }

        public void Dispose()
        {
            // A regional scenario sets the static IsRegional for the whole process.
            ScenarioBase.IsRegional = false;
            Logger.CloseAndClearLogs();
            Configuration.FileName = null;
            Directory.SetCurrentDirectory(_oldDir);
        }

        private static RegionalScenario CreateRegional(Dictionary<(string, string), MarketInfo> marketInfoMap, string component)
        {
            XmlDocument gtdb = new XmlDocument();
            gtdb.Load("input/regional/gtdb.xml");
            return new RegionalScenario("R1-north", marketInfoMap, XElement.Load("input/regional/gtdb.xml"), gtdb.DocumentElement,
                null, new List<string> { component });
        }

        private static double Value(XElement db, string good, int year, string item)
        {
            return (double)db.Descendants("market").Single(m => (string)m.Element("MarketGoodOrFuel") == good
                && (string)m.Element("MarketRegion") == "R1-north" && (int)m.Attribute("year") == year).Element(item);
        }

        [Fact]
        public void RegionRunsAtTheBaseRunPricesWithItsOwnSupplyAndDemand()
        {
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

            // R1-north reads in no oil price, so oil keeps the base run's prices (1, then the
            // solved (1 + sqrt 5) / 2 and on); fuel costs the oil it uses (coefficient 1), and
            // its own demand of 4 in 2005 moves with price elasticity -1, which its unlimited
            // oil supply meets. The output is written to 6 significant digits.
            XElement db = regional.Database.Root;
            PeriodVector<double> prices = marketInfoMap[("R1", "oil")].Prices;
            Assert.Equal((1 + Math.Sqrt(5)) / 2, prices[1], 4);
            for (int per = 0; per < prices.Length; ++per)
            {
                int year = Modeltime.Instance.PeriodToYear(per);
                double demand = 4 * prices[0] / prices[per];
                Assert.Equal(prices[per], Value(db, "oil", year, "price"), 5);
                Assert.Equal(prices[per], Value(db, "fuel", year, "price"), 5);
                Assert.Equal(demand, Value(db, "fuel", year, "demand"), 4);
                Assert.Equal(demand, Value(db, "oil", year, "supply"), 4);
            }
        }

        /// <summary>
        /// The ratios of input/regional/regional-data.xml replace the read-in coefficients of 1
        /// from the 2010 period on; the 2005 vintage keeps them. Run, every electricity and
        /// generation good is priced from its own inputs.
        /// </summary>
        [Fact]
        public void LoadDurationCurveSplitsElectricityFromTheSecondPeriodOn()
        {
            RegionalScenario regional = CreateRegional(new Dictionary<(string, string), MarketInfo>(), "input/regional/r1-north-electricity.xml");
            RegionXcam region = regional.World.Regions[0] as RegionXcam;
            regional.UpdateForLDC(region);

            Technology Tech(string sector, int per) => ((region.GetSector(sector) as SupplySector).GetSubsector(sector)
                .GetTechnology(sector) as TechnologyContainer).GetNewVintageTechnology(per) as Technology;
            double Coef(string sector, string input, int per) => (Tech(sector, per).GetInputByName(input) as EnergyInput).Coefficient;
            Assert.Equal(0.2, Coef("electricity", "peak electricity", 1));
            Assert.Equal(0.3, Coef("electricity", "subpeak electricity", 2));
            Assert.Equal(0.5, Coef("electricity", "offpeak electricity", 1));
            Assert.Equal(0.1, Coef("peak electricity", "peak generation", 1));
            Assert.Equal(0.35, Coef("peak electricity", "intermediate generation", 1));
            Assert.Equal(0.55, Coef("peak electricity", "base generation", 1));
            Assert.Equal(0.4, Coef("subpeak electricity", "intermediate generation", 1));
            Assert.Equal(0.6, Coef("subpeak electricity", "base generation", 1));
            Assert.Equal(1, Coef("offpeak electricity", "base generation", 1));
            Assert.Equal(1, Coef("electricity", "peak electricity", 0));

            // The unlimited oil, with no base-run or read-in price, keeps the market's first price
            // of 1; peak, intermediate and base generation burn 2, 1.5 and 1.2 of it.
            regional.Run();
            XElement db = regional.Database.Root;
            foreach (string sector in new[] { "peak generation", "intermediate generation", "base generation",
                "peak electricity", "subpeak electricity", "offpeak electricity", "electricity" })
            {
                for (int per = 0; per < Modeltime.Instance.MaxPeriod; ++per)
                {
                    int year = Modeltime.Instance.PeriodToYear(per);
                    Assert.Equal(Tech(sector, per).GetEnergyInputs().Sum(input => input.Coefficient * Value(db, input.Name, year, "price")),
                        Value(db, sector, year, "price"), 4);
                }
            }
        }
    }
}
