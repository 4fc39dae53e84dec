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
    /// Represents a perimeter graph in a report.
    /// </summary>
    class PerimeterGraph : CustomGraph
    {
        /*=========================================================================
        ** Private data members
        =========================================================================*/
        private MeasurementUnit perimeterUnits;

        /*=========================================================================
        ** Constructors
        =========================================================================*/
        /// <summary>
        /// Creates a new perimeter graph with the given parameters.
        /// </summary>
        /// <param name="perimeterUnits">The units to display the perimeter in.</param>
        public PerimeterGraph(MeasurementUnit perimeterUnits)
        {
            this.perimeterUnits = perimeterUnits;
        }

        /*=========================================================================
        ** Protected methods
        =========================================================================*/

        /// <summary>
        /// Adds the perimeter data to the Plot surface based on the report graph.
        /// </summary>
        /// <param name="surface">Plot surface containing the graph.</param>
        /// <param name="graphData">Report data.</param>
        /// <param name="minDate">The minimum date to include in the graph.</param>
        /// <param name="maxDate">The maximum date to include in the graph.</param>
        /// <returns>Returns the number of series plotted</returns>
        internal override int AddSeries(NPlot.Bitmap.PlotSurface2D surface, ReportGraph graphData, double minDate, double maxDate)
        {
            if (graphData?.Measurements == null)
                return 0;

            /* Exclude null measurements. */
            List<GraphMeasurements> measurements =
                graphData.Measurements.Where(sm => sm.Perimeter != null).ToList();

            /* Lists to Hold values on. */
            int measurementCount = measurements.Count;
            List<DateTime> seriesDate = new List<DateTime>(measurementCount);
            List<double> seriesPerimeter = new List<double>(measurementCount);
            List<DateTime> currentDate = new List<DateTime>(1);
            List<double> currentPerimeter = new List<double>(1);

            /* Track maximum value. */
            double maxValue = double.MinValue;

            /* Load the values from the list. */
            for (int i = 0; i < measurementCount; i++)
            {
                GraphMeasurements measurement = measurements[i];
                if (measurement.Perimeter != null)
                {
                    seriesDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                    seriesPerimeter.Add((double)MeasurementUtilities.ConvertUnits(
                        measurement.Perimeter, MeasurementStorageUnits.Perimeter, this.perimeterUnits, true));

                    // maxValue is kept in storage units and converted once, when the y axis is
                    // set.
                    if (measurement.Perimeter > maxValue)
                        maxValue = (double)measurement.Perimeter;

                    // The current assessment is added again as a one-point series drawn over the
                    // main series with a larger marker.
                    if (measurement.SeriesId == graphData.CurrentAssessment)
                    {
                        currentDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                        currentPerimeter.Add((double)MeasurementUtilities.ConvertUnits(
                            measurement.Perimeter, MeasurementStorageUnits.Perimeter, this.perimeterUnits, true));
                    }
                }
            }

            /* Add the perimeter plot to the graph. */
            PlotData(surface, seriesDate.ToArray(), seriesPerimeter.ToArray(), Color.DarkOrange, Marker.MarkerType.Diamond,
                CustomGraph.MarkerSize);

            /* If we are in a transaction add it on top. */
            if (currentDate.Count > 0)
            {
                PlotData(surface, currentDate.ToArray(), currentPerimeter.ToArray(), Color.DarkOrange, Marker.MarkerType.Diamond,
                    CustomGraph.CurrentAssessmentMarkerSize);
            }

            /* Set the axis. */
            surface.XAxis1.WorldMin = minDate;
            surface.XAxis1.WorldMax = maxDate;

            // With no points maxValue is still double.MinValue, and 1 keeps the axis range
            // positive.
            if (maxValue <= 0)
                maxValue = 1;

            /* Set up the y axis, converting to proper units. */
            surface.YAxis1.WorldMin = 0;
            surface.YAxis1.WorldMax = (double)MeasurementUtilities.ConvertUnits(
                maxValue, MeasurementStorageUnits.Perimeter, this.perimeterUnits, true);
            // Adds 5% headroom with a floor of 1 display unit: 20 becomes 21, and 0.3 becomes 1.
            surface.YAxis1.WorldMax = 
                System.Math.Max(surface.YAxis1.WorldMax * 1.05, CustomGraph.MinimumMaxYAxisValue);
            // Labels use up to six significant digits.
            surface.YAxis1.NumberFormat = "{0:g6}";

            // Returns the number of plotted points.
            return seriesDate.Count;
        }


        /*=========================================================================
        ** Overridden properties
        =========================================================================*/

        /// <summary>
        /// The title of the graph.
        /// </summary>
        internal override string Title
        {
            get { return "Perimeter"; }
        }

        /// <summary>
        /// Any additional units to include
        /// </summary>
        internal override string Units
        {
            get { return MeasurementUtilities.MeasurementUnitString(perimeterUnits, false); }
        }
    }
}
