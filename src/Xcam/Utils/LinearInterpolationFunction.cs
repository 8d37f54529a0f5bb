using System.Xml;

namespace Xcam.Utils
{
    /// <summary>
    /// Function that computes a linear interpolation between two points.
    /// </summary>
    internal class LinearInterpolationFunction : InterpolationFunction
    {
        public static string XmlNameStatic { get { return "linear"; } }
        public override string XmlName { get { return XmlNameStatic; } }

        /// <summary>
        /// Parse the additional nodes that the LinearInterpolationFunction subclass might have.
        /// </summary>
        /// <param name="aNode">The XML being parsed.</param>
        public override void ParseXml( XmlNode aNode )
        {
            // Linear interpolation takes no parameters, so every child node is treated as unknown.
            foreach (XmlNode curr in aNode.ChildNodes) {
                XmlHelper.ProcessUnknownNode( this, curr.Name );
            }
        }
        
        internal override double Interpolate( XYDataPoint leftPoint, XYDataPoint rightPoint, double value ) {
            // Straight line through both points. Example: (2010, 10) and (2020, 30) at 2015 give 5
            // * 20 / 10 + 10 = 20. Equal x values would divide by zero.
            return ( (value - leftPoint.X) * (rightPoint.Y - leftPoint.Y) / (rightPoint.X - leftPoint.X) ) + leftPoint.Y;
        }

        /// <summary>
        /// Implements the Clone pattern for the object (shallow-copy).
        /// </summary>
        internal override InterpolationFunction Clone() {
            return this.MemberwiseClone() as InterpolationFunction;
        }
    }
}
