/*
 * Declares the callbacks for walking the model's object tree: a Start and End pair for each kind
 * of object, plus Finish. The visited objects drive the walk, not the visitor.
 * ResidueBiomassOutput's Accept, for example, has no children, so it calls StartVisitOutput and
 * then EndVisitOutput with the period it was given. Every member returns void, so a visitor keeps
 * what it gathers in its own fields. The nesting of Start and End calls tells it how deep in the
 * tree it is.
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
    /// A visitor of the model's object tree: each visitable object calls the Start and End members
    /// for its kind around visiting its children. DefaultVisitor implements every member as a no-op.
    /// </summary>
    public interface IVisitor
    {
        /// <summary>
        /// Unlike the pairs, Finish gets no object and no period. Anything it reports must already
        /// be stored in the visitor's fields by the Start and End calls made before it.
        /// </summary>
        void Finish();
        /// <summary>
        /// Each Start member has an End member with the same parameter types. An object calls End
        /// only after its children, so state a visitor pushes in a Start member can be popped in
        /// the matching End.
        /// </summary>
        void StartVisitScenario(Xcam.Containers.ScenarioBase scenario, int period);
        void EndVisitScenario(Xcam.Containers.ScenarioBase scenario, int period);
        void StartVisitWorld(Xcam.Containers.World aWorld, int period);
        void EndVisitWorld(Xcam.Containers.World aWorld, int period);
        void StartVisitRegion(Xcam.Containers.Region aRegion, int period);
        void EndVisitRegion(Xcam.Containers.Region aRegion, int period);
        /// <summary>
        /// The member name and the parameter type differ here, with RegionXcam as the type. The
        /// PopulationMiniCAM, MiniCAMInput and GCAMConsumer pairs likewise take PopulationXcam,
        /// XcamInput and XcamConsumer, and an implementation must declare those parameter types
        /// exactly.
        /// </summary>
        void StartVisitRegionMiniCAM(Xcam.Containers.RegionXcam aRegion, int period);
        void EndVisitRegionMiniCAM(Xcam.Containers.RegionXcam aRegion, int period);
        void StartVisitRegionCGE(Xcam.Containers.RegionCGE aRegionCGE, int period);
        void EndVisitRegionCGE(Xcam.Containers.RegionCGE aRegionCGE, int period);
        void StartVisitDemographic(Xcam.Demographics.Demographic aDemographic, int period);
        void EndVisitDemographic(Xcam.Demographics.Demographic aDemographic, int period);
        void StartVisitPopulation(Xcam.Demographics.Population aPopulation, int period);
        void EndVisitPopulation(Xcam.Demographics.Population aPopulation, int period);
        void StartVisitPopulationMiniCAM(Xcam.Demographics.PopulationXcam aPopulation, int period);
        void EndVisitPopulationMiniCAM(Xcam.Demographics.PopulationXcam aPopulation, int period);
        /// <summary>
        /// Resources get separate pairs for Resource, SubResource, SubRenewableResource,
        /// ReserveSubResource and Grade. Which pair an object calls is set by its own Accept, so a
        /// visitor that wants every subresource has three pairs to look at.
        /// </summary>
        void StartVisitResource(Xcam.Resources.Resource aResource, int period);
        void EndVisitResource(Xcam.Resources.Resource aResource, int period);
        void StartVisitSubResource(Xcam.Resources.SubResource aSubResource, int period);
        void EndVisitSubResource(Xcam.Resources.SubResource aSubResource, int period);
        void StartVisitSubRenewableResource(Xcam.Resources.SubRenewableResource aSubResource, int period);
        void EndVisitSubRenewableResource(Xcam.Resources.SubRenewableResource aSubResource, int period);
        void StartVisitReserveSubResource(Xcam.Resources.ReserveSubResource reserveSubResource, int period);
        void EndVisitReserveSubResource(Xcam.Resources.ReserveSubResource reserveSubResource, int period);
        void StartVisitGrade(Xcam.Resources.Grade aGrade, int period);
        void EndVisitGrade(Xcam.Resources.Grade aGrade, int period);
        void StartVisitSector(Xcam.Sectors.Sector aSector, int period);
        void EndVisitSector(Xcam.Sectors.Sector aSector, int period);
        void StartVisitFinalDemand(Xcam.Sectors.FinalDemand aFinalDemand, int period);
        void EndVisitFinalDemand(Xcam.Sectors.FinalDemand aFinalDemand, int period);
        void StartVisitEnergyFinalDemand(EnergyFinalDemand aEnergyFinalDemand, int period);
        void EndVisitEnergyFinalDemand(EnergyFinalDemand aEnergyFinalDemand, int period);
        void StartVisitSubsector(Xcam.Sectors.Subsector aSubsector, int aPeriod);
        void EndVisitSubsector(Xcam.Sectors.Subsector aSubsector, int aPeriod);
        void StartVisitNestingSubsector(Xcam.Sectors.NestingSubsector aSubsector, int aPeriod);
        void EndVisitNestingSubsector(Xcam.Sectors.NestingSubsector aSubsector, int aPeriod);
        void StartVisitTranSubsector(Xcam.Sectors.TranSubsector aSubsector, int aPeriod);
        void EndVisitTranSubsector(Xcam.Sectors.TranSubsector aSubsector, int aPeriod);
        /// <summary>
        /// Technologies have more than one pair. An object's Accept passes itself under one
        /// declared type, so a visitor should not assume that a TranTechnology or an
        /// AgProductionTechnology also arrives through StartVisitTechnology.
        /// </summary>
        void StartVisitTechnology(Technology aTechnology, int period);
        void EndVisitTechnology(Technology aTechnology, int period);
        void StartVisitAgProductionTechnology(AgProductionTechnology technology, int period);
        void EndVisitAgProductionTechnology(AgProductionTechnology technology, int period);
        void StartVisitBaseTechnology(BaseTechnology aBaseTechnology, int period);
        void EndVisitBaseTechnology(BaseTechnology aBaseTechnology, int period);
        void StartVisitConsumer(Xcam.Consumers.Consumer consumer, int period);
        void EndVisitConsumer(Xcam.Consumers.Consumer consumer, int period);
        void StartVisitNationalAccount(NationalAccount nationalAccount, int period);
        void EndVisitNationalAccount(NationalAccount nationalAccount, int period);
        /// <summary>
        /// Inputs likewise have pairs for IInput, XcamInput, NodeInput, BuildingNodeInput and
        /// BuildingServiceInput. A visitor that cares about one kind fills in that pair and leaves
        /// the others empty, which is what DefaultVisitor's versions are.
        /// </summary>
        void StartVisitInput(IInput aInput, int period);
        void EndVisitInput(IInput aInput, int period);
        void StartVisitExpenditure(Expenditure expenditure, int period);
        void EndVisitExpenditure(Expenditure expenditure, int period);
        void StartVisitMiniCAMInput(XcamInput input, int period);
        void EndVisitMiniCAMInput(XcamInput input, int period);
        /// <summary>
        /// Outputs arrive typed as IOutput, the way ResidueBiomassOutput passes itself. A visitor
        /// that needs the concrete output class or its data has to test the type.
        /// </summary>
        void StartVisitOutput(IOutput output, int period);
        void EndVisitOutput(IOutput output, int period);
        void StartVisitGHG(Emission ghg, int period);
        void EndVisitGHG(Emission ghg, int period);
        void StartVisitMarketplace(Marketplace marketplace, int period);
        void EndVisitMarketplace(Marketplace marketplace, int period);
        void StartVisitMarket(Market market, int period);
        void EndVisitMarket(Market market, int period);
        void StartVisitGDP(Xcam.Containers.GDP gdp, int period);
        void EndVisitGDP(Xcam.Containers.GDP gdp, int period);
        void StartVisitLandNode(Xcam.LandAllocators.LandNode landNode, int period);
        void EndVisitLandNode(Xcam.LandAllocators.LandNode landNode, int period);
        void StartVisitLandLeaf(Xcam.LandAllocators.LandLeaf landLeaf, int period);
        void EndVisitLandLeaf(Xcam.LandAllocators.LandLeaf landLeaf, int period);
        void StartVisitCarbonCalc(Xcam.CarbonModels.ICarbonCalc carbonCalc, int period);
        void EndVisitCarbonCalc(Xcam.CarbonModels.ICarbonCalc carbonCalc, int period);
        void StartVisitClimateModel(Xcam.Climates.IClimateModel climateModel, int period);
        void EndVisitClimateModel(Xcam.Climates.IClimateModel climateModel, int period);
        void StartVisitNodeInput(Xcam.Functions.NodeInput nodeInput, int period);
        void EndVisitNodeInput(Xcam.Functions.NodeInput nodeInput, int period);
        void StartVisitGCAMConsumer(Xcam.Consumers.XcamConsumer consumer, int period);
        void EndVisitGCAMConsumer(Xcam.Consumers.XcamConsumer consumer, int period);
        void StartVisitBuildingNodeInput(BuildingNodeInput buildingNodeInput, int period);
        void EndVisitBuildingNodeInput(BuildingNodeInput buildingNodeInput, int period);
        void StartVisitBuildingServiceInput(BuildingServiceInput buildingServiceInput, int aPeriod);
        void EndVisitBuildingServiceInput(BuildingServiceInput buildingServiceInput, int aPeriod);
        void StartVisitTranTechnology(TranTechnology tranTechnology, int period);
        void EndVisitTranTechnology(TranTechnology tranTechnology, int period);
        /// <summary>
        /// A new pair added to this interface must be implemented by every class that implements
        /// IVisitor directly, DefaultVisitor among them, or the code will not compile.
        /// </summary>
        void StartVisitNoEmissCarbonCalc(Xcam.CarbonModels.NoEmissCarbonCalc noEmissCarbonCalc, int period);
        void EndVisitNoEmissCarbonCalc(Xcam.CarbonModels.NoEmissCarbonCalc noEmissCarbonCalc, int period);
    }
}
