using System.Collections.Generic;
using Xunit;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    public class FittingTests
    {
        [Fact]
        public void ResamplePoints_of_an_open_path_with_one_point_returns_that_point()
        {
            var path = new List<PointI> { new PointI(7, 2) };

            // An open path of one point comes back unchanged, not resampled into 5.
            Assert.Equal(path, Fitting.ResamplePoints(path, 5, false));
        }
    }
}
