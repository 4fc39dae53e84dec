using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Silhouette.Common;
using Silhouette.Common.Util;
using Silhouette.Reports.Framework.Renderer;
using Silhouette.Shared.Settings;
using Xunit;

namespace Silhouette.Reports.Tests
{
    public class PdfRendererTests
    {
        public class Row
        {
            public string Name { get; set; }
            public bool Show { get; set; }
        }

        public class Model
        {
            public string Title { get; set; }
            public List<Row> Rows { get; set; }
            public TextTemplateContext Context { get; } = new TextTemplateContext("dd/MM/yyyy", "dd/MM/yyyy HH:mm");
        }

        private const string Page = "<Template Id=\"Page\"><Box><Text Box.Fixed=\"true\" Content=\"Header {Title}\" /><Box Id=\"Contents\" /></Box></Template>";

        private static byte[] Render(string templates, object data, out PDFRenderer renderer, params string[] names)
        {
            var xml = "<?xml version=\"1.0\"?><Templates SchemaVersion=\"1.1\">" + templates + "</Templates>";
            using (var output = new MemoryStream())
            {
                renderer = new PDFRenderer(data, output, new MemoryStream(Encoding.UTF8.GetBytes(xml)), "dd/MM/yyyy", "dd/MM/yyyy HH:mm",
                    MeasurementUnit.cm, MeasurementUnit.cmSqr, MeasurementUnit.mm, MeasurementUnit.cmCubed, ReportPaperSize.A4, new Dictionary<string, Bitmap>());
                using (renderer)
                {
                    renderer.Render(names);
                    renderer.CreatePdf();
                }

                return output.ToArray();
            }
        }

        [Fact]
        public void Render_BindsTemplatesAndRepeatsAndHidesByVisibleIf()
        {
            var data = new Model
            {
                Title = "Wound Report",
                Rows = new List<Row> { new Row { Name = "first", Show = true }, new Row { Name = "hidden", Show = false }, new Row { Name = "third", Show = true } }
            };
            var section = "<Template Id=\"Body\"><Box Box.Fixed=\"true\" Bookmark=\"Body\"><Repeat Data=\"Rows\"><Text Box.Fixed=\"true\" VisibleIf=\"Show\" Content=\"Row {Name}\" /></Repeat></Box></Template>";

            var pdf = new PdfText(Render(Page + section, data, out _, "Body"));

            Assert.Single(pdf.Pages);
            Assert.Contains("Header Wound Report", pdf.All);
            Assert.Contains("Row first", pdf.All);
            Assert.Contains("Row third", pdf.All);
            Assert.DoesNotContain("hidden", pdf.All);
            Assert.Equal(new[] { "Report", "Body" }, pdf.Outlines);
        }

        [Fact]
        public void Render_CarriesElementsThatDoNotFitOntoNewPages()
        {
            var data = new Model { Title = "Long", Rows = Enumerable.Range(1, 150).Select(i => new Row { Name = "item" + i, Show = true }).ToList() };
            // 150 lines of 12 points need more than one A4 page (about 800 points).
            var repeat = "<Template Id=\"List\"><Box Box.Fixed=\"true\"><Repeat Data=\"Rows\"><Text Box.Fixed=\"true\" Content=\"{Name}\" FontSize=\"12\" AllowBreakAfter=\"true\" /></Repeat></Box></Template>";
            var pdf = new PdfText(Render(Page + repeat, data, out _, "List"));

            Assert.True(pdf.Pages.Count >= 2, "pages: " + pdf.Pages.Count);
            Assert.All(pdf.Pages, page => Assert.Contains("Header Long", page));
            var lines = pdf.All.Split('\n');
            foreach (var i in new[] { 1, 75, 150 })
            {
                Assert.Single(lines, l => l == "item" + i);
            }
        }

        [Fact]
        public void Render_ElementTallerThanAPage_Throws()
        {
            var data = new Model { Title = "T" };
            var section = "<Template Id=\"Big\"><Text Box.Fixed=\"true\" Content=\"huge\" FontSize=\"2000\" /></Template>";

            Assert.Throws<System.ApplicationException>(() => Render(Page + section, data, out _, "Big"));
        }

        [Fact]
        public void Render_RecordsOneLinkRectanglePerContentsEntry()
        {
            var data = new Model { Title = "T", Rows = new List<Row> { new Row { Name = "a" }, new Row { Name = "b" }, new Row { Name = "c" } } };
            var section = "<Template Id=\"Toc\"><Box Box.Fixed=\"true\"><Repeat Data=\"Rows\"><Text Box.Fixed=\"true\" IsTocItem=\"true\" Content=\"{Name}\" /></Repeat><Text Box.Fixed=\"true\" Content=\"not a link\" /></Box></Template>";

            Render(Page + section, data, out var renderer, "Toc");

            Assert.Equal(3, renderer.TocRectangles.Count);
            // Entries go down the page, and PDF heights grow upwards.
            Assert.True(renderer.TocRectangles[0].Y1 > renderer.TocRectangles[1].Y1);
        }

        [Fact]
        public void Render_ReplacesCharactersTheFontCannotDraw()
        {
            var data = new Model { Title = "T" };
            var section = "<Template Id=\"Odd\"><Text Box.Fixed=\"true\" Content=\"area 5 cm\u00B2 \u03A9 \u4E2D end\" /></Template>";

            var pdf = new PdfText(Render(Page + section, data, out _, "Odd"));

            Assert.Contains("area 5 cm\u00B2     end", pdf.All);
        }
    }
}
