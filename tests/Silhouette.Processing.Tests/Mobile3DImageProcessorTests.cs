using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Silhouette.Processing.ImageProcessing;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class Mobile3DImageProcessorTests
    {
        [Fact]
        public async System.Threading.Tasks.Task SaveMobile3DImage_copies_a_jpeg_without_orientation_unchanged()
        {
            byte[] jpeg;
            using (var bmp = new Bitmap(32, 24))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                jpeg = ms.ToArray();
            }

            using (var source = new MemoryStream(jpeg))
            using (var destination = new MemoryStream())
            {
                await new Mobile3DImageProcessor().SaveMobile3DImage(source, destination);

                // Without an orientation tag, the bytes are copied rather than re-encoded.
                Assert.Equal(jpeg, destination.ToArray());
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task SaveMobile3DImage_rejects_a_missing_stream()
        {
            var processor = new Mobile3DImageProcessor();

            // The null source shows up as ArgumentNullException from the awaited task.
            await Assert.ThrowsAsync<System.ArgumentNullException>(() => processor.SaveMobile3DImage(null, new MemoryStream()));
        }
    }
}
