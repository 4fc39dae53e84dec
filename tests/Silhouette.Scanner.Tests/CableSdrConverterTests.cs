using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Silhouette.Processing.Calibration;
using Silhouette.Processing.ScanDataRecord;
using Silhouette.Scanner.Star1Cable;
using Xunit;

namespace Silhouette.Scanner.Tests
{
    /// <summary>
    /// Builds cable captures in memory as zip archives and checks that CableSdrConverter turns them
    /// into an SDR_AllStar, or refuses them.
    /// </summary>
    public class CableSdrConverterTests
    {
        private const int Width = 64;
        private const int Height = 48;

        /// <summary>
        /// The using closes the entry stream before the caller adds the next entry. A ZipArchive in
        /// Create mode allows only one open entry at a time.
        /// </summary>
        private static void Add(ZipArchive zip, string name, byte[] content)
        {
            using (var stream = zip.CreateEntry(name).Open())
            {
                stream.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// Serialises into an XDocument so the result can be nested as an XElement inside the
        /// metadata element.
        /// </summary>
        private static XElement Serialised<T>(T value)
        {
            var document = new XDocument();
            // The writer must be disposed before Root is read, so that its content is flushed into
            // the document.
            using (var writer = document.CreateWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }
            return document.Root;
        }

        /// <summary>A capture as the cable sends it: four raw laser frames, a jpg texture, and the metadata.</summary>
        private static byte[] Capture(bool withMetadata)
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen is true because the archive's central directory is written only when
                // the zip is disposed. ToArray below must run after this block ends, on a stream
                // that is still open.
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    // Every frame shares this XML. RedGain is written with a '.' decimal point,
                    // which the comma-culture test depends on.
                    var frameXml = Encoding.UTF8.GetBytes($"<Frame><SensorWidth>{Width}</SensorWidth><SensorHeight>{Height}</SensorHeight><RedGain>1.5</RedGain></Frame>");
                    foreach (var name in new[] { "Laser_1_On", "Laser_2_On", "Laser_3_On", "Laser_1_2_3" })
                    {
                        Add(zip, $"images/{name}.xml", frameXml);
                        // Three zero bytes per pixel, so each raw frame is 64 * 48 * 3 = 9216
                        // bytes.
                        Add(zip, $"images/{name}.raw", new byte[Width * Height * 3]);
                    }
                    Add(zip, "images/texture.xml", frameXml);
                    // A blank bitmap of the sensor size, just to produce a valid jpg texture.
                    using (var bitmap = new Bitmap(Width, Height))
                    using (var jpg = new MemoryStream())
                    {
                        bitmap.Save(jpg, ImageFormat.Jpeg);
                        Add(zip, "images/texture.jpg", jpg.ToArray());
                    }

                    // Without metadata.xml the converter must throw InvalidCableSdrException.
                    if (withMetadata)
                    {
                        var calibration = CalibrationRecord_Star.GetDesignValues(CameraModel.SilhouetteStar3MP);
                        calibration.ModelNumber = (int)CameraModel.SilhouetteStar3MP;
                        var metadata = new XElement("metadata",
                            Serialised<CalibrationRecord>(calibration),
                            Serialised(new ScannerInfo((int)CameraModel.SilhouetteStar3MP, 2, "4102000001")));
                        Add(zip, "metadata.xml", Encoding.UTF8.GetBytes(metadata.ToString()));
                    }
                }
                return stream.ToArray();
            }
        }

        [Fact]
        public void Convert_turns_a_cable_capture_into_an_sdr()
        {
            var data = new CableSdrData(Guid.NewGuid());
            var capture = Capture(true);
            // Ceiling division, so a shorter last part still counts. For example, 2.5 parts' worth
            // of bytes gives a count of 3.
            var count = (uint)((capture.Length + SdrDataPart.StandardPartLength - 1) / SdrDataPart.StandardPartLength);
            for (uint number = 1; number <= count; number++)
            {
                // Part numbers start at 1, so part n begins at (n - 1) parts in, and the last part
                // takes only the bytes left.
                var offset = (int)(number - 1) * SdrDataPart.StandardPartLength;
                var part = new byte[Math.Min(SdrDataPart.StandardPartLength, capture.Length - offset)];
                Array.Copy(capture, offset, part, 0, part.Length);
                data.Apply(new SdrDataPart(number, count, part, true));
            }

            var sdr = Assert.IsType<SDR_AllStar>(new CableSdrConverter().Convert(data));

            Assert.Equal(Width, sdr.Laser_1_On.Image.Width);
            Assert.Equal(Height, sdr.Laser_3_On.Image.Height);
            Assert.Equal(1.5, sdr.Laser_2_On.RedGain);
        }

        [Fact]
        public void Convert_reads_decimal_metadata_with_a_comma_decimal_culture()
        {
            // The thread culture is saved here and restored in finally, so later tests on this
            // thread keep their culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses ',' as the decimal separator, so culture-dependent parsing would not read
            // "1.5" as 1.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var sdr = Assert.IsType<SDR_AllStar>(new CableSdrConverter().Convert(Capture(true)));
                Assert.Equal(1.5, sdr.Laser_2_On.RedGain);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Convert_refuses_a_capture_without_metadata_or_incomplete()
        {
            Assert.Throws<InvalidCableSdrException>(() => new CableSdrConverter().Convert(Capture(false)));
            // Data with no parts applied fails with a different exception type from a complete
            // capture that lacks metadata.
            Assert.Throws<InvalidOperationException>(() => new CableSdrConverter().Convert(new CableSdrData(Guid.NewGuid())));
        }
    }
}
