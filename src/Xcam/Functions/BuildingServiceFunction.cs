/*
 * Turns a building node's floor space into demand for each of its services. Demand per unit area
 * for a service is its coefficient times its thermal load times a service density. The density
 * comes from the service's satiation function, evaluated at income divided by the service price.
 * CalcCoefficient calibrates each service so this product equals its base service per area.
 * CalcDemand multiplies the product by building size and pushes the result to each service, and
 * CalcLevelizedCost sums density times price. Every method casts the parent to BuildingNodeInput
 * and each listed input to BuildingServiceInput.
 */
using System;
using System.Collections.Generic;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Technologies;
using Xcam.Emissions;
using Xcam.Sectors;
using Xcam.Utils;

namespace Xcam.Functions
{
    class BuildingServiceFunction : ProductionFunction
    {
        public override double CalcDemand(List<IInput> inputs, double consumption, string regionName,  
                                          string sectorName, double shutdownCoef, double subsecShare, double techShare, 
                                          int period, double capitalStock = 0.0, double alphaZero = 0, double sigma = 0, 
                                          double IBT = 0, IInput parentInput = null) 
        {
            // Income, building size and internal gains are computed once for the node and shared
            // by every service in the loop.
            BuildingNodeInput building = parentInput as BuildingNodeInput;
            double income = building.SubregionalIncome * 1000 / 2.212; // adjusting for ppp and converting from thousands to raw 
            double buildingSize = building.GetPhysicalDemand(period);
            // The node supplies total internal gains; dividing by size gives the per-area value
            // each service's thermal load uses.
            double nodeInternalGains = building.GetInternalGains(regionName, period) / buildingSize;

            double totalServiceDemand = 0;
            foreach (IInput input in inputs) {
                double serviceDemand = 0;
                // Zero floor space is allowed only in period 0, where every service then gets a
                // demand of 0.
                Util.Assert(buildingSize != 0 || period == 0);
                if (buildingSize != 0) {
                    BuildingServiceInput serviceInput = input as BuildingServiceInput;
                    double thermalLoad = serviceInput.CalcThermalLoad(building, nodeInternalGains, period);
                    double serviceDensity = CalcServiceDensity(serviceInput, income, regionName, period);
                    // Example: coefficient 0.8, load 1.2 and density 2 give 1.92 per unit area;
                    // with a size of 100 the service demand becomes 192.
                    double totalService = serviceInput.GetCoefficient(period) * thermalLoad * serviceDensity;
                    // Stores the full per-area product, not the bare density.
                    serviceInput.SetServiceDensity(totalService, period);

                    serviceDemand = buildingSize * totalService;
                }

                totalServiceDemand += serviceDemand;
                // Every input receives its demand, even 0, so each one's market demand is reported
                // in every call.
                input.SetPhysicalDemand(serviceDemand, subsecShare, techShare, regionName, period);
            }
            return totalServiceDemand;
        }

        /// <summary>
        /// Sums density times price paid over all services, giving cost per unit of floor area.
        /// Example: densities 2 and 0.5 at prices 3 and 4 give 6 + 2 = 8.
        /// </summary>
        public override double CalcLevelizedCost(List<IInput> inputs, string regionName, string sectorName, int period, 
            double alphaZero, double sigma, IInput parentInput) 
        {
            double totalPricePaid = 0;
            double income = (parentInput as BuildingNodeInput).SubregionalIncome * 1000 / 2.212; // adjusting for ppp and converting from thousands to raw 
            foreach (IInput input in inputs) {
                BuildingServiceInput serviceInput = input as BuildingServiceInput;
                double pricePaid = serviceInput.GetPricePaid(regionName, period);
                double serviceDensity = CalcServiceDensity(serviceInput, income, regionName, period);
                double serviceCost = serviceDensity  * pricePaid ;
                totalPricePaid += serviceCost;
            }
            return totalPricePaid;
        }

        /// <summary>
        /// The price is floored at DemandPriceThreshold before dividing, so a price at or below
        /// zero cannot blow up or flip the income-to-price ratio. When the floor applies, the
        /// density is then adjusted using the original price. Example: income 4520.8 at price 2
        /// gives a ratio of 2260.4.
        /// </summary>
        private double CalcServiceDensity(BuildingServiceInput buildingServiceInput, double income, string regionName,
            int period) {
            double unboundedPrice = buildingServiceInput.GetPricePaid(regionName, period);
            double boundedPrice = Math.Max(unboundedPrice, SectorUtil.DemandPriceThreshold);
            double satiationIncome = income / boundedPrice;
            double serviceDensityNormal = buildingServiceInput.SatiationDemandFunction.CalcDemand(satiationIncome);
            if (unboundedPrice < boundedPrice) {
                serviceDensityNormal = SectorUtil.AdjustDemandForNegativePrice(serviceDensityNormal, unboundedPrice);
            }

            return serviceDensityNormal;
        }

        /// <summary>
        /// The result for each service is coefficient × load × density = base service / building
        /// size. Example: ratio 1.5, density 1.0 and load 1.2 give a coefficient of 1.25. The
        /// coefficient stays 1 when size or density is zero.
        /// </summary>
        public override double CalcCoefficient(List<IInput> inputs, int consumption, string regionName, string sectorName, int period,
            double sigma = 0, double TBT = 0, double capitalStock = 0, IInput parentInput = null)
        {
           
            BuildingNodeInput building = parentInput as BuildingNodeInput;
            double income = building.SubregionalIncome * 1000 / 2.212; // adjusting for ppp and converting from thousands to raw 
            double buildingSize = building.GetPhysicalDemand(period);
            double nodeInternalGains = building.GetInternalGains(regionName, period) / buildingSize;
            foreach (IInput input in inputs) {
                double coef = 1;
                Util.Assert(buildingSize != 0 || period == 0);
                if (buildingSize != 0) {
                    BuildingServiceInput serviceInput = input as BuildingServiceInput;
                    double thermalLoad = serviceInput.CalcThermalLoad(building, nodeInternalGains, period);

                    double physicalDemand = serviceInput.GetPhysicalDemand(period);
                    double serviceRatio = physicalDemand / buildingSize;
                    double boundedPrice = Math.Max(serviceInput.GetPricePaid(regionName, period),
                        SectorUtil.DemandPriceThreshold);
                    // Calibrating the impedance before CalcServiceDensity runs means the density
                    // below already reflects the calibrated satiation function.
                    serviceInput.SatiationDemandFunction.CalibrateSatiationImpedance(serviceRatio, income / boundedPrice,
                        period);

                    double serviceDensity = CalcServiceDensity(serviceInput, income, regionName, period);
                    if (serviceDensity != 0) {
                        coef = serviceRatio / (serviceDensity * thermalLoad);
                    }
                }
                input.SetCoefficient(coef, period);
            }
            // The return value is 1 whatever the inputs; the calibrated values reach the services
            // only through SetCoefficient.
            return 1;
        }
    }
}
