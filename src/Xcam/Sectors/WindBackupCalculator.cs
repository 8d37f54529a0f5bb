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
            throw new NotImplementedException();
        }

        public virtual double GetMarginalBackupCapacity(string sectorName, string electricSectorName,
            string resourceName, string regionName,
            double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor, int period,
            Marketplace marketplace)
        {
            throw new NotImplementedException();
        }

        public virtual double GetAverageBackupCapacity(string sectorName, string electricSectorName, string resourceName,
            string regionName, double techCapacityFactor, double reserveMargin, double aveGridCapacityFactor,
            int period, Marketplace marketplace)
        {
            throw new NotImplementedException();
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
