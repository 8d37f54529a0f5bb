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

        public override string ToString() { return Activity?.ToString() ?? Id.ToString(); }
    }
}
