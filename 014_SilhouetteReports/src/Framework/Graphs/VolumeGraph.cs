/*
 * Plots wound volume against assessment date on an NPlot bitmap surface. Measurements with a
 * volume are converted from storage units to the chosen display unit and drawn as maroon filled
 * circles; any point whose series is the current assessment is drawn a second time with the larger
 * current-assessment marker. The x-axis takes the caller's date range. The y-axis runs from zero
 * to 5% above the largest volume, and never below the shared minimum.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NPlot;
using PlotSurface2D = NPlot.Bitmap.PlotSurface2D;
using Silhouette.Reports.SingleAssessment.Model;
using MeasurementUtilities = Silhouette.Common.MeasurementUtilities;
using MeasurementUnit = Silhouette.Common.MeasurementUnit;
using MeasurementStorageUnits = Silhouette.DataAccess.DataTypes.MeasurementStorageUnits;

namespace Silhouette.Reports.Framework.Graphs
{
    internal class VolumeGraph : CustomGraph
    {
        private readonly MeasurementUnit volumeUnits;

        /// <summary>
        /// The unit chosen here drives both the value conversion and the units label.
        /// </summary>
        public VolumeGraph(MeasurementUnit volumeUnits)
        {
            this.volumeUnits = volumeUnits;
        }

        internal override int AddSeries(PlotSurface2D surface, ReportGraph graphData, double minDate, double maxDate)
        {
            if (graphData?.Measurements == null)
                return 0;
            // Null volumes are filtered out here, so the later null check always passes and the
            // list capacities match the points added.
            var measurements = graphData.Measurements.Where(sm => sm.Volume != null).ToList();
            var count = measurements.Count;
            var dates = new List<DateTime>(count);
            var values = new List<double>(count);
            var currentDate = new List<DateTime>(1);
            var currentValues = new List<double>(1);
            // The maximum is tracked in storage units and converted once for the axis.
            var maxValue = double.MinValue;
            for (var i = 0; i < count; i++)
            {
                var measurement = measurements[i];
                if (measurement.Volume != null)
                {
                    // Dates are moved into the report time zone before plotting.
                    dates.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                    values.Add(
                        MeasurementUtilities.ConvertUnits(
                            measurement.Volume,
                            MeasurementStorageUnits.Volume,
                            volumeUnits, true).Value);
                    if (measurement.Volume > maxValue)
                    {
                        maxValue = measurement.Volume ?? maxValue;
                    }

                    // The current assessment is matched by series id, so each matching point is
                    // drawn again with the larger marker.
                    if (measurement.SeriesId == graphData.CurrentAssessment)
                    {
                        currentDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                        currentValues.Add(
                            MeasurementUtilities.ConvertUnits(
                                measurement.Volume,
                                MeasurementStorageUnits.Volume,
                                volumeUnits, true).Value);
                    }
                }
            }

            PlotData(surface, dates.ToArray(), values.ToArray(), Color.Maroon, Marker.MarkerType.FilledCircle, CustomGraph.MarkerSize);
            if (currentDate.Count > 0)
            {
                PlotData(surface, currentDate.ToArray(), currentValues.ToArray(), Color.Maroon,
                    Marker.MarkerType.FilledCircle, CustomGraph.CurrentAssessmentMarkerSize);
            }

            surface.XAxis1.WorldMin = minDate;
            surface.XAxis1.WorldMax = maxDate;
            // With no points the maximum is still double.MinValue, and with all-zero volumes it is
            // 0; 1 is used instead so the axis has a non-empty range.
            if (maxValue <= 0)
                maxValue = 1;
            surface.YAxis1.WorldMin = 0;
            // A maximum of 20 in storage units is converted and then multiplied by 1.05, giving 5%
            // headroom above the highest point.
            surface.YAxis1.WorldMax = MeasurementUtilities.ConvertUnits(
                    maxValue,
                    MeasurementStorageUnits.Volume,
                    volumeUnits, true).Value *
                1.05;
            surface.YAxis1.WorldMax = Math.Max(surface.YAxis1.WorldMax, CustomGraph.MinimumMaxYAxisValue);
            surface.YAxis1.NumberFormat = "{0:g6}";
            // Returns how many points were plotted, or 0 when there is no graph data.
            return dates.Count;
        }


        internal override string Title => "Volume";

        internal override string Units => MeasurementUtilities.MeasurementUnitString(volumeUnits, false);
    }
}
