using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Silhouette.DataAccess.DataTypes;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Reports.SingleAssessment;
using Xunit;

namespace Silhouette.Reports.Tests
{
    public class ReportImageProcessorTests
    {
        /// <summary>
        /// Builds a solid red JPEG of the given size, wrapped as a scan record. JPEG loss is why
        /// the colour checks below use thresholds.
        /// </summary>
        private static IScanDataRecord Scan(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bitmap))
            using (var jpeg = new MemoryStream())
            {
                g.Clear(Color.Red);
                bitmap.Save(jpeg, ImageFormat.Jpeg);
                return new ScanDataRecordImage(new ScanDataRecordImageMetaData(Guid.NewGuid(), new DateTime(2026, 3, 4), "1.0", "test"), jpeg.ToArray());
            }
        }

        private static Measurements NoMeasurements => new Measurements { Outlines = new OutlineDetails[0], Axes = new AxisMeasurement[0], Rulers = new RulerMeasurement[0] };

        private static bool IsRed(Color c) => c.R > 200 && c.G < 60 && c.B < 60;

        private static bool IsWhite(Color c) => c.R > 240 && c.G > 240 && c.B > 240;

        [Fact]
        public void ConvertSdrToReportImage_LetterboxesAWideScanIntoTheReportImage()
        {
            using (var sdr = Scan(1024, 512))
            using (var image = ReportImageProcessor.ConvertSdrToReportImage(sdr, NoMeasurements))
            {
                // 2:1 at 1024 x 512, centred: white bands of 128 above and below.
                Assert.Equal(ReportImageProcessor.ImageSize, image.Size);
                // The red band spans rows 128 to 639 (768 - 512 = 256, split 128 and 128). So row
                // 60 is in the top band, 384 is the centre and 708 is in the bottom band.
                Assert.True(IsWhite(image.GetPixel(512, 60)));
                Assert.True(IsRed(image.GetPixel(512, 384)));
                Assert.True(IsWhite(image.GetPixel(512, 708)));
            }
        }

        [Fact]
        public void ConvertSdrToReportImage_ScanOfTheReportShape_FillsTheWholeImage()
        {
            using (var sdr = Scan(1024, 768))
            using (var image = ReportImageProcessor.ConvertSdrToReportImage(sdr, NoMeasurements))
            {
                Assert.Equal(ReportImageProcessor.ImageSize, image.Size);
                // These points sit a couple of pixels inside opposite corners, away from any edge
                // blending from scaling.
                Assert.True(IsRed(image.GetPixel(2, 2)));
                Assert.True(IsRed(image.GetPixel(1021, 765)));
            }
        }
    }
}
