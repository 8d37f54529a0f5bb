/*
 * Gives every visit hook an empty virtual body, so a concrete visitor overrides only the Start and
 * End hooks for the model objects it handles and inherits no-ops for the rest. Each hook receives
 * the visited object and a period index. The calibration visitors in this document override the
 * resource, sub-resource, sector and subsector hooks. Overrides that carry state from a Start hook
 * to its matching End hook depend on the caller pairing those calls around the object's children.
 */
using Xcam.Consumers;
using Xcam.Containers;
using Xcam.CarbonModels;
using Xcam.Climates;
using Xcam.Demographics;
using Xcam.Emissions;
using Xcam.Functions;
using Xcam.LandAllocators;
using Xcam.Markets;
using Xcam.Resources;
using Xcam.Sectors;
using Xcam.Technologies;

namespace Xcam.Utils
{
	/// <summary>
	/// Not abstract, so it can be instantiated as a visitor that does nothing at all.
	/// </summary>
	public class DefaultVisitor : IVisitor
	{
		/// <summary>
		/// The only hook with no visited object and no period parameter.
		/// </summary>
		public virtual void Finish ()
		{
		}

		// Start and End for Visitor items

		// =============================================================
		//  ModelRun & Region
		// =============================================================
		public virtual void StartVisitScenario (Xcam.Containers.ScenarioBase scenario, int period)
		{
		}

		/// <summary>
		/// End hooks are empty as well, so overriding a Start hook needs no matching End override
		/// unless the Start hook leaves state to clear.
		/// </summary>
		public virtual void EndVisitScenario (Xcam.Containers.ScenarioBase scenario, int period)
		{
		}

		public virtual void StartVisitWorld (Xcam.Containers.World aWorld, int period)
		{
		}

		public virtual void EndVisitWorld (Xcam.Containers.World aWorld, int period)
		{
		}

		/// <summary>
		/// The general region hook and the two type-specific region hooks are separate virtuals, so
		/// an override of one has no effect on calls made to the others.
		/// </summary>
		public virtual void StartVisitRegion (Xcam.Containers.Region aRegion, int period)
		{
		}

		public virtual void EndVisitRegion (Xcam.Containers.Region aRegion, int period)
		{
		}

		public virtual void StartVisitRegionMiniCAM (Xcam.Containers.RegionXcam aRegion, int period)
		{
		}

		public virtual void EndVisitRegionMiniCAM (Xcam.Containers.RegionXcam aRegion, int period)
		{
		}

		public virtual void StartVisitRegionCGE (Xcam.Containers.RegionCGE aRegionCGE, int period)
		{
		}

		public virtual void EndVisitRegionCGE (Xcam.Containers.RegionCGE aRegionCGE, int period)
		{
		}

		// =============================================================
		//  Demographics
		public virtual void StartVisitDemographic (Xcam.Demographics.Demographic aDemographic, int period)
		{
		}

		public virtual void EndVisitDemographic (Xcam.Demographics.Demographic aDemographic, int period)
		{
		}

		/// <summary>
		/// The two population hook pairs are likewise independent virtuals, and overriding one pair
		/// does not cover calls made to the other.
		/// </summary>
		public virtual void StartVisitPopulation (Xcam.Demographics.Population aPopulation, int period)
		{
		}

		public virtual void EndVisitPopulation (Xcam.Demographics.Population aPopulation, int period)
		{
		}

		public virtual void StartVisitPopulationMiniCAM (Xcam.Demographics.PopulationXcam aPopulation, int period)
		{
		}

		public virtual void EndVisitPopulationMiniCAM (Xcam.Demographics.PopulationXcam aPopulation, int period)
		{
		}

		// =============================================================
		//  Resource

		// Resources
		public virtual void StartVisitResource (Xcam.Resources.Resource aResource, int period)
		{
		}

		/// <summary>
		/// CalibrateResourceVisitor overrides this to clear its current resource name, pairing it
		/// with the Start hook above that records the name.
		/// </summary>
		public virtual void EndVisitResource (Xcam.Resources.Resource aResource, int period)
		{
		}

		// Sub Resources
		public virtual void StartVisitSubResource (Xcam.Resources.SubResource aSubResource, int period)
		{
		}

		/// <summary>
		/// CalibrateResourceVisitor overrides only the Start hook of this pair, where it sets the
		/// price adder of a depletable sub-resource.
		/// </summary>
		public virtual void EndVisitSubResource (Xcam.Resources.SubResource aSubResource, int period)
		{
		}

		// Sub Renewable
		public virtual void StartVisitSubRenewableResource (Xcam.Resources.SubRenewableResource aSubResource, int period)
		{
		}

		/// <summary>
		/// Likewise only the renewable Start hook is overridden by CalibrateResourceVisitor, which
		/// targets annual rather than cumulative production there.
		/// </summary>
		public virtual void EndVisitSubRenewableResource (Xcam.Resources.SubRenewableResource aSubResource, int period)
		{
		}

		// Reserve
		public virtual void StartVisitReserveSubResource (Xcam.Resources.ReserveSubResource reserveSubResource, int period)
		{
		}

		/// <summary>
		/// CalibrateResourceVisitor overrides the Start hook of this pair with an empty body, so
		/// both hooks do nothing for reserves.
		/// </summary>
		public virtual void EndVisitReserveSubResource (Xcam.Resources.ReserveSubResource reserveSubResource, int period)
		{
		}

		// Grade
		public virtual void StartVisitGrade (Xcam.Resources.Grade aGrade, int period)
		{
		}

		public virtual void EndVisitGrade (Xcam.Resources.Grade aGrade, int period)
		{
		}

		// =============================================================
		//  Demand Sectors
		public virtual void StartVisitSector (Xcam.Sectors.Sector aSector, int period)
		{
		}

		/// <summary>
		/// CalibrateShareWeightVisitor overrides this to calibrate subsector share weights and
		/// clear the sector name and unit recorded in its Start hook.
		/// </summary>
		public virtual void EndVisitSector (Xcam.Sectors.Sector aSector, int period)
		{
		}

		public virtual void StartVisitFinalDemand (Xcam.Sectors.FinalDemand aFinalDemand, int period)
		{
		}

		public virtual void EndVisitFinalDemand (Xcam.Sectors.FinalDemand aFinalDemand, int period)
		{
		}

		public virtual void StartVisitEnergyFinalDemand (EnergyFinalDemand aEnergyFinalDemand, int period)
		{
		}

		public virtual void EndVisitEnergyFinalDemand (EnergyFinalDemand aEnergyFinalDemand, int period)
		{
		}

		// Subsectors
		public virtual void StartVisitSubsector (Xcam.Sectors.Subsector aSubsector, int aPeriod)
		{
		}

		/// <summary>
		/// CalibrateShareWeightVisitor overrides this only to clear its current subsector, since
		/// its Start hook has already calibrated the technology weights.
		/// </summary>
		public virtual void EndVisitSubsector (Xcam.Sectors.Subsector aSubsector, int aPeriod)
		{
		}

		public virtual void StartVisitNestingSubsector (Xcam.Sectors.NestingSubsector aSubsector, int aPeriod)
		{
		}

		/// <summary>
		/// CalibrateShareWeightVisitor overrides this to calibrate the nested subsectors' weights,
		/// but leaves the matching Start hook at this default.
		/// </summary>
		public virtual void EndVisitNestingSubsector (Xcam.Sectors.NestingSubsector aSubsector, int aPeriod)
		{
		}

		/// <summary>
		/// Independent of the plain subsector hooks, so an override of those has no effect on calls
		/// made to these transport subsector hooks.
		/// </summary>
		public virtual void StartVisitTranSubsector (Xcam.Sectors.TranSubsector aSubsector, int aPeriod)
		{
		}

		public virtual void EndVisitTranSubsector (Xcam.Sectors.TranSubsector aSubsector, int aPeriod)
		{
		}

		// Technology
		public virtual void StartVisitTechnology (Technology aTechnology, int period)
		{
		}

		public virtual void EndVisitTechnology (Technology aTechnology, int period)
		{
		}

		public virtual void StartVisitAgProductionTechnology (AgProductionTechnology technology, int period)
		{
		}

		public virtual void EndVisitAgProductionTechnology (AgProductionTechnology technology, int period)
		{
		}

		// BaseTechnology
		public virtual void StartVisitBaseTechnology (BaseTechnology aBaseTechnology, int period)
		{
		}

		/// <summary>
		/// CalibrateShareWeightVisitor leaves both base technology hooks at their defaults and
		/// computes technology costs in its subsector hook instead.
		/// </summary>
		public virtual void EndVisitBaseTechnology (BaseTechnology aBaseTechnology, int period)
		{
		}

		// =============================================================
		//  Agents
		public virtual void StartVisitConsumer (Xcam.Consumers.Consumer consumer, int period)
		{
		}

		public virtual void EndVisitConsumer (Xcam.Consumers.Consumer consumer, int period)
		{
		}

		// =============================================================
		//  System Accounting and Results.
		public virtual void StartVisitNationalAccount (NationalAccount nationalAccount, int period)
		{
		}

		public virtual void EndVisitNationalAccount (NationalAccount nationalAccount, int period)
		{
		}

		// =============================================================
		//  Geophysical Outputs
		public virtual void StartVisitInput (IInput aInput, int period)
		{
		}

		public virtual void EndVisitInput (IInput aInput, int period)
		{
		}

		public virtual void StartVisitExpenditure (Expenditure expenditure, int period)
		{
		}

		public virtual void EndVisitExpenditure (Expenditure expenditure, int period)
		{
		}

		public virtual void StartVisitMiniCAMInput (XcamInput input, int period)
		{
		}

		public virtual void EndVisitMiniCAMInput (XcamInput input, int period)
		{
		}

		public virtual void StartVisitOutput (IOutput output, int period)
		{
		}

		public virtual void EndVisitOutput (IOutput output, int period)
		{
		}

		public virtual void StartVisitGHG (Emission ghg, int period)
		{
		}

		public virtual void EndVisitGHG (Emission ghg, int period)
		{
		}

		/// <summary>
		/// The calibration visitors do not use these hooks to read prices; they take a Marketplace
		/// through their constructors.
		/// </summary>
		public virtual void StartVisitMarketplace (Marketplace marketplace, int period)
		{
		}

		public virtual void EndVisitMarketplace (Marketplace marketplace, int period)
		{
		}

		public virtual void StartVisitMarket (Market market, int period)
		{
		}

		public virtual void EndVisitMarket (Market market, int period)
		{
		}

		// =============================================================
		//  GDP visitors
		public virtual void StartVisitGDP (Xcam.Containers.GDP gdp, int period)
		{
		}

		/// <summary>
		/// CalibrateShareWeightVisitor likewise receives its GDP object through its constructor
		/// rather than through these hooks.
		/// </summary>
		public virtual void EndVisitGDP (Xcam.Containers.GDP gdp, int period)
		{
		}

		// =============================================================
		//  Land Use
		public virtual void StartVisitLandNode (Xcam.LandAllocators.LandNode landNode, int period)
		{
		}

		public virtual void EndVisitLandNode (Xcam.LandAllocators.LandNode landNode, int period)
		{
		}

		public virtual void StartVisitLandLeaf (Xcam.LandAllocators.LandLeaf landLeaf, int period)
		{
		}

		public virtual void EndVisitLandLeaf (Xcam.LandAllocators.LandLeaf landLeaf, int period)
		{
		}

		// =============================================================
		//  Carbon
		public virtual void StartVisitCarbonCalc (Xcam.CarbonModels.ICarbonCalc carbonCalc, int period)
		{
		}

		public virtual void EndVisitCarbonCalc (Xcam.CarbonModels.ICarbonCalc carbonCalc, int period)
		{
		}

		// =============================================================
		//  Climate
		public virtual void StartVisitClimateModel (Xcam.Climates.IClimateModel climateModel, int period)
		{
		}

		public virtual void EndVisitClimateModel (Xcam.Climates.IClimateModel climateModel, int period)
		{
		}

		public virtual void StartVisitNodeInput (Xcam.Functions.NodeInput nodeInput, int period)
		{
		}

		public virtual void EndVisitNodeInput (Xcam.Functions.NodeInput nodeInput, int period)
		{
		}

		// =============================================================
		//  Geophysical Outputs
		public virtual void StartVisitGCAMConsumer (Xcam.Consumers.XcamConsumer consumer, int period)
		{
		}

		public virtual void EndVisitGCAMConsumer (Xcam.Consumers.XcamConsumer consumer, int period)
		{
		}

		public virtual void StartVisitBuildingNodeInput (BuildingNodeInput buildingNodeInput, int period)
		{
		}

		public virtual void EndVisitBuildingNodeInput (BuildingNodeInput buildingNodeInput, int period)
		{
		}

		public virtual void StartVisitBuildingServiceInput (BuildingServiceInput buildingServiceInput, int aPeriod)
		{
		}

		public virtual void EndVisitBuildingServiceInput (BuildingServiceInput buildingServiceInput, int aPeriod)
		{
		}

		/// <summary>
		/// Separate from the Technology hooks above, so an override of those does not receive calls
		/// made to these.
		/// </summary>
		public virtual void StartVisitTranTechnology (TranTechnology tranTechnology, int period)
		{
		}

		public virtual void EndVisitTranTechnology (TranTechnology tranTechnology, int period)
		{
		}

		// =============================================================
		//  Carbon
		public virtual void StartVisitNoEmissCarbonCalc (Xcam.CarbonModels.NoEmissCarbonCalc noEmissCarbonCalc, int period)
		{
		}

		public virtual void EndVisitNoEmissCarbonCalc (Xcam.CarbonModels.NoEmissCarbonCalc noEmissCarbonCalc, int period)
		{
		}
	}
}
