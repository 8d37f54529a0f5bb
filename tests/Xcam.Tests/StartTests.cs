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
    }
}
