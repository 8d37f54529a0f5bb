using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

using Xcam.Containers;

namespace Xcam.Utils
{
    /// <summary>
    /// Shared numeric constants, tolerances and small helpers for the model; the unit conversion
    /// factors below are plain multipliers, so CVRT_TG_MT turns 500 Tg into 0.5 Mt.
    /// </summary>
    public static class Util
    {
        public const double CVRT90 = 2.212;
        internal const double JPERBTU = 1055.0;
        internal const double GIGA = 1E+09;
        internal const double CVRT_TG_MT = 0.001;

        /// <summary>
        /// Appends size null entries after whatever the list already holds, so a list holding 3
        /// items and resized to 5 ends with 8 entries; setting Capacity below the current Count
        /// throws.
        /// </summary>
        public static void ResizeList<T>(List<T> list, int size) where T : class {
            list.Capacity = size;
            for(int i = 0; i < size; i++) 
                list.Add(null);
        }
        
        /**
     * \warning This "arbitrarily" large number may interact with other arbitrary constants and conditions
     * throughout the model so use with care.
     * In other code, uninitialized values are sometimes set to -1.0, so we need a value here that is
     * noticeably different from that, but so large that any inappropriate calculation or conversion will
     * be immediately noticed.
     */

        public static double UninitializedNumber {
            // Kept apart from the -1.0 also used for unset values, and a million times larger in
            // magnitude, so any arithmetic that uses it shows up at once in results.
            get { return -1E+06; }
        }

        //! Set all of the values in an array to a passed in value.
        public static void InitArray(double[] array, double value) {
            for(int i = 0; i < array.Length; i++)
                array[i] = value;
        }

        //! Linear Interpolate the value of Y given X1,X2,Y1 and Y2
        //!  y = {(x-x1)*(y2-y1)/(x2-x1)} + y1
        //! \param x Independent variable of the line we use for the calculation.
        //! \param x2 Upper limit of the independent variable
        //! \param x1 Lower limit of the independent variable
        //! \param y2 Value of the dependent variable when x = x2
        //! \param y1 Value of the dependent variable when x = x1
        //! \return The value of y attained by using the coordinates specified by the arguments.
        internal static double LinearInterpolateY(double x, double x1, double x2, double y1, double y2) {

            // Equal x bounds would divide by zero, so a vertical span yields y1 instead of
            // infinity or NaN.
            if(x1 == x2)
                return y1;

            // With x1=0, x2=10, y1=2, y2=4 and x=5, this gives 5*2/10+2 = 3; x outside [x1,x2]
            // extrapolates along the same line rather than clamping.
            return ((x - x1 ) * (y2 - y1) / (x2 - x1)) + y1;
        }

        /// <summary>
        /// Logs a severe message naming the caller and file but does not throw, so execution goes
        /// on after a failed check.
        /// </summary>
        public static void Assert(bool predicate, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "") {
            if(!predicate) {
                string sourcefile = Path.GetFileName(sourceFilePath);
                Logger.Default.Log(Logger.Level.Severe, "Assertion failed. [" + sourcefile + ": " + memberName + "]");
            }
        }

        /// <summary>
        /// Returns the first item with an exactly matching name, or default(T) (null for reference
        /// types) when none matches.
        /// </summary>
        internal static T SearchForValue<T>(List<T> list, string name) where T : INamed {
            foreach(T item in list) {
                if(item.Name == name)
                    return item;
            }
            return default(T);
        }

        /// <summary>
        /// Sums into an existing entry, so adding 2 and then 3 under one key leaves 5.
        /// </summary>
        internal static void AddKeyValueToMap<TKey>(TKey key, double value, IDictionary<TKey, double> map) {
            if(!map.ContainsKey(key))
                map.Add(key, value);
            else
                map[key] += value;
        }

        /// <summary>
        /// Overwrites an existing entry rather than summing it.
        /// </summary>
        internal static void AssignKeyValueToMap<TKey, TValue>(TKey key, TValue value, IDictionary<TKey, TValue> map) {
            if(!map.ContainsKey(key))
                map.Add(key, value);
            else
                map[key] = value;
        }

        /*!
     * \brief Test if a floting point value is valid (not NaN)
     * \param value The floting point value to check
     * \return If the value is valid
     */
        internal static bool IsValidNumber(double value) {
            // NaN is the only double that is not equal to itself, so this is false just for NaN;
            // infinities count as valid.
            return value == value;
        }

        //! Return a string containing the directory that is part of the file path.
        internal static string GetFolderOfFile(string filePath) {
            // Splits on either separator, so "log/x.log" and "log\\x.log" both give "log".
            int loc = filePath.LastIndexOfAny(new[] { '\\', '/' });
            string res = filePath.Substring(0, loc);
            return res;
        }

        /**
         * \brief Generates a string containing the name of the given item's type, enclosed in brackets.
         */
        public static string GetTypeString(object item) {
            return string.Format("[{0}]",item.GetType().Name);
        }

        /// <summary>
        /// Absolute tolerance, not relative: 1E-10 is tight for large magnitudes and loose for
        /// values near zero.
        /// </summary>
        internal static bool IsEqual(double firstValue, double secondValue, double tolerance = 1E-10) {
            return Math.Abs(firstValue - secondValue) <= tolerance;
        }

        public static double LargeNumber {
            get { return 1E+06; }
        }

        public static double SmallNumber {
            get { return 1.0E-06; }
        }

        public static double VerySmallNumber {
            get { return 1E-08; }
        }

        public static double TinyNumber {
            get { return 1E-16; }
        }

        /// <summary>
        /// Zero counts as positive, so the result is never 0.
        /// </summary>
        internal static int Sign(double number) {
            return (number < 0.0) ? -1 : 1;
        }

        /**
         * \brief This function is to convert things like "value_to_arbtCproduction(EJ)" into
         * "value_to_arbtCproduction_EJ_". The rules in GRAPHVIZ regarding IDs can be found here:
         * http://www.graphviz.org/content/ID. It basically says we can't have anything other than
         * letters, underscores and numbers so no spaces, parenthesis or dashes.
         */

        public static string MakeStringGraphvizCompatible(string str) {
            // Only parentheses, spaces and hyphens are replaced; other characters pass through
            // unchanged.
            str = str.Replace('(', '_');
            str = str.Replace(')', '_');
            str = str.Replace(' ', '_');
            return str.Replace('-', '_');
        }

        public static string VectorToCSVString(MathNet.Numerics.LinearAlgebra.Double.Vector v) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for(int i = 0; i < v.Count; i++) {
                // Every value is followed by a comma, including the last, so each line ends with a
                // trailing comma.
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0:f16},", v[i]);
            }
            return builder.ToString();
        }

        public static string MatrixToCSVString(MathNet.Numerics.LinearAlgebra.Double.Matrix m) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for(int i = 0; i < m.RowCount; i++) {
                for(int j = 0; j < m.ColumnCount; j++) {
                    builder.AppendFormat(CultureInfo.InvariantCulture, "{0:f16},", m[i,j]);
                }

                builder.AppendLine();
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// Ordinal comparison, so ordering is by character code and is case-sensitive.
    /// </summary>
    struct NameComparer : IComparer<INamed> {
        public int Compare(INamed left, INamed right) {
            return String.CompareOrdinal(left.Name, right.Name);
        }
    }

    /*!
 * \brief An ordering for pairs of names which compares the first names and then
 *         the second names.
 */
    struct TupleComparer : IComparer<Tuple<string, string>> {
        public int Compare (Tuple<string,string> left, Tuple<string, string> right) {
            int val = String.CompareOrdinal(left.Item1, right.Item1);
            if(val == 0)
                return String.CompareOrdinal(left.Item2, right.Item2);
            return val;
        }        
    }

    // comparer for ordering vertices based on their id
    struct VertexComparer : IComparer<CalcVertex> {
        public int Compare(CalcVertex left, CalcVertex right) {
            return left.Id.CompareTo(right.Id);
        }
    }


}
