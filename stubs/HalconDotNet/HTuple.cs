// Stand-in for MVTec HALCON's HTuple: a real tuple of integers, reals, strings and handles,
// with the conversions, operators and Tuple* operations the project uses, computed for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace HalconDotNet
{
    public class HTuple
    {
        private readonly List<object> values;

        public HTuple()
        {
            values = new List<object>();
        }

        public HTuple(HTuple tuple)
        {
            values = new List<object>(tuple.values);
        }

        internal HTuple(IEnumerable<object> elements)
        {
            values = elements.Select(Normalize).ToList();
        }

        private static object Normalize(object element)
        {
            if (element is int || element is short || element is byte || element is bool)
                return Convert.ToInt64(element);
            if (element is float)
                return Convert.ToDouble(element);
            return element;
        }

        public int Length
        {
            get { return values.Count; }
        }

        public HTuple this[int index]
        {
            // This indexer only reads, giving a one-element copy, while HALCON's HTuple indexer
            // also allows assignment.
            get { return new HTuple(new[] { values[index] }); }
        }

        internal object[] Elements
        {
            get { return values.ToArray(); }
        }

        internal object Single()
        {
            if (values.Count != 1)
                throw new HOperatorException("tuple has " + values.Count + " elements, one expected");
            return values[0];
        }

        public HTuple Clone()
        {
            return new HTuple(this);
        }

        public static implicit operator HTuple(int value)
        {
            return new HTuple(new object[] { value });
        }

        public static implicit operator HTuple(long value)
        {
            return new HTuple(new object[] { value });
        }

        public static implicit operator HTuple(double value)
        {
            return new HTuple(new object[] { value });
        }

        public static implicit operator HTuple(string value)
        {
            return new HTuple(new object[] { value });
        }

        public static implicit operator HTuple(IntPtr value)
        {
            return new HTuple(new object[] { value.ToInt64() });
        }

        public static explicit operator int(HTuple tuple)
        {
            return Convert.ToInt32(tuple.Single(), CultureInfo.InvariantCulture);
        }

        public static explicit operator double(HTuple tuple)
        {
            return Convert.ToDouble(tuple.Single(), CultureInfo.InvariantCulture);
        }

        public static implicit operator string(HTuple tuple)
        {
            return Convert.ToString(tuple.Single(), CultureInfo.InvariantCulture);
        }

        internal IntPtr ToIntPtr()
        {
            return new IntPtr(Convert.ToInt64(Single()));
        }

        private static HTuple Elementwise(HTuple a, HTuple b, Func<object, object, object> operation)
        {
            if (a.Length == 0 || b.Length == 0)
                return new HTuple();
            if (a.Length != b.Length && a.Length != 1 && b.Length != 1)
                throw new HOperatorException("tuples of different lengths");
            int length = Math.Max(a.Length, b.Length);
            List<object> result = new List<object>();
            for (int i = 0; i < length; i++)
                result.Add(operation(a.values[a.Length == 1 ? 0 : i], b.values[b.Length == 1 ? 0 : i]));
            return new HTuple(result);
        }

        private static HTuple Arithmetic(HTuple a, HTuple b, Func<long, long, long> integers, Func<double, double, double> reals)
        {
            return Elementwise(a, b, (x, y) =>
            {
                if (x is string || y is string)
                    throw new HOperatorException("arithmetic on a string");
                if (x is long && y is long)
                    return integers((long)x, (long)y);
                return reals(Convert.ToDouble(x), Convert.ToDouble(y));
            });
        }

        public static HTuple operator +(HTuple a, HTuple b)
        {
            return Elementwise(a, b, (x, y) =>
            {
                if (x is string || y is string)
                    return Convert.ToString(x, CultureInfo.InvariantCulture) + Convert.ToString(y, CultureInfo.InvariantCulture);
                if (x is long && y is long)
                    return (long)x + (long)y;
                return Convert.ToDouble(x) + Convert.ToDouble(y);
            });
        }

        public static HTuple operator +(HTuple a, string b)
        {
            return a + (HTuple)b;
        }

        public static HTuple operator -(HTuple a, HTuple b)
        {
            return Arithmetic(a, b, (x, y) => x - y, (x, y) => x - y);
        }

        public static HTuple operator *(HTuple a, HTuple b)
        {
            return Arithmetic(a, b, (x, y) => x * y, (x, y) => x * y);
        }

        public static HTuple operator /(HTuple a, HTuple b)
        {
            return Arithmetic(a, b, (x, y) => x / y, (x, y) => x / y);
        }

        private static int Compare(object x, object y)
        {
            if (x is string || y is string)
            {
                if (!(x is string && y is string))
                    throw new HOperatorException("comparison of a string with a number");
                return string.CompareOrdinal((string)x, (string)y);
            }
            if (x is long && y is long)
                return ((long)x).CompareTo((long)y);
            if ((x is long || x is double) && (y is long || y is double))
                return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
            return Equals(x, y) ? 0 : 1;
        }

        private int CompareTo(HTuple other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
            {
                int result = Compare(values[i], other.values[i]);
                if (result != 0)
                    return result;
            }
            return Length.CompareTo(other.Length);
        }

        private static bool SameElements(HTuple a, HTuple b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                bool number = !(a.values[i] is string) && !(b.values[i] is string);
                bool text = a.values[i] is string && b.values[i] is string;
                if (!(number || text) || Compare(a.values[i], b.values[i]) != 0)
                    return false;
            }
            return true;
        }

        public HTuple TupleEqual(HTuple tuple)
        {
            return SameElements(this, tuple) ? 1 : 0;
        }

        public HTuple TupleNotEqual(HTuple tuple)
        {
            return SameElements(this, tuple) ? 0 : 1;
        }

        public HTuple TupleGreater(HTuple tuple)
        {
            return CompareTo(tuple) > 0 ? 1 : 0;
        }

        public HTuple TupleOr(HTuple tuple)
        {
            return Elementwise(this, tuple, (x, y) => (Convert.ToInt64(x) != 0 || Convert.ToInt64(y) != 0) ? 1L : 0L);
        }

        public HTuple TupleLength()
        {
            return Length;
        }

        public HTuple TupleSelect(HTuple index)
        {
            return new HTuple(index.values.Select(i => values[Convert.ToInt32(i)]));
        }

        public HTuple TupleConcat(HTuple tuple)
        {
            return new HTuple(values.Concat(tuple.values));
        }

        public HTuple TupleRad()
        {
            return new HTuple(values.Select(v => (object)(Convert.ToDouble(v) * Math.PI / 180.0)));
        }

        public override string ToString()
        {
            string text = string.Join(",", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
            return values.Count == 1 ? text : "[" + text + "]";
        }
    }
}
