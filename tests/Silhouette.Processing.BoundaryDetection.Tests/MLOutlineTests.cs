using System;
using System.Linq;
using Galtetec.Geometry;
using Xunit;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    public class MLOutlineTests
    {
        // logits 15 - 10 (r + g + b): about +11 on the dark wound colour, about -1 on the skin
        private static byte[] WoundModel(int height, int width, string inputName = "modelInput")
        {
            // Height and width are the model's input size. 40 × 60 is half of an 80 × 120 image.
            return OnnxModel.Conv1x1(height, width, new[] { -10f, -10f, -10f }, 15f, inputName);
        }

        private static void AssertAround(System.Collections.Generic.List<PointI> outline, int cx, int cy, int rx, int ry)
        {
            Assert.True(outline.Count >= 6);
            Assert.True(PolygonHelpers.PolygonPointI(outline).InsideOn(new vector(cx, cy)));
            foreach (var p in outline)
            {
                double dx = (p.X - cx) / (double)rx, dy = (p.Y - cy) / (double)ry;
                // Wider than the DFU tolerance because the model works at half resolution.
                Assert.InRange(Math.Sqrt(dx * dx + dy * dy), 0.8, 1.2);
            }
        }

        [Fact]
        public void GenerateOutline_runs_the_model_and_outlines_the_region_it_marks()
        {
            using (var bmp = Images.WoundImage(120, 80, 60, 40, 25, 15))
            {
                var ml = new MLOutline(bmp, WoundModel(40, 60));

                Assert.Equal(MLOutlineStatus.ProcessingStatus.OK, ml.GenerateOutline());
                // the model sees the image at half size; the outlines are in image pixels
                AssertAround(ml.GetOutline(MLOutline.Outline.Smoothed), 60, 40, 25, 15);
                AssertAround(ml.GetOutline(MLOutline.Outline.Snapped), 60, 40, 25, 15);
                var thresholded = ml.GetThresholdedImage(true);
                Assert.Equal(bmp.Size, thresholded.Size);
            }
        }

        [Fact]
        public void A_portrait_image_is_outlined_in_its_own_coordinates()
        {
            // Portrait, 80 wide and 120 tall, fed to the same landscape-shaped model. The outline
            // must still come back in portrait pixels.
            using (var bmp = Images.WoundImage(80, 120, 30, 70, 15, 25))
            {
                var ml = new MLOutline(bmp, WoundModel(40, 60));

                Assert.Equal(MLOutlineStatus.ProcessingStatus.OK, ml.GenerateOutline());
                AssertAround(ml.GetOutline(MLOutline.Outline.Smoothed), 30, 70, 15, 25);
                Assert.Equal(bmp.Size, ml.GetInferenceImage(true).Size);
            }
        }

        [Fact]
        public void A_model_without_the_modelInput_input_is_a_model_error()
        {
            using (var bmp = Images.WoundImage(120, 80, 60, 40, 25, 15))
            {
                // The input is named "image" rather than "modelInput", so the run fails as a model
                // error and leaves no outline.
                var ml = new MLOutline(bmp, WoundModel(40, 60, "image"));

                Assert.Equal(MLOutlineStatus.ProcessingStatus.Fail_ModelError, ml.GenerateOutline());
                Assert.Null(ml.GetOutline(MLOutline.Outline.Smoothed));
            }
        }

        [Fact]
        public void Nothing_above_the_threshold_means_no_boundary()
        {
            // Radius 0 leaves no wound pixels, so no logit clears the threshold.
            using (var bmp = Images.WoundImage(120, 80, 60, 40, 0, 0))
            {
                var ml = new MLOutline(bmp, WoundModel(40, 60));

                Assert.Equal(MLOutlineStatus.ProcessingStatus.Fail_NoBoundaryDetected, ml.GenerateOutline());
            }
        }
    }
}
