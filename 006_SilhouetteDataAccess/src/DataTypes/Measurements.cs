/*
 * Collects an image count, optional area, depth, volume and perimeter values, the drawn outlines,
 * axes and rulers, and the baseline and zero flags.
 */
using Silhouette.Shared;

// ReSharper disable once CheckNamespace

namespace Silhouette.DataAccess.DataTypes
{
    public class Measurements
    {
        public int ImageCount { get; set; }
        public double? AreaReduction { get; set; }
        public int? DaysSinceBaseline { get; set; }               
        public double? Area { get; set; }
        public double? IslandArea { get; set; }
        public OutlineDetails[] Outlines { get; set; }

        public AxisMeasurement[] Axes { get; set; }

        public RulerMeasurement[] Rulers { get; set; }
        public double? AverageDepth { get; set; }

        public double? MaximumDepth { get; set; }
        public double? Volume { get; set; }
        public double? Perimeter { get; set; }
        public bool ZeroMeasurement { get; set; }
        public bool IsBaseline { get; set; }

        public Measurements()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// ImageCount, AreaReduction, DaysSinceBaseline, IsBaseline and the three arrays are not
        /// touched here, so they keep their type defaults: zero, null, null, false and null arrays
        /// rather than empty ones.
        /// </summary>
        private void SetDefaultValues()
        {
            Area = null;            
            IslandArea = null;            
            AverageDepth = null;            
            MaximumDepth = null;            
            Volume = null;
            Perimeter = null;
            ZeroMeasurement = false;
        }
    }
}
