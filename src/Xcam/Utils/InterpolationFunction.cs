using System;
using System.Xml;

namespace Xcam.Utils
{
    /// <summary>
    /// Abstract class that different interpolation functions will derive from.
    /// </summary>
    public abstract class InterpolationFunction : IParsable, IRoundTrippable
    {
        /// <summary>
        /// Name of the concrete function. Create matches it against each subclass's XmlNameStatic.
        /// </summary>
        public abstract string XmlName { get; }
        public static string XmlNameStatic
        {
            get { return "interpolation-function"; }
        }

        /// <summary>
        /// Static method to create a specific concrete implementation of an interpolation function
        /// </summary>
        /// <param name="functionName">Passed in the specific XML Node</param>
        /// <returns>A specific interpolation function based on the XML node</returns>
        internal static InterpolationFunction Create(string functionName)
        {
            // Names are compared by exact, case-sensitive equality. A new subclass must be added
            // here, or its name throws ApplicationException.
            if (functionName == LinearInterpolationFunction.XmlNameStatic) {
                return new LinearInterpolationFunction();
            }
            else if (functionName == FixedInterpolationFunction.XmlNameStatic) {
                return new FixedInterpolationFunction();
            }
            else if (functionName == SCurveInterpolationFunction.XmlNameStatic) {
                return new SCurveInterpolationFunction();
            }
            
            throw new ApplicationException(string.Format(
                "InterpolationFunction.CreateFromXml:unknown function: {0}", functionName ) );
        }

        public abstract void ParseXml(XmlNode node);
        /// <summary>
        /// Concrete implementations need to evaluate the "interpolated" value
        /// given two points (left and right) and the domain value for the interpolation 
        /// function.
        /// </summary>
        /// <param name="leftPoint">The left X,Y points representing the left X,Y points that maps the range dimension of the interpolation function</param>
        /// <param name="rightPoint">The right X,Y points representing the right X,Y points that maps the range dimension of the interpolation function</param>
        /// <param name="value">This is the domain dimension of the interpolation function</param>
        /// <returns>Returns a double representing the "interpolated" value based on the XY points and the interpolation algorithm</returns>
        internal abstract double Interpolate(XYDataPoint leftPoint, XYDataPoint rightPoint, double value);
        /// <summary>
        /// Returns a copy that can be held independently of the original instance.
        /// </summary>
        internal abstract InterpolationFunction Clone();
    }
}
