/*
 * Reads a region's XML children into fuel CO2 coefficients, GDP, supply sectors, final demands,
 * consumers and an optional land allocator, then connects them to the world's shared marketplace.
 * CompleteInit must run after all parsing. It builds the region Info with the rates and completes
 * every component. It writes CO2 coefficients into the fuel markets for each period. It then
 * registers one activity per resource, final demand, consumer and land allocator, and two per
 * sector, with the marketplace's dependency finder. Each period, InitCalc prepares components and
 * GDP before solving, and PostCalc finishes consumers and land and, when configured, rebuilds the
 * demand graph.
 */
using Common;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using Xcam.Consumers;
using Xcam.Markets;
using Xcam.Resources;
using Xcam.Functions;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Utils;
using Xcam.Reporting;
using System.Linq;
using Xcam.LandAllocators;

namespace Xcam.Containers
{
    /// <summary>
    /// A region in xcam
    /// </summary>
    public class RegionXcam : Region
    {
        /// <summary>
        /// The constructor assigns these discount rates, and CompleteInit publishes them in the
        /// region Info as social-discount-rate and private-discount-rate-land.
        /// </summary>
        private const double DEFAULT_SOCIAL_DISCOUNT_RATE = 0.02;
        private const double DEFAULT_PRIVATE_DISCOUNT_RATE = 0.1;

        // Associates a primary fuel with a CO2 content coefficient.
        private SortedDictionary<string, double> _primaryFuelCO2Coef = new SortedDictionary<string, double>();

        /// <summary>
        /// Set by a GDP element. Accept skips it with a null check, and CalcGDP logs an error and
        /// returns when it is missing.
        /// </summary>
        private GDP _gdp;
        /// <summary>
        /// Stays 0 when no interest-rate element is parsed. It is published in the region Info and
        /// exposed through InterestRate.
        /// </summary>
        private double _interestRate;
        private double _socialDiscountRate;
        private double _privateDiscountRateLand;
        /// <summary>
        /// Optional. Every use in this class other than passing it to the sectors is behind a null
        /// check.
        /// </summary>
        private LandAllocator _landAllocator;

        private Dictionary<string, int> _supplySectorNameMap = new Dictionary<string, int>();
        private List<FinalDemand> _finalDemands = new List<FinalDemand>();
        private List<Consumer> _consumers = new List<Consumer>();

        private PeriodVector<double> _calibrationGDPs = new PeriodVector<double>();
        private PeriodVector<double> _GDPcalPerCapita = new PeriodVector<double>();

        public RegionXcam()
        {
            _socialDiscountRate = DEFAULT_SOCIAL_DISCOUNT_RATE;
            _privateDiscountRateLand = DEFAULT_PRIVATE_DISCOUNT_RATE;
        }

        /// <summary>
        /// Element name under which a region appears in the input XML.
        /// </summary>
        public static string XmlNameStatic => "region";

        // Override the virtual method from the parent
        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            // Returns true for each element handled here and false for any other, so the caller
            // can deal with it as unknown.
            if (node.Name == "PrimaryFuelCO2Coef")
            {
                double value = 0.0;
                // An element with empty text stores 0.0. The name attribute is required, and a
                // repeated name overwrites the earlier coefficient.
                if (node.InnerText != string.Empty)
                {
                    value = Convert.ToDouble(node.InnerText, CultureInfo.InvariantCulture);
                }
                string key = node.Attributes["name"].InnerText;
                _primaryFuelCO2Coef[key] = value;
            }
            else if (node.Name == "interest-rate")
            {
                _interestRate = Convert.ToDouble(node.InnerText, CultureInfo.InvariantCulture);
            }
            else if (node.Name == GDP.XmlNameStatic)
            {
                XmlHelper.ParseSingleNode(node, ref _gdp, "name");
            }
            else if (node.Name == SupplySector.XmlNameStatic)
            {
                // operations to do if it is a standard supply sector
                XmlHelper.ParseContainerNode(node, _sectors, new SupplySector(_name), "name");
            }
            else if (node.Name == PowerSector.XmlNameStatic)
            {
                // Every sector kind goes into the one _sectors list. The new subtype instance
                // passed in carries this region's name, and "name" is the identifying attribute.
                XmlHelper.ParseContainerNode<SupplySector>(node, _sectors, new PowerSector(_name), "name");
            }
            else if (node.Name == ExportSector.XmlNameStatic)
            {
                XmlHelper.ParseContainerNode<SupplySector>(node, _sectors, new ExportSector(_name), "name");
            }
            else if (node.Name == AgSupplySector.XmlNameStatic)
            {
                XmlHelper.ParseContainerNode<SupplySector>(node, _sectors, new AgSupplySector(_name), "name");
            }
            else if (node.Name == PassThroughSector.XmlNameStatic)
            {
                XmlHelper.ParseContainerNode<SupplySector>(node, _sectors, new PassThroughSector(_name), "name");
            }
            else if (node.Name == EnergyFinalDemand.XmlNameStatic)
            {
                // The second type argument picks the concrete final demand class, which is stored
                // in the list of the base type.
                XmlHelper.ParseContainerNode<FinalDemand, EnergyFinalDemand>(node, _finalDemands, "name");
            }
            else if (node.Name == NegativeEmissionsFinalDemand.XmlNameStatic)
            {
                XmlHelper.ParseContainerNode<FinalDemand, NegativeEmissionsFinalDemand>(node, _finalDemands, "name");
            }
            else if (node.Name == XcamConsumer.XmlNameStatic)
            {
                XmlHelper.ParseContainerNode<Consumer, XcamConsumer>(node, _consumers, "name");
            }
            else if (node.Name == LandAllocator.XmlNameStatic)
            {
                XmlHelper.ParseSingleNode(node, ref _landAllocator, "name");
            }
            else
            {
                // Unhandled element; false lets the caller handle it.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts from the base copy and gives the clone its own GDP, final-demand list, consumer
        /// list and land allocator, each filled with copies. Calculations on the clone then do not
        /// touch these objects of the original. A null land allocator is not cloned.
        /// </summary>
        internal override Region Clone()
        {
            RegionXcam clone = base.Clone() as RegionXcam;
            clone._gdp = _gdp.Clone();
            clone._finalDemands = new List<FinalDemand>();
            foreach (FinalDemand demand in _finalDemands)
            {
                clone._finalDemands.Add(demand.Clone());
            }
            clone._consumers = new List<Consumer>();
            foreach (var consumer in _consumers)
            {
                clone._consumers.Add(consumer.Clone() as Consumer);
            }
            if (_landAllocator != null)
            {
                clone._landAllocator = _landAllocator.Clone() as LandAllocator;
            }
            return clone;
        }

        internal override void CompleteInit(World world)
        {
            base.CompleteInit(world);

            // store variables in Info member object
            _regionInfo = new Info(null, _name);
            _regionInfo.SetDouble("interest-rate", _interestRate);
            _regionInfo.SetDouble("social-discount-rate", _socialDiscountRate);
            // used for land allocation to land types below the top-most
            _regionInfo.SetDouble("private-discount-rate-land", _privateDiscountRateLand);

            // Demographics are completed first because GDP data is initialised from them.
            _demographic.CompleteInit();
            _gdp.InitData(_demographic);

            Marketplace marketplace = _world.Marketplace;

            foreach (var sector in _sectors)
            {
                // Sectors receive the land allocator, which may be null, before the allocator
                // itself is completed.
                sector.CompleteInit(_regionInfo, _landAllocator, marketplace);
            }
            if (_landAllocator != null)
            {
                _landAllocator.CompleteInit(_name, _regionInfo, marketplace);
            }
            foreach (var demand in _finalDemands)
            {
                demand.CompleteInit(_name, _regionInfo, marketplace);
            }
            foreach (var consumer in _consumers)
            {
                // Consumers get empty strings for the two middle arguments.
                consumer.CompleteInit(_name, "", "", marketplace);
            }

            // Runs for periods 0 to MaxPeriod − 1 after every component is completed. A fuel whose
            // market cannot be found by then is only logged and skipped.
            for (int period = 0; period < Modeltime.Instance.MaxPeriod; ++period)
            {
                SetCO2CoefsIntoMarketplace(period, marketplace);
            }

            // Resolve dependencies.
            MarketDependencyFinder finder = marketplace.DependencyFinder;
            foreach (var resource in _resources)
            {
                // Resources, final demands, consumers and the land allocator register one activity
                // with a null second activity. Sectors register separate demand and price
                // activities.
                finder.ResolveActivityToDependency(_name, resource.Name, new ResourceActivity(resource, _gdp, _name, marketplace), null);
            }
            foreach (var sector in _sectors)
            {
                var sectorActivity = new SectorActivity(sector, _gdp, _name, marketplace);
                finder.ResolveActivityToDependency(_name, sector.Name, sectorActivity.SectorDemandActivity, sectorActivity.SectorPriceActivity);
            }
            foreach (var demand in _finalDemands)
            {
                finder.ResolveActivityToDependency(_name, demand.Name, new FinalDemandActivity(demand, _gdp, _demographic, _name, marketplace), null);
            }
            if (_landAllocator != null)
            {
                // The land allocator is registered under the fixed name "land-allocator" rather
                // than a parsed name.
                finder.ResolveActivityToDependency(_name, "land-allocator", new LandAllocatorActivity(_landAllocator, _name, marketplace), null);
            }
            foreach (var consumer in _consumers)
            {
                finder.ResolveActivityToDependency(_name, consumer.Name, new ConsumerActivity(consumer, _demographic, _name, marketplace), null);
            }
        }

        /// <summary>
        /// Looks up each fuel's market in this region for the given period and stores the
        /// coefficient under "CO2coefficient". A missing market only produces a debug log line, so
        /// a fuel name that matches no market is silently ignored during runs.
        /// </summary>
        private void SetCO2CoefsIntoMarketplace(int period, Marketplace marketplace)
        {
            foreach (var item in _primaryFuelCO2Coef)
            {
                var marketInfo = marketplace.GetMarketInfo(item.Key, _name, period, false);
                if (marketInfo != null)
                {
                    marketInfo.SetDouble("CO2coefficient", item.Value);
                }
                else
                {
                    string logString = "Cannot set emissions factor of zero for fuel " +
                                        item.Key + " because the name does not match the name of a market in region " +
                                        _name + ".";
                    Logger.Default.Log(Logger.Level.Debug, logString);
                }
            }
        }

        /// <summary>
        /// Order matters: components are initialised first, then GDP is computed. Consumers come
        /// after GDP because they read this period's GDP value.
        /// </summary>
        internal override void InitCalc(int period)
        {
            base.InitCalc(period);

            foreach (SupplySector sector in _sectors)
            {
                sector.InitCalc(null, _demographic, period);
            }
            foreach (FinalDemand demand in _finalDemands)
            {
                demand.InitCalc(_name, _gdp, _demographic, period);
            }
            foreach (Resource resource in _resources)
            {
                resource.InitCalc(_name, period);
            }

            CalcGDP(period);
            // Applies the GDP adjustment with a factor of 1.0 once the initial GDP for the period
            // has been calculated.
            _gdp.AdjustGDP(period, 1.0);

            foreach (Consumer consumer in _consumers)
            {
                // Each consumer gets a new, separate NationalAccount every period.
                NationalAccount nationalAccount = new NationalAccount();
                double gdp = _gdp.GetGDP(period);
                consumer.InitCalc(null, _name, "", nationalAccount, _demographic, gdp, period);
            }

            if (_landAllocator != null)
            {
                _landAllocator.InitCalc(_name, period);
            }

            // Sector nodes exist before Supply, which stores a sector's fixed output in its node.
            if (XcamConfig.Instance.GetBool("generate-demand-graph", false))
            {
                foreach (SupplySector sector in _sectors)
                {
                    // Registers each sector with itself as the input name, zero demand and unit
                    // share and coefficient values. UpdateDemandGraph later makes the same call
                    // with the sector's actual output.
                    DemandGraph.GetGraph(_name, period).Update(sector.Name, "", "", sector.Name, 0, 1, 1, 1);
                }
            }
        }

        internal override void PostCalc(int period)
        {
            // The base post-calculation runs before consumers and land.
            base.PostCalc(period);
            
            foreach (var consumer in _consumers)
            {
                consumer.PostCalc(_name, "", period);
            }
            
            if (_landAllocator != null)
            {
                _landAllocator.PostCalc(_name, period);
            }

            if (XcamConfig.Instance.GetBool("generate-demand-graph", false))
            {
                // The graph is rebuilt only when generate-demand-graph is true; it defaults to
                // false.
                UpdateDemandGraph(period);
            }
        }

        /// <summary>
        /// Links each sector to the energy inputs of its new vintages, sets the sector demands to
        /// their outputs and logs the traversal down from every sector no other sector demands.
        /// Sectors that take a resource are the primary energy sectors.
        /// </summary>
        private void UpdateDemandGraph(int period)
        {
            DemandGraph graph = DemandGraph.GetGraph(_name, period);
            List<Sector> primarySectors = new List<Sector>();
            foreach (SupplySector sector in _sectors)
            {
                foreach (Subsector subsec in sector.Subsectors)
                {
                    foreach (var techContainer in subsec.TechContainers)
                    {
                        // Only the new-vintage technology of each container is examined, cast to
                        // Technology.
                        Technology tech = techContainer.GetNewVintageTechnology(period) as Technology;
                        // Only inputs of type EnergyInput become graph edges; other input kinds
                        // are skipped.
                        foreach (IInput input in tech.Inputs.Where(input => input is EnergyInput))
                        {
                            // Records the input's physical demand with the subsector's share for
                            // this period, the technology's share within its subsector, and the
                            // input coefficient.
                            graph.Update(sector.Name, subsec.Name, tech.Name, input.Name, input.GetPhysicalDemand(period),
                                         subsec.Shares[period], tech.ShareInSubsector, input.GetCoefficient(period));
                            // A sector counts as primary when any energy input name matches a
                            // resource of this region. The Contains check adds each sector once,
                            // however many matching inputs it has.
                            if (GetResource(input.Name) != null && !primarySectors.Contains(sector))
                            {
                                primarySectors.Add(sector);
                            }
                        }
                    }
                }
            }
            // This is assigned on the DemandGraph type, not on this region's graph, so each call
            // replaces the list set by the previous region or period.
            DemandGraph.PrimaryEnergySectors = primarySectors;
            foreach (SupplySector sector in _sectors)
            {
                graph.Update(sector.Name, "", "", sector.Name, sector.GetOutput(period), 1, 1, 1);
            }
            // Sectors whose node has no incoming edges are the roots that no other sector demands.
            // Traversal starts only from these.
            foreach (SupplySector sector in _sectors.Where(sector => graph.GetNode(sector.Name).InEdges.Count == 0))
            {
                graph.TraverseDown(sector.Name, true);
            }
        }

        private void CalcGDP(int period)
        {
            // Returns without calculating when GDP or demographics are missing, after the check
            // logs an error.
            if (!EnsureGDP() || !EnsureDemographics()) return;

            // Initial GDP for the period is computed from the total population for that period.
            _gdp.InitialGDPcalc(period, _demographic.GetTotal(period));
        }

        private bool EnsureDemographics()
        {
            if (_demographic == null)
            {
                string logmessage = "GDP object has not been created and is required. Check for a region name mismatch.";
                Logger.Default.Log(Logger.Level.Error, logmessage);
                return false;
            }
            return true;
        }

        private bool EnsureGDP()
        {
            if (_gdp == null)
            {
                string logmessage = "GDP object has not been created and is required. Check for a region name mismatch.";
                Logger.Default.Log(Logger.Level.Error, logmessage);
                return false;
            }
            return true;
        }

        internal override void UpdateAllOutputContainers(int period)
        {
        }

        private double GetEndUseServicePrice(int period, Marketplace marketplace)
        {
            return _finalDemands.Sum(demand => demand.GetWeightedEnergyPrice(_name, period, marketplace));
        }

        public override void Accept(IVisitor visitor, int period)
        {
            // Visits the base region first, then GDP and the land allocator when present, then
            // each final demand and consumer, all between the start and end calls.
            visitor.StartVisitRegionMiniCAM(this, period);
            base.Accept(visitor, period);

            _gdp?.Accept(visitor, period);
            _landAllocator?.Accept(visitor, period);

            foreach (var finalDemand in _finalDemands)
            {
                finalDemand.Accept(visitor, period);
            }
            foreach (var consumer in _consumers)
            {
                consumer.Accept(visitor, period);
            }

            visitor.EndVisitRegionMiniCAM(this, period);
        }

        public GDP GDP => _gdp;

        internal override bool IsAllCalibrated(int period, double calAccuracy, bool printWarnings)
        {
            // Calibration is treated as met when it is inactive or in period 0.
            if (!Configuration.Instance.IsCalibrationActive || period == 0)
            {
                return true;
            }
            bool isAllCalibrated = true;

            // Checks every sector instead of stopping at the first failure, so each sector can
            // print its own warnings. For example, with three sectors where the first fails, the
            // other two are still checked and the result is false.
            foreach (var sector in _sectors)
            {
                if (!sector.IsAllCalibrated(period, calAccuracy, printWarnings))
                {
                    isAllCalibrated = false;
                }
            }

            return isAllCalibrated;
        }

        public SortedDictionary<string, double> PrimaryFuelCO2Coef => _primaryFuelCO2Coef;

        /// <summary>
        /// Linear search that returns the first final demand with an exactly equal name, or null
        /// when none matches.
        /// </summary>
        public FinalDemand GetFinalDemand(string demandName)
        {
            foreach (FinalDemand demand in _finalDemands)
            {
                if (demand.Name == demandName)
                {
                    return demand;
                }
            }
            return null;
        }

        public List<FinalDemand> FinalDemands => _finalDemands;

        public List<Consumer> Consumers => _consumers;

        /// <summary>
        /// Linear search that returns the first consumer with an exactly equal name, or null when
        /// none matches.
        /// </summary>
        public Consumer GetConsumer(string consumerName)
        {
            foreach (Consumer consumer in _consumers)
            {
                if (consumer.Name == consumerName)
                {
                    return consumer;
                }
            }
            return null;
        }
        public double InterestRate => _interestRate;
        public LandAllocator LandAllocator => _landAllocator;
    }
}
