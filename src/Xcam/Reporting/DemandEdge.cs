/*
 * Holds one weighted link between two demand nodes and scales the demand that passes along it.
 */
using System;
using Common;

namespace Xcam.Reporting {
    public class DemandEdge {
        public string Subsec;
        public string Tech;
        public double SubsecShare;
        public double TechShare;
        public double Coefficient;
        public double LoadFactor; ///< For transportation sectors, use to convert to EJ 3.23GJ/BArrel gasoline 5.35GJ/Barrel diesel 
        public DemandNode FromNode;
        public DemandNode ToNode;
        /// <summary>
        /// Multiplies demand by both shares and the coefficient, so 100 × 0.5 × 0.8 × 2 gives 80. A
        /// nonzero LoadFactor then multiplies by 1.055e-9 / LoadFactor, and zero leaves the result
        /// unscaled.
        /// </summary>
        public double TransformDemand(double demand) {

            double output = demand * SubsecShare * TechShare * Coefficient;

            if (LoadFactor != 0) {
                output *= 1.055e-9 / LoadFactor;
            }
            return output;
        }

        public override string ToString() {
            return String.Format("DemandEdge:{0}.{2} -> {3}", FromNode.Sector, Subsec, Tech, ToNode.Sector);

        }
    }
}
