/*
 * Finds two axis segments of an outline that is given in UV coordinates. ComputeAxesLocations
 * first stretches x by the aspect ratio so that both directions are measured in equal units. It
 * then asks polygon.Extent for the extent lines and maps each line's two endpoints back to UV with
 * the inverse scaling.
 */
using System;
using System.Collections.Generic;
using Galtetec.Geometry;

namespace Silhouette.Processing.SurfaceModelling
{
    public class AxesMeasurement
    {
        public double LengthAxisLength { get; set; }

        public vector[] LengthAxisLocation { get; set; }

        public double WidthAxisLength { get; set; }

        public vector[] WidthAxisLocation { get; set; }

        public static AxesMeasurement ComputeAxesLocations(List<vector> outlineUV, double aspectRatio, polygon.ExtentMethod extentMethod)
        {
            // Example: with an aspect ratio of 2, the point (0.5, 0.3) becomes (1.0, 0.3) here,
            // and square2uv turns it back into (0.5, 0.3).
            List<vector> outlineSquare = uv2square(outlineUV, aspectRatio);
            var tempPoly = new polygon(outlineSquare);
            // Extent has to return at least two lines, because ent[0] and ent[1] are both read
            // below.
            List<line> ent = tempPoly.Extent(extentMethod);

            vector[] WidthLoc = new vector[2];
            WidthLoc[0] = square2uv(ent[0].point, aspectRatio);
            WidthLoc[1] = square2uv(ent[0].point + ent[0].ray, aspectRatio);

            vector[] LengthLoc = new vector[2];
            LengthLoc[0] = square2uv(ent[1].point, aspectRatio);
            LengthLoc[1] = square2uv(ent[1].point + ent[1].ray, aspectRatio);

            // Only the locations are filled in: the first extent line goes to LengthAxisLocation
            // and the second to WidthAxisLocation, while both lengths are set to 0.
            var am = new AxesMeasurement
            {
                LengthAxisLength = 0,
                LengthAxisLocation = WidthLoc,
                WidthAxisLength = 0,
                WidthAxisLocation = LengthLoc
            };
            return am;
        }

        private static vector uv2square(vector uv, double aspectRatio)
        {
            return new vector(uv.x * aspectRatio, uv.y);
        }

        private static List<vector> uv2square(List<vector> uv, double aspectRatio)
        {
            var square = new List<vector>(uv.Count);
            foreach (var point in uv)
            {
                square.Add(uv2square(point, aspectRatio));
            }
            return square;
        }

        private static vector square2uv(vector uv, double aspectRatio)
        {
            return new vector(uv.x / aspectRatio, uv.y);
        }
    }
}
