using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Xml.XPath;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    /// <summary>Runs from the repository root, as a user starts the program.</summary>
    public static class Repo
    {
        public static string Root { get; } = Path.GetFullPath(Path.Combine(Here(), "..", "..", ".."));

        private static string Here([CallerFilePath] string file = "") { return file; }

        /// <summary>Runs the start on a configuration file and returns its exit code.</summary>
        public static int Start(string configuration)
        {
            Directory.SetCurrentDirectory(Root);
            Configuration.FileName = configuration;
            Configuration.Instance.Reload();
            return Program.Main(new[] { configuration });
        }

        /// <summary>The newest run folder of the configuration's output DB.</summary>
        public static string LatestRun(string name)
        {
            return new DirectoryInfo(Path.Combine(Root, "out", "xcam_db")).GetDirectories(name + "_*")
                .OrderBy(d => d.CreationTimeUtc).Last().FullName;
        }
    }

    [Collection("Global")]
    public class StartTests
    {
        [Fact]
        public void ExampleSolvesAndWritesItsDatabase()
        {
            Assert.Equal(0, Repo.Start("sys/configuration.xml"));

            string run = Repo.LatestRun("configuration");
            Assert.True(File.Exists(Path.Combine(run, "global.xml")));
            Assert.True(File.Exists(Path.Combine(run, "R1.xml")));
            XElement market = XElement.Load(Path.Combine(run, "marketplace.xml"))
                .XPathSelectElement("market[@name='R1fuel'][@year='2010']");
            // Oil grades: 100 at cost 1 and 100 at cost 3, so cumulative production is
            // 50 (p - 1) and the 5-year step supplies 10 (p - 1) a year. Fuel demand is
            // 10 p^-1 (base service 10 at price 1, price elasticity -1). They clear at
            // p^2 - p - 1 = 0: p = (1 + sqrt 5) / 2.
            double price = (1 + Math.Sqrt(5)) / 2;
            Assert.Equal(price, (double)market.Element("price"), 4);
            Assert.Equal(10 / price, (double)market.Element("demand"), 3);
        }

        /// <summary>Runs sys/configuration.xml with one more component, as name, and returns its database.</summary>
        private static XElement RunWith(string name, string region)
        {
            string dir = Directory.CreateTempSubdirectory("xcam-start-").FullName;
            string component = Path.Combine(dir, "component.xml");
            File.WriteAllText(component, "<scenario><world><region name=\"R1\">" + region + "</region></world></scenario>");
            string configuration = Path.Combine(dir, name + ".xml");
            File.WriteAllText(configuration, File.ReadAllText(Path.Combine(Repo.Root, "sys/configuration.xml"))
                .Replace("</Bools>", "</Bools><ScenarioComponents><Value>" + component + "</Value></ScenarioComponents>"));
            int code = Repo.Start(configuration);
            Directory.Delete(dir, true);
            Assert.Equal(0, code);
            return XElement.Load(Path.Combine(Repo.LatestRun(name), "global.xml"));
        }

        /// <summary>A share rule on the second of two technologies gives it 0.3 in 2010; the other takes the rest.</summary>
        [Fact]
        public void ShareRuleSetsItsTechnologysShare()
        {
            XElement db = RunWith("sharerule", "<supplysector name=\"fuel\"><subsector name=\"fuel\"><technology name=\"bio\">"
                + "<interpolation-rule apply-to=\"share\" from-year=\"2005\" to-year=\"2015\"><from-value>0.2</from-value>"
                + "<to-value>0.4</to-value><interpolation-function name=\"linear\"/></interpolation-rule><period year=\"2005\">"
                + "<share-weight>1</share-weight><minicam-non-energy-input name=\"land\"><input-cost>2</input-cost>"
                + "</minicam-non-energy-input></period></technology></subsector></supplysector>");
            Assert.Equal(0.3, (double)db.XPathSelectElement("//technology[@name='bio'][@year='2010']/share"), 6);
            Assert.Equal(0.7, (double)db.XPathSelectElement("//technology[@name='fuel'][@year='2010']/share"), 6);
        }

        /// <summary>A fixed share-weight rule may run past the model's end year.</summary>
        [Fact]
        public void FixedShareWeightRuleToAYearPastTheEndRuns()
        {
            RunWith("fixedrule", "<supplysector name=\"fuel\"><subsector name=\"fuel\"><technology name=\"fuel\">"
                + "<interpolation-rule apply-to=\"share-weight\" from-year=\"2005\" to-year=\"2050\">"
                + "<interpolation-function name=\"fixed\"/></interpolation-rule></technology></subsector></supplysector>");
        }

        /// <summary>Comments in the configuration file and in the scenario are skipped.</summary>
        [Fact]
        public void CommentedConfigurationAndScenarioRun()
        {
            string dir = Directory.CreateTempSubdirectory("xcam-start-").FullName;
            string scenario = Path.Combine(dir, "scenario.xml");
            File.WriteAllText(scenario, File.ReadAllText(Path.Combine(Repo.Root, "input/scenario.xml"))
                .Replace("<modeltime>", "<modeltime><!-- 5-year steps -->").Replace("<grade name=\"g1\">", "<grade name=\"g1\"><!-- cheapest -->"));
            string configuration = Path.Combine(dir, "commented.xml");
            File.WriteAllText(configuration, File.ReadAllText(Path.Combine(Repo.Root, "sys/configuration.xml"))
                .Replace("<Files>", "<!-- the example --><Files>").Replace("input/scenario.xml", scenario));
            int code = Repo.Start(configuration);
            Directory.Delete(dir, true);
            Assert.Equal(0, code);
        }
    }
}
