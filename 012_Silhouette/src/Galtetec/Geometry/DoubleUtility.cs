using System;
using System.Linq;

namespace Galtetec.Geometry
{
    /// <summary>
    /// Universal double conditioning functions.
    /// </summary>
    public static class DoubleUtility
    {
        public static bool NearlyEqual(double a, double b, double epsilon = 0.0000001f)
        {
            double absA = Math.Abs(a);
            double absB = Math.Abs(b);
            double diff = Math.Abs(a - b);

            // Equal values return early; infinities would otherwise give NaN or infinite
            // differences.
            if (a == b)
            { // shortcut, handles infinities
                return true;
            }
            else if (a == 0 || b == 0 || diff < double.Epsilon)
            {
                // a or b is zero or both are extremely close to it
                // relative error is less meaningful here
                return diff < epsilon;
            }
            else
            { // use relative error
                // Relative test: for a=100 and b=100.1, the result is 0.1/200.1, about 5e-4.
                return diff / (absA + absB) < epsilon;
            }
        }

        public static double RMS(double[] d)
        {
            if (d == null || d.Length == 0) return double.NaN; // invalid param
            double sum = 0;
            for (int i = 0; i<d.Length; i++)
            { sum = sum + Math.Pow(d[i], 2); }
            return Math.Sqrt(sum / d.Length);
        }

        /// <summary>
        /// Sorts a copy; even lengths average the two middle values, and empty or null input
        /// returns NaN.
        /// </summary>
        public static double Median(this double[] d)
        {
            if (d == null || d.Length == 0) return double.NaN;
            double[] sorted = d.OrderBy(x => x).ToArray();
            if (sorted.Length % 2 == 1)
                return sorted[(sorted.Length / 2)];
            else
                return (sorted[(sorted.Length / 2)-1] + sorted[(sorted.Length / 2)]) / 2;

        }
    }
}
