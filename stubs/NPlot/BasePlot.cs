// Part of the NPlot stand-in (NPlot is not served): the data shared by LinePlot and PointPlot, an
// abscissa array (numbers or DateTimes, which plot as ticks) and an ordinate array (numbers,
// nullable numbers skipped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace NPlot
{
    public abstract class BasePlot : IDrawable
    {
        public object AbscissaData { get; set; }

        public object DataSource { get; set; }

        internal bool AbscissaIsDateTime
        {
            get
            {
                if (AbscissaData is IEnumerable values)
                {
                    foreach (object value in values)
                    {
                        return value is DateTime;
                    }
                }

                return AbscissaData is DateTime[];
            }
        }

        /// <summary>
        /// Pairs the abscissa and ordinate values; pairs with a missing value are left out.
        /// </summary>
        internal List<KeyValuePair<double, double>> GetPoints()
        {
            List<KeyValuePair<double, double>> points = new List<KeyValuePair<double, double>>();
            List<double?> xs = ToDoubles(AbscissaData);
            List<double?> ys = ToDoubles(DataSource);

            for (int i = 0; i < Math.Min(xs.Count, ys.Count); i++)
            {
                if (xs[i].HasValue && ys[i].HasValue)
                {
                    points.Add(new KeyValuePair<double, double>(xs[i].Value, ys[i].Value));
                }
            }

            return points;
        }

        private static List<double?> ToDoubles(object data)
        {
            List<double?> result = new List<double?>();
            if (data is IEnumerable values)
            {
                foreach (object value in values)
                {
                    if (value == null)
                    {
                        result.Add(null);
                    }
                    else if (value is DateTime date)
                    {
                        result.Add(date.Ticks);
                    }
                    else
                    {
                        double d = Convert.ToDouble(value);
                        result.Add(double.IsNaN(d) ? (double?)null : d);
                    }
                }
            }

            return result;
        }

        public abstract void Draw(Graphics g, Rectangle plotArea, Axis xAxis, Axis yAxis);

        internal PointF ToPhysical(KeyValuePair<double, double> point, Rectangle plotArea, Axis xAxis, Axis yAxis)
        {
            return new PointF(xAxis.WorldToPhysical(point.Key, plotArea.Left, plotArea.Right), yAxis.WorldToPhysical(point.Value, plotArea.Bottom, plotArea.Top));
        }
    }
}
