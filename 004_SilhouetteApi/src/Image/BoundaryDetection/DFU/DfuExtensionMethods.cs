/*
 * Converts boundary detection outputs for the API: a processing status into a user-facing message,
 * and point sequences into IcPoint and PointF lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Silhouette.Api.Image.Dtos;
using Silhouette.Processing;
using Silhouette.Processing.BoundaryDetection;
using vector = Galtetec.Geometry.vector;

namespace Silhouette.Api.Image.BoundaryDetection.DFU
{
    public static class DfuExtensionMethods
    {
        public static string GetProcessingMessage(this DFUStatus.ProcessingStatus self)
        {
            // Unknown or unprocessed states, boundary problems and a bad region of interest each
            // get a message. Found, NotChecked and NearBorder return an empty string, meaning
            // there is nothing to report.
            switch (self)
            {
                case DFUStatus.ProcessingStatus.Unknown:
                case DFUStatus.ProcessingStatus.NotProcessed:
                    return "Unable to automatically detect the wound boundary.";
                case DFUStatus.ProcessingStatus.BoundaryNotSolid:
                case DFUStatus.ProcessingStatus.BoundaryMultipleEdge:
                case DFUStatus.ProcessingStatus.BoundaryNotUnique:
                case DFUStatus.ProcessingStatus.NotFound:
                case DFUStatus.ProcessingStatus.BoundaryOnMultipleSurfaces:
                    return "A wound boundary was not found.";
                case DFUStatus.ProcessingStatus.InvalidRegionOfInterest:
                    return "The region of interest is invalid.";
                case DFUStatus.ProcessingStatus.Found:
                case DFUStatus.ProcessingStatus.NotChecked:
                case DFUStatus.ProcessingStatus.NearBorder:
                    return string.Empty;
                default:
                    // A value outside the listed members, such as one cast from an integer, throws
                    // instead of returning a message.
                    throw new ArgumentOutOfRangeException(nameof(self), self, null);
            }
        }

        public static List<IcPoint> ToIcPoints(this IEnumerable<vector> self)
        {
            // Lists are built eagerly, so the source is enumerated once, and an empty source
            // yields an empty list.
            return self.Select(vector => new IcPoint(vector)).ToList();
        }

        public static List<PointF> ToPointF(this IEnumerable<PointI> self)
        {
            return self.Select(point => new PointF(point.X, point.Y)).ToList();
        }
    }
}
