using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NodaTime;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Measurements;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Reports.SingleAssessment;
using Xunit;

namespace Silhouette.Reports.Tests
{
    public class SingleAssessmentReportCreatorTests
    {
        [Fact]
        public void Create_WritesTheAssessmentReportOfTheSeries()
        {
            using (var world = new ReportWorld())
            using (var output = new MemoryStream())
            {
                world.AddNote(world.AddAttributeType("Wound Bed", "Exudate", Silhouette.DataAccess.DataTypes.AttributeTypeDataType.Text), "Moderate serous");
                var creator = new SingleAssessmentReportCreator(world.Notes, world.Calculator, world.Loader, world.ModelGenerator);
                // StartingPageNumber 1 produces the "Page 1" footer checked below.
                var settings = new ReportSettings { CreationDateTime = new LocalDateTime(2026, 3, 5, 9, 0).InZoneLeniently(ReportWorld.Zone), StartingPageNumber = 1 };

                creator.Create(world.Series, ReportWorld.Zone, settings, output);

                var pdf = new PdfText(output.ToArray());
                Assert.Single(pdf.Pages);
                Assert.Contains("Wound Assessment Report", pdf.All);
                Assert.Contains("Jane Smith", pdf.All);
                Assert.Contains("MRN-4711", pdf.All);
                Assert.Contains("Page 1", pdf.All);
                Assert.Contains("Wound Bed", pdf.All);
                Assert.Contains("Exudate", pdf.All);
                Assert.Contains("Moderate serous", pdf.All);
                // This label comes from the patient details set the world always adds.
                Assert.Contains("Hospital Number", pdf.All);
            }
        }
    

        [Fact]
        public void Create_ImageNote_ShowsTheScanWithItsMeasurementsAndGraph()
        {
            using (var world = new ReportWorld())
            using (var output = new MemoryStream())
            {
                // Its note value is the capture id as text, which ties the note to the capture.
                var imageType = world.AddAttributeType("Wound Image", "Wound Image", AttributeTypeDataType.ImageCapture);
                var capture = new ImageCapture_rowdata { id = Guid.NewGuid(), date = new DateTime(2026, 3, 4, 10, 31, 0), patientFk = world.PatientRow.id, width = 1024, height = 768 };
                world.AddNote(imageType, capture.id.ToString());
                // A second, earlier assessment gives the area graph two points.
                var earlier = world.NewAssessment(new LocalDateTime(2026, 2, 20, 11, 0));
                // Every image lookup answers the same capture, and the scan record repository
                // loads the red 1024 x 768 scan.
                world.Db.On("ImageCapture.SelectBySeries", a => new List<ImageCapture_rowdata> { capture })
                    .On("ImageCapture.SelectByWoundAttribute", a => new List<ImageCapture_rowdata> { capture })
                    .On("ImageCapture.select", a => capture)
                    .On("Outline.SelectByImageCaptureId", a => new List<Outline_rowdata>())
                    .On("Ruler.SelectByImageCapture", a => new List<Ruler_rowdata>())
                    .On("AttributeType.select", a => imageType.Row)
                    .On("Series.SelectByAttributeTypeAndSubject", a => world.Assessments.ToList())
                    .On("Images.get_ScanDataRecord", a => Stub.Of<IScanDataRecordRepository>(("Load", b => RedScan())));
                Func<double, Measurements> area = mm2 => new Measurements { Area = mm2, Outlines = new OutlineDetails[0], Axes = new AxisMeasurement[0], Rulers = new RulerMeasurement[0] };
                var calculator = Stub.Of<IMeasurementCalculator>(
                    ("GetImageMeasurements", a => area(1250)),
                    ("GetSummaryMeasurements", a => ((Series)a[0]).Id == earlier.id ? area(2000) : area(1250)));
                var creator = new SingleAssessmentReportCreator(world.NotesWith(calculator), calculator, world.Loader, world.ModelGenerator);

                creator.Create(world.Series, ReportWorld.Zone, new ReportSettings { CreationDateTime = new LocalDateTime(2026, 3, 5, 9, 0).InZoneLeniently(ReportWorld.Zone), StartingPageNumber = 1 }, output);

                var pdf = new PdfText(output.ToArray());
                Assert.Contains("1 image", pdf.All);
                // The 1250 mm² area appears as 12.5 (1250 / 100, in cm²).
                Assert.Contains("12.5", pdf.All);
                // The scan, and the area graph of the two assessments.
                Assert.True(pdf.ImageCounts.Sum() >= 2, "images: " + string.Join(",", pdf.ImageCounts));
            }
        }

        /// <summary>
        /// The size matches the capture row's 1024 x 768.
        /// </summary>
        private static IScanDataRecord RedScan()
        {
            using (var bitmap = new Bitmap(1024, 768))
            using (var g = Graphics.FromImage(bitmap))
            using (var jpeg = new MemoryStream())
            {
                g.Clear(Color.Red);
                bitmap.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                return new ScanDataRecordImage(new ScanDataRecordImageMetaData(Guid.NewGuid(), new DateTime(2026, 3, 4), "1.0", "test"), jpeg.ToArray());
            }
        }
    }
}
