/*
 * The plain technology type: it is built through the base constructor from a name and a year, and
 * it reports "technology" as its XML element name both statically and per instance.
 */
namespace Xcam.Technologies
{
    using Containers = Xcam.Containers;
    using Demographics = Xcam.Demographics;
    using Functions = Xcam.Functions;
    using LandAllocators = Xcam.LandAllocators;
    using Emissions = Xcam.Emissions;
    using Markets = Xcam.Markets;
    using MyValue = Common.MyValue;
    using Util = Xcam.Utils.Util;
    using List = System.Collections.Generic.List<object>;
    using Xcam;
    using System.Xml;
    using Common;

    public class DefaultTechnology : Technology
    {
        public DefaultTechnology(string name, int year)
            : base(name, year)
        {
        }

        /// <summary>
        /// Returns false for every node, so this class claims no child element of its own.
        /// </summary>
        protected override bool ParseDerivedClassXml(System.Xml.XmlNode node)
        {
            return false;
        }

        public static string XmlNameStatic
        {
            get
            {
                return "technology";
            }
        }

        /// <summary>
        /// Returns the static name, so an instance and a lookup by type give the same element name.
        /// </summary>
        public override string XmlName
        {
            get
            {
                return XmlNameStatic;
            }
        }

        /// <summary>
        /// Adds nothing to the base copy, since this class declares no fields of its own.
        /// </summary>
        public override ITechnology Clone()
        {
            return base.Clone();
        }
    }
}
