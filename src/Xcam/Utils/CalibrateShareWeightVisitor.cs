/*
 * Calibrates discrete-choice share weights so that a sector's subsectors, and a subsector's
 * technologies, reproduce their calibration outputs in a period. The visit hooks record the sector
 * name, unit and current subsector, and compute new-vintage technology costs. They then call
 * CalibrateShareWeights on the container. That method gathers the children through type-dispatch
 * helpers and normalizes their calibration values into shares scaled by a GDP-per-capita fuel
 * preference. It sets the base value of the container's choice model and asks that model for each
 * calibrated child's weight. SetShareWeight stores the weight and, in the final calibration
 * period, also appends a report row to the static per-region map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xcam.Containers;
using Xcam.Resources;
using Xcam.Sectors;
using Xcam.Technologies;
using Xcam.Emissions;
using Xcam.Demographics;
using Xcam.Functions;
using Xcam.Consumers;
using Common;
using Xcam.Markets;

namespace Xcam.Utils
{
    public class CalibrateShareWeightVisitor : DefaultVisitor
    {
        /// <summary>
        /// Report rows of final-calibration-period share weights, keyed by region name. The map is
        /// static, so rows from every instance land in the same map, and this class only ever adds
        /// to it.
        /// </summary>
        public static Dictionary<string, List<PeriodDataRow>> MapShareWeightCal { get; } = new Dictionary<string, List<PeriodDataRow>>();

        public CalibrateShareWeightVisitor(string regionName, GDP gdp, Marketplace marketplace)
        {
            _regionName = regionName;
            _gdp = gdp;
            _marketplace = marketplace;
        }

        /// <summary>
        /// Calibrates the weights of the direct children of a sector, nesting subsector or
        /// subsector so that their shares match the calibration outputs. Children's costs must
        /// already be computed for the period. Technology children also need _subsector set,
        /// because SetShareWeight looks up the technology container through it.
        /// </summary>
        private void CalibrateShareWeights(object container, int period)
        {
            int calibPos = -1;
            bool haveCalibValue = false;

            double maxCal = 0;
            int childrenWithCal = 0;
            double totalCal = 0;

            // Any other container type yields an empty list, which leaves the base value at 0 and
            // sets no weights.
            var children = GetChildren(container, period);
            
            // loop through all choices once to evaluate cal and available levels
            for (var i = 0; i < children.Count; ++i)
            {
                double currCalValue = GetCalValue(children[i], period);
                bool currAvailable = IsAvailable(children[i], period);

                // Only catches an available uncalibrated child that comes after a calibrated one;
                // the reverse order raises no warning.
                if (haveCalibValue && currCalValue <= 0 && currAvailable)
                {
                    string msg =
                    "Mixed calibrated and variable children or read a zero calibration value in Region: " +
                    _regionName +
                    " in sector: " + _sectorName +
                    " for container: ";
                    Logger.Default.Log(Logger.Level.Warning, msg);
                }
                if (currCalValue > 0)
                {
                    haveCalibValue = true;
                }

                if (currCalValue > 0)
                {
                    ++childrenWithCal;
                    totalCal += currCalValue;
                }

                // The strict comparison keeps the first child when several share the largest
                // value, so calibPos stays -1 only when no child is calibrated.
                if (currCalValue > maxCal)
                {
                    maxCal = currCalValue;
                    calibPos = i;
                }
            }

            // now a second loop through all choices to get the maximum logit
            // Logit level of zero will result in divide by zero error.
            double maxLogit = 0;
            // Finds the largest valid cost, starting from 0 so that negative costs never win. When
            // any child is calibrated, only calibrated children count.
            foreach (var child in children)
            {
                double currLogit = GetCost(child, period);
                if (Util.IsValidNumber(currLogit) && currLogit > maxLogit)
                {
                    // This should be technology/subsector specific, not market specific.
                    // However, cal fuel prefs will be correct anyway, since we only have one tech/subsector with cal fuel pref.
                    if ((haveCalibValue && (GetCalValue(child, period) > 0)) || !haveCalibValue)
                        maxLogit = currLogit;
                }
            }

            // special for calibrating CarbonCaptureSequestration when there is only one choice
            if (maxLogit == 0 && children.Count == 1)
            {
                // Falls back to 1 only when the single child's cost is 0, negative or invalid.
                maxLogit = 1;
            }

            // pull the logit level from CalibrationInfo before calculating parameters
            IDiscreteChoice model = GetDiscreteChoice(container);
            // Set before any CalcShareWeight call, and set even when no weight is calibrated
            // below.
            model.SetBaseValue(maxLogit);

            // With a single calibrated child the share weights are left as they are; only the base
            // value changes.
            if (haveCalibValue && childrenWithCal > 1)
            {
                Util.Assert(calibPos != -1);

                double gdpPerCap = _gdp.GetBestScaledGDPperCap(period);
                
                // get the calibrated child with the largest calibration value
                var calibTech = children[calibPos];
                double calibTechPrice = GetCost(calibTech, period);
                double calibValue = GetCalValue(calibTech, period);

                // Fuel preference is GDP per capita raised to the child's elasticity, so an
                // elasticity of 0 gives 1.
                double calibTechFuelPrefs = Math.Pow(gdpPerCap, GetFuelPrefElasticity(calibTech, period));
                // Example: calibration values 30 and 10 give a totalCal of 40. With an elasticity
                // of 0, the largest child's reference share is 30 / 40 / 1 = 0.75.
                double calibSectorFuelPrefs = calibValue / totalCal / calibTechFuelPrefs;
                Util.Assert(calibSectorFuelPrefs > 0);

                // loop over all technologies and create share weights and calibration outputs
                foreach (var child in children)
                {
                    // subsector
                    double calValue = GetCalValue(child, period);
                    double fuelPrefs = Math.Pow(gdpPerCap, GetFuelPrefElasticity(child, period));
                    // The same normalization applies to each child, giving 0.75 and 0.25 in the
                    // example. Uncalibrated children get a share of 0 and keep their current
                    // weights.
                    double share = calValue / totalCal / fuelPrefs;
                    if (share > 0)
                    {

                        double cost = GetCost(child, period);
                        // The model receives the child's share and cost together with the
                        // reference share and price of the largest calibrated child.
                        double shareWeight = model.CalcShareWeight(share, cost, 
                                                      calibSectorFuelPrefs, 
                                                      calibTechPrice, 
                                                      period);
                        // set the subsector's share weight
                        SetShareWeight(child, shareWeight, calValue, cost, share, period);
                    }

                }
            }
        }

        /// <summary>
        /// Returns children in container order. For a subsector these are the new-vintage
        /// technologies of the given period, not the containers.
        /// </summary>
        List<object> GetChildren(object container, int period)
        {
            List<object> output = new List<object>();

            if (container is Sector)
            {
                var sector = container as Sector;
                foreach (var subsector in sector.Subsectors)
                {
                    output.Add(subsector);
                }
            }
            else if (container is NestingSubsector)
            {
                var nestingSubsector = container as NestingSubsector;
                foreach (var subsector in nestingSubsector.Subsectors)
                {
                    output.Add(subsector);
                }
            }
            else if (container is Subsector)
            {
                var subsector = container as Subsector;
                foreach (var technologyContainer in subsector.TechContainers)
                {
                    output.Add(technologyContainer.GetNewVintageTechnology(period));
                }
            }

            return output;
        }

        bool IsAvailable(object obj, int period)
        {
            if (obj is Subsector)
            {
                var subsector = (obj as Subsector);
                // A subsector counts as available when it has some technology without fixed output
                // and a nonzero share weight for the period.
                return !subsector.ContainsOnlyFixedOutputTechnologies(period) && subsector.ShareWeights[period] != 0.0;
            }
            else if (obj is ITechnology)
            {
                return (obj as ITechnology).IsAvailable(period);
            }

            // These dispatch helpers accept only Subsector and ITechnology objects; anything else
            // throws.
            throw new ApplicationException();
        }

        double GetCalValue(object obj, int period)
        {
            if (obj is Subsector)
            {
                return (obj as Subsector).GetTotalCalOutputs(period);
            }
            else if (obj is ITechnology)
            {
                return (obj as ITechnology).GetCalibrationOutput(false, "", period);
            }

            throw new ApplicationException();
        }

        double GetCost(object obj, int period)
        {
            if (obj is Subsector)
            {
                return (obj as Subsector).GetPrice(_gdp, period);
            }
            else if (obj is ITechnology)
            {
                return (obj as ITechnology).GetCost(period);
            }

            throw new ApplicationException();


        }

        double GetFuelPrefElasticity(object obj, int period)
        {
            if (obj is Subsector)
            {
                return (obj as Subsector).FuelPrefElasticity[period];
            }
            else if (obj is ITechnology)
            {
                return (obj as ITechnology).CalcFuelPrefElasticity(period);
            }

            throw new ApplicationException();
        }

        IDiscreteChoice GetDiscreteChoice(object obj)
        {
            if (obj is Sector)
            {
                return (obj as Sector).DiscreteChoiceModel;
            }
            else if (obj is Subsector)
            {
                return (obj as Subsector).DiscreteChoiceModel;
            }

            // Only sectors and subsectors supply a choice model here, and any other container
            // throws.
            throw new ApplicationException();
        }

        /// <summary>
        /// Writes the weight to the subsector's period vector or to the technology's single
        /// ShareWeight. In the final calibration period it first appends a report row for the
        /// region.
        /// </summary>
        void SetShareWeight(object obj, double shareWeight, double calValue, double cost, double share, int period)
        {
            if (period == Modeltime.Instance.FinalCalibrationPeriod)
            {
                PeriodDataRow row = new PeriodDataRow();
                row.Column0 = _sectorName;
                // Defaults to the current subsector's name, and is replaced below by the
                // subsector's own name when obj is a subsector.
                row.Column1 = _subsector?.Name;
                row.Column3 = calValue.ToString("G6");
                // Formats cost and share together: for example, a cost of 12.3456789 and a share
                // of 0.75 give "12.3457 (0.75)".
                row.Column6 = string.Format("{0:G6} ({1:G4})", cost, share);
                row.Unit = _outputUnit;

                List<InterpolationRule> rules = null;
                if (obj is Subsector)
                {
                    var subsector = obj as Subsector;
                    row.Column1 = subsector.Name;
                    rules = subsector.ShareWeightInterpolationRules;
                }
                else if (obj is ITechnology)
                {
                    var tech = obj as ITechnology;
                    row.Column2 = tech.Name;

                    // Depends on _subsector being the subsector that owns this technology, as set
                    // by StartVisitSubsector.
                    var technologyContainer = _subsector.GetTechnology(tech.Name);
                    if (technologyContainer is TechnologyContainer)
                    {
                        var tc = technologyContainer as TechnologyContainer;
                        rules = tc.ShareWeightInterpolationRules;
                    }
                    else if (technologyContainer is StubTechnologyContainer)
                    {
                        var stc = technologyContainer as StubTechnologyContainer;
                        // A stub container takes its interpolation rules from the technology it
                        // wraps.
                        var tc = stc.InternalTechnology as TechnologyContainer;
                        rules = tc.ShareWeightInterpolationRules;
                    }
                }

                if (rules.Count > 0)
                {
                    // Shows the first rule's function name and the rule count, for example "fixed
                    // (2)".
                    row.Column7 = string.Format("{0} ({1})", rules[0].Function.XmlName, rules.Count);
                }

                if (!MapShareWeightCal.ContainsKey(_regionName))
                {
                    MapShareWeightCal.Add(_regionName, new List<PeriodDataRow>());
                }
                MapShareWeightCal[_regionName].Add(row);
            }

            if (obj is Subsector)
            {
                var subsector = obj as Subsector;
                subsector.ShareWeights[period] = shareWeight;
                return;
            }
            else if (obj is ITechnology)
            {
                var tech = obj as ITechnology;
                tech.ShareWeight = shareWeight;
                return;
            }

            throw new ApplicationException();
        }

        /// <summary>
        /// Name and unit are kept for warnings and report rows until EndVisitSector resets them to
        /// empty strings.
        /// </summary>
        public override void StartVisitSector(Sector sector, int period)
        {
            _sectorName = sector.Name;
            _outputUnit = sector.OutputUnit;
        }
        public override void EndVisitSector(Sector sector, int period)
        {
            // Sector-level weights are calibrated in the End hook, whereas technology weights
            // within a subsector are calibrated in its Start hook.
            CalibrateShareWeights(sector, period);
            _sectorName = "";
            _outputUnit = "";
        }
        public override void StartVisitSubsector(Subsector subsector, int period)
        {
            _subsector = subsector;

            // In the interest of improving performance, at present BaseTechnology has no work to do when calculating cost
            // except what is done by its inherited classes, it is safe to make no calls to StartVisitBaseTechnology in calibration
            // but other visitors should consider doing this work
            foreach (ITechnologyContainer tc in subsector.TechContainers)
            {
                // Costs must exist before CalibrateShareWeights runs, because its GetCost reads
                // each technology's cost.
                var tech = tc.GetNewVintageTechnology(period);
                tech.CalcCost(_regionName, _sectorName, period);
            }

            // Runs in the Start hook, while _subsector is set, so that SetShareWeight's technology
            // lookup works.
            CalibrateShareWeights(subsector, period);
        }
        public override void EndVisitSubsector(Subsector subsector, int period)
        {
            _subsector = null;
        }
        public override void EndVisitNestingSubsector(NestingSubsector subsector, int period)
        {
            // Calibrates the nesting subsector's child subsectors, then clears _subsector.
            CalibrateShareWeights(subsector, period);
            _subsector = null;
        }

        private string _regionName;
        private string _sectorName;
        private GDP _gdp;
        /// <summary>
        /// Current subsector, set in StartVisitSubsector and cleared to null in either subsector
        /// End hook.
        /// </summary>
        private Xcam.Sectors.Subsector _subsector;
        private string _outputUnit;
        private Marketplace _marketplace;
    }
}
