using System;
using System.Collections.Generic;
using System.Xml;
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
    /// Technologies, their outputs, capture, shutdown and technical change. The years are 2005 to
    /// 2025 in steps of 5, with 2005 the final calibration year, in region "R".
    /// </summary>
    [Collection("Global")]
    public class TechnologyTests
    {
        const string Region = "R";

        public TechnologyTests()
        {
            Modeltime.CreateFromXml(Xml("<modeltime><start-year time-step=\"5\">2005</start-year><end-year>2025</end-year>"
                + "<final-calibration-year>2005</final-calibration-year></modeltime>"));
        }

        static XmlNode Xml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>
        /// A marketplace with a normal market for each good, priced the same in every period.
        /// </summary>
        static Marketplace Markets(params (string good, double price)[] goods)
        {
            var marketplace = new Marketplace();
            foreach (var (good, price) in goods)
            {
                marketplace.CreateMarket(Region, Region, good, MarketType.Normal);
                for (int period = 0; period < Modeltime.Instance.MaxPeriod; period++)
                {
                    marketplace.SetPrice(good, Region, price, period);
                }
            }
            return marketplace;
        }

        static T Parse<T>(T item, string xml) where T : IParsable
        {
            item.ParseXml(Xml(xml));
            return item;
        }

        static NonEnergyInput NonEnergy(double cost, double techChange, int period)
        {
            var input = Parse(new NonEnergyInput(), "<minicam-non-energy-input name=\"non-energy\"><input-cost>" + cost
                + "</input-cost><tech-change>" + techChange + "</tech-change></minicam-non-energy-input>");
            input.CompleteInit(Region, "elec", "sub", "t", null, null);
            input.InitCalc(Region, "elec", true, false, null, period);
            return input;
        }

        /// <summary>
        /// The job: a technology of the 2015 vintage produces 10 units; its sector market gets the
        /// 10 as supply and the by-product market 0.2 × 10 as negative demand. Its cost is the
        /// non-energy cost 2 lowered by the 2% hicks-neutral change over the 10 years since 2005,
        /// less the by-product's value 0.2 × 5.
        /// </summary>
        [Fact]
        public void TechnologyProducesItsOutputsAtTheTechChangedCost()
        {
            Configuration.FileName = "sys/configuration.xml";
            Configuration.Instance.Reload();

            Marketplace marketplace = Markets(("elec", 10), ("heat", 5));
            var tech = Parse(new DefaultTechnology("t", 2015), "<period year=\"2015\"><share-weight>1</share-weight>"
                + "<minicam-non-energy-input name=\"non-energy\"><input-cost>2</input-cost></minicam-non-energy-input>"
                + "<tech-change><hicks-neutral>0.02</hicks-neutral></tech-change>"
                + "<secondary-output name=\"heat\"><output-ratio>0.2</output-ratio></secondary-output></period>");
            tech.CompleteInit(Region, "elec", "sub", new Info(null, "sub"), null, marketplace);
            tech.InitCalc(Region, "elec", new Info(null, "sub"), null, new PreviousPeriodInfo(null, 1, true), 2);
            tech.CalcCost(Region, "elec", 2);
            tech.Production(Region, "elec", 10, 1, 1, null, 2);

            Assert.Equal(2 / Math.Pow(1.02, 10) - 0.2 * 5, tech.GetCost(2), 9);
            Assert.Equal(10, tech.GetOutput(2), 9);
            Assert.Equal(10, marketplace.GetSupply("elec", Region, 2), 9);
            Assert.Equal(-2, marketplace.GetDemand("heat", Region, 2), 9);
            Assert.Equal(2, tech.Outputs[1].GetPhysicalOutput(2), 9);
            Assert.IsType<PrimaryOutput>(tech.Outputs[0]);
        }

        /// <summary>
        /// hicks-neutral 0.02 gives alpha zero 1.02^10 for a 2015 vintage. The non-energy input
        /// has its own 0.01 plus material-only 0.01, so its coefficient is 1/1.02^10; the energy
        /// input has energy-only 0.01, so 2 becomes 2/1.01^10. Old vintages keep their values in
        /// later periods, and a vintage of the calibration year gets no change.
        /// </summary>
        [Fact]
        public void TechChangeIsCountedFromCalibrationToTheVintagePeriod()
        {
            Marketplace marketplace = Markets(("gas", 1));
            var calc = Parse(new StandardTechnicalChangeCalc(), "<tech-change><hicks-neutral>0.02</hicks-neutral>"
                + "<energy-only>0.01</energy-only><material-only>0.01</material-only></tech-change>");
            StandardTechnicalChangeCalc baseYearCalc = calc.Clone();
            calc.CompleteInit();
            var gas = Parse(new EnergyInput(), "<minicam-energy-input name=\"gas\"><coefficient>2</coefficient></minicam-energy-input>");
            gas.CompleteInit(Region, "elec", "sub", "t", null, marketplace);

            foreach (int period in new[] { 2, 3 })
            {
                NonEnergyInput material = NonEnergy(1, 0.01, period);
                gas.InitCalc(Region, "elec", true, false, null, period);
                double alphaZero = calc.CalcAndAdjustForTechChange(new List<IInput> { material, gas }, null, null, Region, "elec", period);

                Assert.Equal(Math.Pow(1.02, 10), alphaZero, 9);
                Assert.Equal(1 / Math.Pow(1.02, 10), material.GetCoefficient(period), 9);
                Assert.Equal(2 / Math.Pow(1.01, 10), gas.GetCoefficient(period), 9);
            }

            NonEnergyInput calibrated = NonEnergy(1, 0.01, 0);
            Assert.Equal(1, baseYearCalc.CalcAndAdjustForTechChange(new List<IInput> { calibrated }, null, null, Region, "elec", 0));
            Assert.Equal(1, calibrated.GetCoefficient(0));
        }

        /// <summary>
        /// A primary output of 100 is supplied whole to its sector and adds no value to the cost.
        /// By-products follow their ratio: 0.2 as negative demand worth price × ratio, RES credits
        /// 0.5 as supply, a fractional output 0.2 times the curve's 0.5 at price 5, and residue
        /// 100 × (1/0.5 - 1) × half harvested × 0.5 energy per mass.
        /// </summary>
        [Fact]
        public void OutputsFollowThePrimaryOutputByTheirRatios()
        {
            Marketplace marketplace = Markets(("elec", 10), ("heat", 5), ("RES", 2), ("h2", 5), ("residue", 5));
            var primary = new PrimaryOutput("elec", "t");
            var secondary = Parse(new SecondaryOutput(), "<secondary-output name=\"heat\"><output-ratio>0.2</output-ratio></secondary-output>");
            var credits = Parse(new ResSecondaryOutput(), "<res-secondary-output name=\"RES\"><output-ratio>0.5</output-ratio></res-secondary-output>");
            var fractional = Parse(new FractionalSecondaryOutput(), "<fractional-secondary-output name=\"h2\"><output-ratio>0.2</output-ratio>"
                + "<fraction-produced price=\"0\">0</fraction-produced><fraction-produced price=\"10\">1</fraction-produced></fractional-secondary-output>");
            var residue = Parse(new ResidueBiomassOutput(), "<residue-biomass-production name=\"residue\"><harvest-index>0.5</harvest-index>"
                + "<mass-to-energy>0.5</mass-to-energy><fract-harvested price=\"0\">0</fract-harvested>"
                + "<fract-harvested price=\"10\">1</fract-harvested></residue-biomass-production>");
            var info = new Info(null, "t");
            foreach (IOutput output in new IOutput[] { primary, secondary, credits, fractional, residue })
            {
                output.CompleteInit("elec", Region, info, false, marketplace);
                output.SetPhysicalOutput(100, Region, null, 2);
            }

            Assert.Equal(100, primary.GetPhysicalOutput(2), 9);
            Assert.Equal(100, marketplace.GetSupply("elec", Region, 2), 9);
            Assert.Equal(0, primary.GetValue(Region, null, 2));
            Assert.Equal(20, secondary.GetPhysicalOutput(2), 9);
            Assert.Equal(-20, marketplace.GetDemand("heat", Region, 2), 9);
            Assert.Equal(0.2 * 5, secondary.GetValue(Region, null, 2), 9);
            Assert.Equal(50, marketplace.GetSupply("RES", Region, 2), 9);
            Assert.Equal(10, fractional.CalcPhysicalOutput(100, Region, null, 2)[0].Item2, 9);
            Assert.Equal(25, residue.GetPhysicalOutput(2), 9);

            // A later vintage's clone producing 50 in the same period keeps its own amount.
            IOutput laterFractional = fractional.Clone();
            laterFractional.SetPhysicalOutput(50, Region, null, 2);
            Assert.Equal(5, laterFractional.GetPhysicalOutput(2), 9);
            Assert.Equal(10, fractional.GetPhysicalOutput(2), 9);
        }

        /// <summary>
        /// A fractional output with a calPrice sold in the market of region M marks that market
        /// fully calibrated in the calibration period.
        /// </summary>
        [Fact]
        public void FractionalOutputCalibratesItsNamedMarket()
        {
            var marketplace = new Marketplace();
            marketplace.CreateMarket("M", "M", "h2", MarketType.Normal);
            var fractional = Parse(new FractionalSecondaryOutput(), "<fractional-secondary-output name=\"h2\"><market-name>M</market-name>"
                + "<calPrice>5</calPrice><fraction-produced price=\"0\">0</fraction-produced></fractional-secondary-output>");
            fractional.CompleteInit("elec", Region, null, false, marketplace);

            fractional.InitCalc(Region, "elec", 0);

            Assert.True(marketplace.GetMarketInfo("h2", "M", 0).GetBool("fully-calibrated", false));
        }

        /// <summary>
        /// gas coefficient 2 × CO2 coefficient 25 is 50 per unit of output; capturing 0.9 of it
        /// at 0.005 energy per unit costs 0.225 of the output, so the coefficient becomes
        /// 2/0.775, and capital costs rise by the 0.1 non-energy penalty. Of 100 emitted, 90 go
        /// to storage, reported as geologic; other gases are not captured.
        /// </summary>
        [Fact]
        public void PowerPlantCaptureTakesItsEnergyFromTheCapturedCarbon()
        {
            Marketplace marketplace = Markets(("gas", 1), ("carbon-storage", 3), ("CO2", 1));
            marketplace.GetMarketInfo("gas", Region, 2, true).SetDouble("CO2coefficient", 25);
            var capture = CaptureComponentFactory.CreateAndParse(Xml("<power-plant-capture-component>"
                + "<storage-market>carbon-storage</storage-market><remove-fraction>0.9</remove-fraction>"
                + "<capture-energy>0.005</capture-energy><non-energy-penalty>0.1</non-energy-penalty></power-plant-capture-component>"));
            capture.CompleteInit(Region, "elec", marketplace);
            var gas = Parse(new EnergyInput(), "<minicam-energy-input name=\"gas\"><coefficient>2</coefficient></minicam-energy-input>");
            gas.CompleteInit(Region, "elec", "sub", "t", null, marketplace);
            gas.InitCalc(Region, "elec", true, false, null, 2);
            NonEnergyInput capital = NonEnergy(1, 0, 2);

            capture.AdjustInputs(Region, new List<IInput> { gas, capital }, 2);

            Assert.Equal(2 / 0.775, gas.GetCoefficient(2), 9);
            Assert.Equal(1.1, capital.GetPrice(Region, 2), 9);
            Assert.Equal(90, capture.CalcSequesteredAmount(Region, "CO2", 100, 2), 9);
            Assert.Equal(90, marketplace.GetDemand("carbon-storage", Region, 2), 9);
            Assert.Equal(90, capture.GetSequesteredAmount("CO2", true, 2), 9);
            Assert.Equal(0, capture.GetSequesteredAmount("CO2", false, 2));
            Assert.Equal(0, capture.CalcSequesteredAmount(Region, "CH4", 100, 2));
            Assert.Equal(3, capture.GetStorageCost(Region, "CO2", 2));

            // A later vintage's clone emitting 50 in the same period stores its own 45.
            ICaptureComponent laterCapture = capture.Clone();
            laterCapture.CalcSequesteredAmount(Region, "CO2", 50, 2);
            Assert.Equal(45, laterCapture.GetSequesteredAmount("CO2", true, 2), 9);
            Assert.Equal(90, capture.GetSequesteredAmount("CO2", true, 2), 9);
        }

        /// <summary>
        /// With the defaults (max 1, steepness 6, median -0.1) the kept share is 0.5 at the median,
        /// 1/(1 + 0.9^6) at zero profit and 0 at a total loss; a max-shutdown of 0.4 keeps 0.6
        /// even then.
        /// </summary>
        [Fact]
        public void ProfitShutdownFollowsTheProfitRate()
        {
            IShutdownDecider decider = ShutdownDeciderFactory.Create("profit-shutdown-decider");
            decider.ParseXml(Xml("<profit-shutdown-decider/>"));
            IShutdownDecider capped = ShutdownDeciderFactory.Create("profit-shutdown-decider");
            capped.ParseXml(Xml("<profit-shutdown-decider><max-shutdown>0.4</max-shutdown></profit-shutdown-decider>"));

            Assert.Equal(0.5, decider.CalcShutdownCoef(null, -0.1, Region, "elec", 2005, 2, null), 9);
            Assert.Equal(1 / (1 + Math.Pow(0.9, 6)), decider.CalcShutdownCoef(null, 0, Region, "elec", 2005, 2, null), 9);
            Assert.Equal(0, decider.CalcShutdownCoef(null, -1, Region, "elec", 2005, 2, null), 9);
            Assert.Equal(0.6, capped.CalcShutdownCoef(null, -1, Region, "elec", 2005, 2, null), 9);
        }

        /// <summary>
        /// An output share of 0.3 at grid and wind capacity factors 0.6 and 0.4 is a capacity share
        /// of 0.45; with a reserve margin of 0.15 the marginal backup fraction is 0.45 / 0.6 and
        /// the average 1 - ln(4) / 3, each per unit of output at the 0.4 capacity factor. No wind
        /// output needs no backup.
        /// </summary>
        [Fact]
        public void WindBackupGrowsWithWindCapacityAgainstTheReserveMargin()
        {
            var marketplace = new Marketplace();
            SectorUtil.CreateTrialSupplyMarket(Region, "wind", new Info(null, "wind"), null, marketplace);
            marketplace.SetPrice(SectorUtil.GetTrialMarketName("wind"), Region, 0.3, 2);
            marketplace.SetPrice(SectorUtil.GetTrialMarketName("wind"), Region, 0, 3);
            IBackupCalculator calc = BackupCalculatorFactory.CreateAndParse(Xml("<wind-backup-calculator/>"));
            double perOutput = 8760 * 0.4 * 3.6e-6;

            Assert.Equal(0.75 / perOutput, calc.GetMarginalBackupCapacity("wind", "elec", "wind-resource", Region, 0.4, 0.15, 0.6, 2, marketplace), 9);
            Assert.Equal((1 - Math.Log(4) / 3) / perOutput, calc.GetAverageBackupCapacity("wind", "elec", "wind-resource", Region, 0.4, 0.15, 0.6, 2, marketplace), 9);
            Assert.Equal(0, calc.GetAverageBackupCapacity("wind", "elec", "wind-resource", Region, 0.4, 0.15, 0.6, 3, marketplace));
        }
    }
}
