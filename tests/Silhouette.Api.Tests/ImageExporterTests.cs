/*
 * Saves a solid red scan into a temporary file store and exports it with ImageExporter at a wider
 * size with letterboxing. It then checks the output size and a colour inside and outside the
 * picture. The fakes handed to the exporter either answer empty measurements or throw, so an
 * unexpected dependency call fails the test.
 */
using System;
using System.Drawing;

using System.IO;
using Castle.DynamicProxy;
using Silhouette.Api.Image;
using Silhouette.Api.Reports;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Measurements;
using Silhouette.DataAccess.Repositories;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Api.Config;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The image exporter draws a stored SDR at the size asked, letterboxed in white when the
    /// shapes differ. The SDR is one the test makes, kept where the program's file store keeps it.
    /// </summary>
    public class ImageExporterTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own uniquely named folder under the system temp path, and
        /// Dispose removes it with all its contents.
        /// </summary>
        private readonly string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Silhouette.Api.Tests", Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void A_square_scan_exported_into_a_wide_image_is_letterboxed_in_white()
        {
            var id = Guid.NewGuid();
            // The exporter reads from the same store the scan is saved to, so it finds the record
            // by id.
            var store = new FileSystemImageAccess(directory).ScanDataRecord;
            store.Save(RedScan(id, 100, 100));
            var exporter = new ImageExporter(
                store,
                Fake<IMeasurementCalculator>(invocation => new Measurements { Outlines = new OutlineDetails[0], Axes = new AxisMeasurement[0], Rulers = new RulerMeasurement[0] }),
                Fake<IAssessmentReportNameService>(),
                Fake<IImageCaptureRepository>(),
                Fake<IImageCaptureStatusRepository>(),
                Fake<IApplicationSettings>());

            // A 100 by 100 capture fitted into 200 by 100 keeps its height of 100 and fills 100 of
            // the 200 columns, leaving the rest as margin.
            using (var image = exporter.GetImage(new ImageOptions { Width = 200, Height = 100, LetterBox = true }, ImageCapture.Load(new ImageCapture_rowdata { id = id, width = 100, height = 100 })))
            {
                Assert.Equal(new Size(200, 100), image.Size);
                // Column 100 is the middle of the output and lies inside the picture. Column 5 is
                // expected to lie in the white margin.
                Assert.True(IsRed(image.GetPixel(100, 50)));
                Assert.True(IsWhite(image.GetPixel(5, 50)));
            }
        }

        public void Dispose() => Directory.Delete(directory, true);

        private static IScanDataRecord RedScan(Guid id, int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bitmap))
            using (var jpeg = new MemoryStream())
            {
                g.Clear(Color.Red);
                // The scan is stored as JPEG, which is lossy, so the colour checks below use
                // thresholds instead of exact values.
                bitmap.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
                return new ScanDataRecordImage(new ScanDataRecordImageMetaData(id, new DateTime(2026, 3, 4), "1.0", "test"), jpeg.ToArray());
            }
        }

        private static bool IsRed(Color c) => c.R > 200 && c.G < 60 && c.B < 60;

        private static bool IsWhite(Color c) => c.R > 240 && c.G > 240 && c.B > 240;

        private static T Fake<T>(Func<IInvocation, object> answer = null) where T : class
            => new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Answer(answer ?? (invocation => throw new NotSupportedException(invocation.Method.Name))));
    }
}
