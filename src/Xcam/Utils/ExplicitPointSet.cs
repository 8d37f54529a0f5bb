using System;
using System.Collections.Generic;

namespace Xcam.Utils
{
    /// <summary>
    /// A class implementing [[PointSet]] which represents a set of points based of known given values.
    /// </summary>
    public class ExplicitPointSet : PointSet {

        /// <summary>
        /// Gets all the mapping points.
        /// </summary>
        /// <returns> The vector with all the mapping points. </returns>
        public List<DataPoint> Points { get { return _points; } } 	

        /// <summary>
        /// MemberwiseClone copies the reference to the list, so a new list of cloned points is
        /// needed to keep the two sets independent.
        /// </summary>
        internal override PointSet Clone() {
            ExplicitPointSet newPointSet = this.MemberwiseClone() as ExplicitPointSet;
            newPointSet._points = new List<DataPoint>();
            foreach(var point in _points) {
                newPointSet._points.Add(point.Clone());
            }
            return newPointSet;
        }

        /// <summary>
        /// Adds a mapping point to the mapping set.
        /// </summary>
        /// <description> It has to be noted that this method is going to accept repeated values in X and Y.
        /// This class is just a simple container for this kind of mapping.
        /// It is the client responsability to check for repeatetimess on YX values.</description>
        /// <param name="newPoint"> The new x,y point to add. </param>
        /// <returns> True if the point successfully added, false if it already existed. </returns>
        internal override bool AddPoint(DataPoint point) {
            // Checks reference identity only, so a different object with the same coordinates is
            // still added.
            bool exists = false;
            foreach(DataPoint p in _points) {
                if(p == point) {
                    exists = true;
                    break;
                }
            }
            if(!exists)
                _points.Add(point);
            return !exists;
        }

        public override double MaxX {
            get {
                // An empty set returns double.MinValue, and Min* returns double.MaxValue, rather
                // than throwing.
                double max = double.MinValue;
                foreach(DataPoint p in _points) {
                    if(p.X > max)
                        max = p.X;
                }
                return max;
            }
        }

        public override double MaxY {
            get {
                double max = double.MinValue;
                foreach(DataPoint p in _points) {
                    if(p.Y > max)
                        max = p.Y;
                }
                return max;
            }
        }

        public override double MinX {
            get {
                double min = double.MaxValue;
                foreach(DataPoint p in _points) {
                    if(p.X < min)
                        min = p.X;
                }
                return min;
            }
        }

        public override double MinY {
            get {
                double min = double.MaxValue;
                foreach(DataPoint p in _points) {
                    if(p.Y < min)
                        min = p.Y;
                }
                return min;
            }
        }

        internal override List<Tuple<double, double>> GetSortedPairs(double lowDomain = double.MinValue, double highDomain = double.MaxValue, int minPoints = 0) {
            // Above function essentially sorts the points in the same order x increases
            DataPoint[] orderedPts = _points.ToArray();
            // The sort is by DataPointComparer, assumed here to order by X; minPoints is ignored,
            // and only stored points inside the inclusive bounds are returned.
            Array.Sort(orderedPts, new DataPointComparer());

            List<Tuple<double,double>> valuesInDomain = new List<Tuple<double,double>>();
            foreach(DataPoint val in orderedPts) {
                if(val.X >= lowDomain && val.X <= highDomain) {
                    valuesInDomain.Add(new Tuple<double,double>(val.X, val.Y ));
                }
            }
            return valuesInDomain;
        }

        internal override bool ContainsX(double x) {
            return FindX(x) != null;
        }

        internal override bool ContainsY(double y) {
            return FindY(y) != null;
        }

        /// <summary>
        /// Returns double.MaxValue when no X lies strictly above; the matching Below method returns
        /// double.MinValue.
        /// </summary>
        internal override double GetNearestXAbove(double x) {
            double nearestXAbove = double.MaxValue;
            foreach(var pt in _points) {
                double curX = pt.X;
                if(curX > x && curX < nearestXAbove) {
                    nearestXAbove = curX;
                }
            }
            return nearestXAbove;
        }

        internal override double GetNearestXBelow(double x) {
            double nearestXBelow = double.MinValue;
            foreach(var pt in _points) {
                double curX = pt.X;
                if(curX < x && curX > nearestXBelow) {
                    nearestXBelow = curX;
                }
            }
            return nearestXBelow;
        }

        internal override double GetX(double yValue) {
            DataPoint pt = FindY(yValue);
            // A missing value is reported as double.MaxValue, not by an exception, so callers must
            // check for it.
            if(pt == null)
                return double.MaxValue;
            return pt.X;
        }

        internal override double GetY(double xValue) {
            DataPoint pt = FindX(xValue);
            if(pt == null)
                return double.MaxValue;
            return pt.Y;
        }

        private DataPoint FindX(double xValue) {

            // linear search for first match
            DataPoint result = null;
            foreach(var pt in _points) {
                // Uses the 1E-10 absolute tolerance and returns the first match in insertion order
                // when values repeat.
                if(Util.IsEqual(xValue, pt.X)) {
                    result = pt;
                    break;
                }
            }
            return result;
        }

        private DataPoint FindY(double yValue) {
            // linear search for first match
            DataPoint result = null;
            foreach(var pt in _points) {
                if(Util.IsEqual(yValue, pt.Y)) {
                    result = pt;
                    break;
                }
            }
            return result;
        }

        private List<DataPoint> _points = new List<DataPoint>();
    }

}
