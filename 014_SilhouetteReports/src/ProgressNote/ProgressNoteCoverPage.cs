/*
 * Renders the progress note cover section to PDF from an XML layout template. The constructor
 * builds the report model through the model generator, may load a customer logo bitmap, and fixes
 * the template sections to render. Generate then chooses the configured template or the embedded
 * default, drives a PDFRenderer over those sections, and records the page on which each bookmark
 * first appears. A shared Mutable<int> page counter ties the model to the renderer's
 * page-completed events, and Dispose releases the loaded bitmaps, so it belongs after Generate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using log4net;
using NodaTime;
using PdfSharp.Pdf;
using Silhouette.Common;
using Silhouette.DataAccess.Domain;
using Silhouette.Reports.Framework.Layout.Elements;
using Silhouette.Reports.Framework.Renderer;
using Silhouette.Reports.SingleAssessment;
using Silhouette.Reports.SingleAssessment.Model;
using Silhouette.Shared.Settings;

namespace Silhouette.Reports.ProgressNote
{
    public sealed class ProgressNoteCoverPage : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ProgressNoteCoverPage));
        private readonly string reportTemplatePath;
        private readonly ReportModel data;
        /// <summary>
        /// Embedded layout used when no template path is set, the file is missing, or it fails to
        /// parse as XML; a new stream is opened on each access.
        /// </summary>
        private static Stream DefaultPNCoverTemplate => typeof(ProgressNoteCoverPage).Assembly.GetManifestResourceStream("Silhouette.Reports.ProgressNote.CoverTemplate.xml");
        /// <summary>
        /// The same instance is placed on the report model, so incrementing it after each page
        /// changes the number the model exposes for the following page; it starts at 1.
        /// </summary>
        private Mutable<int> PageNumber { get; }

        private readonly List<string> sections = new List<string>();
        /// <summary>
        /// Named images handed to the renderer; only CustomerLogo is ever added here, and the
        /// bitmaps stay owned by this class until Dispose.
        /// </summary>
        private readonly Dictionary<string, Bitmap> dynamicallyGeneratedImages = new Dictionary<string, Bitmap>();

        /// <summary>
        /// Maps each bookmark name to the page number computed for its first appearance in
        /// Renderer_PageCompleted.
        /// </summary>
        public Dictionary<string, int> BookmarksPageNumbers { get; set; } = new Dictionary<string, int>();

        public ProgressNoteCoverPage(Patient patient, ReportNoteSet[] patientNotes, ReportSettings reportSettings, DateTimeZone reportTimeZone, IModelGenerator modelGenerator, ProgressNoteRevision progressNote, IReadOnlyList<Series> assessments, Unit unit)
        {
            this.reportTemplatePath = reportSettings.ReportTemplatePath;
            this.PageNumber = new Mutable<int>(1);

            string logoPath = null;
            if (File.Exists(reportSettings.CustomerLogoPath))
            {
                logoPath = reportSettings.CustomerLogoPath;
            }
            if (!string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
            {
                // The bitmap stays open so the renderer can draw it, and it is released in
                // Dispose.
                this.dynamicallyGeneratedImages.Add("CustomerLogo", new Bitmap(logoPath));
            }

            this.data = modelGenerator.CreateReportModel(patient, patientNotes, reportSettings, reportTimeZone, progressNote, assessments, unit);
            // Sharing the counter lets template content read the live page number as rendering
            // advances.
            this.data.Report.PageNumber = this.PageNumber;

            // for specifying sections of template to include for this report
            this.sections.Add("ProgressNoteReport_PatientDetails");
            this.sections.Add("ProgressNoteReport_Details");
            this.sections.Add("ProgressNoteReport_TableOfContents");
            this.sections.Add("ProgressNoteReport_PatientNotes");
            this.sections.Add("ProgressNoteReport_Signature");
        }

        /// <summary>
        /// Returns a stream positioned at its start: the configured file if it exists and loads as
        /// XML, otherwise the embedded default. Loading into XmlDocument serves only as a validity
        /// check, and the seek rewinds the stream so the renderer reads it from the beginning.
        /// </summary>
        private Stream GetReportTemplateStream()
        {
            Stream reportTemplateStream = null;
            if (this.reportTemplatePath != null && File.Exists(this.reportTemplatePath))
            {
                try
                {
                    reportTemplateStream = new FileStream(this.reportTemplatePath, FileMode.Open, FileAccess.Read);

                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(reportTemplateStream);
                    reportTemplateStream.Seek(0, SeekOrigin.Begin);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Invalid Progress Note template file: '{0}'", this.reportTemplatePath);
                    Log.Error("Progress Note template exception", ex);
                    // The partly read file stream is closed and cleared so the embedded fallback
                    // below takes over.
                    reportTemplateStream?.Dispose();
                    reportTemplateStream = null;
                }
            }

            return reportTemplateStream ?? DefaultPNCoverTemplate;
        }

        /// <summary>
        /// Carries what the generator needs to add links: the cover's table-of-contents rectangles
        /// and the bookmark page map.
        /// </summary>
        public class CoverPageResult
        {
            public List<PdfRectangle> TocRectangles { get; set; }
            public Dictionary<string, int> BookmarksPageNumbers { get; set; }
        }

        /// <summary>
        /// The template stream and the renderer are both disposed when this returns; TocRectangles
        /// is read from the renderer before it is disposed.
        /// </summary>
        public CoverPageResult Generate(Stream output)
        {
            using (var reportTemplateStream = this.GetReportTemplateStream())
            {
                using (var renderer = new PDFRenderer(this.data, output, reportTemplateStream, OrganisationSettings.Instance.ReportDateFormat, OrganisationSettings.Instance.ReportDateTimeFormat, OrganisationSettings.Instance.LengthUnits, OrganisationSettings.Instance.AreaUnits, OrganisationSettings.Instance.DepthUnits, OrganisationSettings.Instance.VolumeUnits, OrganisationSettings.Instance.ReportPaperSize, this.dynamicallyGeneratedImages))
                {
                    // Makes the Graph layout type available to templates under the element name
                    // Graph.
                    renderer.AddElementType("Graph", typeof(Graph));
                    // Bookmarks are recorded first; only then does the shared counter move on, so
                    // later pages see the next number.
                    renderer.PageCompleted += (sender, args) =>
                    {
                        this.Renderer_PageCompleted(sender, args);
                        this.PageNumber.Value++;
                    };
                    // Sections render in the order they were added in the constructor.
                    renderer.Render(this.sections.ToArray());
                    renderer.CreatePdf();
                    return new CoverPageResult
                    {
                        TocRectangles = renderer.TocRectangles,
                        BookmarksPageNumbers = this.BookmarksPageNumbers
                    };
                }
            }
        }

        /// <summary>
        /// Scans only the top-level children of the finished page. The first page on which a
        /// bookmark name appears wins, and later repeats are ignored. For example, if e.PageNumber
        /// is 3, a bookmark found there is stored as 2.
        /// </summary>
        private void Renderer_PageCompleted(object sender, PageCompletedEventArgs e)
        {
            foreach (var item in e.Contents.Children)
            {
                if (item.Bookmark != null)
                {
                    if (!BookmarksPageNumbers.ContainsKey(item.Bookmark))
                    {
                        BookmarksPageNumbers.Add(item.Bookmark, e.PageNumber - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the bitmaps loaded in the constructor; the renderer has already been disposed
        /// by the time Generate returns.
        /// </summary>
        public void Dispose()
        {
            foreach (var gen in this.dynamicallyGeneratedImages)
            {
                gen.Value.Dispose();
            }
        }
    }
}
