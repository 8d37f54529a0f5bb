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
    /// A more complex thermal storage backup calculator.
    /// 
    /// The value of thermal storage drops precipitiously after it reaches a level where 
    /// when most hours of the day the storage is not running out at the end of the day. 
    /// Once that level is reached it is simply capacity for solar, not a backup. 
    /// 
    /// In the long run, we know we will need backup that does not have CO2. Therefore
    /// it would be reasonable to take marginal value for backup that is equal 
    /// to gas peaker, but only when you are short of backup down to 40% of solar capaicty.
    /// 
    /// Thereafter we decay it so that it doesn't provide near so much value.
    /// You could use a sigmoidal curve like Exp[−((x/.2)^4)], 
    /// with x as fraction of solar/wind capacity, always going to zero as bckup requirement drops.
    /// 
    /// But the 0.2 I am suggesting will be a function of cost of TES relative to gas backup 
    /// and therefore has to be a variable in the code (because I am not sure this is the best.)
    /// Need to test over very different generation types.
    /// </summary>
    class CSPBackupCalculator : IBackupCalculator, IParsable
    {
        public static string XmlNameStatic
        {
            get { return "CSP-backup-calculator"; }
        }

        /// <summary>
        /// Default is 0.4, matching the 40% of solar capacity named in the summary.
        /// </summary>
        double _maxBackupFraction = .4;
        double _backupExponent = 4.0;
        /// <summary>
        /// Not read from XML and not exposed as a parameter, so it always keeps this default.
        /// </summary>
        double _maxSectorLoadServed = .15;

        #region IParsable Members

        public string XmlName
        {
            get { return XmlNameStatic; }
        }

        public bool IsSameType(string xmlName)
        {
            return xmlName == XmlNameStatic;
        }

        public virtual IBackupCalculator Clone()
        {
            return this.MemberwiseClone() as IBackupCalculator;
        }

        /// <summary>
        /// Only max-backup-fraction and backup-exponent are read; anything else goes to the
        /// unknown-node handler.
        /// </summary>
        public virtual void ParseXml(XmlNode aNode)
        {
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == "max-backup-fraction")
                {
                    _maxBackupFraction = XmlHelper.GetValue<double>(node);
                }
                else if (node.Name == "backup-exponent")
                {
                    _backupExponent = XmlHelper.GetValue<double>(node);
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
            // Nothing to calculate
        }

        /// <summary>
        /// Backup capacity per unit of new capacity. The backup fraction is the full
        /// max-backup-fraction while the technology serves little of the sector and decays as
        /// exp(-(share/0.15)^backup-exponent) beyond; for example, a share of 0.15 keeps
        /// 0.4 * e^-1 ≈ 0.147. The fraction is turned into capacity with the technology's
        /// capacity factor.
        /// </summary>
        public virtual double GetMarginalBackupCapacity(string sector, string electricSector, string resource, string region, double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period, Marketplace marketplace)
        {
            Util.Assert(!string.IsNullOrEmpty(sector));
            Util.Assert(!string.IsNullOrEmpty(electricSector));
            Util.Assert(!string.IsNullOrEmpty(resource));
            Util.Assert(!string.IsNullOrEmpty(region));

            double share = GetShare(sector, region, period, marketplace);
            double fraction = _maxBackupFraction * Math.Exp(-Math.Pow(share / _maxSectorLoadServed, _backupExponent));
            return SectorUtil.ConvertEnergyToCapacity(techCapacityFactor, fraction);
        }

        /// <summary>
        /// Average of the marginal fraction over shares from 0 to the current share, in closed
        /// form through the lower incomplete gamma function:
        /// max * s/n * γ(1/n, (x/s)^n) / x, with s = 0.15, n = backup-exponent, x = share. At a
        /// share of about 0 the average is the marginal value, max-backup-fraction.
        /// </summary>
        public virtual double GetAverageBackupCapacity(string sector, string electricSector, string resource, string region, double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period, Marketplace marketplace)
        {
            Util.Assert(!string.IsNullOrEmpty(electricSector));
            Util.Assert(!string.IsNullOrEmpty(resource));
            Util.Assert(!string.IsNullOrEmpty(region));

            double share = GetShare(sector, region, period, marketplace);
            double fraction = _maxBackupFraction;
            if (share >= Util.VerySmallNumber)
            {
                double integral = _maxSectorLoadServed / _backupExponent
                    * MathNet.Numerics.SpecialFunctions.GammaLowerIncomplete(1 / _backupExponent,
                        Math.Pow(share / _maxSectorLoadServed, _backupExponent));
                fraction = _maxBackupFraction * integral / share;
            }
            return SectorUtil.ConvertEnergyToCapacity(techCapacityFactor, fraction);
        }

        /// <summary>
        /// The share of the sector the technology serves: its trial supply, between 0 and 1.
        /// </summary>
        private double GetShare(string sector, string region, int period, Marketplace marketplace)
        {
            return Math.Min(Math.Max(SectorUtil.GetTrialSupply(region, sector, period, marketplace), 0.0), 1.0);
        }

        #region Parametric and Stochastic methods

        public List<ParameterDef> GetParameters()
        {
            List<ParameterDef> ret = new List<ParameterDef>();

            ParameterDef p = new ParameterDef()
            {
                IsEditable = true,
                Category = this.XmlName,
                ParentXml = this.XmlName,
                XmlName = "max-backup-fraction",
                DisplayName = "<",
                Value = _maxBackupFraction
            };

            ret.Add(p);

            p = new ParameterDef()
            {
                IsEditable = true,
                Category = this.XmlName,
                ParentXml = this.XmlName,
                XmlName = "backup-exponent",
                DisplayName = "<",
                Value = _backupExponent
            };
            ret.Add(p);

            return ret;
        }

        #endregion Parametric and Stochastic methods

        #endregion IBackupCalculator Members
    }
}
