using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Xcam.CarbonModels;
using Xcam.Containers;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    [Collection("Global")]
    public class LandTests
    {
        const string Region = "R1";

        public LandTests()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<modeltime><start-year time-step=\"5\">2005</start-year><end-year>2015</end-year>"
                + "<final-calibration-year>2005</final-calibration-year></modeltime>");
            Modeltime.CreateFromXml(doc.DocumentElement);
        }

        /// <summary>
        /// Root of 40 with a node "crops" (logit exponent 2) holding wheat and corn at 20 each (a
        /// history stock of 10 a unit), both with the given carbon element; the node optionally
        /// has a node-carbon-calc.
        /// </summary>
        static LandAllocator Parse(string wheatCarbon, string cornCarbon, bool nodeCalc)
        {
            string leaf = "<LandLeaf name=\"{0}\"><landAllocation year=\"2005\">20</landAllocation>"
                + "<land-use-history><allocation year=\"2005\">20</allocation><above-ground-carbon-density>10</above-ground-carbon-density>"
                + "</land-use-history>{1}</LandLeaf>";
            string xml = "<LandAllocatorRoot name=\"root\"><landAllocation year=\"2005\" fillout=\"1\">40</landAllocation>"
                + "<soilTimeScale>10</soilTimeScale>"
                + "<relative-cost-logit><logit-exponent year=\"2005\" fillout=\"1\">2</logit-exponent></relative-cost-logit>"
                + "<LandNode name=\"crops\">"
                + "<relative-cost-logit><logit-exponent year=\"2005\" fillout=\"1\">2</logit-exponent></relative-cost-logit>"
                + (nodeCalc ? "<node-carbon-calc/>" : "")
                + string.Format(leaf, "wheat", wheatCarbon) + string.Format(leaf, "corn", cornCarbon)
                + "</LandNode></LandAllocatorRoot>";
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var root = new LandAllocator();
            root.ParseXml(doc.DocumentElement);
            return root;
        }

        static string Densities(string name, double above, double below)
        {
            return string.Format("<{0}><above-ground-carbon-density>{1}</above-ground-carbon-density>"
                + "<below-ground-carbon-density>{2}</below-ground-carbon-density></{0}>", name, above, below);
        }

        /// <summary>
        /// Runs period 0 with equal profit rates of 1 (calibration) and period 1 with the wheat
        /// profit rate raised to sqrt(3), the way the region runs the allocator.
        /// </summary>
        static void Run(LandAllocator root)
        {
            var marketplace = new Marketplace();
            root.CompleteInit(Region, new Info(null, Region), marketplace);
            var activity = new LandAllocatorActivity(root, Region, marketplace);
            for (int period = 0; period < 2; period++)
            {
                root.SetProfitRate(Region, "wheat", period == 0 ? 1 : Math.Sqrt(3), period);
                // A node passes a profit rate on to its leaf like the root does.
                root.Children[0].SetProfitRate(Region, "corn", 1, period);
                root.InitCalc(Region, period);
                activity.Calc(period);
                root.PostCalc(Region, period);
            }
        }

        [Fact]
        public void NodeSharesFollowTheLogitOfProfitRates()
        {
            LandAllocator root = Parse("", "", false);
            Run(root);

            // Calibrated share weights are 0.5 * (1/1)^2 each, so period 1 gives wheat
            // 0.5 * 3 / (0.5 * 3 + 0.5 * 1) = 0.75 of the 40.
            Assert.Equal(20, root.GetLandAllocation("wheat", 0), 9);
            Assert.Equal(30, root.GetLandAllocation("wheat", 1), 9);
            Assert.Equal(10, root.GetLandAllocation("corn", 1), 9);
            Assert.Equal(40, root.Children[0].GetLandAllocation("crops", 1), 9);
        }

        /// <summary>
        /// The land example (sys/land.xml) started as the user starts it: in every period the corn
        /// and forest leaves share the land of 100, and the corn market gets the corn leaf's area
        /// times the yield.
        /// </summary>
        [Fact]
        public void LandExampleSuppliesTheYieldOfTheAllocatedLand()
        {
            Assert.Equal(0, Repo.Start("sys/land.xml"));
            string run = Repo.LatestRun("land");
            XElement region = XElement.Load(Path.Combine(run, "R1.xml"));
            XElement markets = XElement.Load(Path.Combine(run, "marketplace.xml"));
            foreach (int year in new[] { 2005, 2010, 2015 })
            {
                double Area(string leaf) => (double)region.Descendants("LandLeaf").Single(l => (string)l.Attribute("name") == leaf)
                    .Elements("land-allocation").Single(a => (int)a.Attribute("year") == year);
                double yield = (double)region.Descendants("AgProductionTechnology").Single(t => (int)t.Attribute("year") == year).Element("yield");
                Assert.Equal(100, Area("corn") + Area("forest"), 3);
                Assert.Equal(yield * Area("corn"), (double)markets.XPathSelectElement($"market[@name='R1corn'][@year='{year}']/supply"), 3);
            }
            // The history ends in the start year, so each leaf starts with the history density
            // times its 2005 area: corn 5 * 40, forest 100 * 60.
            double Stock(string leaf) => (double)region.Descendants("LandLeaf").Single(l => (string)l.Attribute("name") == leaf)
                .Descendants("above-ground-carbon-stock").Single(s => (int)s.Attribute("year") == 2005);
            Assert.Equal(200, Stock("corn"), 6);
            Assert.Equal(6000, Stock("forest"), 6);
        }

        /// <summary>Starts the land example, as name, with its calPrice line replaced, and returns the run folder.</summary>
        private static string StartLandWith(string name, string calPriceLine)
        {
            string tmp = Directory.CreateTempSubdirectory("xcam-land-").FullName;
            string component = Path.Combine(tmp, "land-example.xml");
            File.WriteAllText(component, File.ReadAllText(Path.Combine(Repo.Root, "input/land-example.xml"))
                .Replace("<calPrice>1</calPrice>", calPriceLine));
            string configuration = Path.Combine(tmp, name + ".xml");
            File.WriteAllText(configuration, File.ReadAllText(Path.Combine(Repo.Root, "sys/land.xml"))
                .Replace("input/land-example.xml", component));
            int code = Repo.Start(configuration);
            Directory.Delete(tmp, true);
            Assert.Equal(0, code);
            return Repo.LatestRun(name);
        }

        /// <summary>
        /// calPrice is optional: without it the corn market starts at the price read in (1) and
        /// rises as the demand of 50 draws land from forest.
        /// </summary>
        [Fact]
        public void AgSupplySectorWithoutCalPriceStartsAtItsReadInPrice()
        {
            XElement markets = XElement.Load(Path.Combine(StartLandWith("landprice", "<price year=\"2005\">1</price>"), "marketplace.xml"));
            double Price(int year) => (double)markets.XPathSelectElement($"market[@name='R1corn'][@year='{year}']/price");
            Assert.Equal(1, Price(2005), 6);
            Assert.True(Price(2010) > 1);
        }

        /// <summary>
        /// A corn subsidy of 0.5 from 2010 adds to corn's profit rate, so corn takes more land than
        /// the 47.94 it has in 2010 without it.
        /// </summary>
        [Fact]
        public void CornSubsidyMovesLandToCorn()
        {
            string run = StartLandWith("landsubsidy", "<calPrice>1</calPrice><subsidy year=\"2010\" fillout=\"1\">0.5</subsidy>");
            double corn = (double)XElement.Load(Path.Combine(run, "R1.xml")).Descendants("LandLeaf").Single(l => (string)l.Attribute("name") == "corn")
                .Elements("land-allocation").Single(a => (int)a.Attribute("year") == 2010);
            Assert.True(corn > 53, $"corn land {corn}");
        }

        [Fact]
        public void LeafCarbonCalcEmitsTheLandItLoses()
        {
            LandAllocator root = Parse("", Densities("land-carbon-densities", 10, 8), false);
            Run(root);

            // Corn falls from 20 to 10, 2 a year over 2006-2010. Above ground: 10 * 2 = 20 a year
            // at once. Below ground 8 * 2 = 16 a year, half released in each year (soil time scale
            // 10 gives a half-time of 1 year): 2006 gets 8, 2007 gets 8 + 4.
            ICarbonCalc corn = ((LandLeaf)root.FindProductLeaf("corn")).CarbonCalc;
            Assert.Equal(28, corn.GetNetLandUseChangeEmission(2006), 9);
            Assert.Equal(32, corn.GetNetLandUseChangeEmission(2007), 9);
            Assert.Equal(0, corn.GetNetLandUseChangeEmission(2005), 9);
        }

        [Fact]
        public void NodeCarbonCalcEmitsOnlyTheNetChangeOfItsLeaves()
        {
            LandAllocator root = Parse(Densities("no-emiss-carbon-calc", 4, 0), Densities("no-emiss-carbon-calc", 10, 0), true);
            Run(root);

            // Each year corn loses 2 (20 carbon) and wheat gains 2 (8 carbon): 12 net. It is split
            // by area held over the period: corn 20 + 10, wheat 20 + 30, so 4.5 and 7.5.
            ICarbonCalc wheat = ((LandLeaf)root.FindProductLeaf("wheat")).CarbonCalc;
            ICarbonCalc corn = ((LandLeaf)root.FindProductLeaf("corn")).CarbonCalc;
            Assert.Equal(4.5, corn.GetNetLandUseChangeEmission(2006), 9);
            Assert.Equal(7.5, wheat.GetNetLandUseChangeEmission(2010), 9);
            Assert.Equal(0, corn.GetNetLandUseChangeEmission(2011), 9);
        }

        [Fact]
        public void NodeCarbonCalcGivesNoEmissionsForLandMovedBetweenEqualDensities()
        {
            LandAllocator root = Parse(Densities("no-emiss-carbon-calc", 10, 8), Densities("no-emiss-carbon-calc", 10, 8), true);
            Run(root);

            ICarbonCalc corn = ((LandLeaf)root.FindProductLeaf("corn")).CarbonCalc;
            Assert.Equal(10, root.GetLandAllocation("corn", 1), 9);
            Assert.Equal(0, corn.GetNetLandUseChangeEmission(2006), 9);
        }
    }
}
