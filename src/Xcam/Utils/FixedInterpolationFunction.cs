/*
 * Interpolation rule named "fixed" that returns the left point's Y for any domain value between
 * two points. It hands every child XML element to XmlHelper.ProcessUnknownNode and copies itself
 * with a shallow member-wise clone.
 */
using System.Xml;

namespace Xcam.Utils
{
    class FixedInterpolationFunction : InterpolationFunction
    {
        public static string XmlNameStatic
        {
            get { return "fixed"; }
        }

        public override string XmlName
        {
            get { return XmlNameStatic; }
        }

        public override void ParseXml(XmlNode aNode)
        {
            foreach (XmlNode child in aNode.ChildNodes)
            {
                XmlHelper.ProcessUnknownNode(this, child.Name);
            }
        }
        internal override double Interpolate(XYDataPoint leftPoint, XYDataPoint rightPoint, double value)
        {
            return leftPoint.Y;
        }
        internal override InterpolationFunction Clone()
        {
            return this.MemberwiseClone() as InterpolationFunction;
        }
    }
}
