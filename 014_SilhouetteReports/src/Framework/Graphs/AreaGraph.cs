using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Silhouette.Common;
using Silhouette.DataAccess.DataTypes;
using Silhouette.Reports.SingleAssessment.Model;
using NPlot;

namespace Silhouette.Reports.Framework.Graphs
{
    /// <summary>
    /// Plots wound area over time in the chosen display units and highlights the current assessment
    /// with a larger marker.
    /// </summary>
    internal class AreaGraph : CustomGraph
    {
        /*=========================================================================
        ** Private data members
        =========================================================================*/
        private MeasurementUnit areaUnits;

        /*=========================================================================
        ** Constructors
        =========================================================================*/
        public AreaGraph(MeasurementUnit areaUnits)
        {
            this.areaUnits = areaUnits;
        }

        /// <summary>
        /// The title of the graph.
        /// </summary>
        internal override string Title
        {
            get { return "Area"; }
        }

        /// <summary>
        /// Any additional units to include
        /// </summary>
        internal override string Units
        {
            get { return MeasurementUtilities.MeasurementUnitString(areaUnits, false); }
        }

        /*=========================================================================
        ** Protected methods
        =========================================================================*/

        /// <summary>
        /// Adds the Area data to the Plot surface based on the report graph.
        /// </summary>
        /// <param name="surface">Plot surface containing the graph.</param>
        /// <param name="graphData">Report data.</param>
        /// <param name="minDate">The minimum date to include in the graph.</param>
        /// <param name="maxDate">The maximum date to include in the graph.</param>
        /// <returns>Returns the number of series plotted</returns>
        internal override int AddSeries(NPlot.Bitmap.PlotSurface2D surface, ReportGraph graphData, double minDate, double maxDate)
        {
            // With no data the surface is left untouched and zero points are reported.
            if (graphData?.Measurements == null)
                return 0;

            /* Exclude null measurements and get the area in the correct unit. */
            List<GraphMeasurements> measurements =
                graphData.Measurements.Where(sm => sm.Area >= 0).ToList();

            /* Lists to Hold values on. */
            int measurementCount = measurements.Count;
            List<DateTime> seriesDate = new List<DateTime>(measurementCount);
            List<double> seriesArea = new List<double>(measurementCount);
            List<DateTime> currentDate = new List<DateTime>(1);
            List<double> currentArea = new List<double>(1);

            /* Track maximum value. */
            double maxValue = double.MinValue;

            /* Load the values from the list. */
            for (int i = 0; i < measurementCount; i++)
            {
                GraphMeasurements measurement = measurements[i];
                if (measurement.Area != null)
                {
                    seriesDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                    seriesArea.Add((double)MeasurementUtilities.ConvertUnits(
                        measurement.Area, MeasurementStorageUnits.Area, this.areaUnits, true));

                    // maxValue stays in storage units and is converted only once, when the y axis
                    // is set.
                    if (measurement.Area > maxValue)
                        maxValue = (double)measurement.Area;

                    // The current assessment appears in both the main series and a second,
                    // larger-marker series drawn over it.
                    if (measurement.SeriesId == graphData.CurrentAssessment)
                    {
                        currentDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                        currentArea.Add((double)MeasurementUtilities.ConvertUnits(
                            measurement.Area, MeasurementStorageUnits.Area, this.areaUnits, true));
                    }
                }
            }

            /* Add the area plot to the graph. */
            PlotData(surface, seriesDate.ToArray(), seriesArea.ToArray(), Color.Red, Marker.MarkerType.Diamond,
                CustomGraph.MarkerSize);

            /* If we are in a transaction add it on top. */
            if (currentDate.Count > 0)
            {
                PlotData(surface, currentDate.ToArray(), currentArea.ToArray(), Color.Red, Marker.MarkerType.Diamond,
                    CustomGraph.CurrentAssessmentMarkerSize);
            }

            /* Set the axis. */
            surface.XAxis1.WorldMin = minDate;
            surface.XAxis1.WorldMax = maxDate;

            // If no points were added, maxValue is still double.MinValue. Forcing 1 keeps the axis
            // range positive.
            if (maxValue <= 0)
                maxValue = 1;

            /* Set up the y axis, converting to proper units. */
            surface.YAxis1.WorldMin = 0;
            surface.YAxis1.WorldMax = (double)MeasurementUtilities.ConvertUnits(
                maxValue, MeasurementStorageUnits.Area, this.areaUnits, true);
            // Adds 5% headroom with a floor of 1 display unit: a maximum of 10 gives 10.5, and 0.4
            // gives 1.
            surface.YAxis1.WorldMax = 
                System.Math.Max(surface.YAxis1.WorldMax * 1.05, CustomGraph.MinimumMaxYAxisValue);

            // Returns the number of plotted points, not the number of series.
            return seriesDate.Count;
        }
    }
}
