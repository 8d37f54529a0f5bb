using System;
using System.Collections.Generic;

namespace Xcam.Utils
{
    /// <summary>
    /// Base class for all [[PointSet]] derived classes.
    /// </summary>
    public abstract class Curve {
        
        /// <summary>
        /// Creates a deep copy of the object.
        /// </summary>
        /// <returns></returns>
        public abstract Curve Clone();

        /// <summary>
        /// Gets the maximum x value.
        /// </summary>
        /// <returns> The maximum x value. </returns>
        public abstract double MaxX { get; }

        /// <summary>
		/// Gets the maximum y value.
		/// </summary>
		/// <returns> The maximum y value. </returns>
        public abstract double MaxY { get; }

        /// <summary>
        /// Gets the minimum x value.
        /// </summary>
		/// <returns> The minimum x value. </returns>
        public abstract double MinX { get; }

        /// <summary>
        /// Gets the mimimum y value.
        /// </summary>
		/// <returns> The minimum y value. </returns>
        public abstract double MinY { get; }

        /// <summary>
        /// Returns the X value for a Y value.
        /// </summary>
        /// <param name="yValue"> the Y value to search for. </param>
        /// <returns> The X value corresponding to the passed in Y value. </returns>
        internal abstract double GetX(double yValue);

        /// <summary>
		/// Returns the Y value for a X value.
		/// </summary>
		/// <param name="xValue"> the X value to search for. </param>
		/// <returns> The Y value corresponding to the passed in X value. </returns>
        internal abstract double GetY(double xValue);

        /// <summary>
        /// Creates a list of pairs with computed points.
        /// </summary>
		/// <description> Points are computed starting from the lowest defined point, until the highest defined point.</description>
		/// <param name="lowDomain"> The smallest point to compute for.</param>
		/// <param name="highDomain"> The largest point to compute for.</param>
		/// <param name="minPoints"> The minimum amount of points to compute for.</param>
		/// <returns> A vector of pairs which contain the points requested, sorted from lowest to highest.</returns>
        internal abstract List<Tuple<double, double>> GetSortedPairs(double lowDomain = double.MinValue, double highDomain = double.MaxValue, int minPoints = 0);

        /// <summary>
		/// Sets the title for this curve.
		/// </summary>
		/// <param name="title"> The title to use.</param>
        public string Title { get; internal set; }

        /// <summary>
        /// Sets the numeric label for this curve.
        /// </summary>
        /// <param name="numLbl"> The numeric label to use for this curve. </param>
        public int NumericalLabel { get; internal set; }

        /// <summary>
        /// Sets the X axis label for this curve.
        /// </summary>
		/// <param name="xAxisLabel"> The string to use for the X axis label.</param>
        public string XAxisLabel { get; internal set; }

        /// <summary>
        /// Sets the Y axis label for this curve.
        /// </summary>
		/// <param name="yAxisLabel"> The string to use for the Y axis label.</param>
        public string YAxisLabel { get; internal set; }

        /// <summary>
        /// Units are kept for subclasses and are not exposed publicly.
        /// </summary>
        protected string XAxisUnits { get; set; }
        protected string YAxisUnits { get; set; }
    }
}
