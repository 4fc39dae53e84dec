using System.Linq;
using DotNetMatrix;
using Xunit;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    public class CleaningTests
    {
        private static readonly DFUSettings Settings = new DFUSettings();

        // 60 x 80 mask: a filled ellipse at (40, 25), radii 20 and 12, and a 2 x 2 speck below it
        private static GeneralMatrix WoundMask()
        {
            // The ellipse area is about π × 20 × 12 ≈ 754 pixels, hence the "> 700" check on the
            // retained blob.
            var mask = new GeneralMatrix(60, 80);
            for (int row = 0; row < 60; row++)
                for (int col = 0; col < 80; col++)
                {
                    double dx = (col - 40) / 20.0, dy = (row - 25) / 12.0;
                    if (dx * dx + dy * dy <= 1)
                        mask.SetElement(row, col, 1);
                }
            // The speck spans rows 50–51 and columns 70–71. Row 50 is 25 rows below the centre,
            // past the radius of 12, so the speck is a separate blob of area 4.
            mask.SetElement(50, 70, 1);
            mask.SetElement(50, 71, 1);
            mask.SetElement(51, 70, 1);
            mask.SetElement(51, 71, 1);
            return mask;
        }

        [Fact]
        public void CleanMaskAndSnapOutline_keeps_the_main_blob_and_snaps_an_outline_onto_it()
        {
            var mask = WoundMask();

            var result = Cleaning.CleanMaskAndSnapOutline(mask, new GeneralMatrix(60, 80, 1),
                Settings.EdgeCleaning, Settings.BoundaryRefining, Settings.OutlineConfidence);

            Assert.Equal(Cleaning.CleaningTechnique.MajorityBlobs, result.Technique);
            Assert.Equal(4, result.BlobsExcluded.Single().area);
            Assert.True(result.BlobsRetained.Single().area > 700);
            Assert.Equal(0.0, result.CleanedMask.GetElement(50, 70));
            // The cleaned mask holds only the retained blob, so its sum equals that blob's area.
            Assert.Equal(result.BlobsRetained.Single().area, result.CleanedMask.Sum());

            // the seed is the blob's convex hull; snapping puts every point on the blob
            Assert.InRange(result.SeedOutline.Min(p => p.X), 20, 21);
            // The hull spans x 40 ± 20 and y 25 ± 12, give or take a pixel from rasterising.
            Assert.InRange(result.SeedOutline.Max(p => p.X), 59, 60);
            Assert.InRange(result.SeedOutline.Min(p => p.Y), 13, 14);
            Assert.InRange(result.SeedOutline.Max(p => p.Y), 36, 37);
            Assert.All(result.SnappedOutline, p => Assert.Equal(1.0, mask.GetElement(p.Y, p.X)));
            Assert.True(result.Confidence.Valid);
            Assert.Equal(OutlineConfidence.OutlineConfidenceResults.ScoreConfidence.High, result.Confidence.ScoreSnap);
        }

        [Fact]
        public void CleanMaskAndSnapOutline_of_an_empty_mask_is_null()
        {
            // An empty mask gives null, not an empty result.
            Assert.Null(Cleaning.CleanMaskAndSnapOutline(new GeneralMatrix(20, 20), new GeneralMatrix(20, 20, 1),
                Settings.EdgeCleaning, Settings.BoundaryRefining, Settings.OutlineConfidence));
        }
    }
}
