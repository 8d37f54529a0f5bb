/*
 * PointSetCurve answers curve queries over a stored PointSet by linear interpolation between
 * stored points. GetY interpolates between the nearest stored x values and extends the line
 * through the two nearest points when x lies outside them. GetX inverts that by y, and GetIntegral
 * applies the trapezoid rule to sorted pairs, adding interpolated end points at finite bounds.
 * GetDiscountedValue sums GetY at whole-number steps. XYDataPoint is a plain point, and
 * DataPointComparer orders points by X alone.
 */
using System;
using System.Collections.Generic;
using Common;

namespace Xcam.Utils
{
    public class PointSetCurve : Curve
    {
        /// <summary>
        /// Every query and Clone read this field, so a point set must be supplied before the curve
        /// is used.
        /// </summary>
        private PointSet _pointSet;
        
        public PointSetCurve(PointSet pointSet = null) {
            _pointSet = pointSet;
        }

		public override Curve Clone()
		{
			PointSetCurve retval = this.MemberwiseClone () as PointSetCurve;
			// MemberwiseClone copies only the reference, so the copy gets the result of
			// PointSet.Clone instead of sharing this curve's set.
			retval._pointSet = this._pointSet.Clone ();
			return retval;
		}

		public static string XmlNameStatic {
			get {return "PointSetCurve";}
		}

		public override double MaxX {
            get { return _pointSet.MaxX; }
        }

        public override double MaxY {
            get { return _pointSet.MaxY; }
        }

        public override double MinX {
            get { return _pointSet.MinX; }
        }

        public override double MinY {
            get { return _pointSet.MinY; }
        }

        internal override List<Tuple<double, double>> GetSortedPairs(
            double lowDomain = double.MinValue, 
            double highDomain = double.MaxValue,
            int minPoints = 0
        ) {
            return _pointSet.GetSortedPairs(lowDomain, highDomain, minPoints);
        }

        /// <summary>
        /// Trapezoid-rule integral over [lowDomain, highDomain]. With no points in the range the
        /// result is 0, unless the range lies between two stored points, where it is interpolated.
        /// </summary>
        internal double GetIntegral(double lowDomain, double highDomain) {
             var pairs = _pointSet.GetSortedPairs(lowDomain, highDomain);
            // This handles a range that lies wholly between two stored points. Only the low end is
            // added, and the block below adds the high end. Example: points (0,0) and (10,10) over
            // [2,4] give (2,2) and (4,4), so the sum is 0.5*2*(2+4) = 6.
            if(pairs.Count == 0 && lowDomain < highDomain
                && _pointSet.GetNearestXBelow(lowDomain) != double.MinValue
                && _pointSet.GetNearestXAbove(highDomain) != double.MaxValue) {
                pairs.Add(Tuple.Create(lowDomain, GetY(lowDomain)));
            }

            double sum = 0;
            if(pairs.Count > 0) {
                // MinValue and MaxValue mean no bound. No end point is added then, so integration
                // stops at the outermost stored point.
                if(lowDomain != double.MinValue && ! Util.IsEqual(pairs[0].Item1, lowDomain)) {
                    var p = Tuple.Create(lowDomain, GetY(lowDomain));
                    pairs.Insert(0, p);
                }
                if(highDomain != double.MaxValue && !Util.IsEqual(pairs[pairs.Count - 1].Item1, highDomain)) {
                    var p = Tuple.Create(highDomain, GetY(highDomain));
                    pairs.Add(p);
                }

                // Each adjacent pair adds one trapezoid. Pairs are in x order, so deltaX is not
                // negative.
                for(int i = 1; i < pairs.Count; ++i) {
                    double deltaX = pairs[i].Item1 - pairs[i - 1].Item1;
                    sum += 0.5 * deltaX * (pairs[i].Item2 + pairs[i - 1].Item2);
                }
            }

            return sum;
        }    

        // returns a value of y for the specified value of x by interpolating between 
        // the nearest two points in the PointSet whose x values lie above and below
        internal override double GetY(double xValue) {
            double retval;
            if (_pointSet.ContainsX(xValue)) {
                retval = _pointSet.GetY(xValue);
            } else {

                Double xVal1  = _pointSet.GetNearestXBelow(xValue);
                Double xVal2  = _pointSet.GetNearestXAbove(xValue);

                // The code treats MinValue below and MaxValue above as having no neighbour on that
                // side. With neither, as for an empty set, the result is Double.MinValue.
                if (xVal1 == Double.MinValue && xVal2 == Double.MaxValue) {
                    retval = Double.MinValue;
                } else {

                        // Below every point, xVal1 becomes the second point above, so the line
                        // through the two lowest points is extended. A lone point returns its own
                        // y. Example: points (1,10) and (2,20) at x=0 give (0-2)*(10-20)/(1-2)+20
                        // = 0.
                        if (xVal1 == Double.MinValue) {
                            xVal1 = _pointSet.GetNearestXAbove(xVal2);
                            if (xVal1 == Double.MaxValue)
                                return _pointSet.GetY(xVal2);
                        }

                        if (xVal2 == Double.MaxValue) {
                            xVal2 = _pointSet.GetNearestXBelow(xVal1);
                            if (xVal2 == Double.MinValue)
                                return _pointSet.GetY(xVal1);
                        }

                        retval = LinearInterpolateY(xValue, xVal1, _pointSet.GetY(xVal1), xVal2, _pointSet.GetY(xVal2));
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the x for a y value, the inverse of GetY: a stored y gives its x, otherwise x is
        /// interpolated between the first pair of neighbouring points whose y values bracket it.
        /// Outside every pair, the two nearest points by y are used to extrapolate. Example: y = 15
        /// between (0,10) and (10,20) gives 5. An empty set gives Double.MinValue.
        /// </summary>
        internal override double GetX(double yValue) {
            if (_pointSet.ContainsY(yValue)) {
                return _pointSet.GetX(yValue);
            }

            var pairs = _pointSet.GetSortedPairs();
            if (pairs.Count == 0) {
                return Double.MinValue;
            }
            if (pairs.Count == 1) {
                return pairs[0].Item1;
            }

            for (int i = 1; i < pairs.Count; ++i) {
                double y1 = pairs[i - 1].Item2;
                double y2 = pairs[i].Item2;
                // Flat segments are skipped because equal y values would make LinearInterpolateX
                // divide by zero. Segments are scanned in x order, so on a curve that is not
                // monotone the first segment that brackets y wins.
                if (Math.Min(y1, y2) <= yValue && yValue <= Math.Max(y1, y2) && y1 != y2) {
                    return LinearInterpolateX(yValue, pairs[i - 1].Item1, y1, pairs[i].Item1, y2);
                }
            }

            // Not bracketed: extrapolate from the end whose y is nearer.
            int last = pairs.Count - 1;
            // Ties in distance go to the first segment.
            if (Math.Abs(yValue - pairs[0].Item2) <= Math.Abs(yValue - pairs[last].Item2)) {
                return LinearInterpolateX(yValue, pairs[0].Item1, pairs[0].Item2, pairs[1].Item1, pairs[1].Item2);
            }
            return LinearInterpolateX(yValue, pairs[last - 1].Item1, pairs[last - 1].Item2, pairs[last].Item1, pairs[last].Item2);
        }

        private double LinearInterpolateY(double xVal, double x1, double y1, double x2, double y2) {
            return ((xVal - x1) * (y2 - y1)/(x2 - x1)) + y1;
        }

        private double LinearInterpolateX(double yVal, double x1, double y1, double x2, double y2) {
            return ((yVal - y1) * (x2 - x1)/(y2 - y1)) + x1;
        }

        public PointSet PointSet { get { return _pointSet; } }

		/// <summary>
		/// The sum runs from lowerBound to upperBound inclusive, and each step's y is divided by
		/// (1+rate)^(steps from lowerBound). Example: bounds 0..1 with y=1 at both and rate 0.1
		/// give 1 + 1/1.1 ≈ 1.909.
		/// </summary>
		internal double GetDiscountedValue(int lowerBound, int upperBound, double discountRate) {
			Util.Assert( lowerBound <= upperBound );
			Util.Assert( discountRate >= 0 && discountRate <= 1 );
			double retval = 0;

			// The counter is a double so it can be passed straight to GetY and to the exponent.
			for (double i = lowerBound; i <= upperBound; ++i) {
				retval += GetY(i) / Math.Pow((1 + discountRate), (i - lowerBound));
			}
			Util.Assert(retval >= 0 && Util.IsValidNumber(retval));
			return retval;
		}

	}

    internal class XYDataPoint : DataPoint
    {
        private double _x;
        private double _y;

        public XYDataPoint(double x = 0, double y = 0)
        {
            _x = x;
            _y = y;
        }

        internal override DataPoint Clone()
        {
            return MemberwiseClone() as XYDataPoint;
        }

        public override double X { get { return _x; } }

        public override double Y { get { return _y; } }

        public override string ToString() {
            return String.Format("{0}: {1}, {2}", GetType().Name, _x, _y);
        }
    }

    /// <summary>
    /// Points with equal X compare as equal whatever their Y.
    /// </summary>
    internal struct DataPointComparer : IComparer<DataPoint>
    {
        public int Compare(DataPoint left, DataPoint right)
        {
            if (left.X < right.X) {
                return -1;
            } else if (left.X > right.X) {
                return 1;
            } else {
                return 0;
            }
        }        
    }
}
