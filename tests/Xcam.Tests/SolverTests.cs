using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using MathNet.Numerics.LinearAlgebra.Double;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Solutions;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>
    /// A hand-made world of two markets in region R, period 1: good a has demand 4/pa and supply
    /// pa, so it clears at pa = 2; good b has demand 4.5·pa/pb and supply pb, so it clears at
    /// pb = 3 once pa = 2. Both prices start at 1.
    /// </summary>
    [Collection("Global")]
    public class SolverTests
    {
        private const int Period = 1;
        private readonly World _world = new World();
        private readonly Marketplace _marketplace = new Marketplace();

        private class CurveActivity : IActivity
        {
            private readonly Marketplace _mp;
            public CurveActivity(Marketplace mp) { _mp = mp; }
            public string Description => "supply and demand curves";
            public void Calc(int period)
            {
                double pa = _mp.GetPrice("a", "R", period), pb = _mp.GetPrice("b", "R", period);
                _mp.AddToDemand("a", "R", "t", 4 / pa, period);
                _mp.AddToSupply("a", "R", pa, period);
                _mp.AddToDemand("b", "R", "t", 4.5 * pa / pb, period);
                _mp.AddToSupply("b", "R", pb, period);
            }
        }

        public SolverTests()
        {
            string config = Path.Combine(Path.GetTempPath(), "xcam_solver_tests_config.xml");
            File.WriteAllText(config, "<Configuration><Bools><Value name=\"CalibrationActive\">0</Value></Bools></Configuration>");
            Configuration.FileName = config;
            Configuration.Instance.Reload();
            Modeltime.CreateFromXml(Node("<modeltime><start-year time-step=\"5\">2005</start-year><end-year>2015</end-year></modeltime>"));

            // World has no way in for a hand-made ordering, so its two fields are set directly.
            SetWorldField("_marketplace", _marketplace);
            SetWorldField("_globalOrdering", new List<IActivity> { new CurveActivity(_marketplace) });
            _world.Scenario = new Scenario("solver-test");
            foreach (string good in new[] { "a", "b" })
            {
                _marketplace.CreateMarket("R", "R", good, MarketType.Normal);
                _marketplace.SetMarketToSolve(good, "R", Period);
                _marketplace.SetPrice(good, "R", 1, Period);
            }
            _marketplace.NullSuppliesAndDemands(Period);
            _world.Calc(Period);
        }

        private void SetWorldField(string name, object value)
        {
            typeof(World).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_world, value);
        }

        private static XmlNode Node(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        private SolutionInfoSet NewSet(params string[] goods)
        {
            List<SolutionInfo> infos = new List<SolutionInfo>();
            foreach (string good in goods)
            {
                SolutionInfo info = new SolutionInfo(_marketplace.GetMarket(good, "R", Period), new List<IActivity>());
                info.Init(0.001, 0.0001, new SolutionInfoValues());
                infos.Add(info);
            }
            return new SolutionInfoSet(infos);
        }

        private double Price(string good) => _marketplace.GetPrice(good, "R", Period);

        [Theory]
        [InlineData("<BisectionNRSolver name=\"default\" year=\"2010\"/>")]
        [InlineData("<BisectPolicyNRSolver name=\"policy\" year=\"2010\"/>")]
        [InlineData("<user-configurable-solver name=\"user\" year=\"2010\">"
            + "<log-newton-raphson-backtracking-solver-component><max-iterations>20</max-iterations><ftol>0.0001</ftol></log-newton-raphson-backtracking-solver-component>"
            + "<broyden-solver-component/>"
            + "<bisect-all-solver-component><solution-info-filter>unsolved-solution-info-filter</solution-info-filter></bisect-all-solver-component>"
            + "</user-configurable-solver>")]
        public void SolverChosenInXmlSolvesThePeriod(string xml)
        {
            Solver solver = Solver.CreateAndParse(Node(xml), _world);
            solver.Init();

            Assert.True(solver.Solve(Period, new SolutionInfoParamParser()));
            Assert.Equal(2, Price("a"), 2);
            Assert.Equal(3, Price("b"), 2);
        }

        [Fact]
        public void UnknownComponentNameStopsParsing()
        {
            XmlNode node = Node("<user-configurable-solver name=\"user\" year=\"2010\"><bisect-none-solver-component/></user-configurable-solver>");

            Assert.Throws<ApplicationException>(() => Solver.CreateAndParse(node, _world));
        }

        [Fact]
        public void LogEDFunGivesLogDemandOverSupplyAndFdotFItsSquaredNorm()
        {
            LogEDFun F = new LogEDFun(NewSet("a", "b"), _world, _marketplace, Period);
            FdotF FF = new FdotF(F);

            // pa = 1: ln(4/1); pb = 3: ln(1.5/3).
            double ff = FF.Execute(DenseVector.OfArray(new[] { 0, Math.Log(3) }));

            double ln2 = Math.Log(2);
            Assert.Equal(2 * ln2, FF.LastF[0], 12);
            Assert.Equal(-ln2, FF.LastF[1], 12);
            Assert.Equal(5 * ln2 * ln2, ff, 12);
            Assert.Equal(3, Price("b"), 12);
        }

        [Theory]
        [InlineData("log-newton-raphson-solver-component")]
        [InlineData("broyden-solver-component")]
        public void NewtonStepsReachTheClearingPrices(string component)
        {
            SolverComponent solver = SolverComponent.Create(component, _world, _world.CalcCounter);
            solver.Init();

            Assert.Equal(SolverComponent.ReturnCode.Success, solver.Solve(NewSet("a", "b"), Period));
            Assert.Equal(2, Price("a"), 3);
            Assert.Equal(3, Price("b"), 3);
        }

        [Fact]
        public void BisectionBracketsAndConverges()
        {
            // Bisection moves each market on its own, so b's bracket, found while pa was still
            // far from 2, would no longer hold pb = 3; the set holds a alone.
            SolutionInfoSet set = NewSet("a");
            SolverComponent bisect = SolverComponent.Create(BisectAll.XmlNameStatic, _world, _world.CalcCounter);
            bisect.Init();

            Assert.Equal(SolverComponent.ReturnCode.Success, bisect.Solve(set, Period));
            Assert.True(set.IsAllBracketed);
            Assert.Equal(2, Price("a"), 2);
        }

        [Fact]
        public void FilterFactoryCreatesTheThreeFiltersByName()
        {
            Assert.IsType<UnsolvedSolutionInfoFilter>(SolutionInfoFilterFactory.CreateFromString("unsolved-solution-info-filter"));
            Assert.IsType<SolvableSolutionInfoFilter>(SolutionInfoFilterFactory.CreateFromString("solvable-solution-info-filter"));
            Assert.IsType<SolvableNRSolutionInfoFilter>(SolutionInfoFilterFactory.CreateAndParse(Node("<solvable-nr-solution-info-filter/>")));
            Assert.False(SolutionInfoFilterFactory.IsOfType("all-solution-info-filter"));
            Assert.Null(SolutionInfoFilterFactory.CreateFromString("all-solution-info-filter"));
        }

        [Fact]
        public void FindAndPrintSDTracesEachUnsolvedMarketAndRestoresItsPrice()
        {
            string file = Path.Combine(Path.GetTempPath(), "xcam_solver_tests_sd.csv");
            NewSet("a", "b").FindAndPrintSD(_world, _marketplace, Period, file);

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(1 + 2 * 11, lines.Length);
            // pa = 0.5: supply 0.5, demand 4 / 0.5 = 8.
            Assert.Equal("Ra, 0.5, 0.5, 8", lines[1]);
            Assert.Equal(1, Price("a"));
            Assert.Equal(4, _marketplace.GetDemand("a", "R", Period));
        }
    }
}
