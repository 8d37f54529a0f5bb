/*
 * Tests the production and demand functions that FunctionManager hands out by name, using
 * two-input NodeInput lists whose coefficients, prices and demands are set by hand at one period.
 * Leaf builds inputs for demand and cost, and WithDemand builds inputs whose demand is already
 * known, for calibration. In calibration the parent's demand comes either as the first list item
 * (Leontief, NestedCES, price elasticity) or through the parentInput argument (minicam-leontief).
 * The last two tests run example scenarios and check the region and marketplace files they write.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Xcam.Functions;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>
    /// Production and demand functions on two inputs, looked up by name as a node input does.
    /// The inputs are node inputs holding a coefficient, a price and the demand a function sets.
    /// </summary>
    [Collection("Global")]
    public class FunctionTests
    {
        const int Period = 1;

        /// <summary>
        /// A node input whose price elasticity is given; NodeInput reads none from XML.
        /// </summary>
        class ElasticNode : NodeInput
        {
            public double PriceElasticity;
            public override double GetPriceElasticity(int period) { return PriceElasticity; }
        }

        /// <summary>
        /// Region "r" matches the region that every function call in these tests is given, so the
        /// price set here is the one the functions read.
        /// </summary>
        static NodeInput Leaf(double coefficient, double price, double priceElasticity = 0)
        {
            var input = new ElasticNode { PriceElasticity = priceElasticity };
            input.SetCoefficient(coefficient, Period);
            input.SetPrice("r", price, Period);
            return input;
        }

        /// <summary>
        /// Supplies a known demand from which CalcCoefficient derives coefficients. The price
        /// defaults to 1, so only the NestedCES test, which weighs prices, gives it another value.
        /// </summary>
        static NodeInput WithDemand(double demand, double price = 1)
        {
            var input = new NodeInput();
            input.SetPrice("r", price, Period);
            input.SetPhysicalDemand(demand, 1, 1, "r", Period);
            return input;
        }

        static NodeInput ParseNode(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var node = new NodeInput();
            node.ParseXml(doc.DocumentElement);
            return node;
        }

        /// <summary>
        /// Calls CalcDemand with region "r", sector "s", the fixed 1s and Period; alphaZero, sigma,
        /// the parent price and the capital stock are what the tests vary. It returns the total
        /// demand and leaves each input's own demand set on it.
        /// </summary>
        static double Demand(string function, List<IInput> inputs, double output, double alphaZero = 1, double sigma = 0,
                             double parentPrice = 0, double capitalStock = 0)
        {
            return FunctionManager.GetFunction(function).CalcDemand(inputs, output, "r", "s", 1, 1, 1, Period,
                                                                    capitalStock, alphaZero, sigma, parentPrice);
        }

        [Fact]
        public void LeontiefDemandsAreFixedProportionsAndCostIsTheWeightedPrice()
        {
            var a = Leaf(0.2, 10);
            var b = Leaf(0.3, 20);
            var inputs = new List<IInput> { a, b };
            IFunction leontief = FunctionManager.GetFunction("Leontief");

            // alphaZero 2 halves the output per unit of coefficient: 0.2 * 100 / 2 = 10 and 0.3 *
            // 100 / 2 = 15, which total 25.
            Assert.Equal(25, Demand("Leontief", inputs, 100, alphaZero: 2), 9);
            Assert.Equal(10, a.GetPhysicalDemand(Period), 9);
            Assert.Equal(15, b.GetPhysicalDemand(Period), 9);
            // (0.2 * 10 + 0.3 * 20) / 2
            Assert.Equal(4, leontief.CalcCosts(inputs, "r", 2, Period), 9);
            // At the same 2, the levelized cost comes to the same 4 as CalcCosts.
            Assert.Equal(4, leontief.CalcLevelizedCost(inputs, "r", "s", Period, 2, 0, null), 9);
        }

        [Fact]
        public void LeontiefCalibrationSetsDemandPerUnitOfTheParentsDemand()
        {
            var a = WithDemand(10);
            var b = WithDemand(40);
            // The first item is the parent, and its demand of 50 divides the others': 10 / 50 =
            // 0.2 and 40 / 50 = 0.8. The call returns 1.
            var inputs = new List<IInput> { WithDemand(50), a, b };

            Assert.Equal(1, FunctionManager.GetFunction("Leontief").CalcCoefficient(inputs, 0, "r", "s", Period), 9);
            Assert.Equal(0.2, a.GetCoefficient(Period), 9);
            Assert.Equal(0.8, b.GetCoefficient(Period), 9);
        }

        [Fact]
        public void NodeInputSplitsItsOutputByNestedCesWithItsOwnPriceAndSigma()
        {
            NodeInput root = ParseNode("<nodeInput name='root'><prodDmdFnType>NestedCES</prodDmdFnType><Sigma1>0.5</Sigma1></nodeInput>");
            NodeInput a = ParseNode("<nodeInput name='a'><prodDmdFnType>Leontief</prodDmdFnType></nodeInput>");
            NodeInput b = ParseNode("<nodeInput name='b'><prodDmdFnType>Leontief</prodDmdFnType></nodeInput>");
            root.NestedInputs.Add(b);
            root.NestedInputs.Add(a);
            // Initialization runs first; the coefficients and prices set after it are what
            // CalcInputDemand reads.
            root.CompleteInit("r", "s", "", "", null, null);
            root.InitCalc("r", "s", false, false, null, Period);
            a.SetCoefficient(0.5, Period);
            a.SetPrice("r", 1, Period);
            b.SetCoefficient(0.5, Period);
            b.SetPrice("r", 4, Period);

            // P = (0.5 * 1^0.5 + 0.5 * 4^0.5)^2 = 2.25
            double price = FunctionManager.GetFunction("NestedCES").CalcLevelizedCost(new List<IInput> { a, b }, "r", "s", Period, 1, 0.5, null);
            Assert.Equal(2.25, price, 9);
            root.SetPrice("r", price, Period);

            // demand = 0.5 * 10 * (2.25 / p)^0.5: the cheaper input takes twice the quantity.
            Assert.Equal(11.25, root.CalcInputDemand("r", "s", Period, 10, 1, 1), 9);
            // 0.5 * 10 * (2.25 / 1)^0.5 = 7.5 and 0.5 * 10 * (2.25 / 4)^0.5 = 3.75, and root
            // returns their sum, 11.25.
            Assert.Equal(7.5, a.GetPhysicalDemand(Period), 9);
            Assert.Equal(3.75, b.GetPhysicalDemand(Period), 9);
        }

        [Fact]
        public void NestedCesCalibrationGivesBackTheDemandsAtTheCalibratedPrice()
        {
            var a = WithDemand(30, 1);
            var b = WithDemand(10, 2);
            IFunction ces = FunctionManager.GetFunction("NestedCES");

            // unit price 50 / 40 = 1.25; a = 0.75 * (1 / 1.25)^0.5 and 0.25 * (2 / 1.25)^0.5
            Assert.Equal(1, ces.CalcCoefficient(new List<IInput> { WithDemand(40), a, b }, 0, "r", "s", Period, 0.5), 9);
            // 0.75 * 0.8^0.5 ≈ 0.6708 and 0.25 * 1.6^0.5 ≈ 0.3162.
            Assert.Equal(0.670820393, a.GetCoefficient(Period), 8);
            Assert.Equal(0.316227766, b.GetCoefficient(Period), 8);

            var inputs = new List<IInput> { a, b };
            // Re-pricing with the calibrated coefficients gives (0.6708 + 0.3162 * 2^0.5)^2 =
            // 1.25. Demanding 40 at that price returns 40, with a's original 30.
            double price = ces.CalcLevelizedCost(inputs, "r", "s", Period, 1, 0.5, null);
            Assert.Equal(1.25, price, 9);
            Assert.Equal(40, Demand("NestedCES", inputs, 40, sigma: 0.5, parentPrice: price), 9);
            Assert.Equal(30, a.GetPhysicalDemand(Period), 9);
        }

        [Fact]
        public void XcamLeontiefLevelizedCostAndCalibration()
        {
            // minicam-leontief gets its parent through parentInput rather than the list's first
            // item, so the calibration list holds only a and b.
            IFunction leontief = FunctionManager.GetFunction("minicam-leontief");
            var inputs = new List<IInput> { Leaf(0.2, 10), Leaf(0.3, 20) };
            Assert.Equal(4, leontief.CalcLevelizedCost(inputs, "r", "s", Period, 2, 0), 9);

            var a = WithDemand(10);
            var b = WithDemand(40);
            Assert.Equal(1, leontief.CalcCoefficient(new List<IInput> { a, b }, 0, "r", "s", Period, parentInput: WithDemand(50)), 9);
            Assert.Equal(0.2, a.GetCoefficient(Period), 9);
            Assert.Equal(0.8, b.GetCoefficient(Period), 9);
        }

        [Fact]
        public void PriceElasticityDemandFallsWithPrice()
        {
            var a = Leaf(0.5, 4, -0.5);
            var b = Leaf(0.5, 1, -0.5);
            var inputs = new List<IInput> { a, b };

            // 0.5 * 100 * 4^-0.5 = 25 and 0.5 * 100 * 1 = 50
            Assert.Equal(75, Demand("minicam-price-elasticity", inputs, 100), 9);
            Assert.Equal(25, a.GetPhysicalDemand(Period), 9);
            // 0.5 * 4 + 0.5 * 1 = 2.5.
            Assert.Equal(2.5, FunctionManager.GetFunction("minicam-price-elasticity").CalcCosts(inputs, "r", 1, Period), 9);

            // a's demand of 25 over the parent's 100 is 0.25, and dividing by 4^-0.5 = 0.5 gives
            // back the coefficient 0.5.
            FunctionManager.GetFunction("minicam-price-elasticity").CalcCoefficient(new List<IInput> { WithDemand(100), a }, 0, "r", "s", Period);
            Assert.Equal(0.5, a.GetCoefficient(Period), 9);
        }

        /// <summary>The started example's region R1 and markets.</summary>
        static (XElement region, XElement markets) StartExample(string name)
        {
            // The run must return 0, and the latest run folder for the example holds R1.xml and
            // marketplace.xml.
            Assert.Equal(0, Repo.Start("sys/" + name + ".xml"));
            string run = Repo.LatestRun(name);
            return (XElement.Load(Path.Combine(run, "R1.xml")), XElement.Load(Path.Combine(run, "marketplace.xml")));
        }

        static double Value(XElement parent, string element, int year)
        {
            // Picks the one child whose year attribute, or else its vintage attribute, equals
            // year. Single throws if there are none or several.
            return (double)parent.Elements(element).Single(e => (int?)(e.Attribute("year") ?? e.Attribute("vintage")) == year);
        }

        static double MarketDemand(XElement markets, string good, int year)
        {
            // Markets are named by "R1" followed by the good, with one element per year; the cast
            // reads the text of its demand child.
            return (double)markets.XPathSelectElement($"market[@name='R1{good}'][@year='{year}']/demand");
        }

        static XElement Named(XElement region, string element, string name)
        {
            return region.Descendants(element).Single(e => (string)e.Attribute("name") == name);
        }

        /// <summary>
        /// The consumer example (sys/consumer.xml): the building's fuel service is calibrated to
        /// its 2010 base service of 5, and in every year the fuel market gets the final demand's
        /// service and the building's.
        /// </summary>
        [Fact]
        public void ConsumerExampleDemandsItsCalibratedServiceFromTheFuelMarket()
        {
            var (region, markets) = StartExample("consumer");
            XElement service = Named(region, "building-service-input", "fuel");
            XElement finalDemand = Named(region, "energy-final-demand", "fuel");
            Assert.Equal(5, Value(service, "demand-physical", 2010), 3);
            foreach (int year in new[] { 2010, 2015 })
            {
                Assert.Equal(Value(finalDemand, "service", year) + Value(service, "demand-physical", year), MarketDemand(markets, "fuel", year), 3);
            }
        }

        /// <summary>
        /// The nested-input example (sys/nested-input.xml): the Leontief building node keeps the
        /// 2010 services, fuel 3 and oil 2 on 100 of floor space, per unit of floor space in 2015,
        /// and the oil service adds to the oil the fuel sector buys.
        /// </summary>
        [Fact]
        public void NestedInputExampleKeepsItsServicesPerUnitOfFloorspace()
        {
            var (region, markets) = StartExample("nested-input");
            double floorspace = Value(Named(region, "building-node-input", "resid-nested-building"), "floorspace", 2015);
            double oilService = Value(Named(region, "thermal-building-service-input", "oil"), "demand-physical", 2015);
            // 0.03 and 0.02 are the 2010 services 3 and 2 divided by the floor space of 100.
            Assert.Equal(0.03 * floorspace, Value(Named(region, "thermal-building-service-input", "fuel"), "demand-physical", 2015), 3);
            Assert.Equal(0.02 * floorspace, oilService, 3);
            Assert.Equal(MarketDemand(markets, "fuel", 2015) + oilService, MarketDemand(markets, "oil", 2015), 3);
        }
    }
}
