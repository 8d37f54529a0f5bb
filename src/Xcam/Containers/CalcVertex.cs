using System.Collections.Generic;

namespace Xcam.Containers
{
    /// <summary>
    /// A vertex of the calculation dependency graph: one activity (a price or demand calculation)
    /// that the ordering schedules.
    /// </summary>
    internal class CalcVertex
    {
        public CalcVertex(int id, IActivity activity)
        {
            Id = id;
            Activity = activity;
        }

        public int Id { get; private set; }

        public IActivity Activity { get; private set; }

        /// <summary>
        /// The dependency item whose price or demand vertex list holds this vertex.
        /// </summary>
        internal DependencyItem Item { get; set; }

        /// <summary>
        /// The vertices that must be calculated after this one.
        /// </summary>
        internal List<CalcVertex> OutEdges { get; } = new List<CalcVertex>();

        public override string ToString() { return Activity?.ToString() ?? Id.ToString(); }
    }
}
