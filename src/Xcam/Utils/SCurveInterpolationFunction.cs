using System;
using System.Xml;

namespace Xcam.Utils
{
    /// <summary>
    /// The interpolation function that actually calculates and returns the values to be interpolated.
    /// </summary>
    public class SCurveInterpolationFunction : InterpolationFunction
    {
        /// <summary>
        /// Stays 0 unless parsed. A median outside the interpolation range is replaced by the
        /// midpoint.
        /// </summary>
        private double _medianXValue;

        public static string XmlNameStatic { get { return "s-curve"; } }
        public override string XmlName { get { return XmlNameStatic; } }

        /// <summary>
        /// Parse the additional nodes that the SCurveInterpolationFunction subclass might have.
        /// </summary>
        /// <param name="aNode">The XML being parsed.</param>
        public override void ParseXml( XmlNode aNode )
        {
            foreach (XmlNode curr in aNode.ChildNodes) {
                if (curr.Name == "steepness") {
                    _steepness = XmlHelper.GetValue<double>(curr);
                }
                else if (curr.Name == "median-x-value") { 
                    _medianXValue = XmlHelper.GetValue<double>(curr);
                }
                else {
                    XmlHelper.ProcessUnknownNode(this, curr.Name);
                }
            }
        }

        /// <summary>
        /// The S-Shaped curve function for interpolation, which starts slow, speeds up in the middle,
        /// and then goes slow for the end.
        /// </summary>
        /// <param name="leftPoint">The starting point.</param>
        /// <param name="rightPoint">The ending point.</param>
        /// <param name="value">The value that a y value is going to be calculated for.</param>
        /// <remarks>
        /// The equation is: <math>valueToInterpolateTo - Y_range/(1+exp(steepness*(x-x_0)/X_range))</math>,
        /// where <c>Y_range</c> is the value being interpolated to minus the starting value, 
        /// <c>X_range</c> is the distance between the ending and starting x values,
        /// <c>steepness</c> is a user defined parameter that expresses how dramatic the change is
        /// from the starting value to the ending value,
        /// <c>x_0</c> is the year at which the function should be at the middle of the starting
        /// and ending values.
        /// </remarks>
        /// <returns>The interpolated y value for the given x.</returns>
        internal override double Interpolate( XYDataPoint leftPoint, XYDataPoint rightPoint, double value ) {
            double medianX = _medianXValue;
            // This also catches the unparsed default of 0, which lies before any positive year
            // range.
            if (_medianXValue < leftPoint.X || _medianXValue > rightPoint.X) {
                medianX = (rightPoint.X - leftPoint.X) / 2 + leftPoint.X;
            }
            // Example: (2010, 0) to (2030, 100), steepness 10, median 2020. The curve gives 50 at
            // 2020, about 0.67 at 2010 and about 99.33 at 2030, so the ends approach the points
            // but do not reach them.
            return rightPoint.Y - ( rightPoint.Y - leftPoint.Y ) / ( 1 + Math.Exp( _steepness * ( ( value - medianX ) / ( rightPoint.X - leftPoint.X ) ) ) );
        }

        /// <summary>
        /// Implements the Clone pattern for the object (shallow-copy).
        /// </summary>
        internal override InterpolationFunction Clone() {
            // A shallow copy is enough because all fields are plain values.
            return this.MemberwiseClone() as InterpolationFunction;
        }

        public double Steepness { get { return _steepness; } }
        public double MedianXValue { get { return _medianXValue; } }

        /// <summary>
        /// The default when no steepness node is parsed. A negative value makes the curve run from
        /// the right y value toward the left one.
        /// </summary>
        private double _steepness = 10;
    }
}
