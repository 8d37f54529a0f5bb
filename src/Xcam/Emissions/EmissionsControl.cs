/*
 * Gives emissions controls a shared base: a factory that maps an XML node name to one of two
 * concrete control types, a parser that hands child nodes to the derived type, and a reduction
 * accessor. GetEmissionsReduction runs the derived CalcEmissionsReduction and then returns
 * _reduction, which derived types set through SetEmissionsReduction.
 */
using System;
using System.Xml;

using Xcam.Markets;
using Xcam.Containers;

using Xcam.Utils;  // for XmlHelper
using Xcam.Sectors;

namespace Xcam.Emissions
{
    public abstract class EmissionsControl : IParsable, IRoundTrippable
    {
        internal static bool IsNode(string nodeName)
        {
            return (nodeName == MACControl.XmlNameStatic || nodeName == GDPControl.XmlNameStatic);
        }

        /// <summary>
        /// Only the two names IsNode accepts are recognised; any other type throws
        /// NotImplementedException rather than returning null, so callers can test IsNode first.
        /// </summary>
        internal static EmissionsControl Create(string type)
        {
            EmissionsControl control = null;
            if (type == MACControl.XmlNameStatic)
                control = new MACControl();
            else if (type == GDPControl.XmlNameStatic)
                control = new GDPControl();
            else
                throw new NotImplementedException();

            return control;
        }

        private string _name;
        private double _reduction;

        /// <summary>
        /// The derived calculation runs before the read. If it stores nothing, the value left from
        /// an earlier call comes back, or 0 before any call.
        /// </summary>
        public double GetEmissionsReduction(string regionName, int period, GDP gdp, Marketplace marketplace)
        {
            CalcEmissionsReduction(regionName, period, gdp, marketplace);
            return _reduction;
        }

        public string Name => _name;

        protected void SetEmissionsReduction(double reduction)
        {
            _reduction = reduction;
        }

        /// <summary>
        /// Every child node, text nodes included, goes to ParseDerivedClassXml. Whatever that call
        /// does not claim is reported through ProcessUnknownNode.
        /// </summary>
        public virtual void ParseXml(XmlNode aNode)
        {
            _name = XmlHelper.GetAttr<string>(aNode, "name");
            foreach (XmlNode curr in aNode.ChildNodes)
            {
                bool processed = ParseDerivedClassXml(curr);
                if (!processed)
                {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        public abstract void CompleteInit(string regionName, string sectorName, Info techInfo, Marketplace marketplace);
        public abstract void InitCalc(string regionName, Info techInfo, NonCO2Emission parentGHG, int period);
        internal abstract EmissionsControl Clone();
        protected abstract bool ParseDerivedClassXml(XmlNode node);
        protected abstract void CalcEmissionsReduction(string regionName, int period, GDP gdp, Marketplace marketplace);

        public abstract string XmlName { get; }
    }
}
