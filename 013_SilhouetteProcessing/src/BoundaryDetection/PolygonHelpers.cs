/*
 * Rasterises a polygon into a 0/1 mask covering a rectangle, and builds polygons from integer
 * point lists. PolygonFill casts one horizontal scan line per rectangle row and collects its
 * intersections with the polygon. It fills the span between consecutive intersections whose
 * midpoint lies inside or on the polygon. PolygonPointI converts PointI lists to vector-based
 * polygons and is what OutlineEditing uses before self-intersection checks.
 */
using Galtetec.Geometry;
using DotNetMatrix;
using Silhouette.Processing.BoundaryDetection.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.Processing.BoundaryDetection
{
    public static class PolygonHelpers
    {
        private static readonly ILog Logger = LogProvider.For<DFU>();

        public static GeneralMatrix PolygonFill(polygon poly, RectI roi)
        {
            // Element (r, c) stands for image point (roi.Left + c, roi.Top + r), so the mask is
            // roi.Height rows by roi.Width columns.
            var maskC = new GeneralMatrix(roi.Height, roi.Width, 0);
            var LRIntersectionPt = new vector(roi.Right + 1, 0);

            for (var idx = 0; idx < maskC.RowDimension; idx++)
            {
                // Each row's scan line runs at y = row + roi.Top, from x = -1 to roi.Right + 1.
                var LIntersectionPt = new vector(-1, idx + roi.Top);
                var line = new line(LIntersectionPt, LRIntersectionPt);
                var intersections = IntersectionUtility.GetLineIntersections(poly, line);

                if (intersections.Count == 1)
                {
                    // A lone intersection marks just one pixel, after converting to an
                    // ROI-relative column.
                    var fillLocation = Convert.ToInt32(intersections[0].x - roi.Left);
                    maskC.SetElement(idx, fillLocation, 1);
                }
                else if (intersections.Count > 1)
                {
                    // Each consecutive pair of intersections bounds a candidate span, and its
                    // midpoint decides whether the span is interior. For example, intersections at
                    // x = 10 and 20 with an inside midpoint 15 fill columns 10 - roi.Left through
                    // 20 - roi.Left inclusive.
                    for (var int_cnt = 0; int_cnt < intersections.Count - 1; int_cnt++)
                    {
                        var mid_point = new vector((intersections[int_cnt].x + intersections[int_cnt + 1].x) / 2,
                            idx + roi.Top);

                        if (poly.InsideOn(mid_point))
                        {
                            // Convert.ToInt32 rounds to the nearest integer, sending halves to the
                            // even neighbour. Taking min and max makes the fill independent of
                            // which intersection of the pair comes first.
                            var startFill = Convert.ToInt32(Math.Min(intersections[int_cnt].x,
                                intersections[int_cnt + 1].x));
                            var endFill = Convert.ToInt32(Math.Max(intersections[int_cnt].x, intersections[int_cnt + 1].x));

                            startFill = startFill - roi.Left;
                            endFill = endFill - roi.Left;

                            for (var fillCol = startFill; fillCol <= endFill; fillCol++)
                            {
                                maskC.SetElement(idx, fillCol, 1);
                            }
                        }
                    }
                }
            }

            return maskC;
        }

        /// <summary>
        /// reverseOrder flips the vertex order, and with it the polygon's winding direction.
        /// </summary>
        public static polygon PolygonPointI(List<PointI> verts, bool reverseOrder = false)
        {
            var vertices = verts.Select(pt => new vector(pt.X, pt.Y)).ToList();

            if (reverseOrder)
            {
                vertices.Reverse();
            }

            return new polygon(vertices);
        }
    }
}
