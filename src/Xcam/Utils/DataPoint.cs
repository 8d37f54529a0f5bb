namespace Xcam.Utils
{
    /// <summary>
    /// Base class giving access to the data points inside of classes derived from [[PointSet]].
    /// </summary>
    public abstract class DataPoint {
        
        /// <summary>
        /// Make a deep copy of this object.
        /// </summary>
        /// <returns></returns>
        internal abstract DataPoint Clone();

        /// <summary>
        /// Get the X value of the point.
        /// </summary>
        /// <returns></returns>
        public abstract double X { get; }

        /// <summary>
        /// Get the Y value of the point.
        /// </summary>
        /// <returns></returns>
        public abstract double Y { get; }
    }
}
