namespace Xcam.Functions;

using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Sectors;
using Xcam.Utils;

internal class BuildingFunction : ProductionFunction
{
    // The building demand model has been derived from the SatiationDemandfunction to comply 
    // with the dynamic equilibrium approach implemented by the consumer members function
    // the building service is a special consumer item and hence will have
    // the functioning of a consumer item, NOT a demand sector
	public override double CalcDemand(
        List<IInput> inputs, double consumption, string regionName,
        string sectorName, double shutdownCoef, double subsecShare,
        double techShare, int period, double capitalStock = 0,
        double alphaZero = 0, double sigma = 0, double IBT = 0,
        IInput parentInput = null )
	{
        double totalDemand = 0;
        Modeltime modeltime = Modeltime.Instance;

        // Loop through all inputs
        foreach( var input in inputs )
        {
            // Cast input to BuildingNodeInput type
            var buildingInput = input as BuildingNodeInput;
            
            // Calculate price ratio of current period to base period
            double priceRatio = ( period <= modeltime.FinalCalibrationPeriod )
                ? 1
                : buildingInput.GetPricePaid( regionName, period )
                / buildingInput.GetPricePaid( regionName, modeltime.FinalCalibrationPeriod );
                        
            // Apply demand threshold to price ratio
            double boundedPriceRatio = System.Math.Max( priceRatio, SectorUtil.DemandPriceThreshold );
            
            // Calculate price factor based on elasticity
            double priceFactor = System.Math.Pow( boundedPriceRatio, buildingInput.GetPriceElasticity( period ) );
            
            // Calculate demand per person
            double demandPerPerson = buildingInput.SatiationDemandFunction.CalcDemand( 
                buildingInput.SubregionalIncome * priceFactor );
            
            // Adjust for negative prices if needed
            if( priceRatio < boundedPriceRatio && buildingInput.GetPriceElasticity( period ) != 0 )
            {
                demandPerPerson = SectorUtil.AdjustDemandForNegativePrice( demandPerPerson, priceRatio );
            }
            
            // Calculate total demand
            double currentDemand = demandPerPerson * buildingInput.SubregionalPopulation;
            
            // Set physical demand and add to total
            input.SetPhysicalDemand( currentDemand, 0, 0, regionName, period );
            totalDemand += currentDemand;
        }
        
        return totalDemand;
    }

    public override double CalcLevelizedCost(
        List<IInput> inputs, string regionName, string sectorName,
        int period, double alphaZero, double sigma, IInput parentInput )
    {
        double cost = 0;
        foreach( var input in inputs )
        {
            cost += input.GetPricePaid( regionName, period );
        }
        return cost;
    }

    /// <summary>
    /// Calibrates each child input's satiation impedance from the demand already stored, and
    /// always returns a coefficient of 1.
    /// </summary>
    public override double CalcCoefficient(
        List<IInput> inputs, int consumption, string regionName,
        string sectorName, int period, double sigma = 0,
        double TBT = 0, double capitalStock = 0, IInput parentInput = null )
    {
        // Index 0 is the parent node, which NodeInput.CalcCoefficient puts first; only its
        // children are calibrated.
        for( int i = 1; i < inputs.Count; i++ )
        {
            var input = inputs[ i ] as BuildingNodeInput;
            // A subregional population of zero makes this demand per person infinite or NaN.
            double demandPerPerson = input.GetPhysicalDemand( period ) / input.SubregionalPopulation;

            // calibrate the satiation impedance based on demand levels of the previous year
            input.SatiationDemandFunction.CalibrateSatiationImpedance(
                demandPerPerson, input.SubregionalIncome, period );
        }

        return 1;
    }
}
