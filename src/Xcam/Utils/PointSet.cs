using System;
using System.Collections.Generic;

namespace Xcam.Utils
{
    /// <summary>
    /// Virtual base class for all point sets used for curves and formulas.
    /// </summary>
    public abstract class PointSet {

        /// <summary>
        /// Performs a deep copy of the Point set. 
        /// All data including points are cloned.
        /// </summary>
        /// <returns></returns>
        internal abstract PointSet Clone();

        /*!
         * \brief Gets the maximum X value represented in the point set.
         * \return The maximum X value represented in the point set.
         */
        abstract public double MaxX { get; }

        /*!
         * \brief Gets the maximum Y value represented in this point set.
         * \return The maximum Y value represented in the point set.
         */
        abstract public double MaxY { get; }
        /*!
         * \brief Gets the minimum X value represented in the point set.
         * \return The minimum X value represented in the point set.
         */
        abstract public double MinX { get; }

        /*!
         * \brief Gets the minimum Y value represented in the point set.
         * \return The minimum Y value represented in the point set.
         */
        abstract public double MinY { get; }

        /*!
         * \brief Computes the points in this mapping, starting from the "lowest defined point on x axis" until the highest defined point on the x axis.
         * \param lowDomain Do not include point which have an x value lower then this.
         * \param highDomain Do not include point which have an x value higher than this.
         * \param minPoints The minimum about of points to calculate.
         * \return The set of X,Y pairs that have been computed.
         */
        internal abstract List<Tuple<double,double>> GetSortedPairs(double lowDomain = double.MinValue, double highDomain = double.MaxValue, int minPoints = 0);

        /*!
         * \brief Determine whether the point set contains a mapping to the specified X value.
         * \param xValue The X value to search for.
         * \return True if the set contains an X value equal to the specified X value, otherwise false.
         */
        internal abstract bool ContainsX(double x);

        /*!
         * \brief Determine whether the point set contains a mapping to the specified Y value.
         * \param yValue The Y value to search for.
         * \return True if the set contains a Y value equal to the specified Y value, otherwise false.
         */
        internal abstract bool ContainsY(double y);

        /*!
         * \brief Get the X value for a given Y value.
         * \param yValue The Y value for which to get the X value.
         * \return The X value corresponding to the specified Y value.
         */
        internal abstract double GetX(double yValue);

        /*!
         * \brief Get the Y value for a given X value.
         * \param xValue The x value to search for and retrieve the Y value.
         * \return The Y value corresponding to the given X value.
         */
        internal abstract double GetY(double xValue);

        /*!
         * \brief Gets the largest X value below the specified X value.
         * \param xValue X value from which to search for the nearest X value.
         * \return The nearest X value to the specified X value searching below.
         * \see getNearestXAbove() for the smallest X value above the specified value.
         */
        internal abstract double GetNearestXBelow(double xValue);

        /*!
         * \brief Gets the smallest X value above the specified X value.
         * \param xValue X value from which to search for the nearest X value.
         * \return The nearest X value to the specified X value searching above.
         * \see getNearestXBelow() for the largest X value below the specified value.
         */
        internal abstract double GetNearestXAbove(double xValue);

        /// <summary>
		/// Add a Data Point to this point set.
		/// </summary>
		/// <param> Point to add. This object will take ownership of it.</param>
        /// <returns> True if the point was successfully added, false if the point already existed. </returns>
        internal abstract bool AddPoint(DataPoint pt);
    }
}
