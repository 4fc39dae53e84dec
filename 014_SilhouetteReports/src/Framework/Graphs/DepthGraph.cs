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
    /// Represents either a Maximum Depth, Mean Depth, or both types of graph in a report.
    /// </summary>
    class DepthGraph : CustomGraph
    {
        /*=========================================================================
        ** Private data members
        =========================================================================*/
        private MeasurementUnit depthUnits;
        /// <summary>
        /// At least one flag should be set, or nothing is plotted and the title falls back to
        /// "Depth".
        /// </summary>
        private bool includeMaxDepth;
        private bool includeMeanDepth;

        /*=========================================================================
        ** Constructors
        =========================================================================*/

        /// <summary>
        /// Constructs a new depth graph with the given parameters.
        /// </summary>
        public DepthGraph(MeasurementUnit depthUnits, bool includeMaxDepth, bool includeMeanDepth)
        {
            this.depthUnits = depthUnits;
            this.includeMaxDepth = includeMaxDepth;
            this.includeMeanDepth = includeMeanDepth;
        }

        /*=========================================================================
        ** Overridden properties
        =========================================================================*/

        /// <summary>
        /// The title of the graph.
        /// </summary>
        internal override string Title
        {
            get
            {
                if (includeMaxDepth && !includeMeanDepth)
                    return "Max Depth";
                if (includeMeanDepth && !includeMaxDepth)
                    return "Mean Depth";
                return "Depth";
            }
        }

        /// <summary>
        /// Any additional units to include
        /// </summary>
        internal override string Units
        {
            get { return MeasurementUtilities.MeasurementUnitString(depthUnits, false); }
        }

        /*=========================================================================
        ** Protected methods
        =========================================================================*/

        /// <summary>
        /// Adds the depth data to the Plot surface based on the report graph.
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

            /* Lists to Hold values on. */
            List<GraphMeasurements> measurements =
                graphData.Measurements.Where(sm => sm.MaximumDepth != null || sm.AverageDepth != null).ToList();

            int measurementCount = measurements.Count;
            List<DateTime> seriesDate = new List<DateTime>(measurementCount);
            List<double> seriesMax = new List<double>(measurementCount);
            List<double> seriesMean = new List<double>(measurementCount);
            List<DateTime> seriesMaxDate = new List<DateTime>(measurementCount);
            List<DateTime> seriesMeanDate = new List<DateTime>(measurementCount);
            List<DateTime> currentDate = new List<DateTime>(1);
            List<double> currentMax = new List<double>(1);
            List<double> currentMean = new List<double>(1);
            List<DateTime> currentMaxDate = new List<DateTime>(1);
            List<DateTime> currentMeanDate = new List<DateTime>(1);

            /* Track maximum value. */
            double maxValue = double.MinValue;

            /* Load values from list. */
            for (int i = 0; i < measurementCount; i++)
            {
                GraphMeasurements measurement = measurements[i];
                if (measurement.AverageDepth == null && measurement.MaximumDepth == null)
                    continue;

                // This date list gains an entry whenever either depth is present; the max and mean
                // series each keep their own dates.
                seriesDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                if (measurement.SeriesId == graphData.CurrentAssessment)
                {
                    currentDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                }

                if (includeMaxDepth)
                {
                    if (measurement.MaximumDepth != null)
                    {
                        seriesMaxDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                        seriesMax.Add((double) MeasurementUtilities.ConvertUnits(measurement.MaximumDepth,
                            MeasurementStorageUnits.Depth, this.depthUnits, true));

                        // maxValue covers both depths in storage units, so both series fit under
                        // one y axis.
                        if (measurement.MaximumDepth > maxValue)
                            maxValue = (double) measurement.MaximumDepth;

                        if (measurement.SeriesId == graphData.CurrentAssessment)
                        {
                            currentMaxDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                            currentMax.Add((double) MeasurementUtilities.ConvertUnits(
                                measurement.MaximumDepth, MeasurementStorageUnits.Depth, this.depthUnits, true));
                        }
                    }
                }

                if (includeMeanDepth)
                {
                    if (measurement.AverageDepth != null)
                    {
                        seriesMeanDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                        seriesMean.Add
                        (
                            (double) MeasurementUtilities.ConvertUnits(measurement.AverageDepth,
                                MeasurementStorageUnits.Depth, this.depthUnits, true)
                        );
                        if (measurement.AverageDepth > maxValue)
                            maxValue = (double) measurement.AverageDepth;

                        if (measurement.SeriesId == graphData.CurrentAssessment)
                        {
                            currentMeanDate.Add(graphData.GetAssessmentDateInReportTimeZone(measurement.SeriesDate));
                            currentMean.Add
                            (
                                (double) MeasurementUtilities.ConvertUnits(measurement.AverageDepth,
                                    MeasurementStorageUnits.Depth, this.depthUnits, true)
                            );
                        }
                    }
                }
            }

            /* Add the depths to the graph. */
            if (includeMaxDepth)
            {
                /* Diamond with cross on top. */
                Marker.MarkerType maxMarker =
                    (includeMeanDepth) ? Marker.MarkerType.DiamondWithCross : Marker.MarkerType.Diamond;
                PlotData(surface, seriesMaxDate.ToArray(), seriesMax.ToArray(), Color.Blue, maxMarker, CustomGraph.MarkerSize);
            }

            if (includeMeanDepth)
            {
                PlotData(surface, seriesMeanDate.ToArray(), seriesMean.ToArray(), Color.Green, Marker.MarkerType.Diamond,
                    CustomGraph.MarkerSize);
            }

            /* If we are in a transaction add it on top. Grouping markers for current measurement only. */
            if (includeMaxDepth &&  currentMax.Count > 0)
            {
                Marker.MarkerType maxMarker = 
                    (includeMeanDepth) ? Marker.MarkerType.DiamondWithCross : Marker.MarkerType.Diamond;
                PlotData(surface, currentMaxDate.ToArray(), currentMax.ToArray(), Color.Blue, maxMarker, 
                    CustomGraph.CurrentAssessmentMarkerSize);

            }
            if (includeMeanDepth && currentMean.Count > 0)
            {
                PlotData(surface, currentMeanDate.ToArray(), currentMean.ToArray(), Color.Green, Marker.MarkerType.Diamond,
                    CustomGraph.CurrentAssessmentMarkerSize);
            }

            /* Set the x-axis. */
            surface.XAxis1.WorldMin = minDate;
            surface.XAxis1.WorldMax = maxDate;

            // If nothing was plotted, maxValue is still double.MinValue, and 1 keeps the axis
            // range positive.
            if (maxValue <= 0)
                maxValue = 1;

            /* Set up the y axis, converting the min/max values to the correct unit for display. */
            surface.YAxis1.WorldMin = 0;
            surface.YAxis1.WorldMax = (double) MeasurementUtilities.ConvertUnits(
                maxValue, MeasurementStorageUnits.Depth, this.depthUnits, true);
            // Adds 5% headroom with a floor of 1 display unit: 10 becomes 10.5, and 0.4 becomes 1.
            surface.YAxis1.WorldMax = System.Math.Max(surface.YAxis1.WorldMax * 1.05, CustomGraph.MinimumMaxYAxisValue);

            return seriesDate.Count;
        }
    }
}
