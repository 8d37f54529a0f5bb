/*
 * Tests of the shared utilities: Info lookups with parent fallback and default reads,
 * PeriodVector<MyValue> filled from XML and by the SectorUtil fill helpers, a MACControl reduction
 * curve, and log-share normalization. Tests that touch the static Modeltime or Logger share the
 * Global collection, so they do not run in parallel with each other. xUnit builds a fresh instance
 * per test, so the constructor rebuilds Modeltime before each one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;
using Xunit;

namespace Xcam.Tests
{
    public class CommonTests
    {
        [Fact]
        public void InfoFallsBackToParentAndMissingKeysReadAsDefaults()
        {
            Info region = new Info(null, "R1");
            region.SetDouble("social-discount-rate", 0.02);
            region.SetString("output-unit", "EJ");
            // tech's parent is region. A key that tech lacks is read from region, while tech's own
            // output-unit shadows region's without changing it.
            Info tech = new Info(region, "tech");
            tech.SetString("output-unit", "share");

            Assert.Equal(0.02, tech.GetDouble("social-discount-rate"));
            Assert.Equal("share", tech.GetString("output-unit"));
            Assert.Equal("EJ", region.GetString("output-unit"));
            Assert.True(tech.HasValue("social-discount-rate"));
            Assert.False(region.HasValue("tech-capacity-factor"));
            // With false as the second argument, a missing key reads as its type's default: 0, the
            // empty string or false. The logging test below shows that the default argument also
            // logs the miss.
            Assert.Equal(0, tech.GetDouble("tech-capacity-factor", false));
            Assert.Equal("", tech.GetString("price-unit", false));
            Assert.False(tech.GetBool("has-split-market", false));
        }
    }

    /// <summary>
    /// Tests that need Modeltime (or the Logger): the years are 2005, 2010, 2015, 2030, 2035, so
    /// the 2015 period lies a quarter of the way from 2010 to 2030.
    /// </summary>
    [Collection("Global")]
    public class CommonModeltimeTests
    {
        public CommonModeltimeTests()
        {
            XmlDocument doc = new XmlDocument();
            // The time-step on each year is the gap to the next year: 2005 and 2010 by 5, 2015 to
            // 2030 by 15, then 2035 by 5. That gives periods 0 to 4.
            doc.LoadXml("<modeltime><start-year time-step=\"5\">2005</start-year>"
                + "<inter-year time-step=\"15\">2015</inter-year><inter-year time-step=\"5\">2030</inter-year>"
                + "<end-year>2035</end-year></modeltime>");
            Modeltime.CreateFromXml(doc.DocumentElement);
        }

        private static void Insert(PeriodVector<MyValue> values, string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlHelper.InsertValueIntoList(doc.DocumentElement, values);
        }

        [Fact]
        public void FillStaysUnsetUntilXmlOrPlusEqualsSetsAPeriod()
        {
            // -1.0 is what every period reads until it is set, but such periods report IsInited
            // false.
            PeriodVector<MyValue> constraint = new PeriodVector<MyValue>(-1.0);
            Insert(constraint, "<constraint year=\"2015\" fillout=\"1\">3</constraint>");
            // += on the unset period 0 starts from -1, giving -0.5, and marks the period inited.
            // Periods 0 and 1 are untouched by the fillout at 2015.
            constraint[0] += 0.5;

            Assert.Equal(5, constraint.Length);
            Assert.True(constraint[0].IsInited);
            Assert.Equal(-0.5, (double)constraint[0]);
            Assert.False(constraint[1].IsInited);
            Assert.Equal(-1.0, (double)constraint[1]);
            Assert.True(constraint[2].IsInited && constraint[4].IsInited);
            Assert.Equal(3.0, (double)constraint[4]);
        }

        [Fact]
        public void InfoMustExistMissLogsAndReadsZero()
        {
            List<string> messages = new List<string>();
            // Logger is static and shared with the other Global tests, so the callback is set only
            // for this test and reset in finally.
            Logger.LoggerCallback = messages.Add;
            Logger.EnableCallback = true;
            try
            {
                Info info = new Info(new Info(null, "R1"), "tech");
                Assert.Equal(0, info.GetDouble("tech-capacity-factor", false));
                Assert.Empty(messages);
                // The default second argument logs the miss once, naming the key, and still reads
                // 0.
                Assert.Equal(0, info.GetDouble("tech-capacity-factor"));
                Assert.Single(messages);
                Assert.Contains("tech-capacity-factor", messages[0]);
            }
            finally
            {
                Logger.EnableCallback = false;
                Logger.LoggerCallback = null;
            }
        }

        [Fact]
        public void FillInterpolatedGoesByYearAndCopiesTheLastValueForward()
        {
            PeriodVector<MyValue> speed = new PeriodVector<MyValue>();
            Insert(speed, "<speed year=\"2010\">10</speed>");
            Insert(speed, "<speed year=\"2030\">30</speed>");

            // Periods between two given years are interpolated by year rather than by index.
            // Periods before the first given year stay unset, and periods after the last given
            // year copy its value.
            SectorUtil.FillMissingPeriodVectorInterpolated(speed);

            Assert.False(speed[0].IsInited);
            Assert.Equal(10, (double)speed[1]);
            // 2015 is 5 of the 20 years from 2010 to 2030: 10 + 0.25 * 20.
            Assert.True(speed[2].IsInited);
            Assert.Equal(15, (double)speed[2], 10);
            Assert.Equal(30, (double)speed[4]);
            Assert.True(speed[4].IsInited);
        }

        [Fact]
        public void FillNextAvailableTakesTheNextGivenValue()
        {
            PeriodVector<MyValue> exponents = new PeriodVector<MyValue>();
            Insert(exponents, "<price-exponent year=\"2010\">4</price-exponent>");
            Insert(exponents, "<price-exponent year=\"2030\">8</price-exponent>");

            // Each unset period takes the value of the next given year, and periods after the last
            // given year repeat it. So 2005 gets 4, and 2015 and 2035 get 8.
            SectorUtil.FillMissingPeriodVectorNextAvailable(exponents);

            Assert.Equal(new double[] { 4, 4, 8, 8, 8 },
                new double[] { exponents[0], exponents[1], exponents[2], exponents[3], exponents[4] });
            Assert.True(exponents[0].IsInited && exponents[4].IsInited);
        }

        [Fact]
        public void MacControlScalesTheCarbonPriceByTheParsedConversion()
        {
            XmlDocument doc = new XmlDocument();
            // The mac-reduction points give the reduction at a tax. mac-price-conversion scales
            // the carbon price before the curve is read.
            doc.LoadXml("<mac-control name=\"mac\"><mac-reduction tax=\"0\">0</mac-reduction>"
                + "<mac-reduction tax=\"10\">0.5</mac-reduction><mac-price-conversion>2</mac-price-conversion></mac-control>");
            MACControl control = new MACControl();
            control.ParseXml(doc.DocumentElement);
            Marketplace marketplace = new Marketplace();
            marketplace.CreateMarket("R1", "R1", "CO2", MarketType.Normal);
            marketplace.SetPrice("CO2", "R1", 2.5, 4);

            // 2.5 * 2 = 5 on the line from (0, 0) to (10, 0.5) gives 0.25.
            Assert.Equal(0.25, control.GetEmissionsReduction("R1", 4, null, marketplace), 12);
        }

        [Fact]
        public void NormalizeLogSharesReturnsSumAndLargestLogShare()
        {
            double[] shares = { 0, Math.Log(3) };
            // The shares array is rewritten in place as plain shares. The call returns the sum of
            // exp(share - largest) together with the largest log share.
            Tuple<double, double> result = SectorUtil.NormalizeLogShares(shares);

            // exp(0 - ln 3) = 1/3 and exp(0) = 1 sum to 4/3; the shares are 1/4 and 3/4.
            Assert.Equal(4.0 / 3.0, result.Item1, 12);
            Assert.Equal(Math.Log(3), result.Item2, 12);
            Assert.Equal(0.25, shares[0], 12);
            Assert.Equal(0.75, shares[1], 12);

            double[] none = { double.NegativeInfinity, double.NegativeInfinity };
            // When every log share is negative infinity, the sum reads 0 and every share is set to
            // 0.
            Assert.Equal(0, SectorUtil.NormalizeLogShares(none).Item1);
            Assert.Equal(new double[] { 0, 0 }, none);
        }
    }
}
