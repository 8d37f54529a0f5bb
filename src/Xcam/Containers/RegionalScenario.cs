/*
 * Builds a regional scenario from a global technology database, the base scenario's documents and
 * any component files, then sets up markets from a map of market information. After all parsing
 * and world initialization, it creates markets only for goods that are global, traded, trial
 * supply, CO2 or a local resource of a region, and keeps their read-in price series keyed by
 * region and good. Run restores each market's stored read-in price, then drives the world period
 * by period. Before each period's InitCalc, Calc and PostCalc it forces those stored prices onto
 * the markets. The results are finally written through a DBOutputter into an in-memory
 * XmlDatabase.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Common;
using Xcam.Markets;
using Xcam.Reporting;
using Xcam.Resources;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;

namespace Xcam.Containers
{
    public class RegionalScenario : ScenarioBase
    {
        public const string PeakElectricityName = "peak electricity";
        public const string SubPeakElectricityName = "subpeak electricity";
        public const string OffPeakElectricityName = "offpeak electricity";
        public const string PeakGenerationName = "peak generation";
        public const string IntermediateGenerationName = "intermediate generation";
        public const string BaseGenerationName = "base generation";

        /// <summary>
        /// One price per period for each (region name, good). The region is the market's own region
        /// for global or traded goods and the model region otherwise; only the first series met for
        /// a key is kept.
        /// </summary>
        private Dictionary<(string, string), PeriodVector<double>> _dictPrice = new Dictionary<(string, string), PeriodVector<double>>();
        public List<XmlDocument> XmlDocuments { get; } = new List<XmlDocument>();
        public List<InputXmlMgr> InputXmlMgrs { get; } = new List<InputXmlMgr>();
        public XmlDatabase Database { get; private set; }
        public bool CancellationPending { get; set; }
        public override string ToString()
        {
            return Name;
        }
        public string BaseScenarioName { get; private set; }
        public XElement GlobalTechDB { get; private set; }

        public RegionalScenario(string name, Dictionary<(string, string), MarketInfo> marketInfoMap, XElement xGtdb, XmlElement xmlGtdb, RegionalScenario baseScenario, List<string> components = null) : base(name)
        {
            Logger.Default.Log(Logger.Level.Notice, "===Loading scenario [" + name + "].");
            
            // This flag is static, so it is set for every scenario, not only this one.
            ScenarioBase.IsRegional = true;
            GlobalTechDB = xGtdb;

            ParseXml(xmlGtdb);

            if (baseScenario != null)
            {
                BaseScenarioName = baseScenario.Name;
                foreach (XmlDocument doc in baseScenario.XmlDocuments)
                {
                    XmlDocuments.Add(doc);
                    // Base scenario documents are shared by reference, not copied. Those holding a
                    // world/Marketplace element are kept but not parsed.
                    if (doc.DocumentElement.SelectSingleNode("world/Marketplace") == null)
                    {
                        ParseXml(doc.DocumentElement);
                    }
                }
            }

            if (components != null)
            {
                foreach (string component in components)
                {
                    Logger.Default.Log(Logger.Level.Notice, "Parsing [" + component + "].");
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities are not fetched while the file
                    // loads.
                    doc.XmlResolver = null;
                    
                    doc.Load(component);
                    if (doc.DocumentElement.SelectSingleNode("world/Marketplace") == null)
                    {
                        ParseXml(doc.DocumentElement);
                    }
                    XmlDocuments.Add(doc);
                    InputXmlMgrs.Add(new InputXmlMgr(component, name));
                }
            }

            // World initialization and the market setup below run only after every input document
            // has been parsed, so all regions and resources exist when markets are created.
            _world.CompleteInit();

            if (HasSolver)
            {
                InitSolvers();
            }

            Dictionary<Region, string> regionMap = new Dictionary<Region, string>();
            foreach (Region region in _world.Regions)
            {
                string gcamRegionName = RegionManager.Instance.GetGcamRegionName(region.Name);
                regionMap.Add(region, gcamRegionName);
            }

            foreach (KeyValuePair<Region, string> pair in regionMap)
            {
                Region region = pair.Key;
                string gcamRegionName = pair.Value;
                foreach (MarketInfo info in marketInfoMap.Values)
                {
                    // Traded goods pass this test for every region, whatever regions the info
                    // lists.
                    if (info.ContainsRegion(gcamRegionName) || info.IsTraded)
                    {
                        // Example: a good starting with "CO2" counts as local at once and gets a
                        // tax market under the region's name. A plain regional good with none of
                        // these flags is local only if IsLocalResource says so.
                        bool isLocal = info.IsGlobal || info.IsTraded || info.IsTrialSupply || info.Good.StartsWith("CO2");
                        if (!isLocal)
                        {
                            isLocal = IsLocalResource(region, gcamRegionName, info.Region, info.Good);
                        }
                        if (isLocal)
                        {
                            if (info.IsTraded)
                            {
                                _world.Marketplace.CreateMarket(info.Region, info.Region, info.Good, MarketType.Normal);
                            }

                            if (info.Good.StartsWith("CO2"))
                            {
                                _world.Marketplace.CreateMarket(region.Name, info.Region, info.Good, MarketType.Tax);
                            }

                            string regionName = info.IsGlobal || info.IsTraded ? info.Region : region.Name;
                            if (!_dictPrice.ContainsKey((regionName, info.Good)))
                            {
                                _dictPrice.Add((regionName, info.Good), info.Prices.Clone());
                            }
                        }
                    }
                }
            }
            // Each market's read-in price is stored here, and Run restores it at its start, so
            // repeated runs begin from the same prices. Every market is then marked unsolvable.
            foreach (MarketContainer container in _world.Marketplace.Markets)
            {
                foreach (var market in container.Markets)
                {
                    market.StoreReadinPrice();
                }
            }
            _world.Marketplace.SetAllMarketsUnsolvable();
        }

        /// <summary>
        /// Returns true only when the good's region equals the region's gcam name or the good name
        /// contains "_water". The good must also be "Pasture" or match a resource name in the
        /// region. Example: "coal" in the matching region with a "coal" resource gives true.
        /// </summary>
        private bool IsLocalResource(Region region, string gcamRegionName, string goodRegionName, string good)
        {
            if (gcamRegionName == goodRegionName || good.Contains("_water"))
            {
                if (good == "Pasture")
                {
                    return true;
                }
                foreach (Resource resource in region.Resources)
                {
                    if (resource.Name == good)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public InputXmlMgr AddInputXml(string fileName, string scenarioName, string regionName)
        {
            InputXmlMgr mgr = new InputXmlMgr(fileName, scenarioName, regionName);
            InputXmlMgrs.Add(mgr);
            return mgr;
        }

        /// <summary>
        /// Skipped for regions without a peak generation sector. Otherwise it reads the 2010 annual
        /// load duration curve. It splits electricity across the peak, subpeak and offpeak sectors,
        /// and splits each of these across the generation types it draws on.
        /// </summary>
        public void UpdateForLDC(RegionXcam region)
        {
            if (region.GetSector(PeakGenerationName) == null)
            {
                return;
            }
            LoadDurationCurve ldc = LoadDataManager.GetData(2010, "").AnnualLDC;
            TechnologyContainer electricityTech = (region.GetSector("electricity") as SupplySector).GetSubsector("electricity").GetTechnology("electricity") as TechnologyContainer;
            electricityTech.UpdateCoef(PeakElectricityName, ldc.PeakHourLoadRatio);
            electricityTech.UpdateCoef(SubPeakElectricityName, ldc.SubPeakHourLoadRatio);
            electricityTech.UpdateCoef(OffPeakElectricityName, ldc.OffPeakHourLoadRatio);
            TechnologyContainer peakTech = (region.GetSector(PeakElectricityName) as SupplySector).GetSubsector(PeakElectricityName).GetTechnology(PeakElectricityName) as TechnologyContainer;
            peakTech.UpdateCoef(PeakGenerationName, ldc.PeakGenerationInPeakHourRatio);
            peakTech.UpdateCoef(IntermediateGenerationName, ldc.IntermediateGenerationInPeakHourRatio);
            peakTech.UpdateCoef(BaseGenerationName, ldc.BaseGenerationInPeakHourRatio);
            TechnologyContainer subPeakTech = (region.GetSector(SubPeakElectricityName) as SupplySector).GetSubsector(SubPeakElectricityName).GetTechnology(SubPeakElectricityName) as TechnologyContainer;
            subPeakTech.UpdateCoef(IntermediateGenerationName, ldc.IntermediateGenerationInSubPeakHourRatio);
            subPeakTech.UpdateCoef(BaseGenerationName, ldc.BaseGenerationInSubPeakHourRatio);
            TechnologyContainer offPeakTech = (region.GetSector(OffPeakElectricityName) as SupplySector).GetSubsector(OffPeakElectricityName).GetTechnology(OffPeakElectricityName) as TechnologyContainer;
            // Offpeak electricity is taken entirely from base generation, so its coefficient is 1.
            offPeakTech.UpdateCoef(BaseGenerationName, 1);
        }

        public void Run(int stopPeriod = -1)
        {
            Logger.Default.Log(Logger.Level.Debug, "=== Start scenario [" + Name + "]");
            // Logs and counters are cleared so each run starts without leftovers from an earlier
            // one.
            Logger.CloseAndClearLogs();

            Market.CalcCount = 0;
            CalibrateShareWeightVisitor.MapShareWeightCal.Clear();

            foreach (MarketContainer container in _world.Marketplace.Markets)
            {
                foreach (var market in container.Markets)
                {
                    market.RestoreReadinPrice();
                }
            }
            // With no stop period, the loop runs through the last model period.
            int lastPeriod = stopPeriod == -1? Modeltime.Instance.MaxPeriod - 1 : stopPeriod;
            for (int per = 0; per <= lastPeriod; ++per)
            {
                // Cancellation is checked before each period. The flag is reset so the next run is
                // not cancelled, and returning here leaves Database as it was.
                if (CancellationPending)
                {
                    CancellationPending = false;
                    return;
                }

                Logger.Default.Log(Logger.Level.Notice, $">>> [{Name}] Period {per}");
                
                // Prices are initialized only in period 0; later periods start from InitToLast.
                if (per == 0)
                {
                    _world.Marketplace.InitPrices();
                }
                _world.Marketplace.NullSuppliesAndDemands(per);
                _world.Marketplace.InitToLast(per);

                // Stored prices overwrite each market's raw price every period, before InitCalc.
                // Example: key ("global", X) with prices[2] = 5 sets X's market in every region to
                // 5 in period 2.
                foreach (KeyValuePair<(string, string), PeriodVector<double>> pair in _dictPrice)
                {
                    PeriodVector<double> prices = pair.Value;
                    string regionName = pair.Key.Item1;
                    if (regionName == "global")
                    {
                        foreach (Region region in _world.Regions)
                        {
                            _world.Marketplace.GetMarket(pair.Key.Item2, region.Name, per).RawPrice = prices[per];
                        }
                    }
                    else
                    {
                        _world.Marketplace.GetMarket(pair.Key.Item2, regionName, per).RawPrice = prices[per];
                    }
                }
                _world.InitCalc(per);

                _world.Calc(per);

                _world.PostCalc(per);
            }
            Logger.ScratchLog.Flush();

            // Catches a cancellation raised during the last period, which the loop check would
            // miss.
            if (CancellationPending)
            {
                CancellationPending = false;
                return;
            }

            // stopPeriod is passed as given, so it is -1 when all periods were run.
            DBOutputter dbOut = new DBOutputter(null, _world.Marketplace);
            Accept(dbOut, stopPeriod);
            dbOut.Finish();
            XmlTextWriter xmlWriter = dbOut.XmlWriter;
            // The outputter's stream is rewound and read back into the XmlDatabase before the
            // writer and reader are closed.
            xmlWriter.BaseStream.Position = 0;
            StreamReader reader = new StreamReader(xmlWriter.BaseStream);
            Database = new XmlDatabase(reader);
            xmlWriter.Close();
            reader.Close();
            Logger.Default.Log(Logger.Level.Debug, "Calc complete [" + Name + "]");
        }
    }
}
