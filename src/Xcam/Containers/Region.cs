using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xcam.Demographics;
using Xcam.Emissions;
using Xcam.Markets;
using Xcam.Policy;
using Xcam.Resources;
using Xcam.Reporting;
using Xcam.Sectors;
using Xcam.Utils;
using Curve = Xcam.Utils.Curve;

namespace Xcam.Containers
{
    /// <summary>
    /// The regional wrapper that represents a real-world geographical region. It includes multiple
    /// consuming sectors and supplying sectors and a certain number of resources. Notice that although
    /// the model supports multiple regions, the current climate model cannot handle it. This class does
    /// not actually support the interface INode for we do not need to show its share in outputs.
    /// </summary>
    public abstract class Region : IParsable, INamed, IVisitable, IRoundTrippable
    {
        protected string _name;

        // The demographics. 
        protected Demographic _demographic;

        protected Info _regionInfo;
        protected World _world;

        // List of all sectors included in this region.
        protected List<SupplySector> _sectors = new List<SupplySector>();
        // List of resources of current region. 
        protected List<Resource> _resources = new List<Resource>();
        // The list of all GHG policies for the region.
        private List<GhgPolicy> _ghgPolicies = new List<GhgPolicy>();
        private List<PolicyPortfolioStandard> _policies = new List<PolicyPortfolioStandard>();
        private PeriodVector<GraphPrinter> _graphPrinters = new PeriodVector<GraphPrinter>();
        private PeriodVector<EnergyBalanceTable> _balanceTables = new PeriodVector<EnergyBalanceTable>();
        protected abstract bool ParseDerivedClassXml(XmlNode node);
        internal abstract void UpdateAllOutputContainers(int period);
        internal virtual void UpdateMarketplace(int period) { }
        internal virtual void UpdateSummary(List<string> primaryFuelList, int period, Marketplace marketplace) { }

        /// <summary>
        /// Get XML node name for static type references.
        /// </summary>
        /// <returns>XML node name</returns>
        public static string XmlNameStatic => "region";

        public string Name => _name;

        /// <summary>
        /// Parse a node of XML file to get the regional configuration. First get the region's name. Then
        /// parse all elements under the node, which includes Demographics Element, Resources Element,
        /// GHG policy and portfolio standard Elements. Other elements are handed to the derived class.
        /// </summary>
        /// <param name="rgnNode">node in xml document</param>
        public virtual void ParseXml(XmlNode rgnNode)
        {
            _name = XmlHelper.GetAttr<string>(rgnNode, "name");
            
            foreach (XmlNode node in rgnNode.ChildNodes)
            {
                if (node.Name == "#comment") 
                    continue;

                if (node.Name == Demographic.XmlNameStatic)
                {
                    // There should be only one demographic element. If not, later defined elements will
                    // overwrite earlier ones.
                    XmlHelper.ParseSingleNode(node, ref _demographic, "name");
                }
                else if (node.Name == GhgPolicy.XmlNameStatic)
                {    
                    // Each policy element is parsed into the list by its "name" attribute, so a
                    // region may hold several GHG policies.
                    XmlHelper.ParseContainerNode<GhgPolicy, GhgPolicy>(node, _ghgPolicies, "name");
                }
                else if (node.Name == PolicyPortfolioStandard.XmlNameStatic)
                {
                    XmlHelper.ParseContainerNode<PolicyPortfolioStandard, PolicyPortfolioStandard>(node, _policies, "name");
                }
                else if (Resource.IsOfType(node.Name))
                {
                    // The resource type is picked from the element name, so any element that
                    // Resource.IsOfType accepts lands here before the derived class sees it.
                    XmlHelper.ParseContainerNode(node, _resources, Resource.Create(node.Name), "name");
                }
                else if (ParseDerivedClassXml(node))
                {
                    // Derived class processed XML data
                    continue;
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, node.Name);
                }
            }
        }

        /// <summary>
        /// This function will finish the initialization of all child nodes by calling function
        /// completeInit(). 
        /// </summary>
        internal virtual void CompleteInit(World world)
        {
            // The world reference is kept for PrintRES, which reaches the scenario through it;
            // PrintRES needs CompleteInit to have run first.
            _world = world;
            
            foreach (GhgPolicy policy in _ghgPolicies)
            {
                // Policies are initialised before resources, in the order they were parsed; each
                // one registers against this region's name in the world marketplace.
                policy.CompleteInit(_name, world.Marketplace);
            }

            foreach (PolicyPortfolioStandard p in _policies)
            {
                p.CompleteInit(_name, world.Marketplace);
            }

            foreach (Resource resource in _resources)
            {
                // _regionInfo is passed as it stands; nothing in this class assigns it.
                resource.CompleteInit(_name, _regionInfo, world.Marketplace);
            }
        }

        /// <summary>
        /// Only portfolio standards need per-period setup here; GHG policies and sectors get none
        /// in this base class.
        /// </summary>
        internal virtual void InitCalc(int period)
        {
            foreach (PolicyPortfolioStandard currPolicy in _policies)
            {
                currPolicy.InitCalc(_name, period);
            }
        }

        internal virtual void PostCalc(int period)
        {
            // Sectors finish before resources, and resources before portfolio standards, for each
            // period.
            foreach (SupplySector sector in _sectors)
            {
                sector.PostCalc(period);
            }

            foreach (Resource currResource in _resources)
            {
                currResource.PostCalc(_name, period);
            }

            foreach (PolicyPortfolioStandard p in _policies)
            {
                p.PostCalc(_name, period);
            }
        }

        public virtual void Accept(IVisitor visitor, int period)
        {
            // The demographic is optional, but sectors and resources are always visited, in list
            // order, between the start and end calls.
            visitor.StartVisitRegion(this, period);

            if (_demographic != null)
                _demographic.Accept(visitor, period);
            
            foreach (var sector in _sectors)
                sector.Accept(visitor, period);

            foreach (var resource in _resources)
                resource.Accept(visitor, period);
            
            visitor.EndVisitRegion(this, period);
        }

        /// <summary>
        /// The base region has nothing to calibrate, so it always reports success.
        /// </summary>
        internal virtual bool IsAllCalibrated(int period, double calAccuracy, bool printWarnings)
        {
            return true;
        }

        internal EnergyBalanceTable CreateEnergyBalanceTable(int period)
        {
            // The table is stored per period, replacing any earlier table for the same period, and
            // is filled by visiting this region. Finish writes it to cal.log; the caller may save
            // it with SaveToCSV.
            EnergyBalanceTable balanceTable = new EnergyBalanceTable(_name, Logger.CalLog, true, true);
            _balanceTables[period] = balanceTable;
            Accept(balanceTable, period);
            balanceTable.Finish();
            return balanceTable;
        }

        /// <summary>
        /// A tax that does not apply to this region is ignored. Otherwise a clone replaces every
        /// policy of the same name, or is appended if none matches. Only the last replaced clone,
        /// or the appended one, is initialised against the marketplace.
        /// </summary>
        internal void SetTax(GhgPolicy tax, Marketplace marketplace)
        {
            if (!tax.IsApplicable(_name))
            {
                return;
            }

            GhgPolicy newTax = null;
            for (int i = 0; i < _ghgPolicies.Count; ++i)
            {
                if (_ghgPolicies[i].Name == tax.Name)
                {
                    // Clones keep the caller's policy object separate from the one this region
                    // changes.
                    _ghgPolicies[i] = newTax = tax.Clone();
                }
            }
            if (newTax == null)
            {
                newTax = tax.Clone();
                _ghgPolicies.Add(newTax);
            }
            newTax.CompleteInit(_name, marketplace);
        }

        public void PrintRES(string fileName, int period, bool condensed)
        {
            // The printer is rebuilt when none exists for the period or when its condensed flag
            // differs from the one requested. A printer that matches is reused, and fileName is
            // then ignored.
            if (_graphPrinters[period] == null || _graphPrinters[period].IsCondensed ^ condensed)
            {
                _graphPrinters[period] = new GraphPrinter(_name, fileName, condensed);
                // The whole scenario is visited, not just this region.
                _world.Scenario.Accept(_graphPrinters[period], period);
                _graphPrinters[period].Finish();
            }
        }

        internal Curve GetEmissionsQuantityCurve(string ghgName)
        {
            Modeltime modeltime = Modeltime.Instance;
            ExplicitPointSet pointSet = new ExplicitPointSet();
            GroupedEmissionsSummer visitor = new GroupedEmissionsSummer();
            EmissionsSummer summer = new EmissionsSummer(ghgName);
            visitor.AddEmissionsSummer(summer);
            // Each period is visited in turn, so the summer collects every period. The loop below
            // then reads one point per model period.
            for (int per = 0; per < modeltime.MaxPeriod; per++)
            {
                Accept(visitor, per);
            }
            
            for (int per = 0; per < modeltime.MaxPeriod; per++)
            {
                // Each point pairs a period's year with that period's summed emissions; per runs
                // from 0 to MaxPeriod - 1.
                XYDataPoint point = new XYDataPoint(modeltime.PeriodToYear(per), summer.GetEmissions(per));
                pointSet.AddPoint(point);
            }
            PointSetCurve curve = new PointSetCurve(pointSet);
            curve.Title = ghgName + " emissions curve";
            curve.XAxisLabel = "year";
            curve.YAxisLabel = "emissions quantity";
            return curve;
        }

        internal Curve GetEmissionsPriceCurve(string ghgName, Marketplace marketplace)
        {
            Modeltime modeltime = Modeltime.Instance;
            ExplicitPointSet pointSet = new ExplicitPointSet();
            for (int per = 0; per < modeltime.MaxPeriod; per++)
            {
                // The price of the named gas in this region's market for each period gives the
                // y-value.
                XYDataPoint point = new XYDataPoint(modeltime.PeriodToYear(per), marketplace.GetPrice(ghgName, _name, per, true));
                pointSet.AddPoint(point);
            }
            PointSetCurve curve = new PointSetCurve(pointSet);
            curve.Title = ghgName + " emissions tax curve";
            curve.XAxisLabel = "year";
            curve.YAxisLabel = "emissions tax";
            return curve;
        }

        /// <summary>
        /// The memberwise copy shares everything not rebuilt below, including _policies, _world
        /// and _regionInfo, with the original. Sectors, resources, GHG policies and the
        /// demographic are cloned, and the clone keeps its own graph printers and balance tables.
        /// </summary>
        internal virtual Region Clone()
        {
            Region copy = MemberwiseClone() as Region;
            copy._demographic = _demographic?.Clone();
            copy._sectors = new List<SupplySector>();
            foreach (SupplySector sector in _sectors)
            {
                copy._sectors.Add(sector.Clone() as SupplySector);
            }
            copy._resources = new List<Resource>();
            foreach (Resource resource in _resources)
            {
                copy._resources.Add(resource.Clone());
            }
            copy._ghgPolicies = new List<GhgPolicy>();
            foreach (GhgPolicy policy in _ghgPolicies)
            {
                copy._ghgPolicies.Add(policy.Clone());
            }
            copy._graphPrinters = _graphPrinters.Clone();
            copy._balanceTables = _balanceTables.Clone();
            return copy;
        }

        /// <summary>
        /// Get the name of this region.
        /// </summary>
        /// <returns> Name of this region.</returns>
        public override string ToString()
        {
            return $"{GetType().Name}: {_name}";
        }

        /// <summary>
        /// Get all supply sectors in this region. It provides an interface
        /// for other classes to retrieve data about a sector.
        /// </summary>
        /// <returns> A list filled with all sector instances in this region.</returns>
        public List<SupplySector> Sectors => _sectors;

        /// <summary>
        /// Get the list of resources in this region.
        /// </summary>
        /// <returns> The list of resources.</returns>
        public List<Resource> Resources => _resources;

        /// <summary>
        /// Compares the argument with each resource. If resource name is found, the function returns
        /// that resource.
        /// </summary>
        /// <param name="resourceName">resource name</param>
        /// <returns>The resource or null</returns>
        public Resource GetResource(string resourceName)
        {
            foreach (Resource currResource in _resources)
            {
                if (currResource.Name == resourceName)
                {
                    return currResource;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the argument with each sector. If sector name is found, the function returns
        /// that sector. Otherwise, it returns null.
        /// </summary>
        /// <param name="sectorName">sector name</param>
        /// <returns>The sector or null</returns>
        public Sector GetSector(string sectorName)
        {
            // Returns the first match in list order, so a duplicate name later in the list is
            // never found.
            foreach (Sector currSector in _sectors)
            {
                if (currSector.Name == sectorName)
                {
                    return currSector;
                }
            }
            return null;
        }

        /// <summary>
        /// This is a prefix match and is case-sensitive under the current culture. An empty prefix
        /// returns every sector.
        /// </summary>
        public List<Sector> GetSectorsStartsWith(string sectorName)
        {
            List<Sector> sectors = new List<Sector>();
            foreach (SupplySector currSector in _sectors)
            {
                if (currSector.Name.StartsWith(sectorName))
                {
                    sectors.Add(currSector);
                }
            }
            return sectors;
        }

        /// <summary>
        /// Get all demographic variables.
        /// </summary>
        /// <returns>The regional demographic container.</returns>
        public Demographic Demographic => _demographic;

        internal List<GhgPolicy> GhgPolicies => _ghgPolicies;

        internal List<PolicyPortfolioStandard> PortfolioStandardPolicies => _policies;

        internal bool HasghgPolicy => _ghgPolicies.Count > 0;

        internal bool HasPortfolioStandardPolicy => _policies.Count > 0;

        internal bool HasPolicy => HasghgPolicy || HasPortfolioStandardPolicy;
    }
}
