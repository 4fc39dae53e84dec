/*
 * Renders one assessment series into a PDF using an XML layout template. The constructor prepares
 * every input up front: it loads bitmaps for the customer logo and for each image capture of the
 * series, builds the report model through the model generator, and chooses the ordered list of
 * template sections to render. Generate then picks a template file or the embedded default, runs
 * the PDF renderer over those sections while counting pages, and returns the model's creation
 * date. Dispose releases the bitmaps, so it belongs after Generate.
 */
namespace Silhouette.Reports.SingleAssessment
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Xml;
    using log4net;
    using Model;
    using DataAccess.Domain;
    using DataAccess.Domain.RowClasses;
    using DataAccess.Measurements;
    using Framework.Layout;
    using Framework.Layout.Elements;
    using Framework.Renderer;
    using NodaTime;

    public sealed class SingleSessionReport : IReport, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SingleSessionReport));

        private readonly string assessmentReportTemplatePath;
        private readonly IMeasurementCalculator measurementCalculator;
        private readonly ReportModel data;
        /// <summary>
        /// Section names passed to the renderer in the order they were added.
        /// </summary>
        private readonly List<string> sections = new List<string>();
        /// <summary>
        /// Bitmaps handed to the renderer by key: "CustomerLogo" and each image capture id as a
        /// string. This object owns them and disposes them in Dispose.
        /// </summary>
        private readonly Dictionary<string, Bitmap> dynamicallyGeneratedImages = new Dictionary<string, Bitmap>();
        
        /// <summary>
        /// Each read opens a new stream over the embedded template resource; the caller owns that
        /// stream and must dispose it.
        /// </summary>
        public static Stream DefaultReportTemplate => typeof(SingleSessionReport).Assembly.GetManifestResourceStream("Silhouette.Reports.ReportTemplates.xml");

        /// <summary>The current count of pages.</summary>
        private Mutable<int> PageNumber { get; }

        public SingleSessionReport(
            Patient patient,
            Wound wound,
            Series series,
            Model.ReportOrder reportOrder,
            Model.ReportEncounter reportEncounter,
            Model.ReportNoteSet[] patientNotes,
            Model.ReportNoteSet[] assessmentNotes,
            Model.ReportNoteSet[] woundNotes,
            ReportSettings reportSettings,
            DateTimeZone assessmentTimeZone,
            IMeasurementCalculator measurementCalculator,
            IModelGenerator modelGenerator,
            AssessmentSignature assessmentSignature)
        {
            this.assessmentReportTemplatePath = reportSettings.ReportTemplatePath;
            this.measurementCalculator = measurementCalculator ?? throw new ArgumentNullException(nameof(measurementCalculator));
            // Starts at the configured first page number; the same counter object is placed on the
            // model and advanced as pages complete.
            this.PageNumber = new Mutable<int>(reportSettings.StartingPageNumber);

            string customerLogoPath = null;
            // File.Exists returns false for a null or empty path, so an absent logo setting or a
            // missing file simply leaves the logo out.
            if (File.Exists(reportSettings.CustomerLogoPath))
            {
                customerLogoPath = reportSettings.CustomerLogoPath;
            }

            if (!string.IsNullOrEmpty(customerLogoPath) && File.Exists(customerLogoPath))
            {
                this.dynamicallyGeneratedImages.Add("CustomerLogo", new Bitmap(customerLogoPath));
            }

            this.GenerateImageCaptureBitmaps(series.Id);
            this.data = modelGenerator.CreateReportModel(patient, wound, series, reportOrder, reportEncounter, patientNotes, assessmentNotes, woundNotes, assessmentTimeZone, assessmentSignature, reportSettings);
            this.data.Report.PageNumber = this.PageNumber;

            // Patient details, assessment notes and one of the two signature sections are always
            // included. Wound details need a wound, patient notes are skipped in progress-note
            // mode, and the encounter section needs a linked encounter.
            this.sections.Add("SingleAssessmentReport_PatientDetails");

            if (wound != null)
            {
                this.sections.Add("SingleAssessmentReport_WoundDetails");
            }

            this.sections.Add("SingleAssessmentReport_AssessmentNotes");

            if (!reportSettings.ProgressNoteMode)
            {
                this.sections.Add("SingleAssessmentReport_PatientNotes");
            }

            if (reportEncounter != null)
            {
                this.sections.Add("SingleAssessmentReport_Encounter");
            }

            // A signed assessment gets the signed-assessment section; otherwise the
            // signature-block section is used.
            if (assessmentSignature != null)
            {
                this.sections.Add("SingleAssessmentReport_SignedAssessment");
            }
            else
            {
                this.sections.Add("SingleAssessmentReport_SignatureBlock");
            }
        }

        private void GenerateImageCaptureBitmaps(Guid seriesId)
        {
            var imageCaptures = ImageCapture.SelectBySeries(seriesId);

            foreach (var imageCapture in imageCaptures)
            {
                this.AddSdr(imageCapture);
            }
        }

        /// <summary>
        /// Writes the PDF to output and returns the model's creation date. A custom template is
        /// used only if its path exists and its root element has a SchemaVersion attribute; a
        /// missing attribute or any load error falls back to the embedded default.
        /// </summary>
        public DateTime Generate(Stream output)
        {
            Stream templateStream = null;

            try
            {
                if (this.assessmentReportTemplatePath != null && File.Exists(this.assessmentReportTemplatePath))
                {
                    try
                    {
                        templateStream = new FileStream(this.assessmentReportTemplatePath, FileMode.Open, FileAccess.Read);
                        XmlDocument doc = new XmlDocument();
                        // Loading reads through the stream, which is why a valid template's stream
                        // is rewound before it goes to the renderer.
                        doc.Load(templateStream);
                        XmlAttribute schemaVer = doc.DocumentElement.Attributes["SchemaVersion"];
                        if (schemaVer == null)
                        {
                            Trace.WriteLine($"WARNING: The wound assessment report template '{this.assessmentReportTemplatePath}' is incompatible with this version of Silhouette");
                            templateStream.Dispose();
                            templateStream = null;
                        }
                        else
                        {
                            // Otherwise reset the stream to the start
                            templateStream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorFormat("Invalid report template file: '{0}'", this.assessmentReportTemplatePath);
                        Log.Error("Report template exception", ex);
                        // The stream may still be null if opening the file failed, hence the
                        // null-conditional dispose.
                        templateStream?.Dispose();
                        templateStream = null;
                    }
                }

                if (templateStream == null)
                {
                    templateStream = DefaultReportTemplate;
                }

                string reportDateFormat = Silhouette.Shared.Settings.OrganisationSettings.Instance.ReportDateFormat;
                string reportDateTimeFormat = Silhouette.Shared.Settings.OrganisationSettings.Instance.ReportDateTimeFormat;

                using PDFRenderer renderer = new PDFRenderer(
                    data: this.data,
                    output: output,
                    templateData: templateStream,
                    dateFormatString: reportDateFormat,
                    dateTimeFormatString: reportDateTimeFormat,
                    Silhouette.Shared.Settings.OrganisationSettings.Instance.LengthUnits,
                    Silhouette.Shared.Settings.OrganisationSettings.Instance.AreaUnits,
                    Silhouette.Shared.Settings.OrganisationSettings.Instance.DepthUnits,
                    Silhouette.Shared.Settings.OrganisationSettings.Instance.VolumeUnits,
                    Silhouette.Shared.Settings.OrganisationSettings.Instance.ReportPaperSize,
                    this.dynamicallyGeneratedImages);

                renderer.AddElementType("Graph", typeof(Graph));

                // Each completed page advances the shared counter, which the model's
                // Report.PageNumber also refers to.
                renderer.PageCompleted += (sender, args) =>
                    {
                        this.PageNumber.Value++;
                    };

                renderer.Render(this.sections.ToArray());

                renderer.CreatePdf();
            }
            finally
            {
                // Disposes whichever stream was used, including the default resource stream.
                if (templateStream != null)
                {
                    templateStream.Dispose();
                    templateStream = null;
                }
            }

            return this.data.Report.Created;
        }

        /// <summary>
        /// Bitmaps are disposed but not removed from the dictionary, so the report must not be
        /// rendered again after disposal.
        /// </summary>
        public void Dispose()
        {
            foreach (var kvp in this.dynamicallyGeneratedImages)
            {
                kvp.Value.Dispose();
            }
        }

        /// <summary>
        /// Adds the bitmap under the capture id's string. A missing scan record or file is logged
        /// as a warning and any other exception as an error, so the capture is left out of the
        /// report without stopping it. A capture id already present makes Add throw, and the
        /// general catch logs that too.
        /// </summary>
        private void AddSdr(ImageCapture_rowdata imageCapture)
        {
            try
            {
                // The scan record is disposed at the end of the try block, after its bitmap has
                // been produced.
                using var sdr = Database.Instance.Images.ScanDataRecord.Load(imageCapture.id);

                if (sdr != null)
                {
                    var calculation = this.measurementCalculator.GetImageMeasurements(ImageCapture.Load(imageCapture));
                    var sdrBitmap = ReportImageProcessor.ConvertSdrToReportImage(sdr, calculation);
                    this.dynamicallyGeneratedImages.Add(imageCapture.id.ToString(), sdrBitmap);
                }
                else
                {
                    SingleSessionReport.Log.WarnFormat("Failed to find jpg imagecapture {0} when generating report", imageCapture.id);
                }
            }
            catch (FileNotFoundException)
            {
                // If the JPG cannot be found, then should skip this image
                SingleSessionReport.Log.WarnFormat("Failed to find jpg imagecapture {0} when generating report", imageCapture.id);
            }
            catch (Exception ex)
            {
                SingleSessionReport.Log.ErrorFormat("Failed to process jpg imagecapture {0}. Error: {1}", imageCapture.id, ex);
            }
        }
    }
}
