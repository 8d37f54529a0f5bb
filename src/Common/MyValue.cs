using System;
using System.Globalization;

namespace Common
{
    /// <summary>
    /// A double that knows whether it has been set. Any assignment from a number sets it; the
    /// default value is 0 and not set.
    /// </summary>
    public struct MyValue : IFormattable
    {
        public enum Unit { undefined }

        private double _value;
        private bool _isInited;
        private Unit _unit;

        public MyValue(double value) : this(value, Unit.undefined) { }

        public MyValue(double value, Unit unit)
        {
            _value = value;
            _isInited = true;
            _unit = unit;
            Diff = 0;
        }

        /// <summary>True once a value was assigned.</summary>
        public bool IsInited { get { return _isInited; } }

        /// <summary>The derivative part of the value, used while the marketplace takes derivatives.</summary>
        public double Diff { get; set; }

        /// <summary>The same value, marked as not set (a vector's fill value).</summary>
        internal MyValue AsUninited()
        {
            MyValue v = this;
            v._isInited = false;
            return v;
        }

        public static implicit operator MyValue(double value) { return new MyValue(value); }

        public static implicit operator double(MyValue value) { return value._value; }

        public override bool Equals(object obj)
        {
            if (obj is MyValue other) return _value.Equals(other._value);
            if (obj is double d) return _value.Equals(d);
            return false;
        }

        public override int GetHashCode() { return _value.GetHashCode(); }

        public override string ToString() { return _value.ToString(CultureInfo.InvariantCulture); }

        public string ToString(string format) { return _value.ToString(format, CultureInfo.InvariantCulture); }

        public string ToString(string format, IFormatProvider formatProvider) { return _value.ToString(format, formatProvider); }
    }
}
