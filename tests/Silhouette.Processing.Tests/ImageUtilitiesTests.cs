using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Silhouette.Processing.ImageProcessing;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class ImageUtilitiesTests
    {
        [Fact]
        public void TryGetJpegSize_reads_a_jpeg_that_ends_in_ff_d7()
        {
            byte[] data;
            using (var bmp = new Bitmap(64, 48))
            using (var stream = new MemoryStream())
            {
                bmp.Save(stream, ImageFormat.Jpeg);
                data = stream.ToArray();
            }
            // As the Kinect's JPEGs end.
            data[data.Length - 1] = 0xd7;

            // A normal JPEG ends with FF D9. With FF D7 the read must still succeed and give 64 x
            // 48.
            Assert.True(ImageUtilities.TryGetJpegSize(data, out var size));
            Assert.Equal(new Size(64, 48), size);
        }
    }
}
