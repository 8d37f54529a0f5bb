/*
 * Computes the backup capacity an electric-sector technology needs as a logistic function of the
 * share of its sector that it supplies. Both calculations read the sector's trial supply from the
 * marketplace, return zero when that share is below Util.VerySmallNumber, and pass the fraction
 * they get through SectorUtil.ConvertEnergyToCapacity with the technology's capacity factor. The
 * marginal calculation takes the logistic value at the share itself. The average calculation
 * divides a closed-form antiderivative of the curve by the share scaled with the ratio of grid to
 * technology capacity factor. Four parameters shape the curve; they can be read from XML and are
 * exposed through GetParameters.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Xml;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Calculate the amount of backup capacity needed for electric sector technologies.
    /// </summary>
    class CapacityLimitBackupCalculator : IBackupCalculator, IParsable
    {
        /// <summary>
        /// Share at which the logistic reaches half of _fmax; the marginal calculation asserts it
        /// lies in [0, 1].
        /// </summary>
        double _capacityLimit = 1.0;
        /// <summary>
        /// Upper limit of the backup fraction, which the curve approaches once the share passes
        /// _capacityLimit.
        /// </summary>
        double _fmax = 1.0;
        /// <summary>
        /// _c and _tau set the steepness only through their ratio; with the defaults 5 and 0.1, the
        /// exponent changes by 50 for each unit of share.
        /// </summary>
        double _c = 5.0;
        double _tau = 0.1;

        public static string XmlNameStatic
        {
            get { return "capacity-limit-backup-calculator"; }
        }

        #region IParsable Members

        public string XmlName
        {
            get { return XmlNameStatic; }
        }

        public bool IsSameType(string xmlName)
        {
            return xmlName == XmlNameStatic;
        }

        /// <summary>
        /// All fields are doubles, so the member-wise copy is independent of the original.
        /// </summary>
        public virtual IBackupCalculator Clone()
        {
            return this.MemberwiseClone() as IBackupCalculator;
        }

        /// <summary>
        /// Only the four named children are read. A field with no matching child keeps its default,
        /// and any other child goes to XmlHelper.ProcessUnknownNode.
        /// </summary>
        public virtual void ParseXml(XmlNode aNode)
        {
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == "capacity-limit")
                {
                    _capacityLimit = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "fmax")
                {
                    _fmax = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "c")
                {
                    _c = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "tau")
                {
                    _tau = XmlHelper.GetValue<double>(node);
                }
                else
                {
                    XmlHelper.ProcessUnknownNode(this, node.Name);
                }
            }
        }

        #endregion IParsable Members

        #region IBackupCalculator Members

        public virtual void InitCalc(Info techInfo)
        {
            // Nothing to calcluate
        }

        public virtual double GetMarginalBackupCapacity(string sector, string electricSector, string resource, string region, double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period, Marketplace marketplace)
        {
            Util.Assert(!string.IsNullOrEmpty(sector));
            Util.Assert(!string.IsNullOrEmpty(electricSector));
            Util.Assert(!string.IsNullOrEmpty(resource));
            Util.Assert(!string.IsNullOrEmpty(region));
            Util.Assert(reserveMargin >= 0.0);
            Util.Assert(aveGridCapacityFactor > 0.0);

            // The helper returns the backup fraction of the new energy; the capacity factor then
            // turns that fraction into capacity.
            double backupFraction = GetMarginalBackupCapacityFraction(sector, electricSector, resource, region,
                techCapacityFactor, reserveMargin, aveGridCapacityFactor, period, marketplace);

            return SectorUtil.ConvertEnergyToCapacity(techCapacityFactor, backupFraction);
        }

        // Return the fraction of capacity require to backup the new req capacity
        private double GetMarginalBackupCapacityFraction(string sector, string electricSector, string resource, string region,
            double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period, Marketplace marketplace)
        {
            Util.Assert(aveGridCapacityFactor >= 0.0 && aveGridCapacityFactor <= 1.0);
            Util.Assert(!string.IsNullOrEmpty(sector));
            Util.Assert(!string.IsNullOrEmpty(electricSector));
            Util.Assert(!string.IsNullOrEmpty(resource));
            Util.Assert(!string.IsNullOrEmpty(region));

            // Trial supply is capped at 1 but not floored, so zero or negative values fall into
            // the early return of zero backup.
            double share = Math.Min(SectorUtil.GetTrialSupply(region, sector, period, marketplace), 1.0);

            if (share < Util.VerySmallNumber)
            {
                return 0.0;
            }

            // logistic function.
            Util.Assert(_capacityLimit >= 0.0 && _capacityLimit <= 1.0);
            // With the defaults, a share of 1.0 gives exponent 0 and a fraction of 0.5. A share of
            // 0.9 gives exponent 5, so 1 / (1 + 148.4) ≈ 0.0067. At a share of 0.5 the exponent is
            // 25 and the fraction is effectively zero.
            double Cir = _capacityLimit;
            double aveGridCF = aveGridCapacityFactor / techCapacityFactor;

            // Logistic function
            // fraction = Fmax / (1 + exp (C * (Cir - Fir) / tau))
            // Fir is the fraction of electrcitty produced by the intermittent resource
            return _fmax / (1 + Math.Exp(_c * (Cir - share) / _tau));
        }

        private double CalcIntermittentShare(string sector, string electricSector, string resource, string region,
            double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period, Marketplace marketplace)
        {
            double share = Math.Min(Math.Max(SectorUtil.GetTrialSupply(region, sector, period, marketplace), 0.0), 1.0);
            return share * aveGridCapacityFactor / techCapacityFactor;
        }

        public virtual double GetAverageBackupCapacity(string sector, string electricSector, string resource, string region,
            double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period, Marketplace marketplace)
        {
            Util.Assert(!string.IsNullOrEmpty(electricSector));
            Util.Assert(!string.IsNullOrEmpty(resource));
            Util.Assert(!string.IsNullOrEmpty(region));
            Util.Assert(reserveMargin >= 0.0);
            Util.Assert(aveGridCapacityFactor > 0.0);

            // As in the marginal case, a share below Util.VerySmallNumber yields zero average
            // backup and avoids dividing by a zero Icap further down.
            double share = Math.Min(SectorUtil.GetTrialSupply(region, sector, period, marketplace), 1.0);

            if (share < Util.VerySmallNumber)
            {
                return 0.0;
            }

            double Cir = _capacityLimit;
            double aveGridCF = aveGridCapacityFactor / techCapacityFactor;
            // Unlike the marginal curve, the share here is scaled by aveGridCapacityFactor /
            // techCapacityFactor. For example, a share of 0.5 with factors 0.5 and 0.25 gives Icap
            // = 1.0.
            double Icap = share * aveGridCF;
            // With z = _c(Cir − Icap)/_tau, ln(1 + e^z) − z equals ln(1 + e^−z), and _fmax·_tau/_c
            // times that is an antiderivative of the logistic at Icap, which is then divided by
            // Icap. With the defaults and Icap = 1, z = 0 and the result is 0.02 × ln 2 ≈ 0.0139.
            double result = _fmax * _tau / _c
                            * (Math.Log(1 + Math.Exp(_c * (Cir - Icap) / _tau)) - _c * (Cir - Icap) / _tau) / Icap;

            return SectorUtil.ConvertEnergyToCapacity(techCapacityFactor, result);
        }

        #region Parametric and Stochastic methods

        /// <summary>
        /// Lists the four curve parameters as editable entries under this calculator's XML name.
        /// Their XmlName values match the child names that ParseXml accepts.
        /// </summary>
        public List<ParameterDef> GetParameters()
        {
            List<ParameterDef> ret = new List<ParameterDef>();

            string category = this.XmlName;
            ParameterDef p = new ParameterDef()
            {
                IsEditable = true,
                Category = category,
                ParentXml = this.XmlName,
                XmlName = "capacity-limit",
                DisplayName = "<",
                Value = _capacityLimit
            };

            ret.Add(p);

            p = new ParameterDef()
            {
                IsEditable = true,
                Category = category,
                ParentXml = this.XmlName,
                XmlName = "fmax",
                DisplayName = "<",
                Value = _fmax
            };
            ret.Add(p);

            p = new ParameterDef()
            {
                IsEditable = true,
                Category = category,
                ParentXml = this.XmlName,
                XmlName = "c",
                DisplayName = "<",
                Value = _c
            };
            ret.Add(p);

            p = new ParameterDef()
            {
                IsEditable = true,
                Category = category,
                ParentXml = this.XmlName,
                XmlName = "tau",
                DisplayName = "<",
                Value = _tau
            };
            ret.Add(p);

            return ret;
        }

        #endregion Parametric and Stochastic methods

        #endregion IBackupCalculator Members
    }
}
