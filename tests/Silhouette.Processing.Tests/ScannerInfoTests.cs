using Silhouette.Processing.ScanDataRecord;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class ScannerInfoTests
    {
        [Fact]
        public void CameraModelString_reads_the_model_name_from_the_resources_and_falls_back_to_unknown()
        {
            var star = new ScannerInfo((int)CameraModel.SilhouetteStar5MP, 1, "4105000001");
            var other = new ScannerInfo(12345, 1, "0");

            Assert.Equal("Silhouette Star 5MP", star.CameraModelString);
            Assert.Equal("Unknown camera", other.CameraModelString);
        }
    }
}
