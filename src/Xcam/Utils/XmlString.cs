namespace Xcam.Utils
{
    /// <summary>
    /// The one exposed class containing xml strings
    /// </summary>
    public class XmlString
    {
        /// <summary>
        /// Tag and attribute names used when reading and writing the model's XML input. Changing a
        /// value makes existing input files stop matching.
        /// </summary>
        public const string World = "world";
        public const string ModelTime = "modeltime";
        public const string Region = "region";
        public const string RegionCGE = "regionCGE";
        /// <summary>
        /// This has the same value as Region, so both constants match the same node and cannot tell
        /// the two apart.
        /// </summary>
        public const string RegionXcam = "region";
        public const string Demographic = "demographics";
        public const string PopulationXcam = "populationMiniCAM";

        /// <summary>
        /// Meta-information node that is attached to an object in the input.
        /// </summary>
        public const string ObjectMetaInfo = "object-meta-info";

        public const string SupplySector = "supplysector";

		public const string AgSupplySector = "AgSupplySector";

		public const string ExportSector = "export-sector";

        public const string PowerSector = "powersector";

        public const string Subsector = "subsector";

        public const string TranSubsector = "tranSubsector";

        // This node is named "AgSupplySubsector" in the Xcam
        // but "subsector" in EPPA PlantBased.xml file.
        public const string AgSupplySubsector = "AgSupplySubsector";

        // There are two node types named "subsector".  This
        // one has an additional child node <subsector name="X">
        // so that it's a nested subsector
        public const string NestingSubsector = "nesting-subsector";

		/// <summary>
		/// The land allocator hierarchy: a root, nested nodes, and leaves. The carbon and unmanaged
		/// variants are separate leaf tag names.
		/// </summary>
		public const string LandAllocator = "LandAllocatorRoot";
		public const string LandNode = "LandNode";
		public const string LandLeaf = "LandLeaf";
		public const string CarbonLandLeaf = "CarbonLandLeaf";
		public const string UnmanagedLandLeaf = "UnmanagedLandLeaf";
		/// <summary>
		/// Land-use history and carbon calculation nodes found under land leaves.
		/// </summary>
		public const string LandUseHistory = "land-use-history";
		public const string LandCarbonDensity = "land-carbon-densities";
		public const string NoEmissCarbonCalc = "no-emiss-carbon-calc";
		public const string NodeCarbonCalc = "node-carbon-calc";

        /// <summary>
        /// Technology node types. A parser looks up the matching class by one of these names.
        /// </summary>
        public const string StubTechnologyContainer = "stub-technology";

        public const string DefaultTechnology = "technology";

        public const string IntermittentTechnology = "intermittent-technology";

        public const string TranTechnology = "tranTechnology";

		/// <summary>
		/// Must equal AgProductionTechnology.XmlNameStatic, which returns this constant.
		/// </summary>
		public const string AgProductionTechnology = "AgProductionTechnology";

		public const string PassThroughTechnology = "pass-through-technology";

		public const string UnmanagedLandTechnology = "UnmanagedLandTechnology";

		public const string ResourceReserveTechnology = "resource-reserve-technology";

        /// <summary>
        /// Node for the standard technical-change calculation.
        /// </summary>
        public const string StandardTechnicalChangeCalc = "tech-change";

        // RegionMiniCAM actually does look at these three for
        // determining the interpolation rule.  Don't even remove it.
        public const string InterpolationRule = "interpolation-rule";
        /// <summary>
        /// Value of the interpolation-function node. Each of the following three constants picks
        /// one interpolation shape.
        /// </summary>
        public const string InterpolationFunction = "interpolation-function";
        public const string LinearInterpolationFunction = "linear";
        public const string FixedInterpolationFunction = "fixed";
        public const string SCurveInterpolationFunction = "s-curve";

        // If you add/remove any nodes here, also update XmlGenerator.cs
        public const string ProfitShutdownDecider = "profit-shutdown-decider";
        /// <summary>
        /// Shutdown decider variants that are kept in step with the XML generator.
        /// </summary>
        public const string PhasedShutdownDecider = "phased-shutdown-decider";
        public const string SCurveShutdownDecider = "s-curve-shutdown-decider";
        public const string LinearShutdownDecider = "linear-shutdown-decider";

        // If you add/remove any nodes here, also update XmlGenerator.cs
        public const string WindBackupCalculator = "wind-backup-calculator";
        /// <summary>
        /// Backup calculator variants for intermittent technologies.
        /// </summary>
        public const string CapacityLimitBackupCalculator = "capacity-limit-backup-calculator";
        public const string CSPBackupCalculator = "CSP-backup-calculator";

		// GHG information
		public const string CO2Emission = "CO2";
		/// <summary>
		/// Names of emission types. CO2 is matched separately from the other gases.
		/// </summary>
		public const string NonCO2Emission = "Non-CO2";

		/// <summary>
		/// Emission driver and control nodes.
		/// </summary>
		public const string InputDriver = "input-driver";
		public const string OutputDriver = "output-driver";
		public const string InputOutputDriver = "input-output-driver";
		public const string MACControl = "mac-control";
		public const string GDPControl = "gdp-control";

        // If you add/remove any nodes here, also update XmlGenerator.cs
		public const string GhgMAC = "MAC";
		public const string PowerPlantCaptureComponent = "power-plant-capture-component";
		public const string StandardCaptureComponent = "standard-capture-component";
		public const string NonEnergyUseCaptureComponent = "non-energy-use-capture-component";

		// type of inputs
        public const string EnergyInput = "minicam-energy-input";
		/// <summary>
		/// Input node types that are read under a technology's nested inputs.
		/// </summary>
		public const string NonEnergyInput = "minicam-non-energy-input";
		public const string RenewableInput = "renewable-input";
        public const string InputCapital = "input-capital";
        public const string InputOMFixed = "input-OM-fixed";
        public const string InputOMVar = "input-OM-var";
        public const string InputSubsidy = "input-subsidy";
        public const string InputTax = "input-tax";

        // values needed from nation
        public const string GDP = "GDP";

        // values needed from inputs - from technology container

		public const string Efficiency = "efficiency";
		/// <summary>
		/// The tag for intensity is "coefficient", so the constant's name and the tag text are
		/// different.
		/// </summary>
		public const string Intensity = "coefficient";

        // values needed from technology - from across technologies

		public const string CalDataOutput = "CalDataOutput";
		/// <summary>
		/// CalDataOutput holds calibrated output. AgProductionTechnology reads its CalOutput to
		/// derive the yield.
		/// </summary>
		public const string Grade = "grade";

		public const string EnergyFinalDemand = "energy-final-demand";
		public const string FinalEnergyConsumer = "final-energy-consumer";

		public const string GhgPolicy = "ghgpolicy";

        public const string GlobalTechnologyDatabase = "global-technology-database";

        public const string MagiccModel = "MagiccModel";

        public const string OutputMetaData = "output-meta-data";

        public const string SolutionInfoParamParser = "solution-info-param-parser";

        // If you add/remove any nodes here, also update XmlGenerator.cs
        public const string SatiationDemandFunction = "satiation-demand-function";
        /// <summary>
        /// Resource and policy node types that are kept in step with the XML generator.
        /// </summary>
        public const string PolicyPortfolioStandard = "policy-portfolio-standard";
        public const string DepletingFixedResource = "depleting-fixed-resource";
        public const string RenewableResource = "renewresource";
        public const string UnlimitedResource = "unlimited-resource";
        public const string SubResource = "subresource";
        public const string RenewableSubResource = "sub-renewable-resource";
        public const string SmoothRenewableSubResource = "smooth-renewable-subresource";

        // If you add/remove any nodes here, also update XmlGenerator.cs
        public const string BisectionNRSolver = "BisectionNRSolver";
        /// <summary>
        /// Solver names and solver component names that are kept in step with the XML generator.
        /// </summary>
        public const string BisectPolicyNRSolver = "BisectPolicyNRSolver";
        public const string UserConfigurableSolver = "user-configurable-solver";
        public const string LogNewtonRaphson = "log-newton-raphson-solver-component";
        public const string LogNewtonRaphsonSaveDeriv = "log-newton-raphson-save-deriv-solver-component";
        public const string LogNRbt = "log-newton-raphson-backtracking-solver-component";
        public const string BisectAll = "bisect-all-solver-component";
        public const string BisectOne = "bisect-one-solver-component";
        public const string BisectPolicy = "bisect-policy-solver-component";
        public const string LogBroyden = "broyden-solver-component";

        // If you add/remove any nodes here, also update XmlGenerator.cs
        public const string AllSolutionInfoFilter = "all-solution-info-filter";
        /// <summary>
        /// Solution-info filter names, which can be combined through the and, or and not filters.
        /// </summary>
        public const string AndSolutionInfoFilter = "and-solution-info-filter";
        public const string OrSolutionInfoFilter = "or-solution-info-filter";
        public const string NotSolutionInfoFilter = "not-solution-info-filter";
        public const string SolvableSolutionInfoFilter = "solvable-solution-info-filter";
        public const string SolvableNRSolutionInfoFilter = "solvable-nr-solution-info-filter";
        public const string UnsolvedSolutionInfoFilter = "unsolved-solution-info-filter";
        public const string MarketNameSolutionInfoFilter = "market-name-solution-info-filter";
        public const string MarketTypeSolutionInfoFilter = "market-type-solution-info-filter";
        public const string PriceLessThanSolutionInfoFilter = "price-less-than-solution-info-filter";
        public const string PriceGreaterThanSolutionInfoFilter = "price-greater-than-solution-info-filter";
        public const string HasMarketFlagSolutionInfoFilter = "has-market-flag-solution-info-filter";

        // If you add/remove any nodes here, also update XmlGenerator.cs
        public const string SecondaryOutput = "secondary-output"; // Used for some but not all technologies.
        /// <summary>
        /// Output node types, kept in step with the XML generator.
        /// </summary>
        public const string RESSecondaryOutput = "res-secondary-output"; // Used for all technologies.
        public const string InternalGains = "internal-gains";
        public const string ResidueBiomassOutput = "residue-biomass-production";

        // If you add/remove any nodes here, also update XmlGenerator.cs
        public const string XcamConsumer = "gcam-consumer"; // Renamed from "consumer" to "gcam-consumer" to allow for removal of subregional consumers, namely "investConsumer" and "tradeConsumer". Also "supplysector" is currently used for government expenditures (treated as a subregional/national consumer).
        public const string GovtConsumer = "govtConsumer"; // Not used in {EPPAPB.xml + MAC.xml}
        public const string HouseholdConsumer = "consumer"; // Not used in {EPPAPB.xml + MAC.xml}
        public const string InvestConsumer = "investConsumer"; // Not used in {EPPAPB.xml + MAC.xml}
        public const string TradeConsumer = "tradeConsumer"; // Not used in {EPPAPB.xml + MAC.xml}

        // If you add/remove any nodes here, also update XmlGenerator.cs
        public const string NodeInput = "nodeInput"; // renamed from "nesting-subsector" to avoid confusion with the "subsector" node type.
        /// <summary>
        /// Nested input node types for the hierarchical buildings model.
        /// </summary>
        public const string BuildingNodeInput = "building-node-input"; // The root node of a "tech tree" in hierarchical buildings model.
        public const string BuildingServiceInput = "building-service-input"; // Not used in EPPA PB or MAC.
        public const string ThermalBuildingServiceInput = "thermal-building-service-input"; // Not used in EPPA PB or MAC.

        /// <summary>
        /// Scenario and moreSectorInfo are read at global scope, not under a region.
        /// </summary>
        public const string Scenario = "scenario"; // GLOBAL because it contains so many other nodes.
        public const string MoreSectorInfo = "moreSectorInfo"; // GLOBAL because now in xml_shared_containers.xml

        /// <summary>
        /// Records the model version in the input and output files.
        /// </summary>
        public const string ModelVersion = "model-version";
    }
}
