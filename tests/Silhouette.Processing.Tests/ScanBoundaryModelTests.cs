using System.Collections.Generic;
using Galtetec.Geometry;
using Silhouette.Processing.SurfaceModelling;
using Xunit;

namespace Silhouette.Processing.Tests
{
    public class ScanBoundaryModelTests
    {
        private static ModelBoundary Square(double from, double to)
        {
            return new ModelBoundary(new List<vector> { new vector(from, from), new vector(to, from), new vector(to, to), new vector(from, to) });
        }

        [Fact]
        public void A_child_with_one_error_marks_its_parent()
        {
            var model = new ScanBoundaryModel();
            var middle = Square(20, 80);
            var innermost = Square(40, 60);
            model.AddBoundary(Square(0, 100));
            model.AddBoundary(middle);
            model.AddBoundary(innermost);

            // A wound in a wound in a wound nests too deep: that is the innermost's one error.
            Assert.Equal(BoundaryError.NestingLevelExceeded, Assert.Single(innermost.Errors));
            Assert.Equal(BoundaryError.ChildError, Assert.Single(middle.Errors));
        }
    }
}
