/*
 * Provides helpers for surface measurements and outline geometry: a tape-measure ruler length on a
 * spline model built from scan data, a padded bounding box for boundary fragments in unit
 * coordinates, and resampling and perimeter of closed outlines.
 */
using Galtetec.Geometry;
using Silhouette.Processing.ScanDataRecord;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Linq;

namespace Silhouette.Processing.SurfaceModelling
{
    public static class ModellingUtilities
    {
        /// <summary>
        /// Returns NaN when either endpoint has a NaN component, and double.MinValue when the
        /// distance calculation throws, so callers can tell the two cases apart.
        /// </summary>
        public static double CalculateRulerLength(SDR_ImageWithLaserDetections sdr, vector start, vector end)
        {
            if (start.HasNaNComponent || end.HasNaNComponent) return double.NaN;

            // The spline model is built fresh on every call and lies outside the try, so an
            // exception from its construction reaches the caller.
            var spline = new SplineSurfaceModel(sdr);

            try
            {
                return CalculateRulerLength(spline, start, end);
            }
            catch
            {
                return double.MinValue;
            }
        }

        /// <summary>
        /// Ruler distance between two UV samples, using <see cref="SplineSurfaceModel.DistanceMethod.TapeMeasure"/>.
        /// </summary>
        private static double CalculateRulerLength(SplineSurfaceModel model, vector start, vector end)
        {
            return model.Distance(start, end, SplineSurfaceModel.DistanceMethod.TapeMeasure);
        }

        /// <summary>
        /// A null or empty input yields the whole unit square.
        /// </summary>
        public static RectangleF GetBoundingBox(vector[][] boundaryFragments)
        {
            if (boundaryFragments == null || boundaryFragments.Length == 0)
            {
                return new RectangleF(0f, 0f, 1f, 1f);
            }

            // NaN marks a bound as unset, so the first non-empty fragment initialises it and later
            // fragments only widen it.
            float minimumX = float.NaN, maximumX = float.NaN;
            float minimumY = float.NaN, maximumY = float.NaN;
            foreach (vector[] fragment in boundaryFragments)
            {
                if (fragment.Length == 0) continue;
                minimumX = float.IsNaN(minimumX) ? (float)fragment.Min(o => o.x) : (float)Math.Min(minimumX, fragment.Min(o => o.x));
                maximumX = float.IsNaN(maximumX) ? (float)fragment.Max(o => o.x) : (float)Math.Max(maximumX, fragment.Max(o => o.x));
                minimumY = float.IsNaN(minimumY) ? (float)fragment.Min(o => o.y) : (float)Math.Min(minimumY, fragment.Min(o => o.y));
                maximumY = float.IsNaN(maximumY) ? (float)fragment.Max(o => o.y) : (float)Math.Max(maximumY, fragment.Max(o => o.y));
            }

            // Give a wee bit of area round the wound.
            float xPad = (maximumX - minimumX) * 0.1f;
            float yPad = (maximumY - minimumY) * 0.1f;
            minimumX = Math.Max(0f, minimumX - xPad);
            maximumX = Math.Min(1f, maximumX + xPad);
            minimumY = Math.Max(0f, minimumY - yPad);
            maximumY = Math.Min(1f, maximumY + yPad);

            // Enforce a minimum bounding box size for tiny wounds.
            const float minimumBoundingBoxSize = 0.05f;
            // Half the shortfall goes to each side, so a width of 0.03 grows by 0.01 on each side
            // to 0.05; clamping does not shift the box, so next to an edge it can stay below 0.05.
            if (maximumX - minimumX < minimumBoundingBoxSize)
            {
                float extra = (minimumBoundingBoxSize - (maximumX - minimumX)) / 2f;
                maximumX = Math.Min(1f, maximumX + extra);
                minimumX = Math.Max(0f, minimumX - extra);
            }
            if (maximumY - minimumY < minimumBoundingBoxSize)
            {
                float extra = (minimumBoundingBoxSize - (maximumY - minimumY)) / 2f;
                maximumY = Math.Min(1f, maximumY + extra);
                minimumY = Math.Max(0f, minimumY - extra);
            }

            return new RectangleF(minimumX, minimumY, maximumX - minimumX, maximumY - minimumY);
        }

        /// <summary>
        /// Treats the outline as closed, wrapping the last point back to the first, and keeps every
        /// original vertex. A null outline returns null, and a non-positive or NaN spacing returns
        /// the same list instance.
        /// </summary>
        public static List<PointF> ResampleOutline(List<PointF> outline, double maxSpacing)
        {
            if (outline == null) return null;
            if (maxSpacing <= 0.0 || double.IsNaN(maxSpacing)) return outline;

            var resampledOutline = new List<PointF>();
            for (int i = 0; i < outline.Count; ++i)
            {
                int ip = (i + 1) % outline.Count;
                resampledOutline.Add(outline[i]);
                double n = OutlineSegmentLength(outline[i], outline[ip]);
                // A segment of length 10 with spacing 3 gives nl = 4, inserting 3 points at 2.5
                // intervals; a zero-length segment gives nl = 0 and inserts nothing.
                int nl = Convert.ToInt32(Math.Ceiling(n / maxSpacing));
                if (nl > 1)
                {
                    float xSpacing = (outline[ip].X - outline[i].X) / (float)nl;
                    float ySpacing = (outline[ip].Y - outline[i].Y) / (float)nl;
                    for (int j = 1; j < nl; ++j)
                    {
                        resampledOutline.Add(new PointF(outline[i].X + xSpacing * j, outline[i].Y + ySpacing * j));
                    }
                }
            }

            return resampledOutline;
        }

        /// <summary>
        /// Includes the closing segment from the last point to the first, and an empty outline
        /// gives 0.
        /// </summary>
        public static double OutlineLength(List<PointF> outline)
        {
            double totalLength = 0.0;
            for (int i = 0; i < outline.Count; ++i)
            {
                int ip = (i + 1) % outline.Count;
                totalLength += OutlineSegmentLength(outline[i], outline[ip]);
            }
            return totalLength;
        }

        /// <summary>
        /// Euclidean distance between the two points.
        /// </summary>
        public static double OutlineSegmentLength(PointF a, PointF b)
        {
            return Math.Sqrt(Math.Pow(b.X - a.X, 2.0) + Math.Pow(b.Y - a.Y, 2.0));
        }
    }
}
