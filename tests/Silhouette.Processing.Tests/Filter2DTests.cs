using DotNetMatrix;
using Silhouette.Processing.ImageFilter;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class Filter2DTests
    {
        [Fact]
        public void OtsuThreshold_of_an_even_image_is_its_value()
        {
            // Every pixel is 40, so that value is the only possible threshold.
            var image = new GeneralMatrix(10, 10, 40.0);

            Assert.Equal(40.0, Filter2D.OtsuThreshold(image), 6);
        }
    }
}
