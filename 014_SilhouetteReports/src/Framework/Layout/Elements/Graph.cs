/*
 * Draws a chart into a PDF drawing context by handing the page, document, region and bound
 * ReportGraph to a CustomGraph chosen from the graph type and units. Any other context, a missing
 * page or document, or a missing graph ends drawing without output but still marks it complete.
 */
using System.Drawing;
using Silhouette.Common;
using Silhouette.Reports.Framework.Graphs;
using Silhouette.Reports.Framework.Renderer;
using static Silhouette.Reports.Framework.Renderer.PDFRenderer;
using Silhouette.Reports.SingleAssessment.Model;

namespace Silhouette.Reports.Framework.Layout.Elements
{
	public class Graph : Element
	{
		private ReportGraphType graphType;
		private CustomGraph graph;
		private MeasurementUnit units;

		public Graph()
		{
			this.GraphType = ReportGraphType.Area;
			this.units = MeasurementUnit.cmSqr;
		}

		public ReportGraph GraphData { get; set; }

		public MeasurementUnit Units
		{
			get { return units; }
			set
			{
				units = value;
				graph = CustomGraph.GetGraph(graphType, units);
			}
		}

		/// <summary>
		/// Each setter rebuilds graph from the current type and units, so once both are set the
		/// graph matches them whichever is set last.
		/// </summary>
		public ReportGraphType GraphType
		{
			get { return graphType; }
			set
			{
				graphType = value;
				graph = CustomGraph.GetGraph(graphType, units);
			}
		}

		public override void Draw(IDrawingContext context)
		{
			PdfDrawingContext pdfContext = context as PdfDrawingContext;
			if (pdfContext == null)
			{
				DrawingComplete = true;
				return;
			}

			if (pdfContext.Page == null || pdfContext.Document == null)
			{
				DrawingComplete = true;
				return;
			}

			if (graph == null)
			{
				DrawingComplete = true;
				return;
			}

			Rectangle rect = pdfContext.Region;
			// Turns the region's top-down Y into a distance from the page bottom; with page height
			// 842 and Y 100 it becomes 742.
			rect.Y = pdfContext.Page.height - rect.Y;

			graph.DrawGraphOnPage(pdfContext.Page, pdfContext.Document, rect, this.GraphData);
			DrawingComplete = true;
		}

		public override Size CalculateMinimumSize(IDrawingContext context, Size max)
		{
			return new Size(400, 200);
		}

		public override Size CalculateActualSize(IDrawingContext context, Size max)
		{
			return new Size(400, 200);
		}

		public override void SetData(object data)
		{
			GraphData = data as ReportGraph;
		}
	}
}
