namespace Xcam.Utils
{
    /// <summary>
    /// Counts the model's calculations: a full pass of the ordering counts 1, a partial pass the
    /// fraction of the ordering it calculated.
    /// </summary>
    public class CalcCounter
    {
        private double _periodCount;
        private double _totalCount;

        public int PeriodCount { get { return (int)_periodCount; } }

        public int TotalCount { get { return (int)_totalCount; } }

        /// <summary>The XML name of the solver component that is calculating now.</summary>
        public string CurrentMethod { get; private set; }

        public void StartNewPeriod() { _periodCount = 0; }

        public void IncrementCount(double fraction)
        {
            _periodCount += fraction;
            _totalCount += fraction;
        }

        public void SetCurrentMethod(string solverXmlName) { CurrentMethod = solverXmlName; }
    }
}
