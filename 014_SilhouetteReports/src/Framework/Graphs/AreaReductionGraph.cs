using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using NPlot;
using Silhouette.Reports.SingleAssessment.Model;

namespace Silhouette.Reports.Framework.Graphs
{
    /// <summary>
    /// Represents the Area Reduction graph within a report.
    /// </summary>
    class AreaReductionGraph : CustomGraph
    {
        /*=========================================================================
        ** Overridden properties
        =========================================================================*/

        /// <summary>
        /// The title of the graph.
        /// </summary>
        internal override string Title
        {
            // Area reduction is a percentage, so no unit conversion is done in this class.
            get { return "Area Reduction"; }
        }

        /// <summary>
        /// Any additional units are always in percent.
        /// </summary>
        internal override string Units
        {
            get { return "%"; }
        }

        /*=========================================================================
        ** Protected methods
        =========================================================================*/

        /// <summary>
        /// Adds the Area Reduction data to the Plot surface based on the report data.
        /// </summary>
        /// <param name="surface">Plot surface containing the graph.</param>
        /// <param name="graphData">Report data</param>
        /// <param name="minDate">The minimum date to include in the graph.</param>
        /// <param name="maxDate">The maximum date to include in the graph.</param>
        /// <returns>Returns the number of series plotted</returns>
        internal override int AddSeries(NPlot.Bitmap.PlotSurface2D surface, ReportGraph graphData, 
                                        double minDate, double maxDate)
        {
            if (graphData == null)
                return 0;

            /* Exclude nulls, measurements without Area Reduction. */
            List<GraphMeasurements> measurements = 
                graphData.Measurements.Where(m => m.AreaReduction > float.MinValue).ToList();

            /* Lists to Hold values on. */
            int measurementCount = measurements.Count;
            List<DateTime> seriesDate = new List<DateTime>(measurementCount);
            List<double?> area = new List<double?>(measurementCount);
            List<DateTime> currentDate = new List<DateTime>(1);
            List<double?> currentArea = new List<double?>(1);

            /* Track minimum value. */
            double minValue = 0.0;

            /* Load values from the list. */
            var measurementDataSource = measurements.Where(measurement => measurement.AreaReduction != null);
            foreach (var measurement in measurementDataSource)
            {
                seriesDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                // Values stay as nullable doubles and are passed to the plot without conversion.
                area.Add(measurement.AreaReduction);
                if (measurement.AreaReduction < minValue)
                    minValue = (double) measurement.AreaReduction;

                if (measurement.SeriesId == graphData.CurrentAssessment)
                {
                    currentDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                    currentArea.Add(measurement.AreaReduction);
                }
            }

            /* Add the Area Reduction plot to the graph. */
            PlotData(surface, seriesDate.ToArray(), area.ToArray(), Color.Red, Marker.MarkerType.Diamond,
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
            // The top is fixed at 100%, whatever the data. A negative reduction only extends the
            // bottom of the axis.
            surface.YAxis1.WorldMax = 100;
            surface.YAxis1.WorldMin = minValue;

            return seriesDate.Count;
        }
    }
}
