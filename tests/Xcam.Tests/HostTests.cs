using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Xcam.Containers;
using Xcam.Reporting;
using Xcam.Technologies;
using Xcam.Utils;
using Xunit;
using Xunit.Abstractions;

namespace Xcam.Tests
{
    [Collection("Global")]
    public class HostTests : IDisposable
    {
        private readonly SingleScenarioRunner _runner = new SingleScenarioRunner();
        private readonly ITestOutputHelper _out;

        public HostTests(ITestOutputHelper output)
        {
            _out = output;
            Directory.SetCurrentDirectory(Repo.Root);
            Configuration.FileName = "sys/configuration.xml";
            Configuration.Instance.Reload();
            Logger.EnableFileLog = true;
            _runner.SetupScenarios("host", new List<string> { "input/co2.xml" });
        }

        public void Dispose()
        {
            _runner.Cleanup();
        }

        private Scenario Scenario => _runner.Scenario;

        [Fact]
        public void Explore2()
        {
            var ev = new List<string>();
            EventHandler<PeriodEventArgs> h = (o, e) => ev.Add($"{e.Period},{e.IsComplete},{e.PeriodCalcCount}");
            ScenarioBase.PeriodEvent += h;
            try { Scenario.Run(); } finally { ScenarioBase.PeriodEvent -= h; }
            _out.WriteLine(string.Join(" ", ev));
            var m = Scenario.World.Marketplace;
            _out.WriteLine($"orig {m.GetPrice("fuel", "R1", 1, true)}");
            Scenario clone = Scenario.Clone();
            var taxes = new PeriodVector<double>(-1); taxes[0] = 0; taxes[1] = 50; taxes[2] = 100;
            clone.SetTax(new Xcam.Policy.GhgPolicy("CO2", "R1", taxes));
            clone.Run();
            _out.WriteLine($"orig {m.GetPrice("fuel", "R1", 1, true)} {m.GetDemand("fuel", "R1", 1)} clone {clone.World.Marketplace.GetPrice("fuel", "R1", 1, true)} {clone.World.Marketplace.GetDemand("fuel", "R1", 1)}");
            _out.WriteLine($"orig CO2 {m.GetPrice("CO2", "R1", 1, true)} clone {clone.World.Marketplace.GetPrice("CO2", "R1", 1, true)}");
        }

        [Fact]
        public void Explore()
        {
            Scenario.Run();
            Region r = Scenario.World.Regions[0];
            r.CreateEnergyBalanceTable(1);
            var tb = new EnergyBalanceTable("R1", Logger.CalLog, true, true); r.Accept(tb, 1); tb.Finish();
            foreach (var row in tb.Table.GetRowLabels()) foreach (var c in tb.Table.GetColLabels()) _out.WriteLine($"{row}|{c}|{tb.Table.GetValue(row, c)}");
            _out.WriteLine(File.ReadAllText("log/cal.log"));
            r.PrintRES("/tmp/h10/res.dot", 1, false);
            _out.WriteLine(File.ReadAllText("/tmp/h10/res.dot"));
            var tech = r.Sectors[0].Subsectors[0].TechContainers[0].GetNewVintageTechnology(1) as Technology;
            foreach (var p in tech.GetParameters(1, "EJ", "$")) _out.WriteLine($"{p.Category} {p.DisplayName} {p.XmlName} {p.Value}");
            var t = new PeriodDataTable(); var v = new PeriodDataTable();
            r.Sectors[0].Subsectors[0].TechContainers[0].PresentDataTable(t, v);
            foreach (var row in t.Rows) _out.WriteLine($"{row.Column0}|{row.Column1}| {string.Join(" ", row.PeriodData)}");
        }
    }
}
