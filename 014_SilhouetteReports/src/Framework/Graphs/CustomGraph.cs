using System;
using System.Drawing;
using System.Linq;
using Silhouette.Common;
using Silhouette.Reports.SingleAssessment.Model;
using NPlot;
using sharpPDF;

namespace Silhouette.Reports.Framework.Graphs
{
    /// <summary>
    /// Provides the common functionality for drawing graphs on a page.
    /// </summary>
    internal abstract class CustomGraph
    {
        /// <summary>
        /// Must always leave room to show on the Y axis.
        /// </summary>
        internal const int MinimumMaxYAxisValue = 1;

        /// <summary>
        /// The size for the data point markers.
        /// </summary>
        internal const int MarkerSize = 4;

        /// <summary>
        /// The size for the current assessment data point markers.
        /// </summary>
        internal const int CurrentAssessmentMarkerSize = 6;

        /// <summary>
        /// Draws this graph in the given area on the given page of the given
        /// document using the given measurement data.
        /// </summary>
        /// <param name="page">Page to draw on.</param>
        /// <param name="document">Document to draw on.</param>
        /// <param name="region">Area to draw in.</param>
        /// <param name="graphData">Source data for graph.</param>
        internal void DrawGraphOnPage(pdfPage page, pdfDocument document, Rectangle region, ReportGraph graphData)
        {
            // A fresh bitmap surface is built per call, so graphs never share state.
            var surface = new NPlot.Bitmap.PlotSurface2D();
            surface.Clear();
            surface.BackColor = Color.White;
            surface.TitleFont = new Font(FontFamily.GenericSansSerif, 10.0f, FontStyle.Bold);

            // This is the NPlot grid, not the report layout Grid. It draws only fine vertical
            // lines.
            Grid grid = new Grid();
            grid.HorizontalGridType = Grid.GridType.None;
            grid.VerticalGridType = Grid.GridType.Fine;

            surface.Add(grid, PlotSurface2D.XAxisPosition.Bottom, PlotSurface2D.YAxisPosition.Left);

            /* Determine the min and max date. */
            double minDate;
            double maxDate;
            // The date range must be known before AddSeries, because each series sets the x axis
            // from it.
            DetermineDateRange(graphData, out minDate, out maxDate);

            /* Add the data to the plot surface. */
            AddSeries(surface, graphData, minDate, maxDate);

            /* Set the title of the graph. */
            surface.Title = Title;

            /* Add an empty plot on the secondary axes. */
            LinePlot linePlot = new LinePlot();
            // An empty plot is placed on the top and right axes so the secondary axes exist and
            // can be hidden below.
            linePlot.AbscissaData = new int[] {};
            linePlot.DataSource = new int[] {};
            surface.Add(linePlot, PlotSurface2D.XAxisPosition.Top, PlotSurface2D.YAxisPosition.Right);

            /* Show the x axis from the left to right. */
            surface.XAxis1.TicksLabelAngle = 90.0f;
            surface.XAxis1.TickTextNextToAxis = true;
            surface.XAxis1.FlipTicksLabel = true;
            surface.XAxis1.TicksCrossAxis = false;

            /* Draw the axis in gray. */
            surface.XAxis1.Color = Color.Gray;

            // Dates are plotted as ticks, so the report's date format decides how tick labels
            // read.
            surface.XAxis1.NumberFormat = graphData.DateFormat;

            /* Hide the secondary x axis. */
            surface.XAxis2.Hidden = true;

            /* Show the y axis from bottom to top. */
            surface.YAxis1.Label = Units;
            surface.YAxis1.Color = Color.Gray;
            // Runs after AddSeries, so it can only lower a positive minimum to zero and never
            // raises a negative one.
            if (surface.YAxis1.WorldMin > 0.0)
                surface.YAxis1.WorldMin = 0.0;

            /* Hide the secondary y axis. */
            surface.YAxis2.Hidden = true;

            /* Draw everything now. */
            surface.Refresh(page, document, region);
        }

        private void DetermineDateRange(ReportGraph graphData, out double minDate, out double maxDate)
        {
            // With no measurements both limits stay at double.MinValue.
            minDate = Double.MinValue;
            maxDate = Double.MinValue;
            if (graphData.Measurements.Count > 0)
            {
                // Takes the first and last entries as the earliest and latest, so Measurements
                // must be in date order.
                minDate = graphData.GetAssessmentDateInReportTimeZone(graphData.Measurements.First().SeriesDate).Ticks;
                maxDate = graphData.GetAssessmentDateInReportTimeZone(graphData.Measurements.Last().SeriesDate).Ticks;
                // Pads each side by 5% of the span: a 10-day span gains half a day on each side. A
                // single date gets one day on each side.
                double range = (maxDate - minDate) * 0.05;
                if (range == 0)
                    range = new TimeSpan(1, 0, 0, 0).Ticks; // Use a range of one day.

                minDate = minDate - range;
                maxDate = maxDate + range;
            }
        }

        /// <summary>
        /// Plots the specified data in a graph with the specified parameters.
        /// </summary>
        /// <param name="surface">The surface being plotted on.</param>
        /// <param name="xData">The x data.</param>
        /// <param name="yData">The y data.</param>
        /// <param name="color">The color to use.</param>
        /// <param name="markerType">The type of marker to use.</param>
        /// <param name="size">The size of marker to use.</param>
        protected static void PlotData(NPlot.Bitmap.PlotSurface2D surface, object xData, object yData, 
                                       Color color, Marker.MarkerType markerType, int size)
        {
            // Both arrays must be non-null. They may be empty, as when no values pass the filters.
            if (xData == null)
                throw new ArgumentNullException("xData", "x data can not be null.");

            if (yData == null)
                throw new ArgumentNullException("yData", "y data can not be null.");

            /* Add the line plot to the graph. */
            LinePlot line = new LinePlot();
            line.AbscissaData = xData;
            line.DataSource = yData;
            line.Color = color;
            // The line and the markers are added as separate plots with the same data, so each
            // point gets a marker on the line.
            surface.Add(line, PlotSurface2D.XAxisPosition.Bottom, PlotSurface2D.YAxisPosition.Left);

            /* Add the markers. */
            PointPlot point = new PointPlot();
            point.AbscissaData = xData;
            point.DataSource = yData;
            point.Marker = new Marker(markerType, size, color);
            surface.Add(point, PlotSurface2D.XAxisPosition.Bottom, PlotSurface2D.YAxisPosition.Left);
        }

        /// <summary>
        /// Gets the specific graph for the type specified.
        /// </summary>
        /// <param name="graphType">The type of graph to get.</param>
        /// <param name="units">The default units to display the measurements in.</param>
        /// <returns>Returns the graph of the specified type.</returns>
        internal static CustomGraph GetGraph(ReportGraphType graphType, MeasurementUnit units)
        {
            // Max and mean depth each get their own DepthGraph with one flag set. Combined depth
            // graphs are not produced here.
            switch (graphType)
            {
                case ReportGraphType.Area:
                    return new AreaGraph(units);

                case ReportGraphType.AreaReduction:
                    return new AreaReductionGraph();

                case ReportGraphType.MaxDepth:
                    return new DepthGraph(units, true, false);

                case ReportGraphType.MeanDepth:
                    return new DepthGraph(units, false, true);

                case ReportGraphType.Volume:
                    return new VolumeGraph(units);

                case ReportGraphType.Perimeter:
                    return new PerimeterGraph(units);

                default:
                    throw new ArgumentException("Unknown graph type.", "graphType");
            }
        }

        /// <summary>
        /// The title of the graph.
        /// </summary>
        internal abstract string Title { get; }

        /// <summary>
        /// Any additional units to include
        /// </summary>
        internal abstract string Units { get; }

        /// <summary>
        /// Adds the data series to the plot surface.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <param name="graphData">The report data.</param>
        /// <param name="minDate">The minimum date to include in the plot.</param>
        /// <param name="maxDate">The maximum date to include in the plot.</param>
        /// <returns>Returns the number of series added to the plot.</returns>
        internal abstract int AddSeries(NPlot.Bitmap.PlotSurface2D surface, ReportGraph graphData, 
                                        double minDate, double maxDate);
    }
}
