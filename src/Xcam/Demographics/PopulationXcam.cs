/*
 * A concrete Population read from "populationMiniCAM" elements that adds a parsed total and
 * working fraction. It carries no survivor data: both survivor getters return null and
 * CompleteInit does nothing. Accept wraps the base population visit in its own start and end
 * calls.
 */
using System;
using System.Globalization;
using Common;
using System.Xml;
using Xcam.Utils;

namespace Xcam.Demographics
{
    public class PopulationXcam : Population
    {
        private double _fractionWorking = 1;

        /// <summary>Return the XML tag name for this class.</summary>
        public static string XmlNameStatic { get { return "populationMiniCAM"; } }

        protected override bool ParseDerivedClassXml(XmlNode node)
        {
            if (node.Name == "totalPop") {
                // Parsed with the invariant culture, so "1234.5" reads the same whatever the
                // machine's locale.
                _totalPop = Convert.ToDouble(node.InnerText, CultureInfo.InvariantCulture);
            }
            else if (node.Name == "fraction-working") {
                _fractionWorking = Convert.ToDouble(node.InnerText, CultureInfo.InvariantCulture);
            }
            else {
                // Returning false makes the base ParseXml report the node as unknown.
                return false; // Not one of this classes elements
            }

            return true; // XML was parsed
        }

        internal override void CompleteInit( double[] survFemalePop = null, double[] survMalePop = null ) {}

        public override double[] GetSurvFemalePop() { return null; }
        public override double[] GetSurvMalePop() { return null; }

        /// <summary>
        /// XmlName for this class.
        /// </summary>
        internal override string XmlName { 
            get {
                return XmlNameStatic;
            } 
        }

        public override void Accept(IVisitor visitor, int period)
        {
            visitor.StartVisitPopulationMiniCAM(this, period);
            base.Accept(visitor, period);
            visitor.EndVisitPopulationMiniCAM(this, period);
        }

        public override string ToString()
        {
            // Reads _totalPop directly rather than Total, so an unset total prints -1 instead of
            // tripping the assertion.
            return String.Format("{0}:{1}", GetType().Name, _totalPop);
        }
    }
}
