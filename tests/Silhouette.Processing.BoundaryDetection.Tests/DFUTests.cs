using System;
using System.Collections.Generic;
using System.Linq;
using Galtetec.Geometry;
using Galtetec.ImageProcessing;
using Xunit;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    public class DFUTests
    {
        // wound ellipse centred at (100, 75) with radii 40 and 25, in a 200 x 150 image
        private const int Cx = 100, Cy = 75, Rx = 40, Ry = 25;

        /// <summary>
        /// Corners are in UV, fractions of image width and height.
        /// </summary>
        private static List<vector> Square(double lo, double hi)
        {
            return new List<vector> { new vector(lo, lo), new vector(hi, lo), new vector(hi, hi), new vector(lo, hi) };
        }

        /// <summary>
        /// Equals 1 on the ellipse boundary, so 0.9–1.1 means within 10% of the true edge.
        /// </summary>
        private static double EllipseRadius(PointI p)
        {
            double dx = (p.X - Cx) / (double)Rx, dy = (p.Y - Cy) / (double)Ry;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        [Fact]
        public void ProcessInitial_then_ProcessIterative_outline_the_dark_region_and_take_the_users_edit()
        {
            using (var bmp = Images.WoundImage(200, 150, Cx, Cy, Rx, Ry))
            using (var image = new PixelArray(bmp))
            {
                var dfu = new DFU(image);
                dfu.SetCroppingUV(Square(0.1, 0.9));

                Assert.Equal(DFUStatus.ProcessingStatus.OK_ConfidenceGood, dfu.ProcessInitial());
                List<PointI> outline = dfu.GetOutline(DFU.Outline.Smoothed);
                Assert.True(outline.Count >= 8);
                Assert.All(outline, p => Assert.InRange(EllipseRadius(p), 0.9, 1.1));
                Assert.True(PolygonHelpers.PolygonPointI(outline).InsideOn(new vector(Cx, Cy)));
                // the same outline relative to the cropping box, which starts at (20, 14)
                Assert.Equal(outline.Select(p => PointI.Offset(p, -20, -14)), dfu.GetOutline(DFU.Outline.Smoothed, true));

                // the user cuts the right end of the wound off with a line at x = 120
                dfu.CreateNewUserSegment();
                // UV 120.5 / 200 is pixel x = 120.5. The cut runs from y 57.5 to 92.5, across the
                // centre row 75.
                dfu.AddUserSegmentUV(new vector(120.5 / 200, 57.5 / 150));
                dfu.AddUserSegmentUV(new vector(120.5 / 200, 92.5 / 150));
                dfu.ProcessIterative();

                List<PointI> edited = dfu.GetOutline(DFU.Outline.UserAssisted);
                Assert.InRange(edited.Max(p => p.X), 119, 121);
                // The left end of the ellipse is at 100 − 40 = 60 and is left untouched by the
                // cut.
                Assert.InRange(edited.Min(p => p.X), 59, 63);
                Assert.Contains(edited, p => p.X == 120 && p.Y > 80);
                Assert.Contains(edited, p => p.X == 120 && p.Y < 70);
            }
        }

        [Fact]
        public void ProcessIterative_without_user_edits_reports_so_and_keeps_the_outline()
        {
            using (var bmp = Images.WoundImage(200, 150, Cx, Cy, Rx, Ry))
            using (var image = new PixelArray(bmp))
            {
                var dfu = new DFU(image);
                dfu.SetCroppingUV(Square(0.1, 0.9));
                dfu.ProcessInitial();

                // With no user segment, the UserAssisted outline stays null and the status is
                // recorded exactly once.
                Assert.Equal(DFUStatus.ProcessingStatus.OK_NoUserEdits, dfu.ProcessIterative());
                Assert.Null(dfu.GetOutline(DFU.Outline.UserAssisted));
                Assert.Equal(DFUStatus.ProcessingStatus.OK_NoUserEdits, Assert.Single(dfu.IterativeStatus));
            }
        }

        [Fact]
        public void ProcessInitial_rejects_a_cropping_outline_that_is_missing_or_reaches_the_image_edge()
        {
            using (var bmp = Images.WoundImage(200, 150, Cx, Cy, Rx, Ry))
            using (var image = new PixelArray(bmp))
            {
                var dfu = new DFU(image);
                // Two points make no polygon.
                dfu.SetCroppingUV(new List<vector> { new vector(0.2, 0.2), new vector(0.8, 0.8) });
                Assert.Equal(DFUStatus.ProcessingStatus.Fail_InvalidClippingOutline, dfu.ProcessInitial());

                // UV 0.0 lies on the image edge, which is refused even though the square is
                // otherwise valid.
                dfu.SetCroppingUV(Square(0.0, 0.9));
                Assert.Equal(DFUStatus.ProcessingStatus.Fail_InvalidClippingOutline, dfu.ProcessInitial());
            }
        }

        [Fact]
        public void ProcessInitial_on_skin_without_a_wound_reports_low_contrast()
        {
            // With radii 0, the division gives infinity, or NaN at the centre. Neither passes the
            // <= 1 test, so the image is uniform skin.
            using (var bmp = Images.WoundImage(200, 150, Cx, Cy, 0, 0))
            using (var image = new PixelArray(bmp))
            {
                var dfu = new DFU(image);
                dfu.SetCroppingUV(Square(0.1, 0.9));

                Assert.Equal(DFUStatus.ProcessingStatus.Fail_ContrastLow, dfu.ProcessInitial());
                Assert.Null(dfu.GetOutline(DFU.Outline.Smoothed));
            }
        }

        [Fact]
        public void Clipping_outline_and_cropping_mask_follow_the_cropping_polygon()
        {
            using (var bmp = Images.WoundImage(200, 150, Cx, Cy, Rx, Ry))
            using (var image = new PixelArray(bmp))
            {
                var dfu = new DFU(image);
                // a triangle: the mask covers only its half of the bounding box
                dfu.SetCroppingUV(new List<vector> { new vector(0.1, 0.1), new vector(0.9, 0.1), new vector(0.1, 0.9) });
                dfu.ProcessInitial();

                // The clipping outline is in full-image pixels; UV 0.1 comes out as x 20 and y 14.
                Assert.Equal(new[] { new PointI(20, 14), new PointI(180, 14), new PointI(20, 134) }, dfu.GetOutline(DFU.Outline.Clipping));
                var box = dfu.CroppingXYBoundingBox;
                // The size is inclusive: 180 − 20 + 1 = 161 and 134 − 14 + 1 = 121.
                Assert.Equal(new[] { 20, 14, 161, 121 }, new[] { box.Left, box.Top, box.Width, box.Height });

                var mask = dfu.GetIntermediateImage(DFU.IntermediateImage.CroppingMask, true);
                Assert.Equal(121, mask.RowDimension);
                Assert.Equal(161, mask.ColumnDimension);
                // (5, 5) relative to the box is near its top-left corner, inside the triangle.
                // (110, 150) is near the bottom-right, outside it.
                Assert.Equal(1.0, mask.GetElement(5, 5));
                Assert.Equal(0.0, mask.GetElement(110, 150));
                // Half the box, with slack for the rasterised diagonal.
                Assert.InRange(mask.Sum() / (121.0 * 161.0), 0.45, 0.56);

                var full = dfu.GetIntermediateImage(DFU.IntermediateImage.CroppingMask);
                Assert.Equal(150, full.RowDimension);
                Assert.Equal(200, full.ColumnDimension);
                // Full-image (row 19, column 25) is inside the box and the triangle. (5, 5) is
                // outside the cropping altogether.
                Assert.Equal(1.0, full.GetElement(19, 25));
                Assert.Equal(0.0, full.GetElement(5, 5));
            }
        }
            [Fact]
        public void Marker_pixels_are_left_out_of_the_cropping_mask_unless_told_otherwise()
        {
            using (var bmp = Images.WoundImage(200, 150, Cx, Cy, Rx, Ry))
            {
                // a green marker dot on the skin at (40, 30)
                for (int y = 27; y <= 33; y++)
                    for (int x = 37; x <= 43; x++)
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(0, 255, 0));

                // SetPixel takes (x, y) but GetElement takes (row, column), so the dot at x 40, y
                // 30 is read as (30, 40).
                using (var image = new PixelArray(bmp))
                {
                    var dfu = new DFU(image);
                    dfu.SetCroppingUV(Square(0.1, 0.9));
                    dfu.ProcessInitial();
                    var mask = dfu.GetIntermediateImage(DFU.IntermediateImage.CroppingMask);
                    Assert.Equal(0.0, mask.GetElement(30, 40));
                    // Skin at x 50, clear of the dot, stays in the mask.
                    Assert.Equal(1.0, mask.GetElement(30, 50));

                    dfu = new DFU(image, new DFUSettings { IgnoreMarkerPixels = false });
                    dfu.SetCroppingUV(Square(0.1, 0.9));
                    dfu.ProcessInitial();
                    Assert.Equal(1.0, dfu.GetIntermediateImage(DFU.IntermediateImage.CroppingMask).GetElement(30, 40));
                }
            }
        }
    }
}
