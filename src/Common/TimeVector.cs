namespace Common
{
    /// <summary>
    /// A fixed-length vector of values over time. The index is the period or year that the
    /// concrete vector maps to a slot.
    /// </summary>
    public abstract class TimeVector<T>
    {
        protected T[] _data;

        protected TimeVector(int length, T fill)
        {
            _data = new T[length];
            // A fill is a starting value only: a MyValue fill stays "not set".
            if (fill is MyValue m) fill = (T)(object)m.AsUninited();
            for (int i = 0; i < length; i++) _data[i] = fill;
        }

        protected abstract int Slot(int index);

        public T this[int index]
        {
            get { return _data[Slot(index)]; }
            set { _data[Slot(index)] = value; }
        }

        public int Length { get { return _data.Length; } }

        /// <summary>Sets every slot to the value.</summary>
        public void Assign(T value)
        {
            for (int i = 0; i < _data.Length; i++) _data[i] = value;
        }
    }

    /// <summary>One value for each model period, sized from Modeltime when it is created.</summary>
    public class PeriodVector<T> : TimeVector<T>
    {
        public PeriodVector() : this(default(T)) { }

        public PeriodVector(T fill) : base(Xcam.Utils.Modeltime.Instance.MaxPeriod, fill) { }

        protected override int Slot(int period) { return period; }

        /// <summary>Copies the slots; reference elements are shared.</summary>
        public PeriodVector<T> Clone()
        {
            PeriodVector<T> copy = (PeriodVector<T>)MemberwiseClone();
            copy._data = (T[])_data.Clone();
            return copy;
        }
    }

    /// <summary>One value for each calendar year from startYear to endYear, both included.</summary>
    public class YearVector<T> : TimeVector<T>
    {
        private readonly int _startYear;

        public YearVector(int startYear, int endYear) : this(startYear, endYear, default(T)) { }

        public YearVector(int startYear, int endYear, T fill) : base(endYear - startYear + 1, fill)
        {
            _startYear = startYear;
        }

        protected override int Slot(int year) { return year - _startYear; }
    }
}
