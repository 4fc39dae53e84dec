// Stand-in for NPlot.Axis (NPlot is not served): a world range with ticks, labels and how they are
// shown. An axis that carries DateTime data holds ticks and labels its ticks as dates.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace NPlot
{
    public class Axis
    {
        private const int MaxTicks = 8;

        public double WorldMin { get; set; } = double.NaN;

        public double WorldMax { get; set; } = double.NaN;

        public string Label { get; set; }

        public string NumberFormat { get; set; }

        public float TicksLabelAngle { get; set; }

        public bool TickTextNextToAxis { get; set; }

        public bool FlipTicksLabel { get; set; }

        public bool TicksCrossAxis { get; set; }

        public bool Hidden { get; set; }

        public Color Color { get; set; } = Color.Black;

        internal bool IsDateTime { get; set; }

        internal bool HasRange => !double.IsNaN(WorldMin) && !double.IsNaN(WorldMax);

        /// <summary>
        /// Widens the world range to take in the value.
        /// </summary>
        internal void Include(double value)
        {
            WorldMin = double.IsNaN(WorldMin) ? value : Math.Min(WorldMin, value);
            WorldMax = double.IsNaN(WorldMax) ? value : Math.Max(WorldMax, value);
        }

        internal float WorldToPhysical(double value, float physicalMin, float physicalMax)
        {
            double min = HasRange ? WorldMin : 0;
            double max = HasRange ? WorldMax : 1;
            if (max <= min)
            {
                max = min + 1;
            }

            return (float)(physicalMin + ((value - min) / (max - min) * (physicalMax - physicalMin)));
        }

        internal IEnumerable<double> GetTicks()
        {
            if (!HasRange || WorldMax <= WorldMin)
            {
                yield break;
            }

            if (IsDateTime)
            {
                // Whole days, weeks or months, so that no more than MaxTicks fall in the range.
                double[] stepsInDays = { 1, 2, 7, 14, 28, 56, 91, 182, 365, 730, 1825, 3650 };
                double spanDays = (WorldMax - WorldMin) / TimeSpan.TicksPerDay;
                double step = stepsInDays[stepsInDays.Length - 1];
                foreach (double s in stepsInDays)
                {
                    if (spanDays / s <= MaxTicks)
                    {
                        step = s;
                        break;
                    }
                }

                DateTime first = new DateTime((long)Math.Max(WorldMin, DateTime.MinValue.Ticks)).Date;
                for (DateTime d = first; d.Ticks <= WorldMax; d = d.AddDays(step))
                {
                    if (d.Ticks >= WorldMin)
                    {
                        yield return d.Ticks;
                    }
                }
            }
            else
            {
                // A 1, 2 or 5 times a power of ten step.
                double rough = (WorldMax - WorldMin) / MaxTicks;
                double power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
                double step = power * 10;
                foreach (double m in new double[] { 1, 2, 5, 10 })
                {
                    if (power * m >= rough)
                    {
                        step = power * m;
                        break;
                    }
                }

                for (double v = Math.Ceiling(WorldMin / step) * step; v <= WorldMax + (step * 1e-9); v += step)
                {
                    yield return Math.Abs(v) < step * 1e-9 ? 0 : v;
                }
            }
        }

        internal string FormatTick(double value)
        {
            object shown = IsDateTime ? (object)new DateTime((long)value) : value;
            string format = NumberFormat;

            if (string.IsNullOrEmpty(format))
            {
                return IsDateTime ? ((DateTime)shown).ToString("d", CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, "{0:g5}", value);
            }

            if (format.Contains("{0"))
            {
                return string.Format(CultureInfo.CurrentCulture, format, shown);
            }

            return IsDateTime ? ((DateTime)shown).ToString(format, CultureInfo.CurrentCulture) : value.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
