/*
 * Holds outline measurement results and ruler lengths. Either constructor argument may be null; it
 * is replaced with an empty array, so both properties are never null.
 */
using System;
using Silhouette.Processing.SurfaceModelling;

namespace Silhouette.Api.Image
{
    public class ImageMeasurementResult
    {
        public ImageMeasurementResult()
            : this(null, null)
        {
        }

        public ImageMeasurementResult(OutlineMeasurementResult[] outlines, double[] rulers)
        {
            Outlines = outlines ?? Array.Empty<OutlineMeasurementResult>();
            Rulers = rulers ?? Array.Empty<double>();
        }

        public OutlineMeasurementResult[] Outlines { get; }

        public double[] Rulers { get; }
    }
}
