using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Policy;
using Xcam.Resources;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>
    /// Calibration (sys/calibration.xml) and policies (sys/policy.xml) on the example. Both add a
    /// technology "bio" to the fuel subsector: a cost of 2 against the oil technology's cost of
    /// the oil price, with logit exponent -3.
    /// </summary>
    [Collection("Global")]
    public class PolicyTests : IDisposable
    {
        /// <summary>Converts a tax in $/tC into the fuel cost of oil emitting 20 kgC/GJ.</summary>
        private const double PerTax = 20 / 1000.0 / 2.212;
        private readonly SingleScenarioRunner _runner = new SingleScenarioRunner();
        private readonly string _tmp = Path.Combine(Path.GetTempPath(), "xcam-policy-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _runner.Cleanup();
            if (Directory.Exists(_tmp))
            {
                Directory.Delete(_tmp, true);
            }
        }

        /// <summary>Runs a configuration as the user starts it and returns its database.</summary>
        private static XElement Run(string configuration)
        {
            Assert.Equal(0, Repo.Start(configuration));
            string run = Repo.LatestRun(Path.GetFileNameWithoutExtension(configuration));
            return XElement.Load(Path.Combine(run, "global.xml"));
        }

        private static XElement Tech(XElement db, string name, int year)
        {
            return db.XPathSelectElement($"//technology[@name='{name}'][@year='{year}']");
        }

        private static double Value(XElement db, string name, int year, string path)
        {
            return (double)Tech(db, name, year).XPathSelectElement(path);
        }

        private static double Market(XElement db, string good, int year, string what = "price")
        {
            return (double)db.XPathSelectElement($"//market[@name='R1{good}'][@year='{year}']/{what}");
        }

        [Fact]
        public void CalibrationRunReachesTheCalibratedValues()
        {
            XElement db = Run("sys/calibration.xml");

            // 2010 calibrates: oil input 6 to the fuel technology, output 4 of bio, crude 6 at the
            // oil price read in (1).
            Assert.Equal(6, Value(db, "fuel", 2010, "primary-output/physical-output"), 4);
            Assert.Equal(4, Value(db, "bio", 2010, "primary-output/physical-output"), 4);
            Assert.Equal(6, Value(db, "crude", 2010, "primary-output/physical-output"), 4);
            Assert.Equal(1, Market(db, "oil", 2010), 6);
            string calLog = File.ReadAllText("log/cal.log");
            Assert.Contains("Period 1:2010", calLog);
            Assert.DoesNotContain("Energy balance table", calLog);
        }

        [Fact]
        public void CalibratedShareWeightAndPriceAdderGiveTheCalibratedValues()
        {
            Directory.SetCurrentDirectory(Repo.Root);
            Configuration.FileName = "sys/calibration.xml";
            Configuration.Instance.Reload();
            _runner.SetupScenarios("calibration", null);
            _runner.Scenario.Run();

            // Shares go as w c^-3: fuel (largest calibrated value) keeps weight 1 at cost 1, so bio
            // at cost 2 needs w / 8 = 4 / 6, w = 16 / 3.
            Region region = _runner.Scenario.World.Regions[0];
            var technologies = region.Sectors[0].Subsectors[0].TechContainers;
            Assert.Equal(1, (double)technologies[0].GetNewVintageTechnology(1).ShareWeight, 6);
            Assert.Equal(16.0 / 3, (double)technologies[1].GetNewVintageTechnology(1).ShareWeight, 6);
            // Crude must produce 6 a year over 5 years: 30 of grade g1 (100 between the costs 1
            // and 3) costs 1 + 2 * 30 / 100 = 1.6, which the adder adds to the oil price.
            SubResource crude = region.Resources[0].SubResources[0];
            double oil = _runner.Scenario.World.Marketplace.GetPrice("oil", "R1", 1);
            Assert.Equal(1.6, oil + crude.PriceAdder[1], 6);
        }

        [Fact]
        public void MissedCalibrationLogsTheEnergyBalanceTables()
        {
            // bio calibrated at 5 beside fuel at 6: the demand of 10 splits 6:5, so both miss.
            Directory.CreateDirectory(_tmp);
            string component = Path.Combine(_tmp, "miss.xml");
            File.WriteAllText(component, "<scenario><world><region name=\"R1\"><supplysector name=\"fuel\"><subsector name=\"fuel\">"
                + "<technology name=\"bio\"><period year=\"2010\"><CalDataOutput><calOutputValue>5</calOutputValue></CalDataOutput>"
                + "</period></technology></subsector></supplysector></region></world></scenario>");
            string configuration = Path.Combine(_tmp, "calmiss.xml");
            File.WriteAllText(configuration, File.ReadAllText(Path.Combine(Repo.Root, "sys/calibration.xml"))
                .Replace("</ScenarioComponents>", "<Value>" + component + "</Value></ScenarioComponents>"));

            Assert.Equal(0, Repo.Start(configuration));

            string calLog = File.ReadAllText("log/cal.log");
            Assert.Contains("Energy balance table", calLog);
            Assert.Contains("   _bio," + (10 * 5 / 11.0).ToString("G6"), calLog);
            Assert.Contains("Model did not calibrate successfully in period 1", File.ReadAllText("log/default.log"));
        }

        [Fact]
        public void PolicyRunTaxesTheEmissionsAndHoldsTheConstraintAndShare()
        {
            XElement db = Run("sys/policy.xml");

            // 2010 has a fixed tax of 50 $/tC on the fuel technology's oil.
            double oil = Market(db, "oil", 2010);
            double cost = Value(db, "fuel", 2010, "cost");
            Assert.Equal(oil + 50 * PerTax, cost, 4);
            double share = Value(db, "fuel", 2010, "share");
            Assert.Equal(1 / (1 + Math.Pow(cost / 2, 3)), share, 4);
            Assert.True(share < 1 / (1 + Math.Pow(oil / 2, 3)) - 0.1);

            // The 2015 constraint is 60 MTC, and the solved tax is the one in the fuel cost.
            Assert.Equal(60, Value(db, "fuel", 2015, "CO2/emissions"), 3);
            Assert.Equal(0.1 * 60 / 20, Value(db, "fuel", 2015, "Non-CO2[@name='CH4']/emissions"), 4);
            double tax = Market(db, "CO2", 2015);
            Assert.True(tax > 0);
            Assert.Equal(Market(db, "oil", 2015) + tax * PerTax, Value(db, "fuel", 2015, "cost"), 4);

            // bio-cap holds bio at 0.4 of the fuel output in 2015 with a tax on bio.
            Assert.Equal(0.4, Value(db, "bio", 2015, "share"), 4);
            double bioTax = Market(db, "bio-cap", 2015);
            Assert.True(bioTax > 0);
            Assert.Equal(2 + bioTax, Value(db, "bio", 2015, "cost"), 4);

            // Oil is 0.6 of fuel and emits 20 a unit, so 60 MTC leaves a demand of 5. Demand is
            // 10 P2005 / P at elasticity -1, with P2005 = 8/9 * 1 + 1/9 * 2 = 10/9: P = 20/9.
            // bio at 0.4 costs r = (2/3)^(1/3) times the fuel technology, and P = 0.4 c + 0.6 r c.
            double price = 20.0 / 9;
            Assert.Equal(5, Market(db, "fuel", 2015, "demand"), 4);
            Assert.Equal(price, Market(db, "fuel", 2015), 4);
            double bio = price / (0.4 + 0.6 * Math.Pow(2.0 / 3, 1.0 / 3));
            Assert.Equal(bio - 2, bioTax, 4);
        }

        [Fact]
        public void SubsidyStandardSubsidisesOnlyThePeriodsItIsSetFor()
        {
            // bio, at an input cost of 2, must be at least 0.5 of the fuel output in 2015 only.
            Directory.CreateDirectory(_tmp);
            string component = Path.Combine(_tmp, "bio-min.xml");
            File.WriteAllText(component, "<scenario><world><region name=\"R1\"><policy-portfolio-standard name=\"bio-min\">"
                + "<market>R1</market><policyType>subsidy</policyType><isShareBased>1</isShareBased>"
                + "<share-of-sector-output year=\"2015\">0.5</share-of-sector-output></policy-portfolio-standard>"
                + "<supplysector name=\"fuel\"><subsector name=\"fuel\"><technology name=\"bio\"><period year=\"2005\">"
                + "<share-weight>1</share-weight><minicam-non-energy-input name=\"land\"><input-cost>2</input-cost>"
                + "</minicam-non-energy-input><input-subsidy name=\"bio-min\"/></period></technology></subsector></supplysector>"
                + "</region></world></scenario>");
            string configuration = Path.Combine(_tmp, "subsidy.xml");
            File.WriteAllText(configuration, File.ReadAllText(Path.Combine(Repo.Root, "sys/configuration.xml"))
                .Replace("</Bools>", "</Bools><ScenarioComponents><Value>" + component + "</Value></ScenarioComponents>"));

            XElement db = Run(configuration);

            Assert.Equal(2, Value(db, "bio", 2005, "cost"), 6);
            Assert.Equal(2, Value(db, "bio", 2010, "cost"), 6);
            Assert.Equal(0.5, Value(db, "bio", 2015, "share"), 4);
            double subsidy = Market(db, "bio-min", 2015);
            Assert.True(subsidy > 0);
            Assert.Equal(2 - subsidy, Value(db, "bio", 2015, "cost"), 4);
        }

        [Fact]
        public void FixedTaxGapIsInterpolatedBetweenTheGivenYears()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<modeltime><start-year time-step=\"5\">2005</start-year><end-year>2020</end-year>"
                + "<final-calibration-year>2005</final-calibration-year></modeltime>");
            Modeltime.CreateFromXml(doc.DocumentElement);
            doc.LoadXml("<ghgpolicy name=\"CO2\"><market>R1</market><fixedTax year=\"2005\">10</fixedTax>"
                + "<fixedTax year=\"2015\">30</fixedTax></ghgpolicy>");
            var policy = new GhgPolicy();
            policy.ParseXml(doc.DocumentElement);
            var marketplace = new Marketplace();

            policy.CompleteInit("R1", marketplace);

            // 2010 lies halfway from 10 to 30; 2020 has no later value and stays unset.
            Assert.Equal(20, marketplace.GetPrice("CO2", "R1", 1), 6);
            Assert.Equal(0, marketplace.GetPrice("CO2", "R1", 3), 6);
        }
    }
}
