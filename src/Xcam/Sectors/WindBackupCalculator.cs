using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Xcam.Containers;
using Xcam.Markets;
using Xcam.Utils;

namespace Xcam.Sectors
{
    /// <summary>
    /// Backup calculator for wind, selected by its XML element name. It reads no settings and
    /// exposes no parameters.
    /// </summary>
    internal class WindBackupCalculator : IBackupCalculator, IParsable
    {
        public static string XmlNameStatic
        {
            get { return "wind-backup-calculator"; }
        }

        public string XmlName
        {
            get { return XmlNameStatic; }
        }

        /// <summary>
        /// Matches only the exact element name.
        /// </summary>
        public bool IsSameType(string xmlName)
        {
            return xmlName == XmlNameStatic;
        }

        /// <summary>
        /// The element carries no settings, so its children are not read.
        /// </summary>
        public virtual void ParseXml(XmlNode aNode)
        {
        }

        public virtual IBackupCalculator Clone()
        {
            // A member-wise copy is enough because the class has no fields of its own.
            return MemberwiseClone() as IBackupCalculator;
        }

        public virtual void InitCalc(Info techInfo)
        {
            // Nothing to calculate
        }

        /// <summary>
        /// Backup capacity per unit of new capacity. Wind's share of the grid's capacity, c, is set
        /// against the reserve margin r, which covers lulls while wind is small: the backup
        /// fraction is c / (c + r), half when c equals r and nearing 1 beyond. For example, an
        /// output share of 0.3 at grid and wind capacity factors 0.6 and 0.4 gives c = 0.45, and
        /// with r = 0.15 a fraction of 0.75. The fraction is turned into capacity with the
        /// technology's capacity factor.
        /// </summary>
        public virtual double GetMarginalBackupCapacity(string sectorName, string electricSectorName,
            string resourceName, string regionName,
            double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period,
            Marketplace marketplace)
        {
            Util.Assert(!string.IsNullOrEmpty(sectorName));
            Util.Assert(!string.IsNullOrEmpty(electricSectorName));
            Util.Assert(!string.IsNullOrEmpty(resourceName));
            Util.Assert(!string.IsNullOrEmpty(regionName));
            Util.Assert(reserveMargin > 0.0);

            double capacityShare = GetCapacityShare(sectorName, regionName, techCapacityFactor, aveGridCapacityFactor, period, marketplace);
            return SectorUtil.ConvertEnergyToCapacity(techCapacityFactor, capacityShare / (capacityShare + reserveMargin));
        }

        /// <summary>
        /// Average of the marginal fraction over capacity shares from 0 to c:
        /// 1 - r / c * ln(1 + c / r); at a share of about 0 it is the marginal value, 0.
        /// </summary>
        public virtual double GetAverageBackupCapacity(string sectorName, string electricSectorName, string resourceName,
            string regionName, double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor,
            int period, Marketplace marketplace)
        {
            Util.Assert(!string.IsNullOrEmpty(electricSectorName));
            Util.Assert(!string.IsNullOrEmpty(resourceName));
            Util.Assert(!string.IsNullOrEmpty(regionName));
            Util.Assert(reserveMargin > 0.0);

            double capacityShare = GetCapacityShare(sectorName, regionName, techCapacityFactor, aveGridCapacityFactor, period, marketplace);
            double fraction = 0.0;
            if (capacityShare >= Util.VerySmallNumber)
            {
                fraction = 1 - reserveMargin / capacityShare * Math.Log(1 + capacityShare / reserveMargin);
            }
            return SectorUtil.ConvertEnergyToCapacity(techCapacityFactor, fraction);
        }

        /// <summary>
        /// Wind's share of the grid's capacity: its share of the sector's output (the trial supply,
        /// between 0 and 1) times the average grid capacity factor over its own.
        /// </summary>
        private double GetCapacityShare(string sectorName, string regionName, double techCapacityFactor,
            double aveGridCapacityFactor, int period, Marketplace marketplace)
        {
            double share = Math.Min(Math.Max(SectorUtil.GetTrialSupply(regionName, sectorName, period, marketplace), 0.0), 1.0);
            return share * aveGridCapacityFactor / techCapacityFactor;
        }

        /// <summary>
        /// Always an empty list; nothing here can be tuned.
        /// </summary>
        public List<ParameterDef> GetParameters()
        {
            return new List<ParameterDef>();
        }
    }
}
