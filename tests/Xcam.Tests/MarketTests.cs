using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>
    /// Market plumbing and the calculation ordering. The model years are 2005, 2010 and 2015.
    /// </summary>
    [Collection("Global")]
    public class MarketTests
    {
        /// <summary>
        /// An activity that only names itself, so an ordering can be read as a list of names.
        /// </summary>
        private class NamedActivity : IActivity
        {
            public NamedActivity(string description) { Description = description; }
            public string Description { get; }
            public void Calc(int period) { }
            public override string ToString() { return Description; }
        }

        public MarketTests()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<modeltime><start-year time-step=\"5\">2005</start-year><end-year>2015</end-year></modeltime>");
            Modeltime.CreateFromXml(doc.DocumentElement);
        }

        private static void ResolveSector(MarketDependencyFinder finder, string name)
        {
            finder.ResolveActivityToDependency("R1", name, new NamedActivity(name + " Demand"), new NamedActivity(name + " Price"));
        }

        private static List<string> Names(List<IActivity> activities)
        {
            return activities.Select(a => a.Description).ToList();
        }

        /// <summary>
        /// Sector "fuel" uses sector "refining", and the final demand "fuel" shares the fuel item.
        /// Prices run from the supplier up to the final demand, demands back down, whether the
        /// demander or the supplier is given first.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OrderingPutsSupplierPriceBeforeDemanderAndDemandsBackDown(bool demanderFirst)
        {
            MarketDependencyFinder finder = new Marketplace().DependencyFinder;
            if (demanderFirst)
            {
                ResolveSector(finder, "fuel");
                finder.ResolveActivityToDependency("R1", "fuel", new NamedActivity("fuel final demand"));
                ResolveSector(finder, "refining");
                finder.AddDependency("fuel", "R1", "refining", "R1");
            }
            else
            {
                finder.AddDependency("fuel", "R1", "refining", "R1");
                ResolveSector(finder, "refining");
                ResolveSector(finder, "fuel");
                finder.ResolveActivityToDependency("R1", "fuel", new NamedActivity("fuel final demand"));
            }

            finder.CreateOrdering();

            Assert.Equal(new[] { "refining Price", "fuel Price", "fuel final demand", "fuel Demand", "refining Demand" },
                Names(finder.GetOrdering(null, -1)));
        }

        /// <summary>
        /// A and B use each other. B forbids breaking, so the cycle is broken at A: B's price no
        /// longer waits for A's, and A's demand no longer waits for B's.
        /// </summary>
        [Fact]
        public void CycleIsBrokenAtTheItemThatAllowsIt()
        {
            MarketDependencyFinder finder = new Marketplace().DependencyFinder;
            ResolveSector(finder, "A");
            ResolveSector(finder, "B");
            finder.AddDependency("A", "R1", "B", "R1", false);
            finder.AddDependency("B", "R1", "A", "R1");

            finder.CreateOrdering();

            Assert.Equal(new[] { "B Price", "A Price", "A Demand", "B Demand" }, Names(finder.GetOrdering(null, -1)));
        }

        /// <summary>
        /// The solver sets the solved oil price, so fuel's price does not wait for the oil
        /// activity, and oil only supplies at that price, so it need not wait for fuel's demand. Solving oil recalculates oil and
        /// fuel, not gas.
        /// </summary>
        [Fact]
        public void SolvedMarketRecalculatesOnlyTheActivitiesItsPriceReaches()
        {
            Marketplace marketplace = new Marketplace();
            foreach (string good in new[] { "oil", "fuel", "gas" })
            {
                marketplace.CreateMarket("R1", "R1", good, MarketType.Normal);
            }
            marketplace.SetMarketToSolve("oil", "R1", 1);
            MarketDependencyFinder finder = marketplace.DependencyFinder;
            finder.ResolveActivityToDependency("R1", "oil", new NamedActivity("oil"));
            ResolveSector(finder, "fuel");
            ResolveSector(finder, "gas");
            finder.AddDependency("fuel", "R1", "oil", "R1");

            finder.CreateOrdering();

            Assert.Equal(new[] { "oil", "fuel Price", "fuel Demand", "gas Price", "gas Demand" },
                Names(finder.GetOrdering(marketplace, -1)));
            Assert.Equal(new[] { "oil", "fuel Price", "fuel Demand" }, Names(finder.GetOrdering(marketplace, 0)));
            Assert.Equal(new[] { "gas Price", "gas Demand" }, Names(finder.GetOrdering(marketplace, 2)));
        }

        /// <summary>
        /// A summer for CH4 and one for N2O: period 2005 adds 2 + 5, period 2010 only CH4's 3, and
        /// CO2 is not counted. Each period is visited in turn, as a region does.
        /// </summary>
        [Fact]
        public void GroupedSummerAddsItsSummersEmissions()
        {
            Emission ch4 = Gas("CH4", 2, 3);
            Emission n2o = Gas("N2O", 5, 0);
            Emission co2 = Gas("CO2", 100, 100);
            GroupedEmissionsSummer grouped = new GroupedEmissionsSummer();
            grouped.AddEmissionsSummer(new EmissionsSummer("CH4"));
            grouped.AddEmissionsSummer(new EmissionsSummer("N2O"));

            for (int per = 0; per < 3; per++)
            {
                foreach (Emission ghg in new[] { ch4, n2o, co2 })
                {
                    ghg.Accept(grouped, per);
                }
            }

            Assert.Equal(7, grouped.GetEmissions(0));
            Assert.Equal(3, grouped.GetEmissions(1));
            Assert.Equal(0, grouped.GetEmissions(2));
        }

        private static Emission Gas(string name, double emissions2005, double emissions2010)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Non-CO2 name=\"" + name + "\"/>");
            Emission ghg = Emission.Create(NonCO2Emission.XmlNameStatic);
            ghg.ParseXml(doc.DocumentElement);
            ghg.Emissions[0] = emissions2005;
            ghg.Emissions[1] = emissions2010;
            return ghg;
        }
    }
}
