using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using NodaTime;
using Silhouette.Common;
using Silhouette.Common.Util;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Reports.Framework.Graphs;
using Silhouette.Reports.Framework.Layout.Elements;
using Silhouette.Reports.Framework.Renderer;
using Silhouette.Reports.SingleAssessment.Model;
using Silhouette.Shared.Settings;
using Xunit;

namespace Silhouette.Reports.Tests
{
    public class GraphTests
    {
        public class Model
        {
            public List<ReportGraph> Graphs { get; set; }
            public TextTemplateContext Context { get; } = new TextTemplateContext("dd/MM/yyyy", "dd/MM/yyyy HH:mm");
        }

        private static GraphMeasurements Measure(int day, double area, double? depth)
        {
            var row = new Series_rowdata();
            row.CreationDate = new LocalDateTime(2026, 3, day, 10, 0).InZoneLeniently(DateTimeZone.Utc);
            return new GraphMeasurements(Series.Load(row), new Measurements { Area = area, MaximumDepth = depth, AreaReduction = 10 * day });
        }

        [Fact]
        public void Graph_DrawsEachReportGraphAsAnImageOnThePage()
        {
            var measurements = new List<GraphMeasurements> { Measure(1, 12.5, 3), Measure(8, 9.0, null), Measure(15, 4.2, 1.5) };
            var graphs = new[] { (ReportGraphType.Area, MeasurementUnit.cmSqr), (ReportGraphType.MaxDepth, MeasurementUnit.cm), (ReportGraphType.AreaReduction, MeasurementUnit.cmSqr) }
                .Select(g => new ReportGraph { Type = g.Item1, Units = g.Item2, Measurements = measurements, CurrentAssessment = measurements[2].SeriesId, ReportTimeZone = DateTimeZone.Utc, DateFormat = "dd/MM" })
                .ToList();
            var xml = "<Templates SchemaVersion=\"1.1\"><Template Id=\"Page\"><Box><Box Id=\"Contents\" /></Box></Template>"
                + "<Template Id=\"Graphs\"><Box Box.Fixed=\"true\"><Repeat Data=\"Graphs\"><Graph Box.Fixed=\"true\" GraphType=\"{Type}\" Units=\"{Units}\" /></Repeat></Box></Template></Templates>";

            byte[] pdf;
            using (var output = new MemoryStream())
            {
                using (var renderer = new PDFRenderer(new Model { Graphs = graphs }, output, new MemoryStream(Encoding.UTF8.GetBytes(xml)), "dd/MM/yyyy", "dd/MM/yyyy HH:mm",
                    MeasurementUnit.cm, MeasurementUnit.cmSqr, MeasurementUnit.mm, MeasurementUnit.cmCubed, ReportPaperSize.A4, new Dictionary<string, Bitmap>()))
                {
                    renderer.AddElementType("Graph", typeof(Graph));
                    renderer.Render("Graphs");
                    renderer.CreatePdf();
                }

                pdf = output.ToArray();
            }

            Assert.Equal(new[] { 3 }, new PdfText(pdf).ImageCounts);
        }
    }
}
