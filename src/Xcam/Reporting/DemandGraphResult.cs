/*
 * Holds one sector's demand total from a walk, split by the first-level subsector and technology
 * it came through.
 */
using System.Collections.Generic;

namespace Xcam.Reporting
{
    public class DemandGraphResult
    {
        public string Sector;
        public double Demand;
        public List<TechDemand> TechDemands = new List<TechDemand>();

        public override string ToString() {
            return Sector;
        }
    }

    public class TechDemand {
        public string Subsec;
        public string Tech;
        public double Demand;
    }
}
